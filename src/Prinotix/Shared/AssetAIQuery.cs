/*
 * Client and server helpers for a session-specific named pipe that carries several line-based
 * commands, each ended by an END line. ANALYZE-IMAGES is answered by "RESULT n" followed by five
 * fixed lines per image. SEARCH-TEXT is answered by RESULT-TEXT, and FLORENCE-CAPTION, used for
 * captions or a warmup, by RESULT-FLORENCE. Each command has a client Query method, plus
 * server-side Read/Write methods that mirror the same line layout. The text, caption, warmup and
 * translate queries go through PipeRoundTrip, which reads the reply on a background task under a
 * timeout: timeouts become a SERVICE_BUSY result and IO failures become null. Embeddings travel as
 * Base64 of raw float bytes, and categories as ";"-joined "id,score,name" entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Prinotix.Shared
{
    /// <summary>
    /// Named pipe query interface to the standalone Asset-AI service (image analysis server).
    /// Wire format is line based text: ANALYZE-IMAGES command with paths, RESULT response.
    /// </summary>
    public static partial class AssetAIQuery
    {
        /// <summary>
        /// The session id is part of the name, so a client and a server only meet when both compute
        /// the same AssetAI.Constants.SessionId.
        /// </summary>
        public static readonly string QueryPipeName = "PrinotixAssetAI_QueryPipe_" + AssetAI.Constants.SessionId;

        public static class FlorenceModel
        {
            /// <summary>External model download item code.</summary>
            public const string DownloadCode = "florence-base";

            /// <summary>Directory name under config path.</summary>
            public const string Folder = "florence-2-base";

            public const string VisionFile = "vision_encoder_q4.onnx";
            public const string EmbedFile = "embed_tokens_int8.onnx";
            public const string EncoderFile = "encoder_model_int8.onnx";
            public const string DecoderFile = "decoder_model_merged_int8.onnx";
            public const string VocabularyFile = "vocab.json";

            /// <summary>Approximate download size (~175 MB).</summary>
            public const int ApproximateDownloadMegabytes = 175;

            /// <summary>
            /// IsInstalled requires every name in this list to exist in the model folder. Adding a
            /// file here makes it mandatory.
            /// </summary>
            public static readonly string[] RequiredFiles = new[]
            {
                VisionFile, EmbedFile, EncoderFile, DecoderFile, VocabularyFile
            };

            /// <summary>
            /// Recomputed from ConfigPath on every access rather than cached.
            /// </summary>
            public static string Directory => Path.Combine(AssetAI.Constants.ConfigPath, Folder);

            public static bool IsInstalled(string directory)
            {
                // Returns false at the first missing file. IO and access errors are also read as
                // not installed.
                try
                {
                    foreach (string file in RequiredFiles)
                    {
                        if (!File.Exists(Path.Combine(directory, file)))
                            return false;
                    }

                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }

            public static bool IsInstalled()
            {
                return IsInstalled(Directory);
            }
        }

        /// <summary>
        /// The client sends at most this many paths, and ReadRequestBody keeps at most this many.
        /// With 7 paths, only the first 5 are analysed and the extras are dropped without notice.
        /// </summary>
        public const int MaxImages = 5;

        /// <summary>Head of the Florence caption request/response. Kept separate from the CLIP daemon protocol so each model family stays evolvable on its own.</summary>
        private const string FlorenceRequestHeader = "FLORENCE-CAPTION";
        private const string FlorenceResponseHeader = "RESULT-FLORENCE";

        public const int FlorenceMaxImagesPerRequest = 8;
        /// <summary>
        /// ReadFlorenceRequestBody rejects a request as soon as the 65th IMAGE line arrives.
        /// </summary>
        public const int FlorenceServerImageLimit = 64;

        /// <summary>Warmup request: no images.</summary>
        private const string FlorenceFieldWarmup = "WARMUP";

        private const string FlorenceFieldImage = "IMAGE";
        private const string FlorenceFieldOk = "OK";
        private const string FlorenceFieldError = "ERROR";
        private const string FlorenceFieldCaption = "CAPTION";

        public const string FlorenceErrorNoModel = "NO_MODEL";
        public const string FlorenceErrorBadRequest = "BAD_REQUEST";

        public static string FlorenceCaptionRequestHeader { get => FlorenceRequestHeader; }

        private const string RequestHeader = "ANALYZE-IMAGES";
        /// <summary>
        /// Terminates every request and response in both partial files, including translate-names.
        /// </summary>
        private const string EndMarker = "END";


        public struct ColorEntry
        {
            public int L;
            public int A;
            public int B;
            public int Percent;
        }

        public struct CategoryEntry
        {
            /// <summary>Asset category name path, e.g. "Mesh/Human/Body".</summary>
            public string Name;

            /// <summary>
            /// Entries with an ID of 0 or below are skipped when writing and rejected when parsing,
            /// so they never cross the pipe.
            /// </summary>
            public long ID { get; set; }

            public int Score;
        }

        public class ExternalImageAnalysis
        {
            public string Path;

            public bool Success;

            /// <summary>CLIP image embedding; null when unavailable.</summary>
            public float[] Embedding;

            /// <summary>
            /// Defaults to an empty array so that unparsed results are never null; ParseColors also
            /// returns an empty array, never null.
            /// </summary>
            public ColorEntry[] Colors = Array.Empty<ColorEntry>();

            public CategoryEntry[] Categories = Array.Empty<CategoryEntry>();
        }

        public class FlorenceCaptionResult
        {
            public bool Success;

            public string Error;

            /// <summary>Parallel to the requested paths.</summary>
            public string[] Captions = new string[0];
        }

        /// <summary>
        /// The service counts as running when its named single-instance mutex exists (under Mono,
        /// when its query pipe accepts a connection). Any other failure reads as not running.
        /// </summary>
        public static bool IsServiceRunning()
        {
            try
            {
                // OpenExisting throws when the mutex does not exist. On success the handle is
                // disposed at once, since only its existence matters.
                using (Mutex mutex = Mutex.OpenExisting("PrinotixAssetAI_SingleInstance"))
                    return true;
            }
            catch (Exception)
            {
                // Named mutexes do not span processes under Mono: there the query pipe accepting a
                // connection tells that the service runs.
                if (Type.GetType("Mono.Runtime") == null)
                    return false;
                try
                {
                    // This probe waits 100 ms for a connection; any exception, including a
                    // timeout, reads as not running.
                    using (var pipe = new NamedPipeClientStream(".", QueryPipeName, PipeDirection.InOut))
                        pipe.Connect(100);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static bool IsInstalled()
        {
            try
            {
                // Installation is judged only by the tray executable under RootPath\bin.
                return File.Exists(Path.Combine(AssetAI.Constants.RootPath, "bin", "Prinotix.AssetAI.Tray.exe"));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends up to MaxImages local image paths to the service and returns one analysis per requested path, in the
        /// same order. Returns null when the service is not installed or not running, which the caller should treat
        /// as a transient condition ("retry later"), not as a real analysis failure.
        /// </summary>
        public static ExternalImageAnalysis[] QueryAnalyzeImages(IList<string> imagePaths, int connectTimeoutMs = 1000)
        {
            // No paths returns an empty array rather than null, so the caller does not take it as
            // "service unavailable".
            if (imagePaths == null || imagePaths.Count == 0)
                return Array.Empty<ExternalImageAnalysis>();

            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", QueryPipeName, PipeDirection.InOut))
                {
                    pipe.Connect(connectTimeoutMs);

                    // UTF-8 without a BOM matters here. A BOM would be prepended to the first
                    // line, and the server's ordinal compare against ANALYZE-IMAGES would then
                    // fail. AutoFlush pushes each line out as it is written.
                    using (StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true })
                    {
                        writer.WriteLine(RequestHeader);

                        int count = Math.Min(imagePaths.Count, MaxImages);

                        for (int i = 0; i < count; i++)
                            writer.WriteLine(imagePaths[i]);

                        writer.WriteLine(EndMarker);
                        DrainPipe(pipe);

                        StreamReader reader = new StreamReader(pipe, Encoding.UTF8);

                        // Unlike PipeRoundTrip, this read has no response timeout; it blocks until
                        // the server replies or closes the pipe.
                        return ReadResponse(reader);
                    }
                }
            }
            catch (TimeoutException)
            {
                // A connect timeout and a pipe failure both give null, the "retry later" signal.
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static string ImagesRequestHeader { get => RequestHeader; }

        private const string TextRequestHeader = "SEARCH-TEXT";
        private const string TextResponseHeader = "RESULT-TEXT";

        public static string TextSearchRequestHeader { get => TextRequestHeader; }

        /// <summary>Language choice that lets the daemon detect the language.</summary>
        public const string TextLangAuto = "auto";

        public const string TextLangAutoName = "auto-name";

        public const string TextErrorModelsMissing = "MODELS_MISSING";
        public const string TextErrorNotReady = "NOT_READY";
        public const string TextErrorTranslateFailed = "TRANSLATE_FAILED";
        public const string TextErrorEncodeFailed = "ENCODE_FAILED";
        /// <summary>
        /// Produced on the client side by the busyResult delegates when a connect or response times
        /// out; it is not read from the wire.
        /// </summary>
        public const string TextErrorServiceBusy = "SERVICE_BUSY";

        public class TextQueryResult
        {
            public bool Success;
            public string Error;

            /// <summary>Language id the daemon used, empty when unknown.</summary>
            public string UsedLanguage;

            /// <summary>Translated query text.</summary>
            public string TranslatedText;

            /// <summary>Warning token from the daemon.</summary>
            public string Warning;

            /// <summary>Language id for warnings that need one in the displayed message.</summary>
            public string WarningLanguage;

            /// <summary>CLIP text embedding of the translated query; null on failure.</summary>
            public float[] Embedding;

            /// <summary>Empty-string CLIP embedding, subtracted as a bias direction by BuildGateVector.</summary>
            public float[] BaselineEmbedding;

            /// <summary>
            /// Embedding minus BaselineEmbedding; null when either is missing or their lengths differ.
            /// </summary>
            public float[] BuildGateVector()
            {
                // Returns null for a missing or empty embedding or a length mismatch. Example:
                // [0.5, 0.2] minus [0.1, 0.3] gives [0.4, -0.1].
                if (Embedding == null || BaselineEmbedding == null || Embedding.Length == 0 || Embedding.Length != BaselineEmbedding.Length)
                    return null;

                float[] difference = new float[Embedding.Length];

                for (int i = 0; i < difference.Length; i++)
                    difference[i] = Embedding[i] - BaselineEmbedding[i];

                return difference;
            }

            public CategoryEntry[] Categories = Array.Empty<CategoryEntry>();

            /// <summary>Negative when unknown.</summary>
            public double Overlap = -1;
        }

        /// <summary>
        /// Sends one text search query to the service and returns the result.
        /// Returns null when the service is not installed or not running, which the caller should treat as a
        /// transient condition ("retry later"), not as a real query failure.
        /// </summary>
        public static TextQueryResult QueryTextSearch(string text, string lang, string uiLangHint, int connectTimeoutMs = 1000, int responseTimeoutMs = 30000, double? passthroughThreshold = null)
        {
            // Blank text returns null without contacting the service, the same value an
            // unreachable service gives.
            if (string.IsNullOrWhiteSpace(text))
                return null;

            // CR and LF become spaces, so the query stays on its single QUERY line.
            text = text.Replace('\r', ' ').Replace('\n', ' ').Trim();

            return PipeRoundTrip(
                delegate (TextWriter writer)
                {
                    writer.WriteLine(TextRequestHeader);
                    // A blank language is sent as "auto".
                    writer.WriteLine("LANG " + (string.IsNullOrWhiteSpace(lang) ? TextLangAuto : lang));
                    writer.WriteLine("HINT " + (uiLangHint ?? string.Empty));
                    // Written only when a threshold is given, in invariant culture with up to
                    // three decimals: 0.25 goes out as "0.25" and 0.12345 as "0.123". The
                    // invariant culture keeps a comma-decimal culture from breaking the server's
                    // parse.
                    if (passthroughThreshold.HasValue)
                        writer.WriteLine("PASSTHROUGH " + passthroughThreshold.Value.ToString("0.###", CultureInfo.InvariantCulture));
                    writer.WriteLine("QUERY " + text);
                    writer.WriteLine(EndMarker);
                },
                ReadTextResponse,
                delegate () { return new TextQueryResult { Success = false, Error = TextErrorServiceBusy }; },
                connectTimeoutMs,
                responseTimeoutMs);
        }

        /// <summary>Reads a text search request body sent by the client. Returns false when the terminator or the query text is missing.</summary>
        public static bool ReadTextRequestBody(TextReader reader, out string lang, out string hint, out string query)
        {
            // Parses the same body and discards the passthrough threshold.
            return ReadTextRequestBody(reader, out lang, out hint, out query, out _);
        }

        /// <summary>Reads a text search request body including the optional passthrough threshold.</summary>
        public static bool ReadTextRequestBody(TextReader reader, out string lang, out string hint, out string query, out double? passthroughThreshold)
        {
            // Without a LANG line the language stays "auto"; the other outputs stay null.
            lang = TextLangAuto;
            hint = null;
            query = null;
            passthroughThreshold = null;

            string line;

            while ((line = reader.ReadLine()) != null && line != EndMarker)
            {
                if (TryTakeField(line, "LANG", out string langValue))
                    lang = langValue;
                else if (TryTakeField(line, "HINT", out string hintValue))
                    hint = hintValue;
                else if (TryTakeField(line, "PASSTHROUGH", out string thresholdValue))
                {
                    // Only finite values in [0, 1] are kept. "1.5" or "NaN" leave the threshold
                    // null without failing the request.
                    if (double.TryParse(thresholdValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double threshold) && !double.IsNaN(threshold) && !double.IsInfinity(threshold) && threshold >= 0.0 && threshold <= 1.0)
                        passthroughThreshold = threshold;
                }
                else if (TryTakeField(line, "QUERY", out string queryValue))
                    query = queryValue;
            }

            // The client always sends a HINT line, "HINT " when it has no hint, and that empty
            // value is normalized to null here.
            if (string.IsNullOrWhiteSpace(hint))
                hint = null;

            // Only a missing END or a blank query fails the request; LANG, HINT and PASSTHROUGH
            // are optional.
            return line == EndMarker && !string.IsNullOrWhiteSpace(query);
        }

        /// <summary>Writes a text search response.</summary>
        public static void WriteTextResponse(TextWriter writer, TextQueryResult result)
        {
            writer.WriteLine(TextResponseHeader);
            writer.WriteLine(string.Format("{0} {1}", "OK", result.Success ? 1 : 0));

            if (!result.Success)
                writer.WriteLine("ERROR " + (result.Error ?? TextErrorNotReady));

            // SRCLANG and TRANSLATED are always written, even when empty, for example "SRCLANG ".
            writer.WriteLine("SRCLANG " + (result.UsedLanguage ?? string.Empty));
            writer.WriteLine("TRANSLATED " + (result.TranslatedText ?? string.Empty));

            StringBuilder categories = new StringBuilder();

            if (result.Categories != null)
            {
                foreach (CategoryEntry category in result.Categories)
                {
                    // Skips entries that ParseCategories would reject on the other side.
                    if (category.ID <= 0 || string.IsNullOrWhiteSpace(category.Name))
                        continue;

                    if (categories.Length > 0)
                        categories.Append(';');

                    // Each entry is written as id,score,name: ID 12, score 80 and name
                    // "Mesh/Human/Body" give "12,80,Mesh/Human/Body".
                    categories.Append(category.ID).Append(',').Append(category.Score).Append(',').Append(category.Name);
                }
            }

            // Always written; with no valid categories the value after the space is empty.
            writer.WriteLine(string.Format("{0} {1}", "CATEGORIES", categories));

            if (result.Overlap >= 0)
                writer.WriteLine("OVERLAP " + result.Overlap.ToString("0.###", CultureInfo.InvariantCulture));

            if (!string.IsNullOrWhiteSpace(result.Warning))
                writer.WriteLine(("WARNING " + result.Warning + " " + (result.WarningLanguage ?? string.Empty)).TrimEnd());

            // Always written; a null embedding gives an empty value, which DecodeVector turns back
            // into null.
            writer.WriteLine("EMBEDDING " + EncodeVector(result.Embedding));

            // Unlike EMBEDDING, BASELINE is written only when a baseline exists.
            if (result.BaselineEmbedding != null && result.BaselineEmbedding.Length > 0)
                writer.WriteLine("BASELINE " + EncodeVector(result.BaselineEmbedding));

            writer.WriteLine(EndMarker);
            writer.Flush();
        }

        /// <summary>
        /// Matches only "FIELD " with its trailing space, so a bare "OK" line does not match. The
        /// value is trimmed, unlike in TryTakeRawField.
        /// </summary>
        private static bool TryTakeField(string line, string field, out string value)
        {
            string prefix = field + " ";

            if (line.StartsWith(prefix, StringComparison.Ordinal))
            {
                value = line.Substring(prefix.Length).Trim();

                return true;
            }

            value = null;

            return false;
        }

        /// <summary>Reads a text search response body. Returns null when the response head did not match.</summary>
        private static TextQueryResult ReadTextResponse(TextReader reader)
        {
            if (!string.Equals(reader.ReadLine(), TextResponseHeader, StringComparison.Ordinal))
                return null;

            TextQueryResult result = new TextQueryResult();
            string line;

            while ((line = reader.ReadLine()) != null && line != EndMarker)
            {
                if (TryTakeField(line, "OK", out string value))
                    result.Success = value == "1";
                else if (TryTakeField(line, "ERROR", out value))
                    result.Error = value;
                else if (TryTakeField(line, "SRCLANG", out value))
                    result.UsedLanguage = value;
                else if (TryTakeField(line, TranslateFieldTranslated, out value))
                    result.TranslatedText = value;
                else if (TryTakeField(line, "CATEGORIES", out value))
                    result.Categories = ParseCategories(value);
                else if (TryTakeField(line, "OVERLAP", out value))
                {
                    // An unparseable value leaves Overlap at -1, meaning unknown.
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double overlap))
                        result.Overlap = overlap;
                }
                else if (TryTakeField(line, TranslateFieldWarning, out value))
                {
                    string[] parts = value.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length > 0)
                        result.Warning = parts[0];

                    if (parts.Length > 1)
                        result.WarningLanguage = parts[1].Trim();
                }
                else if (TryTakeField(line, "EMBEDDING", out value))
                    result.Embedding = DecodeVector(value);
                else if (TryTakeField(line, "BASELINE", out value))
                    result.BaselineEmbedding = DecodeVector(value);
            }

            return result;
        }

        private static string EncodeVector(float[] vector)
        {
            if (vector == null || vector.Length == 0)
                return string.Empty;

            // Four bytes per float in the machine's byte order, because BlockCopy copies raw
            // memory, so both ends must share endianness. A 512-float vector becomes 2048 bytes
            // and a Base64 string of 2732 characters.
            byte[] bytes = new byte[vector.Length * sizeof(float)];
            Buffer.BlockCopy(vector, 0, bytes, 0, bytes.Length);

            return Convert.ToBase64String(bytes);
        }

        private static float[] DecodeVector(string base64)
        {
            if (string.IsNullOrEmpty(base64))
                return null;

            byte[] bytes = Convert.FromBase64String(base64);
            // The element count is the byte count divided by four: 2048 bytes give 512 floats.
            float[] vector = new float[bytes.Length / sizeof(float)];
            Buffer.BlockCopy(bytes, 0, vector, 0, bytes.Length);

            return vector;
        }

        public static List<string> ReadRequest(TextReader reader)
        {
            // Server code that has already read the header to pick a command can call
            // ReadRequestBody directly instead.
            string header = reader.ReadLine();

            if (!string.Equals(header, RequestHeader, StringComparison.Ordinal))
                return null;

            return ReadRequestBody(reader);
        }

        public static List<string> ReadRequestBody(TextReader reader)
        {
            List<string> paths = new List<string>();
            string line;

            while ((line = reader.ReadLine()) != null && line != EndMarker)
            {
                // Blank lines are skipped and paths are trimmed. Paths beyond MaxImages are read
                // but not kept, so the reader still ends up past END.
                if (!string.IsNullOrWhiteSpace(line) && paths.Count < MaxImages)
                    paths.Add(line.Trim());
            }

            return paths;
        }

        /// <summary>
        /// Sends Florence image paths to the standalone service's caption pipe and returns one result with captions
        /// parallel to the requested paths.
        /// </summary>
        public static FlorenceCaptionResult QueryFlorenceCaptions(IReadOnlyList<string> imagePaths, int connectTimeoutMs = 1000, int responseTimeoutMs = 600000)
        {
            if (imagePaths == null || imagePaths.Count == 0)
                return null;

            // Captured so that ReadFlorenceResponse can require exactly one caption per path sent.
            int count = imagePaths.Count;

            return PipeRoundTrip(
                delegate (TextWriter writer)
                {
                    WriteFlorenceRequest(writer, imagePaths);
                },
                delegate (TextReader reader)
                {
                    return ReadFlorenceResponse(reader, count);
                },
                delegate () { return new FlorenceCaptionResult { Success = false, Error = TextErrorServiceBusy }; },
                connectTimeoutMs,
                responseTimeoutMs);
        }

        /// <summary>Asks the daemon to run a warmup. Returns true when the daemon reports OK 1, false when the caption model is absent, the service is busy or unreachable.</summary>
        public static bool QueryFlorenceWarmup(int connectTimeoutMs = 1000, int responseTimeoutMs = 120000)
        {
            // The reply is parsed with an expected count of 0, so any CAPTION line in a warmup
            // reply turns it into a failure.
            FlorenceCaptionResult result = PipeRoundTrip(
                WriteFlorenceWarmupRequest,
                delegate (TextReader reader)
                {
                    return ReadFlorenceResponse(reader, 0);
                },
                delegate () { return new FlorenceCaptionResult { Success = false, Error = TextErrorServiceBusy }; },
                connectTimeoutMs,
                responseTimeoutMs);

            // A null result (pipe IOException or a header mismatch) and a busy result both give
            // false.
            return result != null && result.Success;
        }

        public static void WriteFlorenceWarmupRequest(TextWriter writer)
        {
            writer.WriteLine(FlorenceRequestHeader);
            // A warmup request is just the bare WARMUP line, with no IMAGE lines.
            writer.WriteLine(FlorenceFieldWarmup);
            writer.WriteLine(EndMarker);
            writer.Flush();
        }

        public static void WriteFlorenceRequest(TextWriter writer, IReadOnlyList<string> imagePaths)
        {
            writer.WriteLine(FlorenceRequestHeader);

            foreach (string path in imagePaths)
            {
                writer.WriteLine(FlorenceFieldImage + " " + CleanLine(path));
            }

            writer.WriteLine(EndMarker);
            writer.Flush();
        }

        /// <summary>Reads a Florence request body whose lines are "IMAGE &lt;path&gt;" or "WARMUP". Returns false if the terminator was missing, too many images were sent, or neither an image nor a warmup field was present. <paramref name="imagePaths"/> is an empty list, never null, when the request is warmup-only.</summary>
        public static bool ReadFlorenceRequestBody(TextReader reader, out List<string> imagePaths, out bool warmup)
        {
            imagePaths = new List<string>();
            warmup = false;
            string line;

            while ((line = reader.ReadLine()) != null && line != EndMarker)
            {
                // Paths are kept untrimmed. A bare "IMAGE" line matches with an empty path, is
                // rejected by the length test, and then fails the WARMUP compare, so it is
                // ignored.
                if (TryTakeRawField(line, FlorenceFieldImage, out string path) && path.Length > 0)
                    imagePaths.Add(path);
                else if (string.Equals(line, FlorenceFieldWarmup, StringComparison.Ordinal))
                    warmup = true;

                // Rejects the request as soon as the 65th image is added.
                if (imagePaths.Count > FlorenceServerImageLimit)
                    return false;
            }

            // Both images and the warmup flag can be set in one request; the caller decides what
            // to do with that.
            return line == EndMarker && (imagePaths.Count > 0 || warmup);
        }

        /// <summary>Overload for callers that do not serve warmup: false for warmup requests.</summary>
        public static bool ReadFlorenceRequestBody(TextReader reader, out List<string> imagePaths)
        {
            // A warmup flag makes this overload return false even when image paths are present.
            return ReadFlorenceRequestBody(reader, out imagePaths, out bool warmup) && !warmup;
        }

        /// <summary>Writes a Florence caption response: OK 1 with one CAPTION line per caption, or OK 0 with an ERROR line, then END.</summary>
        public static void WriteFlorenceResponse(TextWriter writer, FlorenceCaptionResult result)
        {
            writer.WriteLine(FlorenceResponseHeader);
            // Same layout as the translate response: OK 1/0, ERROR only on failure, and payload
            // lines only on success.
            writer.WriteLine(string.Format("{0} {1}", FlorenceFieldOk, result.Success ? 1 : 0));

            if (!result.Success)
                writer.WriteLine(FlorenceFieldError + " " + (result.Error ?? TextErrorNotReady));

            if (result.Success && result.Captions != null)
            {
                foreach (string caption in result.Captions)
                {
                    writer.WriteLine(FlorenceFieldCaption + " " + CleanLine(caption));
                }
            }

            writer.WriteLine(EndMarker);
            writer.Flush();
        }

        /// <summary>
        /// Reads a Florence caption response body. Returns null when the response head did not match; a truncated
        /// body or a caption count mismatch maps to NOT_READY.
        /// </summary>
        public static FlorenceCaptionResult ReadFlorenceResponse(TextReader reader, int expectedCount)
        {
            if (!string.Equals(reader.ReadLine(), FlorenceResponseHeader, StringComparison.Ordinal))
                return null;

            FlorenceCaptionResult result = new FlorenceCaptionResult();
            // Pre-sized to the expected count; ReadFlorenceResponse checks the actual count
            // against it below.
            List<string> captions = new List<string>(expectedCount);
            string line;

            while ((line = reader.ReadLine()) != null && line != EndMarker)
            {
                if (TryTakeRawField(line, FlorenceFieldOk, out string value))
                    result.Success = value.Trim() == "1";
                else if (TryTakeRawField(line, FlorenceFieldError, out value))
                    result.Error = value.Trim();
                else if (TryTakeRawField(line, FlorenceFieldCaption, out value))
                    captions.Add(value);
            }

            // A stream that closes before END overrides even an "OK 1".
            if (line != EndMarker)
            {
                result.Success = false;
                result.Error = TextErrorNotReady;
            }

            // If 2 paths were sent but 1 caption came back, Success becomes false and NOT_READY is
            // set, while Captions keeps the 1 received.
            if (result.Success && captions.Count != expectedCount)
            {
                result.Success = false;
                result.Error = TextErrorNotReady;
            }

            result.Captions = captions.ToArray();

            return result;
        }

        /// <summary>Joins the leaf names of the highest scoring categories, or returns null when there are none.</summary>
        public static string BuildTopCategoriesText(IEnumerable<CategoryEntry> categories, int count = 2)
        {
            if (categories == null)
                return null;

            // Categories are sorted by score, highest first, and mapped to leaf names. Blank names
            // are dropped, then duplicates (case-sensitive), then the first count are taken.
            // Scores 90 "A/Body", 80 "B/Body" and 70 "C/Hair" give "Body, Hair". Ties keep their
            // input order.
            List<string> names = categories
                .OrderByDescending(category => category.Score)
                .Select(category => LeafCategoryName(category.Name))
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct()
                .Take(count)
                .ToList();

            // Returns null when no category yields a usable name, or when count is 0 or less.
            if (names.Count <= 0)
                return null;

            return string.Join(", ", names);
        }

        /// <summary>Last segment of a category path separated by '/', '\' or '&gt;'.</summary>
        public static string LeafCategoryName(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
                return null;

            // "Mesh>Human>Body" gives "Body", and "a/b/" gives "b" because empty segments are
            // dropped.
            string[] parts = fullPath.Split(new[] { '/', '\\', '>' }, StringSplitOptions.RemoveEmptyEntries);

            // Reached only when the text is all separators: "//" is returned as "//".
            if (parts.Length == 0)
                return fullPath.Trim();

            return parts[parts.Length - 1].Trim();
        }

        public static void WriteResponse(TextWriter writer, IList<ExternalImageAnalysis> results)
        {
            // The count goes in the header because ReadResponse uses it to know how many five-line
            // blocks follow.
            writer.WriteLine(string.Format("RESULT {0}", results.Count));

            foreach (ExternalImageAnalysis result in results)
            {
                // Each result is written as exactly PATH, OK, COLORS, CATEGORIES and EMBEDDING in
                // this order, and ReadResponse stops at the first line out of place.
                writer.WriteLine("PATH " + result.Path);
                writer.WriteLine(string.Format("OK {0}", result.Success ? 1 : 0));

                StringBuilder colors = new StringBuilder();

                if (result.Colors != null)
                {
                    foreach (ColorEntry color in result.Colors)
                    {
                        if (colors.Length > 0)
                            colors.Append(';');

                        // Each entry has four comma-separated integers, for example
                        // "50,10,-20,35"; entries are joined with ';'.
                        colors.Append(color.L).Append(',').Append(color.A).Append(',').Append(color.B).Append(',').Append(color.Percent);
                    }
                }

                writer.WriteLine(string.Format("COLORS {0}", colors));

                StringBuilder categories = new StringBuilder();

                if (result.Categories != null)
                {
                    foreach (CategoryEntry category in result.Categories)
                    {
                        if (category.ID <= 0 || string.IsNullOrWhiteSpace(category.Name))
                            continue;

                        if (categories.Length > 0)
                            categories.Append(';');

                        categories.Append(category.ID).Append(',').Append(category.Score).Append(',').Append(category.Name);
                    }
                }

                writer.WriteLine(string.Format("CATEGORIES {0}", categories));

                string embedding = string.Empty;

                // Uses the same raw-float Base64 layout as EncodeVector.
                if (result.Embedding != null && result.Embedding.Length > 0)
                {
                    byte[] bytes = new byte[result.Embedding.Length * sizeof(float)];
                    Buffer.BlockCopy(result.Embedding, 0, bytes, 0, bytes.Length);
                    embedding = Convert.ToBase64String(bytes);
                }

                writer.WriteLine("EMBEDDING " + embedding);
            }

            writer.WriteLine(EndMarker);
            writer.Flush();
        }

        private static ExternalImageAnalysis[] ReadResponse(TextReader reader)
        {
            string header = reader.ReadLine();

            if (header == null || !header.StartsWith("RESULT ", StringComparison.Ordinal))
                return null;

            int count;

            // A non-numeric or negative count rejects the whole response with null.
            if (!int.TryParse(header.Substring("RESULT ".Length), out count) || count < 0)
                return null;

            List<ExternalImageAnalysis> results = new List<ExternalImageAnalysis>(count);

            for (int i = 0; i < count; i++)
            {
                ExternalImageAnalysis analysis = new ExternalImageAnalysis();

                string line = reader.ReadLine();

                // Any out-of-place line ends parsing. The half-read block is dropped and only the
                // completed results are returned: with a count of 3, if the second block lacks
                // COLORS, one result comes back.
                if (line == null || !line.StartsWith("PATH ", StringComparison.Ordinal))
                    break;

                analysis.Path = line.Substring("PATH ".Length);

                line = reader.ReadLine();

                if (line == null || !line.StartsWith("OK ", StringComparison.Ordinal))
                    break;

                analysis.Success = line.Substring("OK ".Length).Trim() == "1";

                line = reader.ReadLine();

                if (line == null || !line.StartsWith("COLORS ", StringComparison.Ordinal))
                    break;

                analysis.Colors = ParseColors(line.Substring("COLORS ".Length));

                line = reader.ReadLine();

                if (line == null || !line.StartsWith("CATEGORIES ", StringComparison.Ordinal))
                    break;

                analysis.Categories = ParseCategories(line.Substring("CATEGORIES ".Length));

                line = reader.ReadLine();

                if (line == null || !line.StartsWith("EMBEDDING ", StringComparison.Ordinal))
                    break;

                string encodedEmbedding = line.Substring("EMBEDDING ".Length).Trim();

                if (encodedEmbedding.Length > 0)
                {
                    try
                    {
                        byte[] bytes = Convert.FromBase64String(encodedEmbedding);
                        float[] embedding = new float[bytes.Length / sizeof(float)];
                        // Copies only whole floats, so trailing bytes are ignored: 10 bytes give 2
                        // floats taken from the first 8.
                        Buffer.BlockCopy(bytes, 0, embedding, 0, embedding.Length * sizeof(float));
                        analysis.Embedding = embedding;
                    }
                    catch (FormatException)
                    {
                        // Bad Base64 costs only the embedding; the analysis is still added.
                        analysis.Embedding = null;
                    }
                }

                results.Add(analysis);
            }

            try
            {
                // Consumes the END line after the last block. An IOException here is ignored
                // because the results are already complete.
                reader.ReadLine();
            }
            catch (IOException)
            {
            }

            return results.ToArray();
        }

        private static CategoryEntry[] ParseCategories(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return Array.Empty<CategoryEntry>();

            string[] entries = data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<CategoryEntry> result = new List<CategoryEntry>(entries.Length);

            foreach (string entry in entries)
            {
                // "<id>,<score>,<name>". The name is the tail and may itself contain commas.
                int firstComma = entry.IndexOf(',');
                // In "12,80,Mesh/Human/Body" the first comma is at index 2 and the second at 5.
                // Everything after index 5 is the name, so "3,5,A,B" yields the name "A,B".
                int secondComma = firstComma >= 0 ? entry.IndexOf(',', firstComma + 1) : -1;

                // firstComma of 0 rejects an empty id, as in ",5,x"; a missing second comma
                // rejects entries with no name part.
                if (firstComma <= 0 || secondComma < 0)
                    continue;

                long categoryID;
                int categoryScore;

                // IDs of 0 or below are dropped, matching the writers' filter.
                if (!long.TryParse(entry.Substring(0, firstComma), out categoryID) || categoryID <= 0)
                    continue;

                if (!int.TryParse(entry.Substring(firstComma + 1, secondComma - firstComma - 1), out categoryScore))
                    continue;

                string categoryName = entry.Substring(secondComma + 1).Trim();

                // Entries with a blank name are dropped, even when the id and score parse.
                if (categoryName.Length == 0)
                    continue;

                result.Add(new CategoryEntry { ID = categoryID, Name = categoryName, Score = categoryScore });
            }

            return result.ToArray();
        }

        private static ColorEntry[] ParseColors(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return Array.Empty<ColorEntry>();

            string[] entries = data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<ColorEntry> colors = new List<ColorEntry>(entries.Length);

            foreach (string entry in entries)
            {
                // An entry must have exactly four integer parts: "1,2,3" and "1,2,3,4,5" are both
                // dropped.
                string[] parts = entry.Split(',');

                int l, a, b, percent;

                if (parts.Length == 4 && int.TryParse(parts[0], out l) && int.TryParse(parts[1], out a) && int.TryParse(parts[2], out b) && int.TryParse(parts[3], out percent))
                    colors.Add(new ColorEntry { L = l, A = a, B = b, Percent = percent });
            }

            return colors.ToArray();
        }

        /// <summary>
        /// Writes one request, then reads the response under a timeout. <paramref name="busyResult"/> is what the
        /// caller sees when the connection or the response timed out; null when the pipe failed.
        /// </summary>
        private static T PipeRoundTrip<T>(Action<TextWriter> writeRequest, Func<TextReader, T> readResponse, Func<T> busyResult, int connectTimeoutMs, int responseTimeoutMs) where T : class
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", QueryPipeName, PipeDirection.InOut))
                {
                    // If no server accepts within connectTimeoutMs, Connect throws
                    // TimeoutException, which maps to busyResult.
                    pipe.Connect(connectTimeoutMs);

                    using (StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true })
                    {
                        writeRequest(writer);
                        DrainPipe(pipe);

                        StreamReader reader = new StreamReader(pipe, Encoding.UTF8);
                        // LongRunning gives the blocking reads a dedicated thread. If Wait times
                        // out, the busy result is returned and the using blocks dispose the pipe
                        // under the still-running reader.
                        Task<T> response = Task.Factory.StartNew(delegate () { return readResponse(reader); }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                        if (!response.Wait(responseTimeoutMs))
                            return busyResult();

                        // If readResponse throws inside the task, Result rethrows it wrapped in an
                        // AggregateException. That maps to busyResult, even when the inner
                        // exception is an IOException.
                        return response.Result;
                    }
                }
            }
            catch (TimeoutException)
            {
                return busyResult();
            }
            catch (IOException)
            {
                // Only IOExceptions raised outside the task, such as a broken pipe while writing,
                // reach this handler and give null.
                return null;
            }
            catch (AggregateException)
            {
                return busyResult();
            }
        }

        /// <summary>Strips CR/LF so a field value can never forge an extra protocol line.</summary>
        private static string CleanLine(string text)
        {
            // Null becomes an empty string, and "a\r\nb" becomes "a  b" with two spaces.
            return (text ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>Reads a "FIELD " prefixed line keeping its exact payload (paths are not trimmed). A line of just "FIELD" yields an empty value.</summary>
        private static bool TryTakeRawField(string line, string field, out string value)
        {
            // Unlike TryTakeField, the payload is kept as-is: "PHRASE  hi " yields " hi ".
            string prefix = field + " ";

            if (line.StartsWith(prefix, StringComparison.Ordinal))
            {
                value = line.Substring(prefix.Length);

                return true;
            }

            if (string.Equals(line, field, StringComparison.Ordinal))
            {
                value = string.Empty;

                return true;
            }

            value = null;

            return false;
        }
    }
}
