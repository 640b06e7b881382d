namespace Prinotix.Manager.Forms
{
    /// <summary>What the demo offer shows when a locked item is clicked.</summary>
    public enum DemoOfferAction
    {
        None,
        Hint,
        Dialog
    }

    /// <summary>Decides, from the click history, how the demo offer answers a locked item.</summary>
    public interface IDemoOfferScenario
    {
        DemoOfferAction Decide(DemoOfferContext context);
    }
}
