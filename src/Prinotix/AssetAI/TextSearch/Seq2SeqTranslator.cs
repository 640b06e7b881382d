/*
 * Translates a text query by running ONNX encoder-decoder models through ONNX Runtime, with two
 * model families following the same flow. The text is tokenized: a SentencePiece-style unigram
 * segmenter serves Opus-MT and an NLLB BPE tokenizer serves SMaLL-100. The ids are framed with
 * special ids and passed once through the encoder session. The encoder's hidden states then go to
 * Seq2SeqGreedyDecoder, which drives the decoder and decoder-with-past sessions. Generated ids are
 * stripped of special tokens and decoded back to a string, and each translator owns its three
 * sessions from OrtSessionFactory until disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.ML.OnnxRuntime;
using Prinotix.Proxy;

namespace Prinotix.AssetAI.TextSearch
{
    /// <summary>
    ///  SentencePiece metaspace 전처리. NFKC → 화이트스페이스 압축 → 공백으로 분할 후
    ///  각 단어 앞에 U+2581(▁)를 붙인다.
    /// </summary>
    internal static class MetaspaceTextNormalizer
    {
        /// <summary>
        /// Word-boundary marker that Decode later turns back into a space.
        /// </summary>
        public const char Metaspace = '\u2581';

        /// <summary>
        /// Returns one entry per whitespace-separated word, each starting with the marker; null,
        /// empty or all-whitespace input yields an empty list. Example: "  a\tb  " becomes "a b"
        /// and then ["▁a", "▁b"].
        /// </summary>
        public static List<string> NormalizeAndSplit(string text)
        {
            text = (text ?? string.Empty).Normalize(NormalizationForm.FormKC);

            var sb = new StringBuilder(text.Length);
            // Starting true drops leading whitespace, and the flag makes each run of whitespace or
            // control characters collapse into a single space.
            bool prevSpace = true;
            foreach (char c in text)
            {
                if (char.IsWhiteSpace(c) || char.IsControl(c))
                {
                    if (!prevSpace) { sb.Append(' '); prevSpace = true; }
                    continue;
                }
                sb.Append(c);
                prevSpace = false;
            }
            // At most one trailing space can remain from the loop; trimming it keeps Split from
            // producing an empty last word.
            string ws = sb.ToString().TrimEnd();

            var words = new List<string>();
            if (ws.Length == 0) return words;

            foreach (string w in ws.Split(' '))
            {
                if (w.Length == 0) continue;
                words.Add(Metaspace + w);
            }
            return words;
        }
    }

    /// <summary>
    ///  SentencePiece Unigram 분할(단순 Viterbi). 후보 조각 점수는 spm_vocab.json에서 읽고,
    ///  vocab.json의 piece→id 매핑으로 인코딩한다.
    /// </summary>
    internal sealed class OpusUnigramTokenizer
    {
        /// <summary>
        /// Piece to score from spm_vocab.json, used only to choose a segmentation; a piece listed
        /// twice keeps its last score.
        /// </summary>
        private readonly Dictionary<string, double> _pieceScore;
        private readonly Dictionary<string, int> _pieceToId;
        private readonly Dictionary<int, string> _idToPiece;
        /// <summary>
        /// Id that Encode emits for any piece missing from vocab.json.
        /// </summary>
        private readonly int _unkId;

        /// <summary>
        /// spm_vocab.json must be a JSON array of objects with "piece" and "score", and vocab.json
        /// a JSON object mapping piece to integer id; a missing file or property throws from
        /// File.OpenRead or GetProperty.
        /// </summary>
        public OpusUnigramTokenizer(string spmVocabJsonPath, string vocabJsonPath, int unkId)
        {
            _unkId = unkId;
            _pieceScore = new Dictionary<string, double>(StringComparer.Ordinal);
            using (var fs = File.OpenRead(spmVocabJsonPath))
            using (JsonDocument doc = JsonDocument.Parse(fs))
            {
                foreach (JsonElement el in doc.RootElement.EnumerateArray())
                {
                    string piece = el.GetProperty("piece").GetString();
                    double score = el.GetProperty("score").GetDouble();
                    _pieceScore[piece] = score;
                }
            }

            _pieceToId = new Dictionary<string, int>(StringComparer.Ordinal);
            using (var fs = File.OpenRead(vocabJsonPath))
            using (JsonDocument doc = JsonDocument.Parse(fs))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    _pieceToId[p.Name] = p.Value.GetInt32();
                }
            }

            // Inverse of _pieceToId for Decode; if two pieces share an id, the one enumerated last
            // wins.
            _idToPiece = new Dictionary<int, string>(_pieceToId.Count);
            foreach (KeyValuePair<string, int> kv in _pieceToId)
            {
                _idToPiece[kv.Value] = kv.Key;
            }
        }

        /// <summary>
        /// Normalizes and splits the text into marked words, segments each word on its own and maps
        /// every piece to its id, so no piece ever spans two words.
        /// </summary>
        public List<int> Encode(string text)
        {
            var ids = new List<int>();
            foreach (string word in MetaspaceTextNormalizer.NormalizeAndSplit(text))
            {
                foreach (string piece in UnigramSegment(word))
                {
                    int id;
                    ids.Add(_pieceToId.TryGetValue(piece, out id) ? id : _unkId);
                }
            }
            return ids;
        }

        /// <summary>
        /// Concatenates the pieces of known ids in order and turns every marker into a space, so
        /// ["▁he", "llo", "▁world"] gives "hello world" once the leading space is trimmed.
        /// </summary>
        public string Decode(IEnumerable<int> ids)
        {
            // 알 수 없는 id는 건너뛰고, ▁→공백.
            StringBuilder sb = new StringBuilder();
            foreach (int id in ids)
            {
                string p;
                if (!_idToPiece.TryGetValue(id, out p)) continue;
                sb.Append(p);
            }
            return sb.Replace(MetaspaceTextNormalizer.Metaspace, ' ').ToString().Trim();
        }

        /// <summary>
        /// Viterbi over character positions: best[i] is the highest total score of any segmentation
        /// of the first i UTF-16 code units, and back/backPiece record the last piece of that
        /// segmentation for backtracking.
        /// </summary>
        private List<string> UnigramSegment(string word)
        {
            int n = word.Length;
            double[] best = new double[n + 1];
            int[] back = new int[n + 1];
            string[] backPiece = new string[n + 1];
            // best[0] stays 0 for the empty prefix; every other position starts unreachable.
            for (int i = 1; i <= n; i++) best[i] = double.NegativeInfinity;

            for (int end = 1; end <= n; end++)
            {
                for (int start = 0; start < end; start++)
                {
                    // Skips prefixes that have no segmentation yet; position 0 is always
                    // reachable.
                    if (double.IsNegativeInfinity(best[start]) && start != 0) continue;
                    string piece = word.Substring(start, end - start);
                    double pieceScore;
                    if (!_pieceScore.TryGetValue(piece, out pieceScore))
                    {
                        // Unscored multi-character substrings are never candidates, but any single
                        // character is allowed with a heavy penalty, so every position becomes
                        // reachable and the backtrack below covers the whole word. Such a piece
                        // becomes _unkId in Encode unless vocab.json lists it.
                        if (end - start != 1) continue;
                        pieceScore = -100; // unknown 단일문자 → [UNK]
                    }
                    double cand = best[start] + pieceScore;
                    // Strict comparison keeps the earliest start on ties. Example with scores
                    // ▁a=-2, b=-3, ▁ab=-6 and ▁, a unscored: best[3] compares -6 for ▁ab with -2 +
                    // -3 = -5 for ▁a then b, so the word splits into [▁a, b].
                    if (cand > best[end])
                    {
                        best[end] = cand;
                        back[end] = start;
                        backPiece[end] = piece;
                    }
                }
            }

            var result = new List<string>();
            // Walks back from the end to 0 through back[], collecting pieces in reverse order; an
            // empty word yields an empty list.
            for (int i = n; i > 0; i = back[i])
            {
                result.Add(backPiece[i]);
            }
            result.Reverse();
            return result;
        }
    }

    /// <summary>
    ///  Opus-MT(Marian) 인코더-디코더. eos/decoder_start/max_new_tokens 등은
    ///  모델 디렉터리의 opus_meta.json에서 읽는다.
    /// </summary>
    internal sealed class MarianTranslator : IDisposable
    {
        private readonly InferenceSession _encoder;
        private readonly InferenceSession _decoder;
        private readonly InferenceSession _decoderWithPast;
        private readonly OpusUnigramTokenizer _tok;
        private readonly int _eosId;
        private readonly int _decoderStartTokenId;
        private readonly int _padId;
        private readonly int _unkId;
        private readonly int _maxNewTokens;
        /// <summary>
        /// Beam width for the decoder: num_beams clamped to 1..8, or 4 when absent or not a number.
        /// </summary>
        private readonly int _numBeams;
        /// <summary>
        /// -1 means no target token is prepended; set only when opus_meta.json has a numeric
        /// target_token_id.
        /// </summary>
        private readonly int _targetTokenId = -1;
        private const int DefaultNumBeams = 4;
        private const int MaxNumBeams = 8;

        /// <summary>
        /// Throws FileNotFoundException if any of the six model files is missing, before any JSON
        /// is parsed or session created.
        /// </summary>
        public MarianTranslator(string modelDir)
        {
            foreach (string rel in new[] { "encoder_model.onnx", "decoder_model.onnx",
                "decoder_with_past_model.onnx", "spm_vocab.json", "vocab.json", "opus_meta.json" })
            {
                string p = Path.Combine(modelDir, rel);
                if (!File.Exists(p)) throw new FileNotFoundException("Opus-MT model file not found", p);
            }

            using (JsonDocument meta = JsonDocument.Parse(File.ReadAllText(Path.Combine(modelDir, "opus_meta.json"))))
            {
                JsonElement r = meta.RootElement;
                _eosId = r.GetProperty("eos_token_id").GetInt32();
                _decoderStartTokenId = r.GetProperty("decoder_start_token_id").GetInt32();
                _maxNewTokens = r.GetProperty("max_new_tokens").GetInt32();
                _unkId = r.GetProperty("unk_token_id").GetInt32();
                JsonElement padEl;
                // A missing or null pad_token_id falls back to the decoder start id, so output
                // filtering in Translate always has a pad id to compare.
                _padId = (r.TryGetProperty("pad_token_id", out padEl) && padEl.ValueKind != JsonValueKind.Null) ? padEl.GetInt32() : _decoderStartTokenId;

                JsonElement ttiEl;
                if (r.TryGetProperty("target_token_id", out ttiEl) && ttiEl.ValueKind == JsonValueKind.Number)
                {
                    _targetTokenId = ttiEl.GetInt32();
                }

                JsonElement nbEl;
                // Example: num_beams 20 becomes 8; 0 or a negative value becomes 1.
                _numBeams = (r.TryGetProperty("num_beams", out nbEl) && nbEl.ValueKind == JsonValueKind.Number)
                    ? Math.Min(MaxNumBeams, Math.Max(1, nbEl.GetInt32()))
                    : DefaultNumBeams;
            }

            // The tokenizer is built before the sessions, so a parsing failure there throws before
            // any session exists.
            _tok = new OpusUnigramTokenizer(Path.Combine(modelDir, "spm_vocab.json"), Path.Combine(modelDir, "vocab.json"), _unkId);
            _encoder = OrtSessionFactory.CreateSeq2SeqSession(Path.Combine(modelDir, "encoder_model.onnx"));
            _decoder = OrtSessionFactory.CreateSeq2SeqSession(Path.Combine(modelDir, "decoder_model.onnx"));
            _decoderWithPast = OrtSessionFactory.CreateSeq2SeqSession(Path.Combine(modelDir, "decoder_with_past_model.onnx"));
        }

        /// <summary>
        /// Input ids are the optional target token, then the pieces, then eos, all attended.
        /// Example: pieces [12, 34] with target token 5 and eos 0 give input_ids [5, 12, 34, 0] and
        /// mask [1, 1, 1, 1].
        /// </summary>
        public string Translate(string text)
        {
            text = text.Trim();
            List<int> tokenIds = _tok.Encode(text);
            if (_targetTokenId >= 0)
            {
                tokenIds.Insert(0, _targetTokenId);
            }

            long[] inputIds = new long[tokenIds.Count + 1];
            for (int i = 0; i < tokenIds.Count; i++) inputIds[i] = tokenIds[i];
            inputIds[inputIds.Length - 1] = _eosId;

            long[] attention = new long[inputIds.Length];
            for (int i = 0; i < attention.Length; i++) attention[i] = 1;

            var idsTensor = new Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<long>(inputIds, new[] { 1, inputIds.Length });
            var maskTensor = new Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<long>(attention, new[] { 1, attention.Length });

            var inputs = new List<NamedOnnxValue>
            {
                NamedOnnxValue.CreateFromTensor("input_ids", idsTensor),
                NamedOnnxValue.CreateFromTensor("attention_mask", maskTensor),
            };

            System.Diagnostics.Stopwatch encSw = System.Diagnostics.Stopwatch.StartNew();
            Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float> encoderHidden;
            long encMs;
            // Only the first encoder output is used as hidden states; it is taken inside the using
            // block, before the output collection is disposed.
            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> encOut = _encoder.Run(inputs))
            {
                // Read before the tensor is extracted, so encMs covers the encoder run itself.
                encMs = encSw.ElapsedMilliseconds;
                encoderHidden = encOut[0].AsTensor<float>().ToDenseTensor();
            }

            long[] decoderInputs = new long[] { _decoderStartTokenId };
            // Decoding starts from the single decoder start token, gets the encoder mask along
            // with the hidden states, and uses the configured beam width.
            Seq2SeqGreedyDecoder.Result decOut = Seq2SeqGreedyDecoder.Run(_decoder, _decoderWithPast, encoderHidden, maskTensor, decoderInputs, _eosId, _maxNewTokens, _padId, _numBeams, 1.0);
            Logging.Instance.Info($"[TextQuery] Opus stage timing: encoder={encMs}ms firstDecode={decOut.FirstDecodeMs}ms " +
                                  $"decodeSteps={decOut.StepMs.Count} beams={_numBeams} " +
                                  $"total={encMs + decOut.FirstDecodeMs + decOut.StepMs.Sum()}ms");

            var outputTokens = new List<int>(decOut.Tokens.Count);
            int specialFiltered = 0;
            foreach (int t in decOut.Tokens)
            {
                // Generated eos, pad, decoder start and unk ids are dropped before decoding; their
                // count is only logged.
                if (t == _eosId || t == _padId || t == _decoderStartTokenId || t == _unkId)
                {
                    specialFiltered++;
                    continue;
                }
                outputTokens.Add(t);
            }
            if (specialFiltered > 0)
            {
                Logging.Instance.Warn($"[TextQuery] Opus filtered {specialFiltered} generated special token(s)");
            }
            return _tok.Decode(outputTokens)?.Trim() ?? string.Empty;
        }

        public void Dispose()
        {
            _encoder?.Dispose();
            _decoder?.Dispose();
            _decoderWithPast?.Dispose();
        }
    }

    /// <summary>
    ///  SMaLL-100 인코더-디코더. eos/unk/decoder_start/target_lang_id/max_new_tokens 등은
    ///  small100_meta.json에서, FLORES 언어 코드 → 언어 토큰 id 매핑은 lang_codes.json에서 읽는다.
    /// </summary>
    internal sealed class Small100Translator : IDisposable
    {
        private readonly InferenceSession _encoder;
        private readonly InferenceSession _decoder;
        private readonly InferenceSession _decoderWithPast;
        private readonly NllbBpeTokenizer _tok;
        /// <summary>
        /// FLORES code to language-token id from lang_codes.json; source checks and target
        /// overrides both look codes up here, case-sensitively.
        /// </summary>
        private readonly Dictionary<string, int> _floresToLangId;
        /// <summary>
        /// Ids from lang_token_ids in small100_meta.json, empty if absent or not an array;
        /// generated ids in this set are removed from the output.
        /// </summary>
        private readonly HashSet<int> _langTokenIds;
        private readonly int _eosId;
        private readonly int _padId;
        private readonly int _unkId;
        private readonly int _decoderStartTokenId;
        /// <summary>
        /// Default target language id from small100_meta.json, used when no target code is given.
        /// </summary>
        private readonly int _targetLangId;
        private readonly int _maxNewTokens;

        /// <summary>
        /// Checks all six files first, then reads the metadata, the language map, the tokenizer and
        /// the three sessions in that order; any required meta property that is missing throws.
        /// </summary>
        public Small100Translator(string modelDir)
        {
            foreach (string rel in new[] { "encoder_model.onnx", "decoder_model.onnx",
                "decoder_with_past_model.onnx", "tokenizer.json", "lang_codes.json", "small100_meta.json" })
            {
                string p = Path.Combine(modelDir, rel);
                if (!File.Exists(p)) throw new FileNotFoundException("SMaLL-100 model file not found", p);
            }

            using (JsonDocument meta = JsonDocument.Parse(File.ReadAllText(Path.Combine(modelDir, "small100_meta.json"))))
            {
                JsonElement el = meta.RootElement;
                _eosId = el.GetProperty("eos_token_id").GetInt32();
                _unkId = el.GetProperty("unk_token_id").GetInt32();
                _decoderStartTokenId = el.GetProperty("decoder_start_token_id").GetInt32();
                _targetLangId = el.GetProperty("target_lang_id").GetInt32();
                _maxNewTokens = el.GetProperty("max_new_tokens").GetInt32();
                JsonElement padEl;
                _padId = (el.TryGetProperty("pad_token_id", out padEl) && padEl.ValueKind != JsonValueKind.Null)
                    ? padEl.GetInt32() : _decoderStartTokenId;
                _langTokenIds = new HashSet<int>();
                JsonElement langTokEl;
                if (el.TryGetProperty("lang_token_ids", out langTokEl) && langTokEl.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement e in langTokEl.EnumerateArray()) _langTokenIds.Add(e.GetInt32());
                }
            }

            using (JsonDocument langs = JsonDocument.Parse(File.ReadAllText(Path.Combine(modelDir, "lang_codes.json"))))
            {
                _floresToLangId = new Dictionary<string, int>(StringComparer.Ordinal);
                foreach (JsonProperty p in langs.RootElement.EnumerateObject())
                {
                    _floresToLangId[p.Name] = p.Value.GetInt32();
                }
            }

            _tok = new NllbBpeTokenizer(Path.Combine(modelDir, "tokenizer.json"), _unkId);
            _encoder = OrtSessionFactory.CreateSeq2SeqSession(Path.Combine(modelDir, "encoder_model.onnx"));
            _decoder = OrtSessionFactory.CreateSeq2SeqSession(Path.Combine(modelDir, "decoder_model.onnx"));
            _decoderWithPast = OrtSessionFactory.CreateSeq2SeqSession(Path.Combine(modelDir, "decoder_with_past_model.onnx"));
        }

        public IEnumerable<string> SupportedFloresCodes => _floresToLangId.Keys;
        /// <summary>
        /// False for null or empty codes, so callers can probe without catching exceptions.
        /// </summary>
        public bool KnowsLanguage(string floresCode) => !string.IsNullOrEmpty(floresCode) && _floresToLangId.ContainsKey(floresCode);

        public string Translate(string text, string srcLang)
        {
            return Translate(text, srcLang, null);
        }

        /// <summary>
        /// srcLang must be a known code but only passes this check; it does not enter the input
        /// ids. A null or empty targetFlores keeps the meta default, and an unknown one throws
        /// ArgumentException.
        /// </summary>
        public string Translate(string text, string srcLang, string targetFlores)
        {
            if (!_floresToLangId.ContainsKey(srcLang)) throw new ArgumentException($"Unknown FLORES language code: {srcLang}", nameof(srcLang));
            int targetLangId = _targetLangId;
            if (!string.IsNullOrEmpty(targetFlores))
            {
                if (!_floresToLangId.TryGetValue(targetFlores, out targetLangId))
                    throw new ArgumentException($"Unknown FLORES target language code: {targetFlores}", nameof(targetFlores));
            }

            text = text.Trim();

            // SMaLL-100 인코더 입력: 타깃 언어 토큰을 position 0에 두고 [tgt_lang_id] + body + [eos].
            List<int> bodyIds = _tok.Encode(text);
            // Two extra slots: the target language id first and eos last. Example: body [40, 41]
            // with target 128 and eos 2 gives [128, 40, 41, 2].
            long[] srcInputIds = new long[bodyIds.Count + 2];
            srcInputIds[0] = targetLangId;
            for (int i = 0; i < bodyIds.Count; i++) srcInputIds[i + 1] = bodyIds[i];
            srcInputIds[srcInputIds.Length - 1] = _eosId;

            long[] attention = new long[srcInputIds.Length];
            for (int i = 0; i < attention.Length; i++) attention[i] = 1;

            var idsTensor = new Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<long>(srcInputIds, new[] { 1, srcInputIds.Length });
            var maskTensor = new Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<long>(attention, new[] { 1, attention.Length });

            var inputs = new List<NamedOnnxValue>
            {
                NamedOnnxValue.CreateFromTensor("input_ids", idsTensor),
                NamedOnnxValue.CreateFromTensor("attention_mask", maskTensor),
            };

            System.Diagnostics.Stopwatch encSw = System.Diagnostics.Stopwatch.StartNew();
            Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float> encoderHidden;
            long encMs;
            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> encOut = _encoder.Run(inputs))
            {
                encMs = encSw.ElapsedMilliseconds;
                encoderHidden = encOut[0].AsTensor<float>().ToDenseTensor();
            }

            long[] decoderInputIds = new long[] { _decoderStartTokenId };
            // Beam width is fixed at 1 here, unlike the Opus path.
            Seq2SeqGreedyDecoder.Result decOut = Seq2SeqGreedyDecoder.Run(_decoder, _decoderWithPast, encoderHidden, maskTensor, decoderInputIds, _eosId, _maxNewTokens, _padId, 1, 1.0);

            LogStageTimings(encMs, decOut.FirstDecodeMs, decOut.StepMs);

            var outputTokens = new List<int>(decOut.Tokens.Count);
            foreach (int t in decOut.Tokens)
            {
                // Besides eos, pad and unk, ids 0 and 1 and every configured language token are
                // dropped, so a language tag the decoder emits never reaches the text.
                if (t == _eosId || t == _padId || t == _unkId || t <= 1 || _langTokenIds.Contains(t)) continue;
                outputTokens.Add(t);
            }
            return _tok.Decode(outputTokens)?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Logs encoder, first-decode and per-step times with their sum. Example: steps [10, 12, 8]
        /// give "3 steps, min=8ms max=12ms avg=10ms [10,12,8]"; the raw list is appended only for
        /// 20 steps or fewer.
        /// </summary>
        private static void LogStageTimings(long encoderMs, long firstDecodeMs, List<long> stepMs)
        {
            long total = encoderMs + firstDecodeMs;
            for (int i = 0; i < stepMs.Count; i++) total += stepMs[i];
            string steps;
            // An empty step list means the decoder stopped after its first pass, and min/max would
            // have no element to start from.
            if (stepMs.Count == 0)
            {
                steps = "no further steps (eos on first decode)";
            }
            else
            {
                long min = stepMs[0], max = stepMs[0], sum = 0;
                for (int i = 0; i < stepMs.Count; i++)
                {
                    if (stepMs[i] < min) min = stepMs[i];
                    if (stepMs[i] > max) max = stepMs[i];
                    sum += stepMs[i];
                }
                double avg = (double)sum / stepMs.Count;
                steps = $"{stepMs.Count} steps, min={min}ms max={max}ms avg={avg:F0}ms";
                if (stepMs.Count <= 20)
                {
                    steps += " [" + string.Join(",", stepMs) + "]";
                }
            }
            Logging.Instance.Info($"[TextQuery] SMaLL-100 stage timing: encoder={encoderMs}ms firstDecode={firstDecodeMs}ms " +
                                  $"decodeSteps: {steps} | total={total}ms");
        }

        public void Dispose()
        {
            _encoder?.Dispose();
            _decoder?.Dispose();
            _decoderWithPast?.Dispose();
        }
    }

    /// <summary>
    ///  OnnxRuntime 세션 생성 헬퍼. seq2seq 세션은 최적화된 그래프를 모델 경로 + ".opt.onnx"에
    ///  캐시해 두고, 캐시가 원본보다 최신이면 그것을 연다.
    /// </summary>
    internal static class OrtSessionFactory
    {
        /// <summary>
        /// Opens the cached optimized graph when IsCacheUsable accepts it. If opening fails, the
        /// cache is deleted and rebuilt from the source model, and if it cannot be deleted the
        /// source model loads without writing any cache. A failure while building with a cache path
        /// retries once without one.
        /// </summary>
        public static InferenceSession CreateSeq2SeqSession(string modelPath)
        {
            string optimizedPath = modelPath + ".opt.onnx";

            if (IsCacheUsable(modelPath, optimizedPath))
            {
                try
                {
                    return new InferenceSession(optimizedPath, CreateOptions(null));
                }
                catch (Exception ex)
                {
                    Logging.Instance.Warn($"[Ort] optimized model cache unusable ({Path.GetFileName(optimizedPath)}): {ex.Message}; falling back to source model");
                    // Rebuilding writes to the same path, so it is attempted only once the stale
                    // file is gone.
                    if (!TryDelete(optimizedPath))
                    {
                        Logging.Instance.Warn($"[Ort] cannot remove stale cache {Path.GetFileName(optimizedPath)}; loading source model without caching");
                        return new InferenceSession(modelPath, CreateOptions(null));
                    }
                }
            }

            try
            {
                // Setting OptimizedModelFilePath makes ONNX Runtime write the optimized graph
                // there while creating the session, which becomes the next call's cache.
                InferenceSession session = new InferenceSession(modelPath, CreateOptions(optimizedPath));
                return session;
            }
            catch (Exception ex)
            {
                Logging.Instance.Warn($"[Ort] cannot write optimized cache {Path.GetFileName(optimizedPath)}: {ex.Message}; loading source model without caching");
                return new InferenceSession(modelPath, CreateOptions(null));
            }
        }

        // 그래프 캐시 없이 일반 ORT 세션을 만든다.
        public static InferenceSession CreatePlainSession(string modelPath)
        {
            return new InferenceSession(modelPath, CreateOptions(null));
        }

        /// <summary>
        /// Runs on the DirectML provider for the given adapter, which needs memory patterns off and
        /// sequential execution.
        /// </summary>
        public static InferenceSession CreateGpuSession(string modelPath, int adapterId)
        {
            SessionOptions opts = CreateOptions(null);
            opts.EnableMemoryPattern = false;
            opts.ExecutionMode = ExecutionMode.ORT_SEQUENTIAL;
            opts.AppendExecutionProvider_DML(adapterId);
            return new InferenceSession(modelPath, opts);
        }

        /// <summary>
        /// The cache counts only if it exists, is non-empty and is not older than the source model;
        /// a missing source model also accepts it, and any file-system error rejects it.
        /// </summary>
        private static bool IsCacheUsable(string modelPath, string optimizedPath)
        {
            try
            {
                FileInfo optInfo = new FileInfo(optimizedPath);
                if (!optInfo.Exists || optInfo.Length == 0) return false;
                
                FileInfo modelInfo = new FileInfo(modelPath);
                return !modelInfo.Exists || optInfo.LastWriteTimeUtc >= modelInfo.LastWriteTimeUtc;
            }
            catch { return false; }
        }

        /// <summary>
        /// Shared settings for every session: full graph optimization, one inter-op thread, and
        /// half the logical processors for intra-op work with a floor of 2, so 12 processors give 6
        /// and 2 give 2. A null or empty path leaves caching off.
        /// </summary>
        private static SessionOptions CreateOptions(string optimizedModelFilePath)
        {
            var opts = new SessionOptions
            {
                GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL,
                InterOpNumThreads = 1,
                IntraOpNumThreads = Math.Max(2, Environment.ProcessorCount / 2),
                ExecutionMode = ExecutionMode.ORT_SEQUENTIAL,
            };
            if (!string.IsNullOrEmpty(optimizedModelFilePath))
            {
                opts.OptimizedModelFilePath = optimizedModelFilePath;
            }

            return opts;
        }

        // 삭제에 실패해도 예외를 전파하지 않고 false를 돌려준다.
        private static bool TryDelete(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch { return false; }
        }
    }
}
