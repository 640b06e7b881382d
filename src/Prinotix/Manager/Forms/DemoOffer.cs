using Prinotix.Manager.Localization.Properties;
using System;
using System.Windows.Forms;

namespace Prinotix.Manager.Forms
{
    using Prinotix.Manager.Localization.Properties;
    /// <summary>
    /// Koordynator oferty demo.
    /// Próba użycia zablokowanej funkcji: scenariusz decyduje, czy pokazać dialog,
    /// czy komunikat na pasku.
    /// </summary>
    public sealed class DemoOffer
    {
        // URL pokazywany w danej sesji — raz wybrany, żeby hint nie „skakał"
        // między produktem a checkoutem. Statyczny: dialog i wszystkie hinty
        // w sesji używają tego samego URL.
        private static bool _dialogShownInSession;
        /// <summary>
        /// Both fields are static, so every DemoOffer instance in the process shares one session.
        /// </summary>
        private static string _sessionUrl;

        private readonly IDemoOfferScenario _scenario;

        public DemoOffer() : this(new FirstAttemptDialogThenHintScenario()) { }

        public DemoOffer(IDemoOfferScenario scenario)
        {
            _scenario = scenario ?? throw new ArgumentNullException(nameof(scenario));
        }

        /// <summary>
        /// Wywoływane przy każdej próbie użycia zablokowanej funkcji.
        /// Scenariusz decyduje: dialog lub hint.
        /// </summary>
        /// <param name="showHint">Wyświetla hint (komunikat, click handler).</param>
        public void HandleLockedItemAccess(Action<string, Action> showHint)
        {
            try
            {
                // A new snapshot is built for each attempt. The click counter is incremented even
                // when the outcome is a hint.
                var context = new DemoOfferContext
                {
                    LockedClicks = DemoOfferStorage.IncrementLockedClicks(),
                    DialogShownInSession = _dialogShownInSession,
                    LastPromptUtc = DemoOfferStorage.ReadLastPromptUtc()
                };

                // Any other action returned by a scenario does nothing.
                switch (_scenario.Decide(context))
                {
                    case DemoOfferAction.Hint:
                        ShowHint(showHint);
                        break;
                    case DemoOfferAction.Dialog:
                        ShowDialog();
                        break;
                }
            }
            catch (Exception exception)
            {
                // Oferta demo nie może wysypać host appki — wyłącznie logowanie.
                Prinotix.Proxy.Logging.Instance.Warn(
                    "[DemoOffer] HandleLockedItemAccess: " + exception);
            }
        }

        private static void ShowDialog()
        {
            // flaga w pamięci — kolejne próby w tej sesji dostaną hint
            _dialogShownInSession = true;
            // The URL is picked once here, so the hints that follow link to the same page as the
            // dialog.
            string url = PickOfferUrl();
            _sessionUrl = url;
            // Recorded before the dialog opens, so it is stored even if the dialog fails.
            DemoOfferStorage.RegisterPromptShown(DateTime.UtcNow);

            using (var form = new DemoOfferForm())
            {
                form.ShowDialog();
                if (form.GetFullVersionRequested)
                {
                    // The page opens only when the user asked for the full version; any other
                    // close does nothing further.
                    Prinotix.Helpers.OpenUrl(url);
                }
            }
        }

        private static void ShowHint(Action<string, Action> showHint)
        {
            // Without a callback no hint is shown, but the click was still counted.
            if (showHint == null)
            {
                return;
            }

            // Picks a URL lazily when a scenario asks for a hint before any dialog; that pick then
            // sticks for the session.
            string url = _sessionUrl ?? (_sessionUrl = PickOfferUrl());
            showHint(Resources.DemoOffer_StatusHint, () => Prinotix.Helpers.OpenUrl(url));
        }

        private static readonly Random Random = new Random();
        private static readonly object RandomLock = new object();

        // 50% na produkt, 50% na checkout
        private static string PickOfferUrl()
        {
            // Random is not thread-safe, so calls are serialised.
            lock (RandomLock)
            {
                return Random.Next(2) == 0 ? ProductUrl : CheckoutUrl;
            }
        }

        public const string ProductUrl = "https://shop.example/product/project-manager/?utm_source=pm_demo&utm_medium=plugin&utm_content=product";

        public const string CheckoutUrl = "https://shop.example/checkout/?add-to-cart=53&utm_source=pm_demo&utm_medium=plugin&utm_content=checkout";

        /// <summary>
        /// Strona z warunkami darmowej drugiej licencji (+ dowód zakupu na już zapłaconą licencję).
        /// </summary>
        public const string ConditionsUrl = "https://shop.example/discounts/free-additional-license-of-asset-manager/";

        /// <summary>
        /// 8000 ms is 8 seconds.
        /// </summary>
        private const int HINT_DURATION_MS = 8000;

        /// <summary>Czas wyświetlania komunikatu na pasku (ms).</summary>
        public static int HintDurationMs => HINT_DURATION_MS;
    }
}
