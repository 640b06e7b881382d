using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Prinotix.Proxy;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Prinotix.AssetAI.TextSearch;

/// <summary>
/// Hand-rolled (no Microsoft.ML.OnnxRuntime.Transformers dependency) decoding for the query-rewrite
/// seq2seq. Greedy (<c>numBeams</c> &lt;= 1) or simple length-normalized beam search in the style
/// of <c>fastT5</c>.
/// fastT5's 2-step (decoder + decoder_with_past) algorithm covers both:
/// <list type="number">
///   <item><term>Step 1</term><description>
///     Run plain <b>decoder</b> once with just <c>[decoder_start]</c>. Its outputs are
///     <c>logits</c> and per-layer <c>present.{i}.decoder.key/value</c> + <c>present.{i}.encoder.key/value</c>.
///     Greedy: argmax over the last token’s vocab distribution. Beam: keep top
///     <c>min(2*numBeams, vocab)</c> and split each into either a terminating (EOS)
///     hypothesis or a live beam — fastT5's expansion, which behaves differently from
///     HuggingFace's when EOS is among the top-k but is equivalent for the beams it keeps.
///   </description></item>
///   <item><term>Step 2..N</term><description>
///     Run <b>decoder_with_past</b> with one token (the last of each live beam) at positions
///     followed by all <c>past_key_values.{i}.*</c> tensors. Only its <c>present.*.decoder.*</c>
///     outputs feed into the next step; the encoder caches from step 1 are reused.
///   </description></item>
/// </list>
/// <c>input_ids</c> are int64 tensors of shape [batch=numBeams, seq_length]; inputs are matched
/// by the names in the session's input metadata to stay model-agnostic.
/// </summary>
internal static class Seq2SeqGreedyDecoder
{
    /// <summary>
    /// Tokens exclude the start ids. StepMs has one entry per with-past run and is empty when
    /// decoding ends after step 1.
    /// </summary>
    public sealed class Result
    {
        public List<int> Tokens;
        public long FirstDecodeMs;
        public List<long> StepMs;
    }

    /// <summary>
    /// <paramref name="numBeams"/> &lt;= 1 is pure greedy decoding (fastT5 with NumBeams == 1);
    /// higher values run length-normalized beam search (fastT5 with NumBeams &gt; 1) — see the
    /// class summary.
    /// </summary>
    public static Result Run(
        InferenceSession decoder,
        InferenceSession decoderWithPast,
        DenseTensor<float> encoderHiddenStates,
        DenseTensor<long> encoderAttentionMask,
        long[] decoderStartIds,
        int eosId,
        int maxNewTokens,
        int bannedTokenId,
        int numBeams = 1,
        double lengthPenalty = 1.0)
    {
        // Any numBeams of 1 or less, including zero or a negative value, selects greedy decoding,
        // and lengthPenalty is then ignored.
        if (numBeams > 1)
        {
            return RunBeam(decoder, decoderWithPast, encoderHiddenStates, encoderAttentionMask,
                decoderStartIds, eosId, maxNewTokens, bannedTokenId, numBeams, lengthPenalty);
        }

        return RunGreedy(decoder, decoderWithPast, encoderHiddenStates, encoderAttentionMask,
            decoderStartIds, eosId, maxNewTokens, bannedTokenId);
    }

