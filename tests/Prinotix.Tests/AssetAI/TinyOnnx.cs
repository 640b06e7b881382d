/*
 * Hand-encodes ONNX protobuf messages. Raw makes base-128 varints, Varint and Field make wire-type
 * 0 and length-delimited fields, and Concat joins them, so nested messages are built from the
 * inside out, each wrapped by Field with its byte length. WriteTextEncoder assembles a graph of
 * two nodes, a weight initializer and input and output descriptions, and Model wraps it with its
 * IR and opset versions. WriteClipVocabulary writes a merge list as gzipped text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Prinotix.Tests.AssetAI
{
    /// <summary>
    /// Writes small ONNX models and model files for the AI tests: the protobuf bytes of a graph are
    /// written directly, so no model has to be downloaded.
    /// </summary>
    internal static class TinyOnnx
    {
        /// <summary>
        /// These are the ONNX TensorProto element types FLOAT (1) and INT64 (7).
        /// </summary>
        private const int Float = 1;
        private const int Int64 = 7;

        /// <summary>
        /// A text encoder in the CLIP layout: input_ids (int64, [1, 77]) times a fixed [77, width]
        /// matrix gives text_embeds ([1, width]), so different token ids give different vectors.
        /// </summary>
        public static void WriteTextEncoder(string path, int width = 8)
        {
            // The weights are row-major for dims [77, width], for example 616 values when width is
            // 8. The first is sin(1), about 0.841, and each later value shifts the angle by 0.37,
            // so all the rows differ.
            float[] weights = Enumerable.Range(0, 77 * width).Select(i => (float)Math.Sin(i * 0.37 + 1)).ToArray();
            // Cast turns the int64 ids into floats because MatMul needs both inputs of one type:
            // [1,77] × [77,width] gives [1,width]. The graph fields used are node 1, name 2,
            // initializer 5, input 11 and output 12.
            byte[] graph = Concat(
                Node("Cast", new[] { "input_ids" }, new[] { "ids_f" }, IntAttribute("to", Float)),
                Node("MatMul", new[] { "ids_f", "W" }, new[] { "text_embeds" }),
                Field(2, Encoding.UTF8.GetBytes("tiny_clip_text")),
                Field(5, Tensor("W", new long[] { 77, width }, weights)),
                Field(11, ValueInfo("input_ids", Int64, 1, 77)),
                Field(12, ValueInfo("text_embeds", Float, 1, width)));
            File.WriteAllBytes(path, Model(graph));
        }

        /// <summary>A CLIP merge list (gzipped, with its header line) holding the given merges.</summary>
        public static void WriteClipVocabulary(string path, params string[] merges)
        {
            // The encoding has no BOM, so the version header is the first bytes of the file.
            // Disposing the writer and then the gzip stream flushes and closes the file.
            using (var gzip = new GZipStream(File.Create(path), CompressionLevel.Fastest))
            using (var writer = new StreamWriter(gzip, new UTF8Encoding(false)))
            {
                writer.Write("#version: 0.2\n");
                foreach (string merge in merges)
                    writer.Write(merge + "\n");
            }
        }

        private static byte[] Model(byte[] graph) => Concat(
            Varint(1, 7),                                          // ir_version
            Field(8, Concat(Field(1, new byte[0]), Varint(2, 13))), // opset_import: "" v13
            Field(7, graph));

        private static byte[] Node(string op, string[] inputs, string[] outputs, params byte[][] attributes)
        {
            var parts = new List<byte[]>();
            parts.AddRange(inputs.Select(i => Field(1, Encoding.UTF8.GetBytes(i))));
            parts.AddRange(outputs.Select(o => Field(2, Encoding.UTF8.GetBytes(o))));
            parts.Add(Field(4, Encoding.UTF8.GetBytes(op)));
            parts.AddRange(attributes.Select(a => Field(5, a)));
            // Node returns the node already wrapped as GraphProto field 1, so it is concatenated
            // straight into the graph. Within it, input is 1, output 2, op_type 4 and attribute 5.
            return Field(1, Concat(parts.ToArray()));
        }

        private static byte[] IntAttribute(string name, long value) =>
            Concat(Field(1, Encoding.UTF8.GetBytes(name)), Varint(3, value), Varint(20, 2));

        private static byte[] Tensor(string name, long[] dims, float[] values)
        {
            var raw = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, raw, 0, raw.Length);
            // Each float takes 4 raw bytes, e.g. 616 floats give 2464. Dims are written as
            // repeated field 1, data_type as 2, name as 8 and raw_data as 9.
            return Concat(Concat(dims.Select(d => Varint(1, d)).ToArray()), Varint(2, Float), Field(8, Encoding.UTF8.GetBytes(name)), Field(9, raw));
        }

        private static byte[] ValueInfo(string name, int elementType, params long[] dims)
        {
            // Each dimension is a Dimension message holding dim_value (field 1), collected as
            // repeated field 1 of the shape.
            byte[] shape = Concat(dims.Select(d => Field(1, Varint(1, d))).ToArray());
            byte[] tensorType = Concat(Varint(1, elementType), Field(2, shape));
            // The type is a TypeProto whose tensor_type (field 1) holds elem_type (1) and shape
            // (2).
            return Concat(Field(1, Encoding.UTF8.GetBytes(name)), Field(2, Field(1, tensorType)));
        }

        /// <summary>
        /// The key is the field number shifted left by 3 with wire type 2, e.g. field 7 gives 58
        /// (0x3A), followed by the payload length as a varint.
        /// </summary>
        private static byte[] Field(int number, byte[] payload) => Concat(Raw((ulong)(number << 3 | 2)), Raw((ulong)payload.Length), payload);

        private static byte[] Varint(int number, long value) => Concat(Raw((ulong)(number << 3)), Raw((ulong)value));

        /// <summary>
        /// Seven bits at a time, low bits first, with the high bit set while more remain. For
        /// example, 300 gives 0xAC 0x02. The do-while makes 0 a single 0x00 byte.
        /// </summary>
        private static byte[] Raw(ulong value)
        {
            var bytes = new List<byte>();
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                bytes.Add(value != 0 ? (byte)(b | 0x80) : b);
            }
            while (value != 0);
            return bytes.ToArray();
        }

        private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
    }
}
