/*
 * Pulls a few statistics from proxy mesh files without loading them: face and vertex counts, a
 * bounding box size and, for GetVray, a frame count. GetCorona scans labelled text lines near the
 * start of the file. GetMental, GetFstorm and GetOctane each read one 32-bit integer at a fixed
 * offset through GetFaceInfo, and GetVray follows positions stored in the file header. Every
 * reader opens the file read-only with FileShare.ReadWrite, so a file held open elsewhere can
 * still be read. Every reader also swallows I/O and parse errors, keeping whatever fields were
 * filled before the failure.
 */
using Prinotix.Manager.AssetData;
using System;
using System.IO;
using System.Text;

namespace Prinotix.Manager.Assets
{
    internal static class ProxyInfo
    {
        public static void GetCorona(string file, out ProxyData proxyData)
        {
            // A blank path returns default(ProxyData) without touching the disk.
            if (string.IsNullOrWhiteSpace(file))
            {
                proxyData = default(ProxyData);
                return;
            }

            // Assigned before the try, so the out parameter is set even if opening or reading
            // throws.
            proxyData = default(ProxyData);

            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII, false, 128);
                    string buf;
                    while ((buf = reader.ReadLine()) != null)
                    {
                        // The check uses the underlying stream's position, which runs ahead of the
                        // returned lines because the reader buffers 128 bytes at a time. Scanning
                        // stops once more than 1500 bytes have been read, so only the opening
                        // region is searched.
                        if (reader.BaseStream.Position > 1500)
                        {
                            return;
                        }

                        // The label is stripped and the rest trimmed and parsed; "Number of faces:
                        // 1200" sets Faces to 1200, while an unparsable value leaves the field at
                        // 0.
                        if (buf.StartsWith("Number of faces:"))
                        {
                            if (buf.Length > "Number of faces:".Length)
                            {
                                string faceInfo = buf.Remove(0, "Number of faces:".Length);
                                if (int.TryParse(faceInfo.Trim(), out int face))
                                {
                                    proxyData.Faces = face;
                                }
                            }
                        }
                        else if (buf.StartsWith("Number of vertices:"))
                        {
                            if (buf.Length > "Number of vertices:".Length)
                            {
                                string vertexInfo = buf.Remove(0, "Number of vertices:".Length);
                                if (int.TryParse(vertexInfo.Trim(), out int vertex))
                                {
                                    proxyData.Vertices = vertex;
                                }
                            }
                        }
                        else if (buf.StartsWith("Bounding box size (millimeters) :"))
                        {
                            // Splits on colons and spaces, takes the last three tokens as z, y and
                            // x, and keeps only the part before any '.' or ','. Example: "...:
                            // 120.5 340,2 88.0" gives 120x340x88mm. The method returns after this
                            // line, so any face or vertex lines that follow it are not read.
                            string[] bbInfo = buf.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                            string x = string.Empty, y = string.Empty, z = string.Empty;
                            int index = 0;

                            for (int i = bbInfo.Length - 1; i >= 0; i--)
                            {
                                string[] vals = bbInfo[i].Split(new char[] { '.', ',' });
                                if (vals.Length > 0)
                                {
                                    switch (index)
                                    {
                                        case 0:
                                            z = vals[0];
                                            break;
                                        case 1:
                                            y = vals[0];
                                            break;
                                        case 2:
                                            x = vals[0];
                                            break;
                                    }
                                }

                                if (index == 2) break;
                                index++;
                            }

                            if (index == 2)
                            {
                                proxyData.BoundingBox = $"{x}x{y}x{z}mm";
                            }

                            return;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// GetMental, GetFstorm and GetOctane differ only in the offset passed to GetFaceInfo, and
        /// each fills Faces alone.
        /// </summary>
        public static void GetMental(string file, out ProxyData proxyData)
        {
            proxyData = new ProxyData
            {
                Faces = GetFaceInfo(file, 512)
            };
        }

        public static void GetFstorm(string file, out ProxyData proxyData)
        {
            proxyData = new ProxyData
            {
                Faces = GetFaceInfo(file, 64024)
            };
        }

        public static void GetOctane(string file, out ProxyData proxyData)
        {
            proxyData = new ProxyData
            {
                Faces = GetFaceInfo(file, 38664)
            };
        }

        /// <summary>
        /// Reads four bytes at the offset as an Int32 in BitConverter's byte order. A blank path,
        /// zero, a negative value or any error gives 0. When the file is shorter than the offset,
        /// nothing is read and the zeroed buffer also gives 0.
        /// </summary>
        private static int GetFaceInfo(string file, long offset)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return 0;
            }

            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Seek(offset, SeekOrigin.Begin);
                    byte[] buf = new byte[sizeof(int)];
                    stream.Read(buf, 0, buf.Length);
                    int data = BitConverter.ToInt32(buf, 0);
                    if (data > 0)
                    {
                        return data;
                    }
                }
            }
            catch (Exception)
            {

            }

