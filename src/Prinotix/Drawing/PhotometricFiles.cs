/*
 * Keeps an ASCII IES copy of LDT photometric files: either a marked cache beside the source, or a
 * leased temporary file in a shared temp folder. EnsureSceneIes converts an LDT into a sibling
 * .ies that carries a hashed marker of the source file name. HasLdtSourceMarker and
 * IsConvertedFromLdt recognise that marker, so EnsureSceneIes refuses to replace an .ies it does
 * not own. OpenForRender uses the source as is when it is a non-LDT ASCII path, or a valid cache
 * when one exists. Otherwise it writes a GUID-named copy or conversion under a named mutex, and
 * the returned RenderFile deletes that file on Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Prinotix.Drawing
{
    /// <summary>
    /// Helpers for Prinotix's managed LDT-to-IES preview cache.
    /// </summary>
    public static class PhotometricFiles
    {
        /// <summary>
        /// Serialises cache checks and conversions within this process only; the temp folder is
        /// guarded across processes by the mutex in OpenForRender.
        /// </summary>
        private static readonly object ConversionLock = new object();
        /// <summary>
        /// Upper bound on files in the temp folder, enforced by MakeTemporarySlot before each new
        /// file is written.
        /// </summary>
        private const int MaxTemporaryFiles = 1000;
        /// <summary>
        /// Prefix of the marker line; the trailing space separates it from the hex hash.
        /// </summary>
        private const string SourceKey = "[_PRINOTIX_LDT_SOURCE] ";

        /// <summary>
        /// Determines whether an existing IES file is the managed cache for an LDT source.
        /// </summary>
        public static bool IsConvertedFromLdt(string ldt, string ies) 
        { 
            if (!HasLdtSourceMarker(ldt, ies)) 
            {
                return false; 
            } 
            
            try 
            { 
                // The marker alone is not enough: a marked file that fails IsValidIes is treated
                // as stale, so EnsureSceneIes regenerates it.
                return PhotometricConverter.IsValidIes(File.ReadAllText(ies, Encoding.ASCII)); 
            } 
            catch (IOException) 
            { 
                return false; 
            } 
            catch (UnauthorizedAccessException) 
            { 
                return false; 
            } 
        }

        private static bool HasLdtSourceMarker(string ldt, string ies) 
        { 
            // Base names must match case-insensitively, for example lamp.ldt with LAMP.ies, and
            // the .ies must already exist.
            if (!IsLdt(ldt) || !string.Equals(Path.GetFileNameWithoutExtension(ldt), Path.GetFileNameWithoutExtension(ies), StringComparison.OrdinalIgnoreCase) || !File.Exists(ies)) 
            { 
                return false; 
            } 
            
            string marker = SourceMarker(ldt); 
            try 
            { 
                // The marker is written into the header, so scanning stops at the TILT line rather
                // than reading the photometric data.
                foreach (string line in File.ReadLines(ies, Encoding.ASCII)) 
                { 
                    if (line.TrimStart().StartsWith("TILT", StringComparison.OrdinalIgnoreCase)) 
                    { 
                        break; 
                    } 
                    
                    if (string.Equals(line.Trim(), marker, StringComparison.OrdinalIgnoreCase)) 
                    { 
                        return true; 
                    } 
                } 
            } 
            catch (IOException) 
            { 
                return false; 
            } 
            catch (UnauthorizedAccessException) 
            { 
                return false; 
            } 
            
            return false; 
        }

        /// <summary>
        /// Ensure a lossless managed IES cache next to an LDT source.
        /// </summary>
        public static string EnsureSceneIes(string source) 
        { 
            if (!IsLdt(source)) 
            { 
                return source; 
            } 
            
            string ies = Path.ChangeExtension(source, ".ies"); 
            lock (ConversionLock) 
            { 
                if (IsConvertedFromLdt(source, ies)) 
                { 
                    return ies; 
                } 
                
                // True when a marked .ies exists but failed validation; this flag is passed to
                // Convert with the target path.
                bool owned = HasLdtSourceMarker(source, ies); 
                // An unmarked file is never replaced, for example a hand-made lamp.ies beside
                // lamp.ldt.
                if (File.Exists(ies) && !owned) 
                { 
                    throw new IOException("Cannot create the converted IES because an unrelated file already exists: " + ies); 
                } 
                
                PhotometricConverter.Convert(source, ies, owned); 
                return ies; 
            } 
        }

        /// <summary>
        /// Opens an ASCII photometric file for Max's ASCII-only renderer.
        /// </summary>
        public static RenderFile OpenForRender(string source) 
        { 
            if (string.IsNullOrWhiteSpace(source)) 
            { 
                throw new ArgumentException("A photometric source file is required.", nameof(source)); 
            } 
            
            bool ldt = IsLdt(source); 
            if (ldt) 
            { 
                string cached = Path.ChangeExtension(source, ".ies"); 
                lock (ConversionLock) 
                { 
                    // A valid cache replaces the LDT source, so no conversion is needed; the lock
                    // keeps this check from racing EnsureSceneIes in this process.
                    if (IsConvertedFromLdt(source, cached)) 
                    { 
                        source = cached; 
                        ldt = false; 
                    } 
                } 
            } 
            
            if (!ldt && IsAscii(source)) 
            { 
                // Used in place and not temporary, so disposing this RenderFile deletes nothing.
                return new RenderFile(source, false); 
            } 
            
            string folder = Path.Combine(Path.GetTempPath(), "prinotixies"); 
            // The folder path is checked too, because the copy's full path is what the renderer
            // receives.
            if (!IsAscii(folder)) 
            { 
                throw new NotSupportedException("IES renderer requires an ASCII temporary directory."); 
            } 
            
            // A Local named mutex is shared by processes in the same session; the wait is bounded
            // at 10 seconds.
            using (var gate = new Mutex(false, @"Local\PrinotixIES.RenderFiles")) 
            { 
                try 
                { 
                    if (!gate.WaitOne(TimeSpan.FromSeconds(10))) 
                    { 
                        throw new IOException("The temporary IES directory is busy. Please try again."); 
                    } 
                } 
                catch (AbandonedMutexException) 
                { 
                    // Another instance terminated unexpectedly. The cap and retirement check remain valid. 
                } 
                
                try 
                { 
                    Directory.CreateDirectory(folder); 
                    MakeTemporarySlot(folder); 
                    // The "N" format gives 32 hex digits, so the name is ASCII and unique.
                    var path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".ies"); 
                    try 
                    { 
                        if (ldt) 
                        { 
                            PhotometricConverter.Convert(source, path, false); 
                        } 
                        else 
                        { 
                            File.Copy(source, path); 
                        } 
                        
                        // The read lease opens while the mutex is still held, so a concurrent
                        // MakeTemporarySlot fails to delete this file and skips it.
                        return new RenderFile(path, true); 
                    } 
                    catch 
                    { 
                        // Removes a partial output before rethrowing.
                        File.Delete(path); 
                        throw; 
                    } 
                } 
                finally 
                { 
                    // Released in finally; after an AbandonedMutexException the wait has still
                    // granted ownership, so releasing is valid.
                    gate.ReleaseMutex(); 
                } 
            } 
        }

        /// <summary>
        /// Detects a truncated explicit data block in the primary goniometric system.
        /// </summary>
        public static bool IsCompleteIes(string path) 
        { 
            try 
            { 
                string[] lines = File.ReadAllLines(path, Encoding.ASCII); 
                int data = Array.FindIndex(lines, line => line.TrimStart().StartsWith("TILT", StringComparison.OrdinalIgnoreCase)); 
                if (data < 0) 
                {
                    // No TILT line is reported as complete, because this method only detects
                    // truncation and does not validate the file.
                    return true;
                }

                // Tokens from every line after TILT, split on spaces, tabs and commas.
                string[] tokens = lines.Skip(data + 1).SelectMany(line => line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
                int next = 0;
                if (lines[data].IndexOf("INCLUDE", StringComparison.OrdinalIgnoreCase) >= 0) 
                { 
                    if (tokens.Length < 2 || !int.TryParse(tokens[1], out var count) || count < 0) 
                    {
                        return true;
                    }

                    // With TILT=INCLUDE the tilt block comes first: a geometry value, a pair
                    // count, then count angles and count factors; for example, a count of 3 gives
                    // next = 8.
                    next = 2 + (2 * count); 
                }

                // The thirteen fixed numbers are ten on the lamp line, with the vertical and
                // horizontal angle counts at offsets 3 and 4, plus three on the following line.
                if (tokens.Length < next + 13 || !int.TryParse(tokens[next + 3], out var vertical) || !int.TryParse(tokens[next + 4], out var horizontal) || vertical < 0 || horizontal < 0) 
                {
                    return true;
                }

                // For example, 19 vertical and 5 horizontal angles need 13 + 19 + 5 + 95 = 132
                // tokens; long arithmetic prevents the product from overflowing.
                return (tokens.Length - next) >= 13L + vertical + horizontal + ((long)vertical * horizontal);
            } 
            catch (IOException) 
            { 
                // Read failures return true, meaning only that no truncation was detected.
                return true; 
            } 
            catch (UnauthorizedAccessException) 
            { 
                return true; 
            }
        }

        private static void MakeTemporarySlot(string folder) 
        { 
            // Oldest last-write time first, so the oldest files are removed before newer ones.
            var files = new DirectoryInfo(folder).GetFiles().OrderBy(file => file.LastWriteTimeUtc).ToArray(); 
            int count = files.Length; 
            foreach (var file in files) 
            { 
                // Stops as soon as the folder is under the cap; at exactly 1000 files, only the
                // single oldest file is deleted.
                if (count < MaxTemporaryFiles) 
                {
                    return;
                }

                try 
                { 
                    // Files still leased by a RenderFile, or protected, throw on delete; they are
                    // skipped and the count stays unchanged.
                    file.Delete(); 
                    count--; 
                }
                catch (IOException) 
                { 
                }
                catch (UnauthorizedAccessException) 
                { 
                }
            }

            if (count >= MaxTemporaryFiles) 
            {
                throw new IOException("The temporary IES directory has 1000 files in use or protected from deletion.");
            }
        }

        internal static string MarkLdtConversion(string iesText, string source) 
        { 
            // The marker lines go directly after the first line, the IES format header.
            int headerEnd = iesText.IndexOf('\n'); 
            if (headerEnd < 0) 
            {
                throw new FormatException("Missing IES header.");
            }

            // Characters outside printable ASCII become '?', and the name is cut to 78 characters
            // to keep the line short.
            var name = Regex.Replace(Path.GetFileName(source), @"[^\x20-\x7E]", "?"); 
            name = name.Substring(0, Math.Min(name.Length, 78)); 
            return iesText.Insert(headerEnd + 1, "[OTHER] Converted from LDT by Prinotix Project Manager: " + name + "\r\n" + SourceMarker(source) + "\r\n");
        }
        private static string SourceMarker(string source) 
        { 
            using (var sha = SHA256.Create()) 
            { 
                // Hashes only the upper-cased file name, so the directory does not affect the
                // marker; the result is SourceKey followed by 64 uppercase hex digits.
                return SourceKey + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFileName(source).ToUpperInvariant()))).Replace("-", "");
            }
        }
        private static bool IsLdt(string path) 
        {
            return string.Equals(Path.GetExtension(path), ".ldt", StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsAscii(string path) 
        {
            return path.All(c => c <= 127);
        }

        /// <summary>
        /// Leases one retained temporary IES until its owner is disposed.
        /// </summary>
        public sealed class RenderFile : IDisposable 
        { 
            private readonly bool temporary; 
            private readonly FileStream readLease; 
            
            internal RenderFile(string path, bool temporary) 
            { 
                Path = path; 
                this.temporary = temporary; 
                if (temporary) 
                { 
                    // Only temporary files get a lease; FileShare.Read lets the renderer read the
                    // file while writes and deletes by others fail.
                    readLease = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read); 
                } 
            } 
            ///<summary>Absolute ASCII path readable by Max.</summary> 
            public string Path { get; private set; } 
            public void Dispose() 
            { 
                // Path is cleared after the first call, so repeated Dispose calls do nothing.
                if (temporary && Path != null) 
                { 
                    readLease.Dispose(); 
                    // The lease is closed first, because deleting the file would fail while this
                    // handle is open.
                    File.Delete(Path); 
                    Path = null; 
                } 
            } 
        }
    }
}
