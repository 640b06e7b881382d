using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Prinotix.Proxy;
using Prinotix.Shared;
using static Prinotix.Shared.AssetAI;
using static Prinotix.Shared.AssetAI.TranslateModels;

namespace Prinotix.AssetAI.TextSearch
{
    /// <summary>
    /// Text search and name translation. A query's language is taken from a typed prefix
    /// ("de: Stuhl"), from the requested language or from the UI language hint; the query is
    /// translated into English with the installed models (an Opus-MT pair, else the multi-language
    /// model), with the glossary and carrier-phrase rules around it, and the CLIP text encoder
    /// turns the English text into the embedding that is compared with image embeddings.
    /// Models load on first use; every native ONNX Runtime call runs under OrtInteropLock.
    /// </summary>
    internal sealed class TextQueryPipeline
    {
        /// <summary>Serialises native ONNX Runtime use: sessions, runs and the classifier's device changes.</summary>
        public static readonly object OrtInteropLock = new object();

        /// <summary>
        /// Lazy gives one thread-safe instance, created on first access of Instance.
        /// </summary>
        private static readonly Lazy<TextQueryPipeline> LazyInstance = new Lazy<TextQueryPipeline>(() => new TextQueryPipeline());

        public static TextQueryPipeline Instance => LazyInstance.Value;

        private const string English = TextProtocol.LanguageEnglish;
        private const string TextEncoderFile = "clip_text_l14.onnx";
        private const string VocabularyFile = "bpe_simple_vocab_16e6.txt.gz";

        private static readonly object PinLock = new object();
        private static bool _ortPinned;

        private readonly object _gate = new object();
        private readonly Dictionary<string, MarianTranslator> _opus = new Dictionary<string, MarianTranslator>(StringComparer.OrdinalIgnoreCase);
        private InferenceSession _textEncoder;
        private ClipTokenizer _clipTokenizer;
        private float[] _baseline;
        private string _multiDirectory;
        private Small100Translator _small100;
        private NllbTranslator _nllb;

        private static string TextEncoderDirectory => Path.Combine(Constants.ConfigPath, "ViT-L_14", "text_encoder");

        private static string TranslateRoot => Path.Combine(Constants.ConfigPath, "translate");

        /// <summary>True when the CLIP text encoder and its vocabulary are installed.</summary>
        public bool ModelsPresent =>
            File.Exists(Path.Combine(TextEncoderDirectory, TextEncoderFile)) && File.Exists(Path.Combine(TextEncoderDirectory, VocabularyFile));

        /// <summary>
        /// Loads the native ONNX Runtime once and keeps it loaded for the process, so the GPU
        /// queries and sessions that follow all use that one runtime. False when it cannot load.
        /// </summary>
        public static bool PinNativeOrt()
        {
            lock (PinLock)
            {
                // A failed load is not remembered, so a later call tries again.
                if (!_ortPinned)
                {
                    try
                    {
                        OrtEnv.Instance();
                        _ortPinned = true;
                    }
                    catch (Exception ex) when (ex is DllNotFoundException || ex is TypeInitializationException || ex is EntryPointNotFoundException || ex is OnnxRuntimeException)
                    {
                        Logging.Instance.Warn("[TextQuery] ONNX Runtime cannot be loaded: " + ex.Message);
                    }
                }
                return _ortPinned;
            }
        }