    private static Result RunGreedy(
        InferenceSession decoder,
        InferenceSession decoderWithPast,
        DenseTensor<float> encoderHiddenStates,
        DenseTensor<long> encoderAttentionMask,
        long[] decoderStartIds,
        int eosId,
        int maxNewTokens,
        int bannedTokenId)
    {
        // Pull input/output metadata once.
        var dInputNames = decoder.InputMetadata.Keys.ToArray();
        var dOutputNames = decoder.OutputMetadata.Keys.ToArray();
        var dwpInputNames = decoderWithPast.InputMetadata.Keys.ToArray();
        var dwpOutputNames = decoderWithPast.OutputMetadata.Keys.ToArray();

        var tokens = new List<int>(maxNewTokens);
        var stepMs = new List<long>(maxNewTokens);
        var sw = Stopwatch.StartNew();

        // ---- Step 1: plain decoder with [start] ----
        var startTensor = new DenseTensor<long>(decoderStartIds, new[] { 1, decoderStartIds.Length });
        var firstInputs = new List<NamedOnnxValue>(dInputNames.Length);
        foreach (var n in dInputNames)
        {
            switch (n)
            {
                case "input_ids":
                    firstInputs.Add(NamedOnnxValue.CreateFromTensor(n, startTensor));
                    break;
                case "encoder_hidden_states":
                    firstInputs.Add(NamedOnnxValue.CreateFromTensor(n, encoderHiddenStates));
                    break;
                case "encoder_attention_mask":
                    firstInputs.Add(NamedOnnxValue.CreateFromTensor(n, encoderAttentionMask));
                    break;
                    // "use_cache_branch" intentionally omitted: legacy non-merged decoder doesn't have it.
            }
        }

        var past = new Dictionary<string, DenseTensor<float>>(StringComparer.Ordinal);
        int argmax;
        using (var firstOut = decoder.Run(firstInputs))
        {
            argmax = TakeArgmaxAndPast(firstOut, dOutputNames, past, bannedTokenId);
        }
        long firstMs = sw.ElapsedMilliseconds;
        // The first token is added even if it is EOS, so the loop below is skipped and the trim
        // removes it, giving an empty result.
        tokens.Add(argmax);

        // ---- Steps 2..N: decoder_with_past with one token ----
        while (argmax != eosId && tokens.Count < maxNewTokens)
        {
            // In greedy mode only the newest token is fed; the with-past decoder gets the earlier
            // positions from the cached past tensors.
            var oneTokenIds = new DenseTensor<long>(new long[] { argmax }, new[] { 1, 1 });
            var inputs = new List<NamedOnnxValue>(dwpInputNames.Length);
            foreach (var n in dwpInputNames)
            {
                if (n == "input_ids")
                {
                    inputs.Add(NamedOnnxValue.CreateFromTensor(n, oneTokenIds));
                }
                else if (n == "encoder_hidden_states")
                {
                    inputs.Add(NamedOnnxValue.CreateFromTensor(n, encoderHiddenStates));
                }
                else if (n == "encoder_attention_mask")
                {
                    inputs.Add(NamedOnnxValue.CreateFromTensor(n, encoderAttentionMask));
                }
                else if (past.TryGetValue(n, out var pv))
                {
                    inputs.Add(NamedOnnxValue.CreateFromTensor(n, pv));
                }
                    // use_cache_branch omitted (decoderWithPast is the non-merged variant).
            }

            // The stopwatch is restarted so that each StepMs entry times one with-past run only.
            // firstMs, by contrast, also covers building the step-1 inputs.
            sw.Restart();
            using (var nextOut = decoderWithPast.Run(inputs))
            {
                argmax = TakeArgmaxAndPast(nextOut, dwpOutputNames, past, bannedTokenId, decoderPastOnly: true);
            }
            long stepEllapsed = sw.ElapsedMilliseconds;
            stepMs.Add(stepEllapsed);
            // Steps longer than 2000 ms are logged but not aborted; decoding continues.
            if (stepEllapsed > 2000)
            {
                Logging.Instance.Warn($"[TextQuery] seq2seq decode step {stepMs.Count} took {stepEllapsed} ms (contention?)");
            }
            tokens.Add(argmax);
        }

        // Drop trailing EOS to match HuggingFace generate's clean output. (HF keeps EOS
        // in pad-padded paths but trims at decode-time via skip_special_tokens=True.)
        if (tokens.Count > 0 && tokens[tokens.Count - 1] == eosId)
        {
            tokens.RemoveAt(tokens.Count - 1);
        }

        return new Result { Tokens = tokens, FirstDecodeMs = firstMs, StepMs = stepMs };
    }

