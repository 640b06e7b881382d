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
		Assets
	}
}
