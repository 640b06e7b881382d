/*
 * Converts luminaire intensity tables between EULUMDAT (.ldt) and IESNA LM-63 (.ies) text. Each
 * reader fills one shared Data model and the writer for the other format works from it. Convert
 * picks the direction from the two file extensions and builds the whole output in memory. It then
 * hands the text to WriteAtomically, which writes a temporary file beside the destination and then
 * moves or replaces it. The readers validate counts, angles and intensities through the Numbers
 * tokenizer and the parsing helpers, expand each format's symmetry into sorted C planes ending
 * with a duplicated 360 plane, and scale intensities into candela.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Prinotix.Drawing
{
    /// <summary>Converts photometric files between EULUMDAT and IESNA LM-63.</summary>
    public static class PhotometricConverter
    {
        /// <summary>
        /// Direction comes from the extensions alone, compared case-insensitively, so "a.LDT" to
        /// "b.ies" converts LDT to IES, while any other pairing, including same-format pairs,
        /// throws before the source is read. Parsing finishes before anything is written, so a
        /// parse failure leaves the destination untouched.
        /// </summary>
        public static void Convert(string source, string destination, bool overwrite = false)
        {
            string result;
            string input = Path.GetExtension(source);
            string output = Path.GetExtension(destination);
            if (string.Equals(input, ".ldt", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(output, ".ies", StringComparison.OrdinalIgnoreCase))
            {
                // The IES text from LdtToIes is passed with the source path through
                // PhotometricFiles.MarkLdtConversion, and its return value is what gets written;
                // the IES-to-LDT branch has no such step.
                result = PhotometricFiles.MarkLdtConversion(
                    LdtToIes(File.ReadAllText(source, Encoding.Default)), source);
            }
            else if (string.Equals(input, ".ies", StringComparison.OrdinalIgnoreCase) &&
                     string.Equals(output, ".ldt", StringComparison.OrdinalIgnoreCase))
            {
                result = IesToLdt(File.ReadAllText(source, Encoding.Default));
            }
            else
            {
                throw new NotSupportedException("Choose an LDT source and IES destination, or an IES source and LDT destination.");
            }
            WriteAtomically(destination, overwrite, stream =>
            {
                // leaveOpen is true so disposing the writer flushes its buffer without closing the
                // FileStream, which WriteAtomically still needs for Flush(true).
                using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII, 1024, true))
                    writer.Write(result);
            });
        }

        /// <summary>
        /// The temporary file is uniquely named in the destination's own directory, so the final
        /// Move or Replace stays on one volume and the destination name appears only once the data
        /// is fully written. CreateNew fails rather than reusing an existing file.
        /// </summary>
        private static void WriteAtomically(string destination, bool overwrite, Action<Stream> write)
        {
            string path = Path.GetFullPath(destination);
            string temp = Path.Combine(Path.GetDirectoryName(path), ".prinotix-photometry-" + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                using (FileStream stream = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    write(stream);
                    // Flush(true) asks the OS to write the data through to disk before the rename
                    // exposes it under the destination name.
                    stream.Flush(true);
                }

                // File.Replace needs an existing target, so a missing destination falls back to
                // Move even when overwrite is true; with overwrite false and an existing
                // destination, Move throws IOException and the finally block removes the temporary
                // file.
                if (overwrite && File.Exists(path)) File.Replace(temp, path, null);
                else File.Move(temp, path);
            }
            finally
            {
                // After a successful Move or Replace the temporary path no longer exists, and
                // File.Delete does not throw for a missing file, so this only cleans up after a
                // failure.
                File.Delete(temp);
            }
        }

        /// <summary>
        /// Parse failures become false, but a null text still throws ArgumentNullException from
        /// ReadIes, and other exception types propagate.
        /// </summary>
        internal static bool IsValidIes(string text)
        {
            try { ReadIes(text); return true; }
            catch (FormatException) { return false; }
            catch (NotSupportedException) { return false; }
        }

        public static string LdtToIes(string text)
        {
            return WriteIes(ReadLdt(text));
        }

        public static string IesToLdt(string text)
        {
            return WriteLdt(ReadIes(text));
        }

        /// <summary>
        /// Dimensions are metres, Horizontal holds sorted C angles ending with 360, Vertical holds
        /// gamma angles starting at 0, and Candela[c][g] is the intensity in candela at
        /// Horizontal[c], Vertical[g]. Several Candela entries can reference one array when planes
        /// came from symmetry.
        /// </summary>
        private sealed class Data
        {
            public string Manufacturer;
            public string Name;
            public string Catalogue;
            public string Lamp;
            public string Test;
            public int Lamps;
            /// <summary>
            /// Total lamp lumens; ReadIes leaves it 0 for absolute photometry, so WriteLdt then
            /// falls back to the integrated flux.
            /// </summary>
            public double Flux;
            public double Watts;
            /// <summary>
            /// A negative Width with Length equal to it, or zero, describes a circular opening.
            /// </summary>
            public double Width;
            public double Length;
            public double Height;
            /// <summary>
            /// Encoded as a negative lamp count in LDT and as -1 lumens per lamp in IES.
            /// </summary>
            public bool Absolute;
            public double[] Vertical;
            public double[] Horizontal;
            public double[][] Candela;
        }

        private sealed class Numbers
        {
            private readonly string[] tokens;
            /// <summary>
            /// Tokens are consumed strictly left to right; index is the next unread one.
            /// </summary>
            private int index;

            public Numbers(string text)
            {
                // Commas separate tokens like whitespace does, so "0,5,10" yields three tokens.
                tokens = text.Split(new[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            private string Take()
            {
                if (index == tokens.Length) throw new FormatException("Incomplete photometric table.");
                return tokens[index++];
            }

            public double Next()
            {
                return Number(Take());
            }

            /// <summary>
            /// Accepts zero; only negatives are rejected, through Nonnegative.
            /// </summary>
            public double Positive()
            {
                return Nonnegative(Take());
            }

            public int Int(int min, int max)
            {
                return Integer(Take(), min, max);
            }

            public double[] Array(int count, bool nonnegative)
            {
                // The remaining-token check runs before allocating, so a declared count far beyond
                // the data fails without building a huge array.
                if (count > tokens.Length - index) throw new FormatException("Incomplete photometric table.");
                double[] values = new double[count];
                for (int i = 0; i < count; i++) values[i] = nonnegative ? Positive() : Next();
                return values;
            }

            /// <summary>
            /// Called after the last table; any leftover token means the declared counts don't
            /// match the data.
            /// </summary>
            public void End()
            {
                if (index != tokens.Length) throw new FormatException("Unexpected trailing photometric data.");
            }
        }

        /// <summary>
        /// Caps each sample count and the table size, counting the added C360 plane, before large
        /// arrays are built.
        /// </summary>
        private const int MaxSamples = 2000000;
        /// <summary>
        /// Used by Near for boundary checks only; Angles, AddPlane and the C0/C360 comparison use
        /// exact equality.
        /// </summary>
        private const double Tolerance = 1e-7;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Reads the header by line position, then tokenizes everything after it as C angles, gamma
        /// angles and the stored intensity planes. Only one lamp set and zero tilt are accepted,
        /// because header[26] to header[31] are read at fixed positions.
        /// </summary>
        private static Data ReadLdt(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            // Strips a leading byte-order mark and turns CRLF and lone CR into LF, so line indexes
            // match whatever the line endings.
            string[] header = text.TrimStart('\uFEFF').Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            if (header.Length < 42) throw new FormatException("Incomplete EULUMDAT header.");
            int symmetry = Integer(header[2], 0, 4);
            int cCount = Integer(header[3], 1, MaxSamples);
            int gCount = Integer(header[5], 2, MaxSamples);
            // cCount + 1 leaves room for the C360 plane added later; the long cast keeps a product
            // such as 2,000,000 × 2,000,000 from overflowing int.
            if ((long)(cCount + 1) * gCount > MaxSamples) throw new FormatException("Photometric table is too large.");
            if (Number(header[24]) != 0) throw new NotSupportedException("LDT measurement tilt must be zero.");
            if (Integer(header[25], 1, 1000) != 1) throw new NotSupportedException("Select a single lamp set before converting this LDT file.");

            // A negative count marks absolute photometry; its magnitude is the lamp count.
            int lampCount = Integer(header[26], -100000, 100000);
            if (lampCount == 0) throw new FormatException("The lamp count cannot be zero.");
            // Lengths are millimetres divided by 1000; Height is the largest of header[17] to
            // header[20], e.g. 20, 35, 20, 35 mm gives 0.035 m.
            Data d = new Data {
                Manufacturer = header[0],
                Test = header[7],
                Name = header[8],
                Catalogue = header[9],
                Lamp = header[27],
                Lamps = Math.Abs(lampCount),
                Absolute = lampCount < 0,
                Flux = Nonnegative(header[28]),
                Watts = Nonnegative(header[31]),
                Length = Nonnegative(header[15]) / 1000,
                Width = Nonnegative(header[16]) / 1000,
                Height = Math.Max(Math.Max(Nonnegative(header[17]), Nonnegative(header[18])), Math.Max(Nonnegative(header[19]), Nonnegative(header[20]))) / 1000
            };
            // A zero width marks a circular opening, which IES encodes as equal negative width and
            // length.
            if (d.Width == 0 && d.Length > 0) { d.Width = -d.Length; d.Length = d.Width; }
            // Turns stored values into candela: header[23] times total flux over 1000, e.g. factor
            // 1 and 2000 lm turn 150 into 300 cd. The flux check follows, so scale is never used
            // with non-positive flux.
            double scale = Nonnegative(header[23]) * d.Flux / 1000;
            if (d.Flux <= 0) throw new FormatException("LDT luminous flux must be positive.");

            // Data after the header may wrap freely because Numbers splits on any whitespace.
            Numbers values = new Numbers(string.Join("\n", header.Skip(42)));
            double[] measuredC = values.Array(cCount, false);
            d.Vertical = values.Array(gCount, false);
            // C angles must stay below 360, since C360 is synthesized, while gamma may reach 180;
            // both must strictly increase.
            Angles(measuredC, 0, 360, false);
            Angles(d.Vertical, 0, 180, true);
            if (!Near(measuredC[0], 0) || !Near(d.Vertical[0], 0)) throw new FormatException("LDT angles must start at zero.");

            // Picks the slice of measuredC whose planes are stored: symmetry 0 all cCount, 1 a
            // single plane, 2 C0 to C180, 3 C90 to C270, 4 C0 to C90. Example: cCount = 24 at 15°
            // steps with symmetry 3 gives firstC = 6 (C90) and countC = 13, ending at index 18
            // (C270).
            int firstC = 0, countC = cCount;
            if (symmetry == 1) countC = 1;
            if (symmetry == 2 || symmetry == 3)
            {
                if (cCount % (symmetry == 3 ? 4 : 2) != 0) throw new FormatException("Invalid C-plane count for LDT symmetry.");
                firstC = symmetry == 3 ? cCount / 4 : 0;
                countC = cCount / 2 + 1;
            }
            if (symmetry == 4)
            {
                if (cCount % 4 != 0) throw new FormatException("Invalid C-plane count for LDT symmetry.");
                countC = cCount / 4 + 1;
            }
            // The slice must end exactly on its symmetry boundary so that mirroring rebuilds the
            // table from the expected half or quarter.
            if ((symmetry == 2 && !Near(measuredC[firstC + countC - 1], 180)) ||
                (symmetry == 3 && (!Near(measuredC[firstC], 90) || !Near(measuredC[firstC + countC - 1], 270))) ||
                (symmetry == 4 && !Near(measuredC[firstC + countC - 1], 90)))
                throw new FormatException("LDT symmetry boundary angles are missing.");

            Dictionary<double, double[]> measured = new Dictionary<double, double[]>();
            for (int i = 0; i < countC; i++)
            {
                // Intensities must be nonnegative and are scaled in place, one array per stored
                // plane.
                double[] plane = values.Array(gCount, true);
                for (int g = 0; g < gCount; g++) plane[g] *= scale;
                measured.Add(measuredC[firstC + i], plane);
            }
            values.End();

            // Symmetry 2 maps C to 360−C, 3 maps C to 180−C, and 4 applies 360−C, 180−C and 180+C.
            // AddPlane wraps angles, so with symmetry 4 the stored C0 maps to 0 and 180, and C90
            // to 90 and 270. Mirrored planes share one array instance.
            SortedDictionary<double, double[]> planes = new SortedDictionary<double, double[]>();
            foreach (KeyValuePair<double, double[]> item in measured)
            {
                AddPlane(planes, item.Key, item.Value);
                if (symmetry == 2 || symmetry == 4) AddPlane(planes, 360 - item.Key, item.Value);
                if (symmetry == 3 || symmetry == 4) AddPlane(planes, 180 - item.Key, item.Value);
                if (symmetry == 4) AddPlane(planes, 180 + item.Key, item.Value);
            }
            // With symmetry 1 the single plane becomes C0, leaving a table of only C0 and C360.
            if (symmetry == 1) planes[0] = measured.First().Value;
            if (!planes.ContainsKey(0)) throw new FormatException("LDT symmetry does not supply C0.");
            // C360 references the C0 array, so Flux integrates the last strip up to 360; WriteLdt
            // drops it again, WriteIes writes it.
            planes[360] = planes[0];
            d.Horizontal = planes.Keys.ToArray();
            d.Candela = planes.Values.ToArray();
            ValidateValues(d);
            return d;
        }

        /// <summary>
        /// Keyword lines are read by regex; all numeric data is one token stream starting right
        /// after the TILT line, in order: lamp count, lumens per lamp, multiplier, angle counts,
        /// photometric type, units, dimensions, ballast factor, a skipped value, watts, angles and
        /// intensities.
        /// </summary>
        private static Data ReadIes(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            // Multiline anchoring means TILT must begin a line; the value is trimmed and compared
            // case-insensitively.
            Match tilt = Regex.Match(text, @"^\s*TILT\s*=\s*([^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (!tilt.Success) throw new FormatException("Missing IES TILT record.");
            if (!string.Equals(tilt.Groups[1].Value.Trim(), "NONE", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only TILT=NONE is supported for IES export.");

            Numbers values = new Numbers(text.Substring(tilt.Index + tilt.Length));
            int lampCount = values.Int(1, 100000);
            double lampFlux = values.Next();
            // -1 marks absolute photometry; any other non-positive value is rejected.
            if (lampFlux != -1 && lampFlux <= 0) throw new FormatException("Invalid IES lumens per lamp.");
            double multiplier = values.Positive();
            int vertical = values.Int(2, MaxSamples);
            int horizontal = values.Int(1, MaxSamples);
            // horizontal + 1 reserves space for the C360 plane.
            if ((long)vertical * (horizontal + 1) > MaxSamples) throw new FormatException("Photometric table is too large.");
            if (values.Int(1, 3) != 1) throw new NotSupportedException("Only Type C IES photometry can be exported to LDT.");
            // Units code 1 is feet, converted at 0.3048 m per foot; 2 is taken as metres.
            double dimensionScale = values.Int(1, 2) == 1 ? 0.3048 : 1;

            // Flux is total lumens, e.g. 2 lamps at 1500 lm give 3000; absolute files store 0.
            Data d = new Data {
                Lamps = lampCount,
                Absolute = lampFlux == -1,
                Flux = lampFlux == -1 ? 0 : lampCount * lampFlux,
                Width = values.Next() * dimensionScale,
                Length = values.Next() * dimensionScale,
                Height = values.Next() * dimensionScale
            };
            // A negative width is accepted only with an equal negative length, which is the
            // circular-opening form produced by ReadLdt, or with zero length.
            if ((d.Length < 0 && d.Length != d.Width) || d.Height < 0 || (d.Width < 0 && d.Length != 0 && d.Length != d.Width))
                throw new NotSupportedException("This IES luminous-opening shape cannot be represented by this converter.");
            // Folded into the intensities below together with the multiplier.
            double ballast = values.Positive();
            values.Next(); // Ballast Lamp Photometric Factor.
            d.Watts = values.Positive();
            d.Vertical = values.Array(vertical, false);
            double[] sourceH = values.Array(horizontal, false);
            Angles(d.Vertical, 0, 180, true);
            Angles(sourceH, 0, 360, true);
            // Vertical must span 0–90, 90–180 or 0–180; hemisphere-only ranges are padded later.
            if ((!Near(d.Vertical[0], 0) && !Near(d.Vertical[0], 90)) || (!Near(d.Vertical[vertical - 1], 90) && !Near(d.Vertical[vertical - 1], 180)))
                throw new NotSupportedException("IES vertical angles must cover 0-90, 90-180 or 0-180 degrees.");
            if (!Near(sourceH[0], 0)) throw new NotSupportedException("IES horizontal angles must start at zero.");
            double finalH = sourceH[horizontal - 1];
            // The last horizontal angle sets the symmetry: one plane means rotational, 90
            // quadrant, 180 bilateral, 360 none.
            if (horizontal > 1 && !Near(finalH, 90) && !Near(finalH, 180) && !Near(finalH, 360))
                throw new NotSupportedException("Unsupported IES horizontal symmetry.");

            SortedDictionary<double, double[]> planes = new SortedDictionary<double, double[]>();
            for (int i = 0; i < horizontal; i++)
            {
                double[] plane = values.Array(vertical, true);
                // E.g. 100 with multiplier 2 and ballast factor 0.9 gives 180 cd.
                for (int g = 0; g < vertical; g++) plane[g] *= multiplier * ballast;
                // A C360 plane is only compared with C0, since C360 is re-created from C0 below;
                // planes[0] exists because the first angle must be 0.
                if (Near(sourceH[i], 360))
                {
                    if (!plane.SequenceEqual(planes[0])) throw new FormatException("IES C0 and C360 intensities disagree.");
                    continue;
                }
                AddPlane(planes, sourceH[i], plane);
                // Example with final angle 90 and planes at 0 and 90: C0 also yields 0 and 180,
                // and C90 yields 270, giving C0, C90, C180 and C270.
                if (Near(finalH, 90) || Near(finalH, 180)) AddPlane(planes, 360 - sourceH[i], plane);
                if (Near(finalH, 90)) { AddPlane(planes, 180 - sourceH[i], plane); AddPlane(planes, 180 + sourceH[i], plane); }
            }
            values.End();
            planes[360] = planes[0];
            d.Horizontal = planes.Keys.ToArray();
            d.Candela = planes.Values.ToArray();
            // LM-63 permits hemisphere-only vertical angles, but EULUMDAT expects the full range.
            if (Near(d.Vertical[0], 90)) PadHemisphere(d, true);
            if (Near(d.Vertical[d.Vertical.Length - 1], 90)) PadHemisphere(d, false);
            d.Manufacturer = Keyword(text, "MANUFAC");
            d.Name = Keyword(text, "LUMINAIRE");
            d.Catalogue = Keyword(text, "LUMCAT");
            d.Lamp = Keyword(text, "LAMP");
            d.Test = Keyword(text, "TEST");
            ValidateValues(d);
            return d;
        }

        /// <summary>
        /// Adds gamma 0 and 90 − 1e−6 before, or 90 + 1e−6 and 180 after, with zero intensity, so
        /// the missing hemisphere is dark right past 90. Example: gamma 0, 45, 90 becomes 0, 45,
        /// 90, 90.000001, 180 with two zeros appended per plane. The dictionary compares arrays by
        /// reference, so planes sharing one array, such as C0 and C360, still share one padded
        /// array.
        /// </summary>
        private static void PadHemisphere(Data d, bool before)
        {
            double[] angles = before ? new[] { 0, 90 - 1e-6 } : new[] { 90 + 1e-6, 180 };
            d.Vertical = before ? angles.Concat(d.Vertical).ToArray() : d.Vertical.Concat(angles).ToArray();
            Dictionary<double[], double[]> padded = new Dictionary<double[], double[]>();
            for (int i = 0; i < d.Candela.Length; i++)
            {
                double[] value;
                if (!padded.TryGetValue(d.Candela[i], out value))
                {
                    value = before ? new double[2].Concat(d.Candela[i]).ToArray() : d.Candela[i].Concat(new double[2]).ToArray();
                    padded.Add(d.Candela[i], value);
                }
                d.Candela[i] = value;
            }
        }

        /// <summary>
        /// The numeric block uses multiplier 1, photometric type 1 and units 2 (metres), then
        /// ballast factors of 1 and the watts; angles and every plane, including C360, follow four
        /// values per line. Lumens per lamp is Flux / Lamps, e.g. 3000 lm and 2 lamps give 1500, or
        /// -1 when absolute.
        /// </summary>
        private static string WriteIes(Data d)
        {
            StringBuilder b = new StringBuilder();
            Line(b, "IESNA:LM-63-2002");
            Line(b, "[TEST] " + Clean(d.Test));
            Line(b, "[MANUFAC] " + Clean(d.Manufacturer));
            Line(b, "[LUMCAT] " + Clean(d.Catalogue));
            Line(b, "[LUMINAIRE] " + Clean(d.Name));
            Line(b, "[LAMP] " + Clean(d.Lamp));
            Line(b, "TILT=NONE");
            Line(b, d.Lamps + " " + F(d.Absolute ? -1 : d.Flux / d.Lamps) + " 1 " + d.Vertical.Length + " " + d.Horizontal.Length + " 1 2 " + F(d.Width) + " " + F(d.Length) + " " + F(d.Height));
            Line(b, "1 1 " + F(d.Watts));
            WriteNumbers(b, d.Vertical);
            WriteNumbers(b, d.Horizontal);
            foreach (double[] plane in d.Candela) WriteNumbers(b, plane);
            return b.ToString();
        }

        /// <summary>
        /// Writes a 42-line header with symmetry 0, then C angles without C360, gamma angles, and
        /// intensities per 1000 lm. Header positions 23 to 25 hold factor 1, tilt 0 and one lamp
        /// set, the values ReadLdt accepts.
        /// </summary>
        private static string WriteLdt(Data d)
        {
            double full = Flux(d, false), down = Flux(d, true);
            // Absolute data normalizes to the integrated flux, otherwise to the declared lamp
            // flux.
            double lumens = d.Absolute ? full : d.Flux;
            if (lumens <= 0) throw new FormatException("Cannot normalize an LDT distribution with zero luminous flux.");
            // Horizontal ends with the duplicated C360, which is not written here.
            int planes = d.Horizontal.Length - 1;
            StringBuilder b = new StringBuilder();
            Line(b, Clean(d.Manufacturer));
            Line(b, "3"); // Point source with other symmetry.
            Line(b, "0");
            Line(b, planes.ToString(Invariant));
            Line(b, "0");
            Line(b, d.Vertical.Length.ToString(Invariant));
            Line(b, "0");
            Line(b, Clean(d.Test));
            Line(b, Clean(d.Name));
            Line(b, Clean(d.Catalogue));
            Line(b, "");
            Line(b, "");
            // A circular opening is written as its diameter in length with width 0, e.g. IES -0.3,
            // -0.3 gives 300 mm and 0 mm, which ReadLdt turns back into -0.3, -0.3.
            double length = d.Width < 0 ? -d.Width : d.Length;
            double width = Math.Max(0, d.Width);
            Line(b, F(length * 1000)); // L.
            Line(b, F(width * 1000));  // b.
            Line(b, F(d.Height * 1000)); // Height.
            Line(b, F(length * 1000)); // Declared luminous length.
            Line(b, F(width * 1000));  // Declared luminous width.
            for (int i = 0; i < 4; i++) Line(b, F(d.Height * 1000)); // Luminous heights at C0, C90, C180 and C270.
            // Downward percentage, e.g. 50 for a uniform sphere; 0 when the table integrates to
            // nothing.
            Line(b, F(full > 0 ? 100 * down / full : 0));
            // Integrated flux as a percentage of lumens; 100 for absolute data, where lumens
            // equals full.
            Line(b, F(100 * full / lumens));
            Line(b, "1");
            Line(b, "0");
            Line(b, "1");
            Line(b, (d.Absolute ? -d.Lamps : d.Lamps).ToString(Invariant));
            Line(b, Clean(d.Lamp));
            Line(b, F(lumens));
            Line(b, "");
            Line(b, "");
            Line(b, F(d.Watts));
            // These ten zeros fill header positions 32 to 41.
            for (int i = 0; i < 10; i++) Line(b, "0");
            for (int i = 0; i < planes; i++) Line(b, F(d.Horizontal[i]));
            foreach (double angle in d.Vertical) Line(b, F(angle));
            for (int i = 0; i < planes; i++)
                foreach (double value in d.Candela[i]) Line(b, F(value / lumens * 1000));
            return b.ToString();
        }

        /// <summary>Luminous flux integrated over the intensity table, optionally limited to the lower hemisphere.</summary>
        private static double Flux(Data d, bool downwardOnly)
        {
            // Each gamma interval takes intensity as linear in angle, averaged over adjacent C
            // planes, and integrates I(θ) sin θ exactly: i1(cos t1 − cos t2) plus slope × (sin t2
            // − sin t1 − (t2 − t1) cos t2). Each C strip is weighted by its width in radians.
            // Example: a constant 1 cd gives 2 per strip and 2 × 2π = 4π lm in total, 2π downward.
            double total = 0;
            for (int c = 1; c < d.Horizontal.Length; c++)
            {
                double plane = 0;
                for (int g = 1; g < d.Vertical.Length; g++)
                {
                    double a1 = d.Vertical[g - 1], a2 = d.Vertical[g];
                    if (downwardOnly && a1 >= 90) break;
                    // An interval crossing 90 is cut there while the slope still uses the whole
                    // interval, so the linear profile is unchanged; since angles increase, the
                    // first interval starting at or above 90 ends the loop.
                    double end = downwardOnly ? Math.Min(90, a2) : a2;
                    double t1 = a1 * Math.PI / 180, t2 = end * Math.PI / 180;
                    double i1 = (d.Candela[c - 1][g - 1] + d.Candela[c][g - 1]) / 2;
                    double i2 = (d.Candela[c - 1][g] + d.Candela[c][g]) / 2;
                    double slope = (i2 - i1) / ((a2 - a1) * Math.PI / 180);
                    plane += i1 * (Math.Cos(t1) - Math.Cos(t2)) + slope * (Math.Sin(t2) - Math.Sin(t1) - (t2 - t1) * Math.Cos(t2));
                }
                total += plane * (d.Horizontal[c] - d.Horizontal[c - 1]) * Math.PI / 180;
            }
            return total;
        }

        private static void AddPlane(SortedDictionary<double, double[]> planes, double angle, double[] values)
        {
            // Wraps into [0, 360): -90 becomes 270 and 360 becomes 0, so mirrored angles land on
            // the same keys.
            angle = ((angle % 360) + 360) % 360;
            double[] old;
            // Adding an identical plane again is allowed; differing values on one key mean the
            // data contradicts its symmetry.
            if (planes.TryGetValue(angle, out old) && !old.SequenceEqual(values)) throw new FormatException("Conflicting intensities on a symmetry plane.");
            planes[angle] = values;
        }

        /// <summary>
        /// Runs after scaling, so products that overflowed to infinity are caught too.
        /// </summary>
        private static void ValidateValues(Data d)
        {
            foreach (double[] plane in d.Candela)
                foreach (double value in plane)
                    if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
                        throw new FormatException("Invalid luminous intensity.");
        }

        /// <summary>
        /// inclusive decides whether max itself is allowed; equal neighbours fail the strict
        /// increase.
        /// </summary>
        private static void Angles(double[] values, double min, double max, bool inclusive)
        {
            for (int i = 0; i < values.Length; i++)
                if (values[i] < min || values[i] > max || (!inclusive && values[i] == max) || (i > 0 && values[i] <= values[i - 1]))
                    throw new FormatException("Angles must be strictly increasing and within the photometric range.");
        }

        private static void WriteNumbers(StringBuilder b, double[] values)
        {
            for (int i = 0; i < values.Length; i += 4)
                Line(b, string.Join(" ", values.Skip(i).Take(4).Select(F)));
        }

        private static bool Near(double a, double b) { return Math.Abs(a - b) < Tolerance; }
        /// <summary>
        /// G17 round-trips any double; the invariant culture keeps '.' as the decimal point.
        /// </summary>
        private static string F(double value) { return value.ToString("G17", Invariant); }
        private static void Line(StringBuilder b, string value) { b.Append(value).Append("\r\n"); }
        private static string Clean(string value)
        {
            // Null becomes empty, every character outside printable ASCII becomes a space, and the
            // result is cut to 78 characters.
            value = Regex.Replace(value ?? "", @"[^\x20-\x7E]", " ");
            return value.Substring(0, Math.Min(value.Length, 78));
        }

        private static string Keyword(string text, string key)
        {
            // The closing bracket must follow the key directly, so "LAMP" does not match
            // "[LAMPCAT]"; a missing keyword gives empty text rather than an error.
            Match match = Regex.Match(text, @"^\[" + key + @"\][ \t]*([^\r\n]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return match.Groups[1].Value;
        }

        private static double Number(string token)
        {
            double value;
            // NumberStyles.Float allows sign, decimal point and exponent but no thousands
            // separators; NaN and infinity are rejected.
            if (!double.TryParse(token.Trim(), NumberStyles.Float, Invariant, out value) || double.IsNaN(value) || double.IsInfinity(value))
                throw new FormatException("Invalid photometric number: " + token);
            return value;
        }

        private static double Nonnegative(string token)
        {
            double value = Number(token);
            if (value < 0) throw new FormatException("A photometric value cannot be negative.");
            return value;
        }

        private static int Integer(string token, int min, int max)
        {
            double value = Number(token);
            // Whole values written as decimals pass, e.g. "2.0" gives 2, while "2.5" or
            // out-of-range values throw.
            if (value < min || value > max || value != Math.Truncate(value)) throw new FormatException("Invalid photometric integer.");
            return (int)value;
        }
    }
}