    private static Result RunBeam(
        InferenceSession decoder,
        InferenceSession decoderWithPast,
        DenseTensor<float> encoderHiddenStates,
        DenseTensor<long> encoderAttentionMask,
        long[] decoderStartIds,
        int eosId,
        int maxNewTokens,
        int bannedTokenId,
        int numBeams,
        double lengthPenalty)
    {
        // Beam search after fastT5's SimpleBeamHandler. Expansion is fastT5's, not
        // HuggingFace's: from the top-k (k = min(2*numBeams, vocab)) each candidate
        // whose token is EOS becomes a *terminating* hypothesis (scored by its log-prob at that
        // point, NOT extended by EOS; only among the first numBeams candidates); only the first
        // numBeams non-EOS candidates become live beams, and traversal stops as soon as numBeams
        // beams are collected (so fewer than numBeams live beams can result when EOS dominates the
        // top-k). Generated output therefore never contains EOS — the trim below is a no-op.
        // Ranking is by length-normalized score sumLogProb / length^lengthPenalty; the result is
        // the best over live beams plus stored finished ones.
        var dInputNames = decoder.InputMetadata.Keys.ToArray();
        var dOutputNames = decoder.OutputMetadata.Keys.ToArray();
        var dwpInputNames = decoderWithPast.InputMetadata.Keys.ToArray();
        var dwpOutputNames = decoderWithPast.OutputMetadata.Keys.ToArray();

        var stepMs = new List<long>(maxNewTokens);
        var sw = Stopwatch.StartNew();

        // ---- Step 1: plain decoder with [start]; expand the start token into the beams ----
        var startTensor = new DenseTensor<long>(decoderStartIds, new[] { 1, decoderStartIds.Length });
        var firstInputs = new List<NamedOnnxValue>(dInputNames.Length);
        foreach (var n in dInputNames)
        {
            switch (n)
            {
                case "input_ids":
                    firstInputs.Add(NamedOnnxValue.CreateFromTensor(n, startTensor));
                    break;
                case "encoder_hidden_states":
                    firstInputs.Add(NamedOnnxValue.CreateFromTensor(n, encoderHiddenStates));
                    break;
                case "encoder_attention_mask":
                    firstInputs.Add(NamedOnnxValue.CreateFromTensor(n, encoderAttentionMask));
                    break;
            }
        }

        var past = new Dictionary<string, DenseTensor<float>>(StringComparer.Ordinal);
        float[][] firstLogits;
        using (var firstOut = decoder.Run(firstInputs))
        {
            firstLogits = TakeLastLogitsAndPast(firstOut, dOutputNames, past, batch: 1);
        }

        long firstMs = sw.ElapsedMilliseconds;

        var probs = new float[firstLogits[0].Length];
        LogSoftmaxInPlace(firstLogits[0], bannedTokenId, probs);
        var finished = new BeamHypotheses(numBeams, lengthPenalty);
        // Taking twice as many candidates as beams leaves room for numBeams live beams even when
        // EOS fills some top slots. When the vocabulary is smaller than that, k is capped so TopK
        // never reports more indices than exist.
        int k = Math.Min(2 * numBeams, probs.Length);
        var topK = TopK(probs, k);

        var beamTokens = new List<int>(numBeams);
        var beamScores = new List<double>(numBeams);
        for (int i = 0; i < topK.Length && beamTokens.Count < numBeams; i++)
        {
            int token = topK[i];
            if (token == eosId)
            {
                // Only an EOS inside the first numBeams ranks becomes a finished hypothesis; an
                // EOS ranked lower is dropped and not replaced.
                if (i < numBeams)
                {
                    // Terminating EOS candidate; ranked as EOS appended at its log-prob position.
                    finished.Add(probs[token], new List<int>(), scoredLength: 1);
                }
            }
            else
            {
                beamScores.Add(probs[token]);
                beamTokens.Add(token);
            }
        }

        // This happens only when every candidate in the top-k is EOS. The best finished
        // hypothesis, or an empty list, is then the whole answer, and the with-past decoder never
        // runs.
        if (beamTokens.Count == 0)
        {
            return new Result { Tokens = finished.Best ?? new List<int>(), FirstDecodeMs = firstMs, StepMs = stepMs };
        }

        // From here on numBeams is the number of live beams actually formed, which can be smaller
        // than requested. The batch size of every later tensor follows this value, while finished
        // keeps the capacity it got at construction.
        numBeams = beamTokens.Count;
        var beamScoresArr = beamScores.ToArray();
        var beams = new List<int>[numBeams];
        for (int i = 0; i < numBeams; i++)
        {
            beams[i] = new List<int>(maxNewTokens) { beamTokens[i] };
        }

        // Step 1 ran with batch 1: replicate the encoder states, the mask and every past
        // tensor across the live beams.
        var encoderHiddenStatesBeams = TileBatch(encoderHiddenStates, numBeams);
        var encoderAttentionMaskBeams = TileBatch(encoderAttentionMask, numBeams);
        foreach (var key in past.Keys.ToArray())
        {
            past[key] = TileBatch(past[key], numBeams);
        }

        var lastTokens = new long[numBeams];
        bool complete = false;
        // Every live beam gains exactly one token per step, so beams[0] shows the length of all of
        // them.
        while (beams[0].Count < maxNewTokens)
        {
            for (int i = 0; i < numBeams; i++)
            {
                lastTokens[i] = beams[i][beams[i].Count - 1];
            }

            var nextIds = new DenseTensor<long>(lastTokens, new[] { numBeams, 1 });
            var inputs = new List<NamedOnnxValue>(dwpInputNames.Length);
            foreach (var n in dwpInputNames)
            {
                if (n == "input_ids")
                {
                    inputs.Add(NamedOnnxValue.CreateFromTensor(n, nextIds));
                }
                else if (n == "encoder_hidden_states")
                {
                    inputs.Add(NamedOnnxValue.CreateFromTensor(n, encoderHiddenStatesBeams));
                }
                else if (n == "encoder_attention_mask")
                {
                    inputs.Add(NamedOnnxValue.CreateFromTensor(n, encoderAttentionMaskBeams));
                }
                else if (past.TryGetValue(n, out var pv))
                {
                    inputs.Add(NamedOnnxValue.CreateFromTensor(n, pv));
                }
            }

            sw.Restart();
            float[][] nextLogits;
            using (var nextOut = decoderWithPast.Run(inputs))
            {
                nextLogits = TakeLastLogitsAndPast(nextOut, dwpOutputNames, past, numBeams, decoderPastOnly: true);
            }

            long stepEllapsed = sw.ElapsedMilliseconds;
            stepMs.Add(stepEllapsed);
            if (stepEllapsed > 2000)
            {
                Logging.Instance.Warn($"[TextQuery] seq2seq beam step {stepMs.Count} took {stepEllapsed} ms (contention?)");
            }

            // Each parent contributes its own top k. The global sort then chooses among up to
            // numBeams*k candidates, so one parent may supply several children.
            k = Math.Min(2 * numBeams, nextLogits[0].Length);
            var candidates = new List<Candidate>(numBeams * k);
            for (int i = 0; i < numBeams; i++)
            {
                // probs is overwritten for each beam, so its values must be read before the next
                // beam's pass. Here that happens straight away inside the foreach.
                LogSoftmaxInPlace(nextLogits[i], bannedTokenId, probs);
                foreach (int token in TopK(probs, k))
                {
                    // Scores are cumulative log-probs. For example, a parent at -1.2 plus a token
                    // at -0.5 gives -1.7. Length normalization applies only when a hypothesis is
                    // stored in finished.
                    candidates.Add(new Candidate(beamScoresArr[i] + probs[token], i, token));
                }
            }

            // The comparison is by descending score. List.Sort is not stable, so the order of
            // candidates with equal scores is not fixed.
            candidates.Sort((x, y) => y.Score.CompareTo(x.Score));
            var selection = SelectBeamStep(candidates, eosId, numBeams);
            foreach (var terminated in selection.Terminated)
            {
                var hist = new List<int>(beams[terminated.Beam]);
                // The history is copied so that later beam updates cannot change a stored
                // hypothesis. The +1 counts the EOS in the scored length, although the EOS is not
                // appended.
                finished.Add(terminated.Score, hist, hist.Count + 1);
            }

            // When EOS crowds the candidates, fewer than numBeams non-EOS tokens exist. Search
            // then stops, and the remaining live beams are scored below.
            if (!selection.IsComplete)
            {
                break;
            }

            var newBeams = new List<int>[numBeams];
            for (int i = 0; i < numBeams; i++)
            {
                // Each new beam is a copy of its parent's tokens plus the chosen token. Copying is
                // needed because several rows can share the same parent.
                newBeams[i] = new List<int>(beams[selection.Parents[i]]) { selection.Tokens[i] };
                beamScoresArr[i] = selection.Scores[i];
            }

            beams = newBeams;
            // fastT5's UpdateDecoderWithPastKeyValues: gather each row's decoder self-attention
            // past from its chosen parent beam so every live row holds its own hypothesis's past.
            ReorderDecoderPast(past, selection.Parents);
            // The finished set never holds more than its capacity, so this is true only once it is
            // full.
            if (finished.Count >= numBeams)
            {
                complete = true;
                break;
            }
        }

        // This also runs when maxNewTokens is reached, or when the loop breaks on an incomplete
        // selection. Live beams are then scored by their own length, with no EOS added.
        if (!complete)
        {
            // The search stopped before enough hypotheses finished: the live beams compete
            // with the finished ones, scored by their own length.
            for (int i = 0; i < numBeams; i++)
            {
                var hist = new List<int>(beams[i]);
                finished.Add(beamScoresArr[i], hist, hist.Count);
            }
        }

        // finished is non-empty whenever live beams exist, because they were just added above.
        // beams[0] is used only when the set filled up without those live beams being added.
        var best = finished.Best ?? beams[0];
        if (best.Count > 0 && best[best.Count - 1] == eosId)
        {
            best.RemoveAt(best.Count - 1);
        }

        return new Result { Tokens = best, FirstDecodeMs = firstMs, StepMs = stepMs };
    }

