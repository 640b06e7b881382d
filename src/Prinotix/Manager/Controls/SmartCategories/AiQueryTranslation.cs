/*
 * Runs an AI text query for a search string on a background task and records the outcome as a
 * state, a source language and a translated text. Start bumps a version counter and captures it.
 * The result comes back through the owner control's InvokeIfNeeded, and Complete drops it if a
 * later Start or Reset has changed the counter. Each state change raises Changed, and ApplyTo
 * copies the stored values onto a search request.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;
using static Prinotix.Shared.AssetAIQuery;

namespace Prinotix.Manager.Controls.SmartCategories
{
    public sealed class AiQueryTranslation
    {
        public enum TranslationState
        {
            None,
            Pending,
            Done,
            Failed
        }

        private readonly Func<string, string, TextQueryResult> _queryAiText;
        private readonly Control _owner;
        private int _version;

        public AiQueryTranslation(Func<string, string, TextQueryResult> queryAiText, Control owner)
        {
            _queryAiText = queryAiText;
            _owner = owner;
        }

        public TranslationState State { get; private set; }

        public string SourceLanguage { get; private set; }

        public string TranslatedText { get; private set; }

        public bool IsPending => State == TranslationState.Pending;

        public event EventHandler Changed;

        public void Start(string text, string language)
        {
            // Example: Start runs twice, capturing 1 then 2; the first query's late result carries
            // 1, fails the check in Complete and is discarded.
            int version = ++_version;
            SourceLanguage = null;
            TranslatedText = null;

            // With no query delegate or blank text, Complete runs at once with null, so State goes
            // straight to Failed without a Pending step.
            if (_queryAiText == null || string.IsNullOrWhiteSpace(text))
            {
                Complete(version, null);
                return;
            }

            State = TranslationState.Pending;
            OnChanged();

            text = text.Trim();

            Task.Run(() =>
            {
                try
                {
                    return _queryAiText(text, language);
                }
                catch (Exception exception)
                {
                    // Errors are logged and turned into a null result, which Complete records as
                    // Failed.
                    Prinotix.Proxy.Logging.Instance.Error(exception, "AiQueryTranslation: translation of '" + text + "' failed", null);
                    return null;
                }
            }).ContinueWith(task =>
            {
                _owner.InvokeIfNeeded(() =>
                {
                    // If the owner was disposed while the query ran, the result is dropped and
                    // Changed is not raised.
                    if (_owner.IsDisposed)
                    {
                        return;
                    }

                    Complete(version, task.Result);
                });
            }, TaskScheduler.Default);
        }

        public void Reset()
        {
            // Bumping the version here makes any query still running land as stale.
            _version++;
            SourceLanguage = null;
            TranslatedText = null;
            State = TranslationState.None;
            OnChanged();
        }

        public void ApplyTo(Prinotix.Configuration.SearchRequest request)
        {
            if (request == null)
            {
                return;
            }

            // Non-AI searches get both fields set to null.
            request.AiSourceLanguage = request.IsAiSearch ? SourceLanguage : null;
            request.AiTranslatedText = request.IsAiSearch ? TranslatedText : null;
        }

        private void Complete(int version, TextQueryResult result)
        {
            if (version != _version)
            {
                return;
            }

            // This warning counts as failure even when Success is true, but the language it names
            // is kept in SourceLanguage.
            var languageNotInstalled = result?.Warning == "LANGUAGE_NOT_INSTALLED";

            if (result != null && result.Success && !languageNotInstalled)
            {
                SourceLanguage = result.UsedLanguage;
                TranslatedText = result.TranslatedText;
                State = TranslationState.Done;
            }
            else
            {
                SourceLanguage = languageNotInstalled ? result.WarningLanguage : null;
                TranslatedText = null;
                State = TranslationState.Failed;
            }

            OnChanged();
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
