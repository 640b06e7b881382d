/*
 * Translates a query from a given FLORES source language into the single target language named in
 * the model's metadata, using three ONNX sessions for NLLB-200. The constructor checks for all six
 * model files, reads token ids and language codes from JSON, and loads the tokenizer and sessions.
 * Translate encodes the text and runs the encoder once. It then hands the encoder output to
 * Seq2SeqGreedyDecoder with the plain and cached-past decoders, filters special tokens out of the
 * result, and logs per-stage timings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Prinotix.AssetAI.TextSearch
{
    /// <summary>
    /// Pure-C# NLLB-200 translator using three ONNX graphs (encoder + decoder + decoder_with_past).
    /// </summary>
    internal sealed class NllbTranslator : IDisposable
    {
        private readonly InferenceSession _encoder;
        private readonly InferenceSession _decoder;
        private readonly InferenceSession _decoderWithPast;
        private readonly NllbBpeTokenizer _tok;
        private readonly Dictionary<string, int> _langCodes;
        /// <summary>
        /// The set of every language-code token id, used to strip language tags from the generated
        /// output.
        /// </summary>
        private readonly HashSet<int> _langIds;
        private readonly int _eosId;
        private readonly int _unkId;
        private readonly int _padId;
        /// <summary>
        /// The decoder always starts from this id, so each instance translates into one fixed
        /// language whatever srcLang is.
        /// </summary>
        private readonly int _targetLangId;
        private readonly int _maxNewTokens;

        public NllbTranslator(string modelDir)
        {
            // Every file is checked before anything is loaded, so a missing file fails fast with
            // its full path instead of partway through session creation.
            foreach (string f in new[] { "encoder_model.onnx", "decoder_model.onnx", "decoder_with_past_model.onnx", "tokenizer.json", "lang_codes.json", "tokenizer_meta.json" })
            {
                if (!File.Exists(hf(f)))
                    throw new FileNotFoundException("NLLB model file not found", hf(f));
            }

            using (var meta = JsonDocument.Parse(File.ReadAllText(hf("tokenizer_meta.json"))))
            {
                JsonElement r = meta.RootElement;
                _eosId = r.GetProperty("eos_token_id").GetInt32();
                _unkId = r.GetProperty("unk_token_id").GetInt32();
                _padId = r.GetProperty("pad_token_id").GetInt32();
                _targetLangId = r.GetProperty("target_lang_id").GetInt32();
                _maxNewTokens = r.GetProperty("max_new_tokens").GetInt32();
            }

            using (var langs = JsonDocument.Parse(File.ReadAllText(hf("lang_codes.json"))))
            {
                _langCodes = new Dictionary<string, int>(StringComparer.Ordinal);
                foreach (JsonProperty p in langs.RootElement.EnumerateObject())
                    _langCodes[p.Name] = p.Value.GetInt32();
            }
            _langIds = new HashSet<int>(_langCodes.Values);

            _tok = new NllbBpeTokenizer(hf("tokenizer.json"), _unkId);

            _encoder = OrtSessionFactory.CreateSeq2SeqSession(hf("encoder_model.onnx"));
            _decoder = OrtSessionFactory.CreateSeq2SeqSession(hf("decoder_model.onnx"));
            _decoderWithPast = OrtSessionFactory.CreateSeq2SeqSession(hf("decoder_with_past_model.onnx"));

            string hf(string name) => System.IO.Path.Combine(modelDir, name);
        }

        /// <summary>
        /// Lets callers check a code before calling Translate, which throws for unknown codes.
        /// </summary>
        public bool KnowsLanguage(string floresCode)
        {
            return !string.IsNullOrEmpty(floresCode) && _langCodes.ContainsKey(floresCode);
        }

        public string Translate(string text, string srcLang)
        {
            if (!_langCodes.TryGetValue(srcLang, out int srcId))
                throw new ArgumentException("Unknown FLORES language code: " + srcLang, nameof(srcLang));

            text = text.Trim();
            // Appends a period unless the text already ends in ".", "!", "?" or "。", so "hello" is
            // encoded as "hello." and "hi?" stays as it is. Empty text gets nothing appended.
            if (text.Length > 0 && !".!?。".Contains(text[text.Length - 1])) text += ".";

            List<int> enc = _tok.Encode(text);

            // The layout is [source language id, tokens..., eos], so 3 text tokens make a length-5
            // sequence.
            long[] encIds = new long[enc.Count + 2];
            encIds[0] = srcId;
            for (int i = 0; i < enc.Count; i++) encIds[i + 1] = enc[i];
            encIds[encIds.Length - 1] = _eosId;

            // The mask is all ones because this is a single unpadded sequence.
            long[] mask = new long[encIds.Length];
            for (int i = 0; i < mask.Length; i++) mask[i] = 1;

            var encTensor = new DenseTensor<long>(encIds, new[] { 1, encIds.Length });
            var maskTensor = new DenseTensor<long>(mask, new[] { 1, mask.Length });

            var encInputs = new[]
            {
                NamedOnnxValue.CreateFromTensor("input_ids", encTensor),
                NamedOnnxValue.CreateFromTensor("attention_mask", maskTensor),
            };

            var stages = Stopwatch.StartNew();
            long encMs;
            DenseTensor<float> encHidden;
            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> encResult = _encoder.Run(encInputs))
            {
                encMs = stages.ElapsedMilliseconds;
                // The first encoder output is read as a dense tensor while the result collection
                // is still alive, before the using block disposes it.
                encHidden = encResult[0].AsTensor<float>().ToDenseTensor();
            }

            // The decoder is primed with eos followed by the target language id, and generation
            // continues from there.
            var prefix = new long[] { _eosId, _targetLangId };

            Seq2SeqGreedyDecoder.Result decoded = Seq2SeqGreedyDecoder.Run(
                _decoder, _decoderWithPast,
                encHidden, maskTensor,
                prefix, _eosId, _maxNewTokens, _padId,
                1, 1.0);

            LogStageTimings(encMs, decoded.FirstDecodeMs, decoded.StepMs);

            List<int> generated = decoded.Tokens;

            var clean = new List<int>(generated.Count);
            foreach (int id in generated)
            {
                // Removes eos, unknown tokens, ids 0 and 1, and any language-code id, so only text
                // tokens reach Decode.
                if (id == _eosId || id == _unkId) continue;
                if (id <= 1) continue;
                if (_langIds.Contains(id)) continue;
                clean.Add(id);
            }

            // A null decode result becomes an empty string.
            return _tok.Decode(clean)?.Trim() ?? string.Empty;
        }

        private static void LogStageTimings(long encoderMs, long firstDecodeMs, List<long> stepMs)
        {
            // Total covers the encoder, the first decode and every later step. For steps [5,7,6]
            // the line reads "3 steps, min=5ms max=7ms avg=6ms [5,7,6]".
            long total = encoderMs + firstDecodeMs + stepMs.Sum();
            string stepsLine;
            if (stepMs.Count == 0)
            {
                stepsLine = "no further steps (eos on first decode)";
            }
            else
            {
                long min = stepMs.Min();
                long max = stepMs.Max();
                double avg = stepMs.Average();
                stepsLine = string.Format("{0} steps, min={1}ms max={2}ms avg={3:F0}ms",
                    stepMs.Count, min, max, avg);
                // The raw per-step list is included only for 20 or fewer steps, which keeps long
                // generations to a one-line summary.
                if (stepMs.Count <= 20)
                    stepsLine += " [" + string.Join(",", stepMs) + "]";
            }

            Prinotix.Proxy.Logging.Instance.Info(
                $"[TextQuery] NLLB stage timing: encoder={encoderMs}ms firstDecode={firstDecodeMs}ms " +
                $"decodeSteps: {stepsLine} | total={total}ms");
        }

        /// <summary>
        /// Disposes the three ONNX sessions; the other fields hold no sessions.
        /// </summary>
        public void Dispose()
        {
            _encoder?.Dispose();
            _decoder?.Dispose();
            _decoderWithPast?.Dispose();
        }
    }
}