    internal struct Candidate
    {
        public readonly double Score;
        public readonly int Beam;
        public readonly int Token;

        public Candidate(double score, int beam, int token)
        {
            Score = score;
            Beam = beam;
            Token = token;
        }
    }

    /// <summary>One beam-step partition of the sorted candidate list (fastT5 SimpleBeamHandler).</summary>
    internal sealed class BeamStepSelection
    {
        public List<Candidate> Terminated = new List<Candidate>();
        public int[] Tokens;
        public int[] Parents;
        public double[] Scores;

        public bool IsComplete;
    }

    /// <summary>
    /// Partition sorted candidates the way fastT5's SimpleBeamHandler does: walking the
    /// list in order, an EOS candidate becomes a *terminating* hypothesis (collected only among the
    /// first numBeams candidates), while non-EOS candidates are taken in order as the beams for the
    /// next step until numBeams are collected. <see cref="BeamStepSelection.IsComplete"/> is false
    /// when EOS crowds the top-k and fewer than numBeams live beams can be formed.
    /// </summary>
    internal static BeamStepSelection SelectBeamStep(IReadOnlyList<Candidate> sortedCandidates, int eosId, int numBeams)
    {
        var selection = new BeamStepSelection
        {
            Tokens = new int[numBeams],
            Parents = new int[numBeams],
            Scores = new double[numBeams],
        };
        int count = 0;
        for (int i = 0; i < sortedCandidates.Count; i++)
        {
            var cand = sortedCandidates[i];
            // An EOS beyond the first numBeams positions is skipped. It is neither finished nor a
            // beam, and the walk continues past it.
            if (cand.Token == eosId)
            {
                if (i < numBeams)
                {
                    selection.Terminated.Add(cand);
                }
            }
            else
            {
                selection.Tokens[count] = cand.Token;
                selection.Parents[count] = cand.Beam;
                selection.Scores[count] = cand.Score;
                count++;
                // Stopping at numBeams means lower candidates are never examined, not even an EOS
                // that would fall inside the first numBeams ranks.
                if (count == numBeams)
                {
                    break;
                }
            }
        }

        // Unfilled slots in Tokens, Parents and Scores stay 0 when this is false. Callers must
        // check IsComplete before using them.
        selection.IsComplete = count == numBeams;
        return selection;
    }

