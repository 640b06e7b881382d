/*
 * Turns an image into a caption by chaining four ONNX Runtime sessions. The preprocessed pixels go
 * through the vision encoder, and its features are joined with the embedded caption prompt and run
 * through the text encoder. A three-beam search then calls the token embedder and the merged
 * decoder once per live beam per step, carrying each beam's key/value cache forward. Only the
 * vision session can move from DirectML to CPU at run time, and it does so under its own lock.
 * Stage durations are summed with Interlocked adds, and TakeTimings reads and resets them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Prinotix.AssetAI.TextSearch;
using Prinotix.Proxy;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Prinotix.AssetAI.Florence
{
    /// <summary>Generates captions with the Florence-2 ONNX set.</summary>
    internal sealed class FlorenceCaptioner : IDisposable
    {
        // Florence-2 decoder start, bos and eos tokens
        private const int StartToken = 2;
        private const int BosToken = 0;
        /// <summary>
        /// EosToken has the same id as StartToken, so a hypothesis ends when the decoder emits the
        /// id it was seeded with.
        /// </summary>
        private const int EosToken = 2;

        /// <summary>
        /// At most NumBeams live hypotheses survive each step, and each one offers NumBeams * 2
        /// candidate tokens. MaxNewTokens caps the search loop at 64 steps.
        /// </summary>
        private const int NumBeams = 3;
        private const int MaxNewTokens = 64;
        // Trigrams are not allowed to repeat in a caption
        private const int NoRepeatNgram = 3;

        // Key/value cache geometry of the decoder
        private const int Heads = 12;
        /// <summary>
        /// Together with Heads, this gives the shape [1, Heads, 0, HeadDim] of the empty cache
        /// tensors fed on the first decoder step.
        /// </summary>
        private const int HeadDim = 64;

        /// <summary>
        /// Not readonly because RunVision swaps in a CPU session after a GPU failure; _visionOnGpu
        /// records whether that fallback is still available.
        /// </summary>
        private InferenceSession _vision;
        private bool _visionOnGpu;
        private readonly string _visionPath;
        private readonly InferenceSession _embed;
        private readonly InferenceSession _encoder;
        private readonly InferenceSession _decoder;
        private readonly FlorenceTokenizer _tokenizer;
        /// <summary>
        /// Step uses _pastNames as the cache input names, and maps each present output to a past
        /// name through the shared suffix.
        /// </summary>
        private readonly string[] _pastNames;
        private readonly string[] _presentNames;

        /// <summary>
        /// Counters in Stopwatch ticks, added with Interlocked and drained by TakeTimings. The
        /// vision total covers lock wait, Run, copy and any CPU fallback.
        /// </summary>
        private long _preprocessTicks;
        private long _visionTicks;
        private long _encoderTicks;
        private long _beamTicks;
        private long _visionWaitTicks;
        private long _visionRunTicks;
        private long _visionCopyTicks;

        // The GPU session is not safe against concurrent Run() calls.
        private readonly object _visionLock = new object();

        /// <summary>
        /// A negative gpuAdapter puts the vision encoder on the CPU. If any session creation or the
        /// signature check fails, the sessions already created are disposed and the exception is
        /// rethrown.
        /// </summary>
        public FlorenceCaptioner(string modelDirectory, int gpuAdapter = -1)
        {
            _tokenizer = new FlorenceTokenizer(Path.Combine(modelDirectory, "vocab.json"));
            _visionPath = Path.Combine(modelDirectory, "vision_encoder_q4.onnx");

            try
            {
                _vision = CreateVision(gpuAdapter);
                _embed = OrtSessionFactory.CreatePlainSession(Path.Combine(modelDirectory, "embed_tokens_int8.onnx"));
                _encoder = OrtSessionFactory.CreatePlainSession(Path.Combine(modelDirectory, "encoder_model_int8.onnx"));
                _decoder = OrtSessionFactory.CreatePlainSession(Path.Combine(modelDirectory, "decoder_model_merged_int8.onnx"));

                // pastNames[i] and presentNames[i] pair the same past_key_values.
                _pastNames = _decoder.InputMetadata.Keys.Where(name => name.StartsWith("past_key_values", StringComparison.Ordinal)).ToArray();
                _presentNames = _decoder.OutputMetadata.Keys.Where(name => name.StartsWith("present", StringComparison.Ordinal)).ToArray();
                // Step needs at least one cache input and an equal number of present outputs to
                // pair with them, so any other decoder signature fails construction.
                if (_pastNames.Length == 0 || _pastNames.Length != _presentNames.Length)
                {
                    throw new InvalidDataException("Unexpected Florence decoder signature: " + _pastNames.Length + " past inputs, " + _presentNames.Length + " present outputs.");
                }
            }
            catch
            {
                // Null-conditional because the throw can happen before the later session fields
                // are assigned.
                _vision?.Dispose();
                _embed?.Dispose();
                _encoder?.Dispose();
                _decoder?.Dispose();
                throw;
            }
        }

        // DirectML runs only the vision encoder; the rest of the pipeline
        // stays on the CPU.
        private InferenceSession CreateVision(int gpuAdapter)
        {
            // Only the three listed runtime and native-loading exceptions fall back to CPU; any
            // other exception from CreateGpuSession propagates to the caller.
            if (gpuAdapter >= 0)
            {
                try
                {
                    InferenceSession session = OrtSessionFactory.CreateGpuSession(_visionPath, gpuAdapter);
                    _visionOnGpu = true;
                    global::Prinotix.Proxy.Logging.Instance.Info(string.Format("[Florence] vision encoder on GPU (DirectML adapter {0})", gpuAdapter));
                    return session;
                }
                catch (Exception exception) when (exception is OnnxRuntimeException || exception is DllNotFoundException || exception is EntryPointNotFoundException)
                {
                    global::Prinotix.Proxy.Logging.Instance.Warn("[Florence] DirectML is not available, the vision encoder runs on CPU: " + exception.Message);
                }
            }
            _visionOnGpu = false;
            return OrtSessionFactory.CreatePlainSession(_visionPath);
        }

        /// <summary>
        /// The lock serializes vision runs on this instance, and the time spent waiting for it is
        /// recorded separately. A GPU failure triggers exactly one retry on a freshly created CPU
        /// session. _visionOnGpu is false after that, so any later failure propagates to Caption.
        /// </summary>
        private float[] RunVision(float[] pixels, out int[] dimensions)
        {
            long waitStart = Stopwatch.GetTimestamp();
            lock (_visionLock)
            {
                Interlocked.Add(ref _visionWaitTicks, Stopwatch.GetTimestamp() - waitStart);
                try
                {
                    return RunVisionOnce(pixels, out dimensions);
                }
                catch (OnnxRuntimeException exception) when (_visionOnGpu)
                {
                    // Switch this captioner to CPU instead of failing every
                    // remaining image. The other workers may be inside Run()
                    // at this moment, so quiesce the whole runtime first.
                    global::Prinotix.Proxy.Logging.Instance.Warn("[Florence] the vision encoder failed on GPU, switching to CPU: " + exception.Message);
                    // Disposing and recreating the session under TextQueryPipeline.OrtInteropLock
                    // keeps the swap from overlapping any other code that holds that lock.
                    lock (TextQueryPipeline.OrtInteropLock)
                    {
                        _vision.Dispose();
                        _vision = CreateVision(-1);
                    }
                    return RunVisionOnce(pixels, out dimensions);
                }
            }
        }

        private float[] RunVisionOnce(float[] pixels, out int[] dimensions)
        {
            long runStart = Stopwatch.GetTimestamp();
            // pixels must hold 3 × 768 × 768 = 1,769,472 floats in the [1, 3, 768, 768] layout
            // that FlorencePreprocessor.Process produces.
            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> run = _vision.Run(new[] { NamedOnnxValue.CreateFromTensor("pixel_values", new DenseTensor<float>(pixels, new[] { 1, 3, 768, 768 })) }))
            {
                long copyStart = Stopwatch.GetTimestamp();
                Interlocked.Add(ref _visionRunTicks, copyStart - runStart);
                // The first output is copied into a managed array before the using block disposes
                // the native results. Encode reads the sequence length and the feature width from
                // indexes 1 and 2 of dimensions.
                Tensor<float> features = run.First().AsTensor<float>();
                dimensions = features.Dimensions.ToArray();
                float[] values = features.ToArray();
                Interlocked.Add(ref _visionCopyTicks, Stopwatch.GetTimestamp() - copyStart);
                return values;
            }
        }

        /// <summary>
        /// Disposes whichever vision session is current, including a CPU replacement created after
        /// a GPU failure.
        /// </summary>
        public void Dispose()
        {
            _vision.Dispose();
            _embed.Dispose();
            _encoder.Dispose();
            _decoder.Dispose();
        }

        /// <summary>Gets and resets the per-stage wall times accumulated since the last call.</summary>
        public string TakeTimings()
        {
            // Example: at a Stopwatch.Frequency of 10,000,000 ticks per second, 25,000,000 ticks
            // give 2500 ms, with the division truncating. Each counter is reset on its own, so
            // ticks added between two exchanges appear in the next report.
            Func<long, long> toMilliseconds = ticks => ticks * 1000 / Stopwatch.Frequency;

            return string.Format(
                "preprocess {0} ms, vision {1} ms ",
                toMilliseconds(Interlocked.Exchange(ref _preprocessTicks, 0)),
                toMilliseconds(Interlocked.Exchange(ref _visionTicks, 0))) +
                string.Format(
                    "(lock wait {0} ms, Run {1} ms, copy {2} ms), ",
                    toMilliseconds(Interlocked.Exchange(ref _visionWaitTicks, 0)),
                    toMilliseconds(Interlocked.Exchange(ref _visionRunTicks, 0)),
                    toMilliseconds(Interlocked.Exchange(ref _visionCopyTicks, 0))) +
                string.Format(
                    "encoder {0} ms, decoder {1} ms",
                    toMilliseconds(Interlocked.Exchange(ref _encoderTicks, 0)),
                    toMilliseconds(Interlocked.Exchange(ref _beamTicks, 0)));
        }

        /// <summary>Generates the caption of an image.</summary>
        public string Caption(Bitmap image)
        {
            long start = Stopwatch.GetTimestamp();
            float[] pixels = FlorencePreprocessor.Process(image);
            Interlocked.Add(ref _preprocessTicks, Stopwatch.GetTimestamp() - start);
            return Caption(pixels);
        }

        /// <summary>
        /// Entry point for pixels already in the preprocessed layout; the preprocess counter is not
        /// touched here.
        /// </summary>
        internal string Caption(float[] pixels)
        {
            Encode(pixels, out DenseTensor<float> hidden, out DenseTensor<long> mask);

            long beamStart = Stopwatch.GetTimestamp();
            List<int> tokens = Beam(hidden, mask);
            Interlocked.Add(ref _beamTicks, Stopwatch.GetTimestamp() - beamStart);

            // Prepend the decoder start token
            var caption = new List<int>(tokens.Count + 1) { 2 };
            // The literal 2 is the StartToken id, and the beam's own tokens begin with the forced
            // BosToken.
            caption.AddRange(tokens);
            return _tokenizer.Decode(caption);
        }

        private void Encode(float[] pixels, out DenseTensor<float> hidden, out DenseTensor<long> mask)
        {
            long visionStart = Stopwatch.GetTimestamp();
            float[] image = RunVision(pixels, out int[] imageDimensions);
            Interlocked.Add(ref _visionTicks, Stopwatch.GetTimestamp() - visionStart);

            // The fixed caption prompt is embedded once per image with the same embedding session
            // that Step uses for single tokens.
            long[] promptIds = FlorenceTokenizer.CaptionPromptIds.Select(id => (long)id).ToArray();
            float[] prompt;
            int[] promptDimensions;
            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> embedded = _embed.Run(new[] { NamedOnnxValue.CreateFromTensor("input_ids", new DenseTensor<long>(promptIds, new[] { 1, promptIds.Length })) }))
            {
                Tensor<float> values = embedded.First().AsTensor<float>();
                prompt = values.ToArray();
                promptDimensions = values.Dimensions.ToArray();
            }

            // The image features come first, followed by the prompt embeddings
            int sequenceLength = imageDimensions[1] + promptDimensions[1];
            // Example: image features of shape [1, 4, 2] and a prompt of shape [1, 3, 2] give
            // sequenceLength 7 and 14 floats, with the first 8 taken from the image and the last 6
            // from the prompt. The prompt width must equal imageDimensions[2] for both copies to
            // fit.
            int dimension = imageDimensions[2];
            float[] embeddings = new float[sequenceLength * dimension];
            Array.Copy(image, 0, embeddings, 0, image.Length);
            Array.Copy(prompt, 0, embeddings, image.Length, prompt.Length);

            // Every position is attended to, so the mask is all ones. Beam passes this same tensor
            // to the decoder as encoder_attention_mask.
            var maskValues = new long[sequenceLength];
            for (int position = 0; position < maskValues.Length; position++)
            {
                maskValues[position] = 1;
            }
            mask = new DenseTensor<long>(maskValues, new[] { 1, sequenceLength });

            long encoderStart = Stopwatch.GetTimestamp();
            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> encoded = _encoder.Run(new[] {
                NamedOnnxValue.CreateFromTensor("inputs_embeds", new DenseTensor<float>(embeddings, new[] { 1, sequenceLength, dimension })),
                NamedOnnxValue.CreateFromTensor("attention_mask", mask) }))
            {
                // Copied because the encoder outputs are freed when the using block ends, while
                // hidden is used at every decoder step.
                hidden = Copy(encoded.First().AsTensor<float>());
            }
            Interlocked.Add(ref _encoderTicks, Stopwatch.GetTimestamp() - encoderStart);
        }

        /// <summary>
        /// Beam search: at each step every live beam runs one decoder step, and its expansions are
        /// pooled and ranked by summed log probability. An end token ranked among the top NumBeams
        /// finishes a hypothesis with a length-normalized score. The search stops once NumBeams
        /// hypotheses have finished, no live beam is left, or MaxNewTokens steps have run. The
        /// result excludes the decoder start token.
        /// </summary>
        private List<int> Beam(DenseTensor<float> hidden, DenseTensor<long> mask)
        {
            var beams = new List<Hypothesis> { new Hypothesis { Score = 0, Tokens = new List<int>(), Past = null } };
            var finished = new List<Tuple<double, List<int>>>();

            for (int step = 0; step < MaxNewTokens; step++)
            {
                var candidates = new List<Hypothesis>();
                foreach (Hypothesis beam in beams)
                {
                    // A beam with no tokens yet feeds StartToken; otherwise its last token drives
                    // the step, because the cache in Past holds the earlier positions.
                    int previous = beam.Tokens.Count == 0 ? StartToken : beam.Tokens[beam.Tokens.Count - 1];
                    double[] logProbabilities = LogSoftmax(Step(previous, hidden, mask, beam.Past, out Dictionary<string, DenseTensor<float>> past));

                    // Only one beam exists at step 0. Forcing BosToken with log probability 0
                    // makes the first token always 0 and leaves the score at 0.
                    if (step == 0)
                    {
                        // The first token must be the Florence start token
                        for (int id = 0; id < logProbabilities.Length; id++)
                        {
                            logProbabilities[id] = id == BosToken ? 0 : double.NegativeInfinity;
                        }
                    }
                    else
                    {
                        BanRepeatedNgrams(beam.Tokens, logProbabilities);
                    }

                    // Tokens banned to negative infinity are skipped. All expansions of one beam
                    // share the same new past dictionary, and Step always builds a fresh
                    // dictionary rather than changing an old one.
                    foreach (int id in TopIndexes(logProbabilities, NumBeams * 2))
                    {
                        if (double.IsNegativeInfinity(logProbabilities[id]))
                        {
                            continue;
                        }

                        var tokens = new List<int>(beam.Tokens.Count + 1);
                        tokens.AddRange(beam.Tokens);
                        tokens.Add(id);
                        candidates.Add(new Hypothesis
                        {
                            Score = beam.Score + logProbabilities[id],
                            Tokens = tokens,
                            Past = past
                        });
                    }
                }

                // Walking the candidates in score order, an end token outside the top NumBeams
                // ranks is dropped. Other candidates refill the beam until it holds NumBeams, and
                // the walk then stops early.
                candidates = candidates.OrderByDescending(candidate => candidate.Score).ToList();
                var next = new List<Hypothesis>();
                for (int index = 0; index < candidates.Count; index++)
                {
                    Hypothesis candidate = candidates[index];
                    if (candidate.Tokens[candidate.Tokens.Count - 1] == EosToken)
                    {
                        // Only an end token among the NumBeams most probable
                        // expansions of this step finishes a hypothesis.
                        if (index < NumBeams)
                        {
                            // Example: a score of -3.0 over 6 tokens normalizes to -0.5, which
                            // beats -4.0 over 4 tokens at -1.0.
                            finished.Add(Tuple.Create(candidate.Score / candidate.Tokens.Count, candidate.Tokens));
                        }
                    }
                    else
                    {
                        next.Add(candidate);
                    }

                    if (next.Count == NumBeams)
                    {
                        break;
                    }
                }

                beams = next;
                // Finished entries carry over between steps, so three end tokens spread across
                // several steps also stop the search.
                if (finished.Count >= NumBeams || next.Count == 0)
                {
                    break;
                }
            }

            // Reached when 64 steps pass with nothing finished. The live beams are then scored the
            // same way, and Max guards against an empty token list.
            if (finished.Count == 0)
            {
                foreach (Hypothesis beam in beams)
                {
                    finished.Add(Tuple.Create(beam.Score / System.Math.Max(1, beam.Tokens.Count), beam.Tokens));
                }
            }

            // Only when nothing finished and no live beam remained; Caption then decodes just the
            // start token.
            if (finished.Count == 0)
            {
                return new List<int>();
            }

            // The strict comparison keeps the earliest entry when scores tie.
            Tuple<double, List<int>> best = finished[0];
            foreach (Tuple<double, List<int>> candidate in finished)
            {
                if (candidate.Item1 > best.Item1)
                {
                    best = candidate;
                }
            }
            return best.Item2;
        }

        /// <summary>
        /// Runs one decoder position for tokenId and returns the logits of that position. newPast
        /// receives the cache to pass to the next step of the same beam.
        /// </summary>
        private float[] Step(int tokenId, DenseTensor<float> hidden, DenseTensor<long> mask, Dictionary<string, DenseTensor<float>> past, out Dictionary<string, DenseTensor<float>> newPast)
        {
            bool first = past == null;

            DenseTensor<float> embedding;
            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> embedded = _embed.Run(new[] { NamedOnnxValue.CreateFromTensor("input_ids", new DenseTensor<long>(new[] { (long)tokenId }, new[] { 1, 1 })) }))
            {
                embedding = Copy(embedded.First().AsTensor<float>());
            }

            var inputs = new List<NamedOnnxValue>(_pastNames.Length + 4)
            {
                NamedOnnxValue.CreateFromTensor("inputs_embeds", embedding),
                NamedOnnxValue.CreateFromTensor("encoder_hidden_states", hidden),
                NamedOnnxValue.CreateFromTensor("encoder_attention_mask", mask)
            };
            // Without a cache the decoder ignores the past inputs, so empty
            // tensors are passed for them.
            foreach (string name in _pastNames)
            {
                // On the first step the cache inputs are zero-length tensors of shape [1, Heads,
                // 0, HeadDim], and use_cache_branch is false.
                inputs.Add(NamedOnnxValue.CreateFromTensor(name, first
                    ? new DenseTensor<float>(new float[0], new[] { 1, Heads, 0, HeadDim })
                    : past[name]));
            }
            inputs.Add(NamedOnnxValue.CreateFromTensor("use_cache_branch", new DenseTensor<bool>(new[] { !first }, new[] { 1 })));

            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> outputs = _decoder.Run(inputs))
            {
                var values = outputs.ToDictionary(value => value.Name);
                // The first output is read as the logits. Only its last vocabularySize values are
                // kept; for logits of shape [1, 1, V], the copy starts at offset 0.
                Tensor<float> logits = outputs.First().AsTensor<float>();
                int[] dimensions = logits.Dimensions.ToArray();
                int vocabularySize = dimensions[dimensions.Length - 1];
                float[] flat = logits.ToArray();
                var lastStep = new float[vocabularySize];
                Array.Copy(flat, flat.Length - vocabularySize, lastStep, 0, vocabularySize);

                newPast = new Dictionary<string, DenseTensor<float>>(_pastNames.Length);
                foreach (string present in _presentNames)
                {
                    // An output named "present" plus a suffix maps to "past_key_values" plus the
                    // same suffix.
                    string name = "past_key_values" + present.Substring("present".Length);
                    // Entries containing ".decoder." are refreshed at every step. The others are
                    // copied only on the first step and then reused unchanged from the previous
                    // past.
                    if (first || name.Contains(".decoder."))
                    {
                        newPast[name] = Copy(values[present].AsTensor<float>());
                    }
                    else
                    {
                        newPast[name] = past[name];
                    }
                }

                return lastStep;
            }
        }

        /// <summary>
        /// Subtracting the maximum before Exp keeps it from overflowing. Example: logits [2, 1, 0]
        /// center to [0, -1, -2], the sum is about 1.503, its log about 0.408, and the result is
        /// about [-0.408, -1.408, -2.408].
        /// </summary>
        private static double[] LogSoftmax(float[] logits)
        {
            double maximum = double.NegativeInfinity;
            foreach (float value in logits)
            {
                if (value > maximum)
                {
                    maximum = value;
                }
            }

            var centered = new double[logits.Length];
            double sum = 0;
            for (int id = 0; id < logits.Length; id++)
            {
                centered[id] = logits[id] - maximum;
                sum += System.Math.Exp(centered[id]);
            }

            double logSum = System.Math.Log(sum);
            for (int id = 0; id < centered.Length; id++)
            {
                centered[id] -= logSum;
            }
            return centered;
        }

        /// <summary>
        /// Example: for tokens [5, 7, 9, 5, 7], the last two tokens are [5, 7]. Window 0 also
        /// starts with 5, 7, so the token after it, 9, is set to negative infinity. Windows 1 and 2
        /// do not match.
        /// </summary>
        private static void BanRepeatedNgrams(List<int> tokens, double[] logProbabilities)
        {
            if (tokens.Count < NoRepeatNgram - 1)
            {
                return;
            }

            // A token is banned when it would reproduce a trigram that is
            // already in the sequence.
            int prefixStart = tokens.Count - (NoRepeatNgram - 1);
            for (int start = 0; start <= tokens.Count - NoRepeatNgram; start++)
            {
                bool repeated = true;
                for (int offset = 0; offset < NoRepeatNgram - 1 && repeated; offset++)
                {
                    repeated = tokens[start + offset] == tokens[prefixStart + offset];
                }
                if (repeated)
                {
                    logProbabilities[tokens[start + NoRepeatNgram - 1]] = double.NegativeInfinity;
                }
            }
        }

        /// <summary>
        /// Keeps best sorted in descending order by insertion. Example: values [0.1, 0.5, 0.3, 0.5]
        /// with count 2 give [1, 3]. A tie does not displace an earlier index ahead of it. Fewer
        /// values than count return only the filled entries.
        /// </summary>
        private static int[] TopIndexes(double[] values, int count)
        {
            var indexes = new int[count];
            var best = new double[count];
            int filled = 0;
            for (int id = 0; id < values.Length; id++)
            {
                double value = values[id];
                if (filled == count && value <= best[count - 1])
                {
                    continue;
                }

                int position = filled < count ? filled++ : count - 1;
                for (; position > 0 && best[position - 1] < value; position--)
                {
                    best[position] = best[position - 1];
                    indexes[position] = indexes[position - 1];
                }
                best[position] = value;
                indexes[position] = id;
            }
            return indexes.Take(filled).ToArray();
        }

        /// <summary>
        /// Copies a float tensor out of a run's output buffers.
        /// </summary>
        private static DenseTensor<float> Copy(Tensor<float> tensor) =>
            new DenseTensor<float>(tensor.ToArray(), tensor.Dimensions.ToArray());

        /// <summary>
        /// Score is the sum of log probabilities of Tokens. Tokens excludes the start token, and
        /// Past is null until the first decoder step.
        /// </summary>
        private sealed class Hypothesis
        {
            public double Score;
            public List<int> Tokens;
            public Dictionary<string, DenseTensor<float>> Past;
        }
    }
}
