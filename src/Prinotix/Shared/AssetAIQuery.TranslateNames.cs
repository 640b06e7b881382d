/*
 * Implements both ends of the translate-names exchange over the shared query pipe. The client
 * writes a header, FROM and TO lines, one PHRASE line per phrase and END. The server parses that
 * body, capped by a phrase limit, and answers with a RESULT-TRANSLATE block: OK, an optional
 * ERROR, ENGINE, an optional WARNING and the TRANSLATED lines. The client turns that block back
 * into a NameTranslationResult. QueryTranslateNames joins the writer and the reader through
 * PipeRoundTrip, so the reader expects back exactly the number of phrases that were sent.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Prinotix.Shared
{
    public static partial class AssetAIQuery
    {
        // Translate-names command: one PHRASE line per phrase.
        public const int TranslateMaxPhrasesPerRequest = 10;

        /// <summary>Server-side hard cap on phrases per request.</summary>
        public const int TranslateServerPhraseLimit = 500;

        private const string TranslateRequestHeader = "TRANSLATE-NAMES";

        /// <summary>The head of its response. Kept separate from the CLIP daemon protocol so each model family stays evolvable on its own.</summary>
        private const string TranslateResponseHeader = "RESULT-TRANSLATE";

        /// <summary>Translate-names request/response keys.</summary>
        private const string TranslateFieldFrom = "FROM";

        private const string TranslateFieldTo = "TO";
        private const string TranslateFieldPhrase = "PHRASE";
        private const string TranslateFieldOk = "OK";
        private const string TranslateFieldError = "ERROR";
        private const string TranslateFieldEngine = "ENGINE";
        private const string TranslateFieldWarning = "WARNING";
        private const string TranslateFieldTranslated = "TRANSLATED";

        public const string TranslateErrorNoModel = "NO_MODEL";

        /// <summary>Engine names.</summary>
        public const string TranslateEngineNone = "None";

        public const string TranslateEngineOpus = "Opus-MT";

        public const string TranslateEngineSmall100 = "SMaLL-100";

        public const string TranslateEngineMixed = "Mixed";

        /// <summary>Warning tokens.</summary>
        public const string TranslateWarningApproximate = "APPROXIMATE";

        public const string TranslateWarningPartial = "PARTIAL";

        public const string TranslateErrorBadRequest = "BAD_REQUEST";

        /// <summary>On success, Translations holds one entry per requested phrase in request order.</summary>
        public class NameTranslationResult
        {
            public bool Success;
            public string Error;
            /// <summary>
            /// Starts as None, so a response with no ENGINE line still yields an engine name.
            /// </summary>
            public string Engine = TranslateEngineNone;
            public string Warning;
            public string WarningLanguage;
            /// <summary>
            /// Starts as an empty array; ReadTranslateResponse always replaces it, on failure too.
            /// </summary>
            public string[] Translations = new string[0];
        }

        /// <summary>
        /// Lets server dispatch code outside the class compare a request's first line against the
        /// private header.
        /// </summary>
        public static string TranslateNamesRequestHeader { get => TranslateRequestHeader; }

        /// <summary>Sends one batch of phrases from FLORES source to target and returns their translations, in input order.</summary>
        public static NameTranslationResult QueryTranslateNames(IReadOnlyList<string> phrases, string fromFlores, string toFlores, int connectTimeoutMs = 1000, int responseTimeoutMs = 120000)
        {
            // Bad arguments return null without touching the pipe, the same value a pipe
            // IOException gives through PipeRoundTrip.
            if (phrases == null || phrases.Count == 0 || string.IsNullOrWhiteSpace(fromFlores) || string.IsNullOrWhiteSpace(toFlores))
                return null;

            // Captured so that the reader checks the reply against the number sent: with 3
            // phrases, anything other than 3 TRANSLATED lines turns into a failure.
            int count = phrases.Count;

            // A connect or response timeout gives the SERVICE_BUSY result; an IOException gives
            // null.
            return PipeRoundTrip(
                delegate (TextWriter writer)
                {
                    WriteTranslateRequest(writer, phrases, fromFlores, toFlores);
                },
                delegate (TextReader reader)
                {
                    return ReadTranslateResponse(reader, count);
                },
                delegate () { return new NameTranslationResult { Success = false, Error = TextErrorServiceBusy }; },
                connectTimeoutMs,
                responseTimeoutMs);
        }

        public static void WriteTranslateRequest(TextWriter writer, IReadOnlyList<string> phrases, string fromFlores, string toFlores)
        {
            writer.WriteLine(TranslateRequestHeader);
            writer.WriteLine(TranslateFieldFrom + " " + fromFlores);
            writer.WriteLine(TranslateFieldTo + " " + toFlores);

            foreach (string phrase in phrases)
            {
                // Phrases are not trimmed. CleanLine turns CR and LF into spaces, so "a\nb" goes
                // out as "a b" and stays on one line. A null phrase goes out as "PHRASE ", which
                // the server reads back as an empty phrase.
                writer.WriteLine(TranslateFieldPhrase + " " + CleanLine(phrase));
            }

            writer.WriteLine(EndMarker);
            writer.Flush();
        }

        public static bool ReadTranslateRequestBody(TextReader reader, out string from, out string to, out List<string> phrases)
        {
            from = null;
            to = null;
            phrases = new List<string>();
            string line;

            // Reading stops at END or at end of stream; lines that match no field are ignored.
            while ((line = reader.ReadLine()) != null && line != EndMarker)
            {
                // FROM and TO are trimmed but phrases are kept raw, so their spaces survive. A
                // repeated FROM or TO line overwrites the earlier one.
                if (TryTakeRawField(line, TranslateFieldFrom, out string value))
                    from = value.Trim();
                else if (TryTakeRawField(line, TranslateFieldTo, out value))
                    to = value.Trim();
                else if (TryTakeRawField(line, TranslateFieldPhrase, out value))
                    phrases.Add(value);

                // Checked inside the loop, so the request is rejected as soon as phrase 501
                // arrives, and the rest of the body is left unread.
                if (phrases.Count > TranslateServerPhraseLimit)
                    return false;
            }

            // A stream that closes before END returns false even if every field arrived. No
            // phrases, or a blank FROM or TO, also returns false.
            return line == EndMarker && !string.IsNullOrWhiteSpace(from) && !string.IsNullOrWhiteSpace(to) && phrases.Count > 0;
        }

        /// <summary>Writes a translate-names response: OK, optional ERROR, ENGINE, optional WARNING, one TRANSLATED line per translation on success, then END.</summary>
        public static void WriteTranslateResponse(TextWriter writer, NameTranslationResult result)
        {
            writer.WriteLine(TranslateResponseHeader);
            writer.WriteLine(string.Format("{0} {1}", TranslateFieldOk, result.Success ? 1 : 0));

            if (!result.Success)
                writer.WriteLine(TranslateFieldError + " " + (result.Error ?? TextErrorNotReady));

            writer.WriteLine(TranslateFieldEngine + " " + (result.Engine ?? TranslateEngineNone));

            if (!string.IsNullOrWhiteSpace(result.Warning))
                writer.WriteLine((string.Format("{0} {1} {2}", TranslateFieldWarning, result.Warning, result.WarningLanguage ?? string.Empty)).TrimEnd());

            // A failed response carries no TRANSLATED lines, even if Translations has entries.
            if (result.Success && result.Translations != null)
            {
                foreach (string translated in result.Translations)
                {
                    writer.WriteLine(TranslateFieldTranslated + " " + CleanLine(translated));
                }
            }

            writer.WriteLine(EndMarker);
            writer.Flush();
        }

        public static NameTranslationResult ReadTranslateResponse(TextReader reader, int expectedCount)
        {
            // A head mismatch returns null, which PipeRoundTrip hands straight to the caller.
            if (!string.Equals(reader.ReadLine(), TranslateResponseHeader, StringComparison.Ordinal))
                return null;

            NameTranslationResult result = new NameTranslationResult();
            List<string> translations = new List<string>(expectedCount);
            string line;

            while ((line = reader.ReadLine()) != null && line != EndMarker)
            {
                if (TryTakeRawField(line, TranslateFieldOk, out string value))
                    result.Success = value.Trim() == "1";
                else if (TryTakeRawField(line, TranslateFieldError, out value))
                    result.Error = value.Trim();
                else if (TryTakeRawField(line, TranslateFieldEngine, out value))
                    result.Engine = value.Trim();
                else if (TryTakeRawField(line, TranslateFieldWarning, out value))
                {
                    // The value is split once on the first space: "PARTIAL x y" sets Warning to
                    // "PARTIAL" and WarningLanguage to "x y".
                    string[] parts = value.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length > 0)
                        result.Warning = parts[0];

                    if (parts.Length > 1)
                        result.WarningLanguage = parts[1].Trim();
                }
                else if (TryTakeRawField(line, TranslateFieldTranslated, out value))
                    translations.Add(value);
            }

            // A truncated body or a translation count mismatch is reported as a failure.
            if (line != EndMarker)
            {
                result.Success = false;
                result.Error = TextErrorNotReady;
            }

            // If 3 are expected and 2 arrive, Success becomes false with NOT_READY, while
            // Translations still holds the 2 received.
            if (result.Success && translations.Count != expectedCount)
            {
                result.Success = false;
                result.Error = TextErrorNotReady;
            }

            result.Translations = translations.ToArray();

            return result;
        }
    }
}