    /// <summary>Length-normalized beam score: sumLogProb / length^alpha (higher is better).</summary>
    internal static double NormalizeScore(double sumLogProb, int length, double lengthPenalty)
    {
        // For example, sumLogProb -3.0 with length 3 and penalty 1.0 gives -1.0. With penalty 0 no
        // normalization is applied. A length of zero or less returns the raw sum, which avoids
        // dividing by zero.
        return length <= 0 ? sumLogProb : sumLogProb / Math.Pow(length, lengthPenalty);
    }

    /// <summary>
    /// Fixed-capacity best-set keeping the highest-scoring hypotheses up to its capacity;
    /// <see cref="Best"/> is the argmax over the survivors (deterministic: the first
    /// collected hypothesis wins ties).
    /// </summary>
    internal sealed class BeamHypotheses
    {
        private readonly List<KeyValuePair<double, List<int>>> _items;
        private readonly int _capacity;
        private readonly double _lengthPenalty;

        public BeamHypotheses(int capacity, double lengthPenalty)
        {
            _capacity = capacity;
            _lengthPenalty = lengthPenalty;
            _items = new List<KeyValuePair<double, List<int>>>(capacity + 1);
        }

        public int Count => _items.Count;

        public void Add(double sumLogProb, List<int> hypothesis, int scoredLength)
        {
            _items.Add(new KeyValuePair<double, List<int>>(
                NormalizeScore(sumLogProb, scoredLength, _lengthPenalty), hypothesis));
            // The list holds at most capacity+1 items. After an add that pushes it over, the
            // single lowest-scored item is evicted.
            if (_items.Count <= _capacity)
            {
                return;
            }

            int worst = 0;
            for (int i = 1; i < _items.Count; i++)
            {
                // The comparison is strict, so among equal lowest scores the earliest one is
                // evicted.
                if (_items[i].Key < _items[worst].Key)
                {
                    worst = i;
                }
            }

            _items.RemoveAt(worst);
        }

