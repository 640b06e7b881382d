namespace Prinotix.Configuration
{
	/// <summary>
	/// None is 0, so an unset GalleryPanelType equals None.
	/// </summary>
	public enum GalleryPanelType
	{
		None,
		MaterialTree,
		Gallery,
		Assets,
		// The explorer panel's request to reopen the tab saved for the list's tree.
		List
	}
}