            return 0;
        }

        public static void GetVray(string file, out ProxyData proxyData)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                proxyData = default(ProxyData);
                return;
            }

            proxyData = default(ProxyData);

            // frames is assigned only inside the try, and the catch returns first, so Frames is
            // set only after the whole chunk walk completes.
            int frames;
            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Seek(43, SeekOrigin.Begin);
                    byte[] buffer = new byte[8];
                    stream.Read(buffer, 0, buffer.Length);
                    int faces = BitConverter.ToInt32(buffer, 0);
                    proxyData.Faces = faces;

                    stream.Seek(11, SeekOrigin.Begin);
                    buffer = new byte[8];
                    stream.Read(buffer, 0, buffer.Length);
                    // The 64-bit value at byte 11 is an absolute position holding a 32-bit count.
                    // From just after that count, the bounding box is read 4*count bytes further
                    // on without moving the stream, and then 36*count bytes are skipped.
                    ulong seek = BitConverter.ToUInt64(buffer, 0);
                    stream.Seek((long)seek, SeekOrigin.Begin);

                    buffer = new byte[4];
                    stream.Read(buffer, 0, buffer.Length);
                    uint chunk = BitConverter.ToUInt32(buffer, 0);
                    float[] boundingBox = GetVrayBoundingBox(stream, 4 * chunk);
                    // The n0 format rounds to whole numbers with the current culture's group
                    // separator, so 1234.6 prints as 1,235 under en-US.
                    proxyData.BoundingBox = $"{boundingBox[0]:n0}x{boundingBox[1]:n0}x{boundingBox[2]:n0}";

                    stream.Seek(36 * chunk, SeekOrigin.Current);
                    frames = 1;

                    // Each further 4-byte count adds one frame and skips 36 times its value, and a
                    // zero count ends the walk. A read past the end leaves the buffer zeroed,
                    // which also ends it. Example: counts 5, 3, 0 give Frames = 2, and a first
                    // count of 0 gives 1.
                    while (chunk != 0)
                    {
                        buffer = new byte[4];
                        stream.Read(buffer, 0, buffer.Length);
                        chunk = BitConverter.ToUInt32(buffer, 0);
                        if (chunk == 0)
                        {
                            break;
                        }

                        frames++;
                        stream.Seek(36 * chunk, SeekOrigin.Current);
                    }
                }
            }
            catch (Exception)
            {
                return;
            }

            proxyData.Frames = frames;
        }

        /// <summary>
        /// Reads six floats, three for one corner and three for the other, and returns the absolute
        /// difference per axis; corners (-10, 0, 5) and (30, 20, 5) give 40, 20, 0. The stream is
        /// then put back at its starting position so the caller continues from there.
        /// </summary>
        private static float[] GetVrayBoundingBox(Stream vrM, uint seek)
        {
            long startPos = vrM.Position;
            vrM.Seek(seek, SeekOrigin.Current);
            float[,] bb = new float[2, 3];
            int i = 0;
            int j = 0;
            while (i < 6)
            {
                byte[] buffer = new byte[4];
                vrM.Read(buffer, 0, buffer.Length);
                float c = BitConverter.ToSingle(buffer, 0);

                if (i < 3)
                {
                    bb[0, j] = c;
                }
                else
                {
                    bb[1, j] = c;
                }
                i++;
                j++;
                if (i == 3) j = 0;
            }

            float x = Math.Abs(bb[0, 0] - bb[1, 0]);
            float y = Math.Abs(bb[0, 1] - bb[1, 1]);
            float z = Math.Abs(bb[0, 2] - bb[1, 2]);

            vrM.Seek(startPos, SeekOrigin.Begin);
            return new float[] { x, y, z };
        }
    }
}