        public List<int> Best
        {
            get
            {
                if (_items.Count == 0)
                {
                    return null;
                }

                int bestIndex = 0;
                for (int i = 1; i < _items.Count; i++)
                {
                    // The comparison is strict, so the first hypothesis with the top score is
                    // returned among ties.
                    if (_items[i].Key > _items[bestIndex].Key)
                    {
                        bestIndex = i;
                    }
                }

                return _items[bestIndex].Value;
            }
        }
    }

    /// <summary>
    /// Pull <c>logits[0, last_position, ...]</c> and the matching <c>present.{i}.{decoder|encoder}.{key|value}</c>
    /// tensors from a decoder run. Returns the argmax over the logits vocab dim, skipping the banned
    /// padding index. Past tensors land in <paramref name="past"/> keyed by their <c>past_key_values.{i}.*</c>
    /// counterpart name so the next loop iteration can drop them into the cached-decoder input slots.
    /// </summary>
    /// <param name="decoderPastOnly">
    /// fastT5 NoBeamHandler.UpdateDecoderWithPastKeyValues semantics: only the decoder self-attn
    /// caches (<c>present.*.decoder.*</c>) roll forward; the encoder caches are computed once in
    /// step 1 and stay fixed.
    /// </param>
    private static int TakeArgmaxAndPast(
        IDisposableReadOnlyCollection<DisposableNamedOnnxValue> results,
        string[] outputNames,
        Dictionary<string, DenseTensor<float>> past,
        int bannedTokenId,
        bool decoderPastOnly = false)
    {
        // The value stays -1 when the outputs contain no "logits", or when every allowed logit is
        // -inf or NaN.
        int argmax = -1;
        for (int i = 0; i < outputNames.Length; i++)
        {
            string name = outputNames[i];
            if (name == "logits")
            {
                var t = results[i].AsTensor<float>().ToDenseTensor();
                int vocab = t.Dimensions[2];
                // This is the offset of the last sequence position in batch row 0. For example,
                // with seq_length 3 and vocab 32000, the row starts at 64000.
                int rowStart = (t.Dimensions[1] - 1) * vocab;       // batch=1, take last sequence position
                var span = t.Buffer.Span.Slice(rowStart, vocab);
                float best = float.NegativeInfinity;
                for (int v = 0; v < vocab; v++)
                {
                    if (v == bannedTokenId)
                    {
                        continue;
                    }

                    if (span[v] > best)
                    {
                        best = span[v];
                        argmax = v;
                    }
                }
            }
            else if (name.StartsWith("present.", StringComparison.Ordinal))
            {
                // In step 1 the encoder caches are stored as well, and later steps keep reusing
                // them. Without this filter, with-past outputs would replace them in past.
                if (decoderPastOnly && !name.Contains(".decoder."))
                {
                    continue;
                }

                // Model emits:  present.{i}.decoder.key,  present.{i}.decoder.value,
                //               present.{i}.encoder.key,  present.{i}.encoder.value
                string pastName = "past_key_values." + name.Substring("present.".Length);
                past[pastName] = results[i].AsTensor<float>().ToDenseTensor();
            }
        }

        return argmax;
    }

