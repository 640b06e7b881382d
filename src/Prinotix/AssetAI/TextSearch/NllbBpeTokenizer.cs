using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Prinotix.AssetAI.TextSearch
{
    /// <summary>
    /// SentencePiece BPE tokenizer of the NLLB and SMaLL-100 models, read from their Hugging Face
    /// tokenizer.json: the text is split into ▁-prefixed words (MetaspaceTextNormalizer), each word
    /// is merged pairwise by merge rank, and the pieces map to vocabulary ids. Pieces missing from
    /// the vocabulary get the unknown id.
    /// </summary>
    internal sealed class NllbBpeTokenizer
    {
        private readonly Dictionary<string, int> _pieceToId = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly Dictionary<int, string> _idToPiece = new Dictionary<int, string>();
        private readonly Dictionary<string, int> _mergeRank = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly int _unkId;

        public NllbBpeTokenizer(string tokenizerJsonPath, int unkId)
        {
            _unkId = unkId;
            using (FileStream stream = File.OpenRead(tokenizerJsonPath))
            using (JsonDocument doc = JsonDocument.Parse(stream))
            {
                JsonElement model = doc.RootElement.GetProperty("model");
                foreach (JsonProperty piece in model.GetProperty("vocab").EnumerateObject())
                    _pieceToId[piece.Name] = piece.Value.GetInt32();

                // Merges are "a b" strings in older files and ["a", "b"] pairs in newer ones.
                int rank = 0;
                foreach (JsonElement merge in model.GetProperty("merges").EnumerateArray())
                {
                    string key = merge.ValueKind == JsonValueKind.Array
                        ? merge[0].GetString() + " " + merge[1].GetString()
                        : merge.GetString();
                    if (!_mergeRank.ContainsKey(key))
                        _mergeRank[key] = rank;
                    rank++;
                }

                // Special tokens (language codes, eos) decode like any piece.
                if (doc.RootElement.TryGetProperty("added_tokens", out JsonElement added) && added.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement token in added.EnumerateArray())
                        _pieceToId[token.GetProperty("content").GetString()] = token.GetProperty("id").GetInt32();
                }
            }

            foreach (KeyValuePair<string, int> entry in _pieceToId)
                _idToPiece[entry.Value] = entry.Key;
        }

        public List<int> Encode(string text)
        {
            var ids = new List<int>();
            foreach (string word in MetaspaceTextNormalizer.NormalizeAndSplit(text))
            {
                foreach (string piece in Merge(word))
                    ids.Add(_pieceToId.TryGetValue(piece, out int id) ? id : _unkId);
            }
            return ids;
        }

        /// <summary>Unknown ids are skipped; ▁ becomes a space.</summary>
        public string Decode(IEnumerable<int> ids)
        {
            var text = new StringBuilder();
            foreach (int id in ids)
            {
                if (_idToPiece.TryGetValue(id, out string piece))
                    text.Append(piece);
            }
            return text.Replace(MetaspaceTextNormalizer.Metaspace, ' ').ToString().Trim();
        }

        /// <summary>Merges the word's symbols, lowest merge rank first, until no listed pair is left.</summary>
        private List<string> Merge(string word)
        {
            var symbols = new List<string>(word.Length);
            for (int i = 0; i < word.Length; i++)
            {
                // A surrogate pair is one symbol.
                if (char.IsHighSurrogate(word[i]) && i + 1 < word.Length)
                {
                    symbols.Add(word.Substring(i, 2));
                    i++;
                }
                else
                {
                    symbols.Add(word[i].ToString());
                }
            }

            while (symbols.Count > 1)
            {
                int best = -1;
                int bestRank = int.MaxValue;
                for (int i = 0; i + 1 < symbols.Count; i++)
                {
                    if (_mergeRank.TryGetValue(symbols[i] + " " + symbols[i + 1], out int rank) && rank < bestRank)
                    {
                        bestRank = rank;
                        best = i;
                    }
                }
                if (best < 0)
                    break;
                symbols[best] += symbols[best + 1];
                symbols.RemoveAt(best + 1);
            }
            return symbols;
        }
    }
}