        /// <summary>Loads the text encoder in the background so the first query does not wait for it.</summary>
        public Task WarmUpAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    // Computing the baseline also loads the encoder session and tokenizer.
                    // Failures are only logged, so the task never faults.
                    if (ModelsPresent)
                        GetBaselineEmbedding();
                }
                catch (Exception ex)
                {
                    Logging.Instance.Warn("[TextQuery] warm-up failed: " + ex.Message);
                }
            });
        }

        public string Process(string query, string language, string hint, out string translatedText, out string usedLanguage, out float[] embedding)
        {
            return Process(query, language, hint, out translatedText, out usedLanguage, out embedding, out _, out _, null);
        }

        /// <summary>
        /// Returns null on success, else the error token of the text protocol. missingLanguage names
        /// a language that no installed model translates (the query is then used as typed); overlap
        /// is the share of source words left untranslated, or -1 when it cannot be measured.
        /// </summary>
        public string Process(string query, string language, string hint,
                              out string translatedText, out string usedLanguage, out float[] embedding,
                              out string missingLanguage, out double overlap, double? overlapThreshold)
        {
            translatedText = null;
            usedLanguage = string.Empty;
            embedding = null;
            missingLanguage = null;
            overlap = -1;

            if (!ModelsPresent)
                return AssetAIQuery.TextErrorModelsMissing;

            string text = CarrierPhrase.TrimWrappingQuotes(query);
            LanguageInfo[] installed = DiscoverInstalled(TranslateRoot);
            // The prefix is removed from text here, so the stripped query is what gets translated.
            string flores = ResolveLanguage(ref text, language, hint, installed);
            usedLanguage = flores;

            try
            {
                // English queries skip translation entirely; missingLanguage stays null and
                // overlap stays -1.
                translatedText = flores == English
                    ? text
                    : TranslateToEnglish(text, flores, installed, overlapThreshold ?? CarrierPhrase.DefaultPassthroughThreshold, out missingLanguage, out overlap);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "[TextQuery] translation failed");
                return AssetAIQuery.TextErrorTranslateFailed;
            }

            try
            {
                embedding = Encode(translatedText);
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "[TextQuery] text encoding failed");
                return AssetAIQuery.TextErrorEncodeFailed;
            }
            return null;
        }

        /// <summary>CLIP embedding of the empty text: the bias direction that clients subtract.</summary>
        public float[] GetBaselineEmbedding()
        {
            lock (_gate)
            {
                // The cached array is handed to every caller as-is; changing its contents changes
                // the baseline for all. Encode locks _gate again, which is allowed because Monitor
                // locks are re-entrant.
                if (_baseline == null)
                    _baseline = Encode(string.Empty);
                return _baseline;
            }
        }

        /// <summary>
        /// Translates names from one FLORES language into another, one translation per name in
        /// order. English is the pivot when no model joins the two languages directly.
        /// </summary>
        public AssetAIQuery.NameTranslationResult TranslateNames(IReadOnlyList<string> names, string sourceLanguage, string targetLanguage)
        {
            var result = new AssetAIQuery.NameTranslationResult();
            if (names == null || string.IsNullOrWhiteSpace(sourceLanguage) || string.IsNullOrWhiteSpace(targetLanguage))
            {
                result.Error = AssetAIQuery.TranslateErrorBadRequest;
                return result;
            }
            // Languages equal apart from case return the names untouched with no engine and no
            // warning.
            if (string.Equals(sourceLanguage, targetLanguage, StringComparison.OrdinalIgnoreCase))
            {
                result.Success = true;
                result.Translations = names.ToArray();
                return result;
            }

            var engines = new HashSet<string>();
            Func<string, string> toEnglish = sourceLanguage == English ? (s => s) : FindTranslator(sourceLanguage, English, engines);
            Func<string, string> fromEnglish = targetLanguage == English ? (s => s) : FindTranslator(English, targetLanguage, engines);
            // A direct model is looked for only when neither side is English; otherwise the pivot
            // on that side is the identity.
            Func<string, string> direct = sourceLanguage != English && targetLanguage != English ? FindMultiTranslator(sourceLanguage, targetLanguage, engines) : null;
            if (direct == null && (toEnglish == null || fromEnglish == null))
            {
                result.Error = AssetAIQuery.TranslateErrorNoModel;
                result.WarningLanguage = toEnglish == null ? sourceLanguage : targetLanguage;
                return result;
            }

            var translations = new string[names.Count];
            int failed = 0;
            for (int i = 0; i < names.Count; i++)
            {
                try
                {
                    // Each name runs under _gate, so name translation is serialised with queries
                    // and model loading.
                    lock (_gate)
                        translations[i] = direct != null ? direct(names[i]) : fromEnglish(toEnglish(names[i]));
                }
                catch (Exception ex)
                {
                    Logging.Instance.Warn("[TranslateNames] cannot translate '" + names[i] + "': " + ex.Message);
                    // A failed name becomes an empty string at its index, so the result stays
                    // aligned with the input; the call still counts as success, with a partial
                    // warning.
                    translations[i] = string.Empty;
                    failed++;
                }
            }

            result.Success = true;
            result.Translations = translations;
            result.Engine = engines.Count == 1 ? engines.First() : engines.Count > 1 ? AssetAIQuery.TranslateEngineMixed : AssetAIQuery.TranslateEngineNone;
            if (failed > 0)
                result.Warning = AssetAIQuery.TranslateWarningPartial;
            else if (direct == null && sourceLanguage != English && targetLanguage != English)
                result.Warning = AssetAIQuery.TranslateWarningApproximate;
            return result;
        }

        /// <summary>
        /// The typed prefix wins, then a requested language, then (for "auto") English for plain
        /// ASCII text and otherwise the UI language hint.
        /// </summary>
        private static string ResolveLanguage(ref string text, string language, string hint, LanguageInfo[] installed)
        {
            // A typed prefix overrides both the requested language and the hint.
            if (LanguagePrefix.TryExtract(text, installed, out string prefixed, out string stripped))
            {
                text = stripped;
                return prefixed;
            }

            bool auto = string.IsNullOrWhiteSpace(language)
                        || language.Equals(AssetAIQuery.TextLangAuto, StringComparison.OrdinalIgnoreCase)
                        || language.Equals(AssetAIQuery.TextLangAutoName, StringComparison.OrdinalIgnoreCase);
            if (!auto)
                return ToFlores(language) ?? language;

            // Pure ASCII is taken as English in auto mode; this includes the empty query. Accented
            // or non-Latin text falls to the hint.
            if (text.All(c => c < 128))
                return English;
            return ToFlores(hint) ?? English;
        }

        /// <summary>A FLORES code, short code or culture name as a FLORES code; null when unknown.</summary>
        private static string ToFlores(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
                return null;
            // Short English tags up to five characters map to English, e.g. "en", "en-US",
            // "en_GB".
            if (language.Equals(English, StringComparison.OrdinalIgnoreCase) || language.StartsWith("en", StringComparison.OrdinalIgnoreCase) && language.Length <= 5)
                return English;
            LanguageInfo info = ByFlores(language)
                                ?? ByShortCode(language)
                                ?? Array.Find(All, l => string.Equals(l.Culture, language, StringComparison.OrdinalIgnoreCase))
                                ?? ByShortCode(language.Split('-', '_')[0]);
            return info?.Flores;
        }

        private string TranslateToEnglish(string text, string flores, LanguageInfo[] installed, double threshold, out string missingLanguage, out double overlap)
        {
            missingLanguage = null;
            // Glossary terms are cut out before translation and put back afterwards. source is the
            // text after stripping, so overlap is measured without them.
            List<Glossary.Term> terms = Glossary.ExtractAndStrip(ref text, flores);
            string source = text;

            Func<string, string> translate = FindTranslator(flores, English, new HashSet<string>());
            if (translate == null)
            {
                // No model for this language: the query goes on as typed and the client is told.
                missingLanguage = flores;
                overlap = -1;
                // Without a model, overlap stays -1 because nothing was translated to compare.
                return Glossary.EnsureTermsPresent(source, terms);
            }

            string result;
            lock (_gate)
            {
                // An empty text after glossary stripping skips the model call.
                result = string.IsNullOrWhiteSpace(text) ? string.Empty : translate(text);
                bool retry = CarrierPhrase.ShouldUsePreventively(flores, text)
                             || CarrierPhrase.ShouldTry(flores, text) && (CarrierPhrase.LooksDegenerate(text, result) || CarrierPhrase.LooksUntranslated(text, result, threshold));
                // The carrier-phrase retry is used preventively for some inputs, or when the first
                // result looks degenerate or untranslated. Its result replaces the first only when
                // it is non-empty and not degenerate itself.
                if (retry && CarrierPhrase.TryApply(flores, text, out string carried))
                {
                    string carriedResult = translate(carried);
                    if (!string.IsNullOrWhiteSpace(carriedResult) && !CarrierPhrase.LooksDegenerate(carried, carriedResult))
                        result = carriedResult;
                }
            }

            result = CarrierPhrase.TrimWrappingQuotes(result);
            result = CarrierPhrase.EnsureColorConcept(flores, source, result);
            overlap = CarrierPhrase.ContentOverlap(source, result);
            return Glossary.EnsureTermsPresent(result, terms);
        }

        /// <summary>
        /// The translator between two languages, one of them English: the Opus-MT pair when it is
        /// installed, else the multi-language model when it knows the other language; null when neither.
        /// </summary>
        private Func<string, string> FindTranslator(string source, string target, HashSet<string> engines)
        {
            bool toEnglish = target == English;
            // Opus-MT pairs are listed by direction: into English from one list, out of English
            // from the other.
            LanguageInfo pair = FindByFlores(toEnglish ? DiscoverInstalled(TranslateRoot) : DiscoverInstalledEnglishTo(TranslateRoot), toEnglish ? source : target);
            if (pair != null)
            {
                MarianTranslator opus;
                lock (_gate)
                {
                    // Opus models are cached per folder for the life of the pipeline. They are
                    // built under OrtInteropLock because creating a session is a native call. Lock
                    // order everywhere here is _gate, then OrtInteropLock; taking them the other
                    // way round could deadlock.
                    if (!_opus.TryGetValue(pair.Folder, out opus))
                    {
                        lock (OrtInteropLock)
                            opus = new MarianTranslator(Path.Combine(TranslateRoot, pair.Folder));
                        _opus[pair.Folder] = opus;
                    }
                }
                engines.Add(AssetAIQuery.TranslateEngineOpus);
                return text => { lock (OrtInteropLock) return opus.Translate(text); };
            }
            return FindMultiTranslator(source, target, engines);
        }

        private Func<string, string> FindMultiTranslator(string source, string target, HashSet<string> engines)
        {
            lock (_gate)
            {
                string directory = FindInstalledMultiModelDir(TranslateRoot);
                if (directory == null)
                    return null;
                // The loaded multi-language model is replaced only when the installed model folder
                // changes; the old one is disposed first.
                if (!string.Equals(directory, _multiDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    lock (OrtInteropLock)
                    {
                        _small100?.Dispose();
                        _nllb?.Dispose();
                        _small100 = null;
                        _nllb = null;
                        // A folder named MultiModelFolder loads Small100; any other installed
                        // multi-model folder loads the NLLB model.
                        if (Path.GetFileName(directory).Equals(MultiModelFolder, StringComparison.OrdinalIgnoreCase))
                            _small100 = new Small100Translator(directory);
                        else
                            _nllb = new NllbTranslator(directory);
                    }
                    _multiDirectory = directory;
                }
            }

            // The model is copied to a local so the returned closure keeps the instance that was
            // current at lookup.
            Small100Translator small100 = _small100;
            if (small100 != null && small100.KnowsLanguage(source) && small100.KnowsLanguage(target))
            {
                engines.Add(AssetAIQuery.TranslateEngineSmall100);
                return text => { lock (OrtInteropLock) return small100.Translate(text, source, target); };
            }
            // The legacy multi-language model translates into English only.
            NllbTranslator nllb = _nllb;
            if (nllb != null && target == English && nllb.KnowsLanguage(source))
            {
                engines.Add(AssetAIQuery.TranslateEngineSmall100);
                return text => { lock (OrtInteropLock) return nllb.Translate(text, source); };
            }
            return null;
        }

        /// <summary>The L2-normalised CLIP embedding of the text.</summary>
        private float[] Encode(string text)
        {
            lock (_gate)
            {
                if (_textEncoder == null)
                {
                    lock (OrtInteropLock)
                        _textEncoder = OrtSessionFactory.CreatePlainSession(Path.Combine(TextEncoderDirectory, TextEncoderFile));
                    _clipTokenizer = new ClipTokenizer(Path.Combine(TextEncoderDirectory, VocabularyFile));
                }

                string inputName = _textEncoder.InputMetadata.Keys.First();
                NodeMetadata input = _textEncoder.InputMetadata[inputName];
                // The context length comes from the model's second input dimension; a dynamic or
                // missing one falls back to CLIP's 77.
                int contextLength = input.Dimensions.Length > 1 && input.Dimensions[1] > 0 ? input.Dimensions[1] : 77;
                int[] ids = _clipTokenizer.Encode(text, contextLength);
                int[] shape = { 1, ids.Length };
                // The ids go in as int32 or int64, whichever the model's input declares.
                NamedOnnxValue value = input.ElementType == typeof(int)
                    ? NamedOnnxValue.CreateFromTensor(inputName, new DenseTensor<int>(ids, shape))
                    : NamedOnnxValue.CreateFromTensor(inputName, new DenseTensor<long>(ids.Select(i => (long)i).ToArray(), shape));

                float[] vector;
                lock (OrtInteropLock)
                using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> outputs = _textEncoder.Run(new[] { value }))
                {
                    Tensor<float> output = outputs[0].AsTensor<float>();
                    int width = output.Dimensions[output.Rank - 1];
                    // A per-token output is read at the end-of-text token (the highest id).
                    int row = output.Rank == 3 ? Array.IndexOf(ids, ids.Max()) : 0;
                    vector = new float[width];
                    for (int i = 0; i < width; i++)
                        vector[i] = output.Rank == 3 ? output[0, row, i] : output[0, i];
                }

                double norm = Math.Sqrt(vector.Sum(v => (double)v * v));
                // A zero vector is returned unchanged instead of dividing by zero. Example: [3, 4]
                // has norm 5 and becomes [0.6, 0.8].
                if (norm > 0)
                {
                    for (int i = 0; i < vector.Length; i++)
                        vector[i] = (float)(vector[i] / norm);
                }
                return vector;
            }
        }

        /// <summary>
        /// CLIP's byte-level BPE: lower-cased words are split by the CLIP pattern, their UTF-8 bytes
        /// mapped to printable characters, merged by rank from the gzipped merge list, and wrapped in
        /// start and end tokens, padded with zeros to the context length.
        /// </summary>
        private sealed class ClipTokenizer
        {
            /// <summary>
            /// 49152 minus 256 byte symbols minus 2 specials gives 48894 merges. With 512 byte
            /// symbols (plain and end-of-word) and the 2 specials, the full vocabulary has 49408
            /// ids, with the end token at 49407.
            /// </summary>
            private const int MergeCount = 49152 - 256 - 2;
            private static readonly Regex WordPattern = new Regex(@"<\|startoftext\|>|<\|endoftext\|>|'s|'t|'re|'ve|'m|'ll|'d|\p{L}+|\p{N}|[^\s\p{L}\p{N}]+", RegexOptions.IgnoreCase);

            private readonly Dictionary<string, int> _encoder = new Dictionary<string, int>(StringComparer.Ordinal);
            private readonly Dictionary<string, int> _ranks = new Dictionary<string, int>(StringComparer.Ordinal);
            private readonly char[] _byteChars = new char[256];
            private readonly int _start;
            private readonly int _end;

            public ClipTokenizer(string vocabularyPath)
            {
                // Printable bytes stand for themselves; the others move above 255.
                var printable = new List<int>();
                // 94 + 12 + 82 = 188 bytes map to themselves; the remaining 68 become characters
                // 256 to 323, in byte order.
                for (int b = '!'; b <= '~'; b++) printable.Add(b);
                for (int b = 0xA1; b <= 0xAC; b++) printable.Add(b);
                for (int b = 0xAE; b <= 0xFF; b++) printable.Add(b);
                var order = new List<int>(printable);
                var chars = new List<char>(printable.Select(b => (char)b));
                int shift = 0;
                for (int b = 0; b < 256; b++)
                {
                    if (printable.Contains(b))
                        continue;
                    order.Add(b);
                    chars.Add((char)(256 + shift++));
                }
                for (int i = 0; i < order.Count; i++)
                    _byteChars[order[i]] = chars[i];

                var merges = new List<string>();
                using (var gzip = new GZipStream(File.OpenRead(vocabularyPath), CompressionMode.Decompress))
                using (var reader = new StreamReader(gzip, Encoding.UTF8))
                {
                    // The first line is not a merge and would otherwise take rank 0.
                    reader.ReadLine(); // version header
                    string line;
                    // Blank lines are skipped and do not use up a rank. A shorter file gives fewer
                    // merges, and the special ids shift down with it.
                    while (merges.Count < MergeCount && (line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length > 0)
                            merges.Add(line);
                    }
                }

                // Vocabulary order sets the ids: plain byte symbols, then the same with "</w>",
                // then merges by rank, then the two specials.
                var vocabulary = new List<string>(chars.Select(c => c.ToString()));
                vocabulary.AddRange(chars.Select(c => c + "</w>"));
                for (int i = 0; i < merges.Count; i++)
                {
                    string[] pair = merges[i].Split(' ');
                    _ranks[pair[0] + " " + pair[1]] = i;
                    vocabulary.Add(pair[0] + pair[1]);
                }
                vocabulary.Add("<|startoftext|>");
                vocabulary.Add("<|endoftext|>");
                for (int i = 0; i < vocabulary.Count; i++)
                    _encoder[vocabulary[i]] = i;
                _start = _encoder["<|startoftext|>"];
                _end = _encoder["<|endoftext|>"];
            }

            public int[] Encode(string text, int contextLength)
            {
                var tokens = new List<int> { _start };
                // Whitespace runs collapse to one space and text is lower-cased before splitting,
                // as CLIP expects.
                string clean = Regex.Replace(text ?? string.Empty, @"\s+", " ").Trim().ToLowerInvariant();
                foreach (Match match in WordPattern.Matches(clean))
                {
                    string word = new string(Encoding.UTF8.GetBytes(match.Value).Select(b => _byteChars[b]).ToArray());
                    foreach (string piece in Merge(word))
                    {
                        // Pieces without an id are dropped silently.
                        if (_encoder.TryGetValue(piece, out int id))
                            tokens.Add(id);
                    }
                }
                // The end token needs one slot. With 77 this leaves the start token plus at most
                // 75 word tokens, and the end token is always kept.
                if (tokens.Count > contextLength - 1)
                    tokens.RemoveRange(contextLength - 1, tokens.Count - (contextLength - 1));
                tokens.Add(_end);

                int[] ids = new int[contextLength];
                // Unused slots stay 0 as padding.
                tokens.CopyTo(ids);
                return ids;
            }

            private List<string> Merge(string word)
            {
                var symbols = word.Select(c => c.ToString()).ToList();
                // WordPattern never yields an empty match, so there is always a last symbol to
                // mark as the word's end.
                symbols[symbols.Count - 1] += "</w>";
                while (symbols.Count > 1)
                {
                    int bestRank = int.MaxValue;
                    string best = null;
                    for (int i = 0; i + 1 < symbols.Count; i++)
                    {
                        // The lowest rank means the earliest merge in the file, which takes
                        // priority.
                        if (_ranks.TryGetValue(symbols[i] + " " + symbols[i + 1], out int rank) && rank < bestRank)
                        {
                            bestRank = rank;
                            best = symbols[i] + " " + symbols[i + 1];
                        }
                    }
                    if (best == null)
                        break;
                    // Every occurrence of the best pair merges in one pass.
                    var merged = new List<string>(symbols.Count);
                    for (int i = 0; i < symbols.Count; i++)
                    {
                        if (i + 1 < symbols.Count && symbols[i] + " " + symbols[i + 1] == best)
                        {
                            merged.Add(symbols[i] + symbols[i + 1]);
                            i++;
                        }
                        else
                        {
                            merged.Add(symbols[i]);
                        }
                    }
                    symbols = merged;
                }
                return symbols;
            }
        }
    }
}