    /// <summary>
    /// Beam-search variant of <see cref="TakeArgmaxAndPast"/>: takes every (batch=<paramref name="batch"/>,
    /// last-position) logits row instead of a single argmax (log-softmax is computed later
    /// into one reusable vocab-sized buffer per beam) and stashes the present.* tensors.
    /// </summary>
    private static float[][] TakeLastLogitsAndPast(
        IDisposableReadOnlyCollection<DisposableNamedOnnxValue> results,
        string[] outputNames,
        Dictionary<string, DenseTensor<float>> past,
        int batch,
        bool decoderPastOnly = false)
    {
        float[][] logits = null;
        for (int i = 0; i < outputNames.Length; i++)
        {
            string name = outputNames[i];
            if (name == "logits")
            {
                var t = results[i].AsTensor<float>().ToDenseTensor();
                int seqLen = t.Dimensions[1];
                int vocab = t.Dimensions[2];
                var span = t.Buffer.Span;
                logits = new float[batch][];
                for (int row = 0; row < batch; row++)
                {
                    var dest = logits[row] = new float[vocab];
                    // This copies the last position of each batch row. For example, with seqLen 1
                    // and vocab 32000, row 2 starts at (2*1+0)*32000 = 64000.
                    span.Slice((row * seqLen + seqLen - 1) * vocab, vocab).CopyTo(dest);
                }
            }
            else if (name.StartsWith("present.", StringComparison.Ordinal))
            {
                if (decoderPastOnly && !name.Contains(".decoder."))
                {
                    continue;
                }

                string pastName = "past_key_values." + name.Substring("present.".Length);
                past[pastName] = results[i].AsTensor<float>().ToDenseTensor();
            }
        }

        return logits;
    }

