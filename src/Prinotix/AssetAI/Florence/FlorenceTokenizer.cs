using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Prinotix.AssetAI.Florence
{
    // Enough of the RoBERTa byte-level BPE tokenizer for Florence-2: the id → token map
    // from vocab.json. Decoding only — Florence prompts are fixed and encoded by hand.
    internal sealed class FlorenceTokenizer
    {
        /// <summary>
        /// Ids below this are special tokens and are dropped when decoding.
        /// </summary>
        private const int FirstTextId = 4; // 0..3 = <s> <pad> </s> <unk>

        // [<s> What does the image describe ? </s>]
        public static readonly int[] CaptionPromptIds = { 0, 2264, 473, 5, 2274, 6190, 116, 2 };

        private readonly string[] _tokens;
        private readonly int _textIdLimit;
        private readonly Dictionary<char, byte> _byteDecoder;

        public FlorenceTokenizer(string vocabJsonPath)
        {
            List<string> tokens = new List<string>(51000);
            using (FileStream fs = File.OpenRead(vocabJsonPath))
            using (JsonDocument doc = JsonDocument.Parse(fs))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    int id = p.Value.GetInt32();
                    while (tokens.Count <= id) tokens.Add(null);
                    tokens[id] = p.Name;
                }
            }
            _tokens = tokens.ToArray();
            _textIdLimit = _tokens.Length - 1; // the last id is never decoded
            _byteDecoder = new Dictionary<char, byte>(256);
            foreach (var kvp in BytesToUnicode())
                _byteDecoder[kvp.Value] = kvp.Key;
        }

        public string Decode(IEnumerable<int> ids)
        {
            List<byte> raw = new List<byte>();
            foreach (int id in ids)
            {
                // The length and null checks also cover ids the model emits beyond the vocabulary.
                if (id < FirstTextId || id >= _textIdLimit || id >= _tokens.Length || _tokens[id] == null) continue;
                string token = _tokens[id];
                for (int i = 0; i < token.Length; i++)
                {
                    byte b;
                    // Characters outside the byte table are dropped rather than failing the
                    // decode.
                    if (_byteDecoder.TryGetValue(token[i], out b)) raw.Add(b);
                }
            }
            // Bytes are collected first because one UTF-8 character can span several tokens.
            return Encoding.UTF8.GetString(raw.ToArray()).Trim();
        }

        // The GPT-2 "bytes_to_unicode" table used by byte-level BPE tokenizers.
        private static Dictionary<byte, char> BytesToUnicode()
        {
            Dictionary<byte, char> map = new Dictionary<byte, char>(256);
            int extra = 0;
            for (int b = 0; b < 256; b++)
            {
                bool printable = (b >= 33 && b <= 126) || (b >= 161 && b <= 172) || b >= 174;
                // Non-printable bytes map to 256 upward in order, so each byte gets a distinct
                // visible char.
                map[(byte)b] = printable ? (char)b : (char)(256 + extra++);
            }
            return map;
        }
    }
}
