/*
 * Decides solely from the session flag in the context, ignoring the locked-click count and the
 * last prompt time.
 */
namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// Pierwsza próba = dialog, kolejne = hint.
    /// </summary>
    public sealed class FirstAttemptDialogThenHintScenario : IDemoOfferScenario
    {
        public DemoOfferAction Decide(DemoOfferContext context)
        {
            return context.DialogShownInSession ? DemoOfferAction.Hint : DemoOfferAction.Dialog;
        }
    }
}