    /// <summary>
    /// Log-softmax of <paramref name="logits"/> (max-subtracted) into <paramref name="destination"/>,
    /// with the banned padding token set to -inf; the exponentials of the remaining entries sum to 1.
    /// </summary>
    internal static void LogSoftmaxInPlace(float[] logits, int bannedTokenId, float[] destination)
    {
        float max = float.NegativeInfinity;
        for (int v = 0; v < logits.Length; v++)
        {
            // Subtracting the maximum keeps Math.Exp from overflowing on large logits. The banned
            // token is left out of both the maximum and the sum.
            if (v != bannedTokenId && logits[v] > max)
            {
                max = logits[v];
            }
        }

        double sum = 0;
        for (int v = 0; v < logits.Length; v++)
        {
            if (v != bannedTokenId)
            {
                sum += Math.Exp(logits[v] - max);
            }
        }

        // Example: logits [2, 1, 0] with token 2 banned give max 2 and sum e^0 + e^-1 ≈ 1.368, so
        // logSum ≈ 0.313. The result is [-0.313, -1.313, -inf].
        float logSum = (float)Math.Log(sum);
        for (int v = 0; v < logits.Length; v++)
        {
            destination[v] = v == bannedTokenId ? float.NegativeInfinity : logits[v] - max - logSum;
        }
    }

    /// <summary>
    /// Indices of the <paramref name="k"/> largest values in descending order; among equal scores
    /// the earlier index comes first. -inf values are never taken; unfilled slots hold -1.
    /// </summary>
    internal static int[] TopK(float[] values, int k)
    {
        var indices = new int[k];
        var scores = new float[k];
        for (int i = 0; i < k; i++)
        {
            indices[i] = -1;
            scores[i] = float.NegativeInfinity;
        }

        for (int v = 0; v < values.Length; v++)
        {
            float value = values[v];
            // Because the comparison is <=, a value equal to the current k-th score is not
            // inserted. An earlier index therefore keeps its place among ties, and -inf never
            // fills a slot.
            if (value <= scores[k - 1])
            {
                continue;
            }

            int j = k - 1;
            // The comparison is strict, so the shift stops before an equal score and the new index
            // lands after it. For example, values [5, 7, 5] with k 2 give [1, 0].
            while (j > 0 && scores[j - 1] < value)
            {
                indices[j] = indices[j - 1];
                scores[j] = scores[j - 1];
                j--;
            }

            indices[j] = v;
            scores[j] = value;
        }

        return indices;
    }

    /// <summary>Replicate a [1, ...] tensor into [<paramref name="numBeams"/>, ...] by block copy.</summary>
    internal static DenseTensor<T> TileBatch<T>(DenseTensor<T> source, int numBeams)
    {
        var dims = source.Dimensions.ToArray();
        int rowLength = 1;
        // This is the element count of one batch row. For example, dims [1, 8, 5, 64] give 8*5*64
        // = 2560.
        for (int i = 1; i < dims.Length; i++)
        {
            rowLength *= dims[i];
        }

        var newDims = (int[])dims.Clone();
        newDims[0] = numBeams;
        var tiled = new DenseTensor<T>(newDims);
        var sourceSpan = source.Buffer.Span.Slice(0, rowLength);
        var destSpan = tiled.Buffer.Span;
        for (int i = 0; i < numBeams; i++)
        {
            sourceSpan.CopyTo(destSpan.Slice(i * rowLength, rowLength));
        }

        return tiled;
    }

    /// <summary>Reorder dim-0 of every decoder (self-attention) past tensor so row i holds beam parents[i]'s past (fastT5 UpdateDecoderWithPastKeyValues).</summary>
    internal static void ReorderDecoderPast(Dictionary<string, DenseTensor<float>> past, int[] parents)
    {
        foreach (var key in past.Keys.ToArray())
        {
            if (!key.Contains(".decoder."))
            {
                continue;
            }

            var present = past[key];
            var dims = present.Dimensions.ToArray();
            int rowLength = 1;
            for (int i = 1; i < dims.Length; i++)
            {
                rowLength *= dims[i];
            }

            // The rows are written into a new buffer because parents can repeat or swap rows.
            // Copying in place would overwrite a row that a later row still has to read.
            var reordered = new DenseTensor<float>(dims);
            var src = present.Buffer.Span;
            var dst = reordered.Buffer.Span;
            for (int i = 0; i < parents.Length; i++)
            {
                src.Slice(parents[i] * rowLength, rowLength).CopyTo(dst.Slice(i * rowLength, rowLength));
            }

            past[key] = reordered;
        }
    }
}
