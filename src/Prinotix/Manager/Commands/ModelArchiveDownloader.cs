/*
 * Downloads a model archive from the configured server into the temp folder and retries once on a
 * web error. It then checks the archive's size, extracts it flat into a staging folder beside the
 * target, runs the caller's completeness check, and only then swaps the staging folder in for the
 * installation. Failures come back as error text and cancellation as OperationCanceledException.
 * The finally block removes the temp archive and the staging folder on every exit path.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using Prinotix.Proxy;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Downloads a model ZIP and unpacks it into a single flat directory.
    /// An existing installation is replaced.
    /// </summary>
    internal static class ModelArchiveDownloader
    {
        // The model server; the program's config file can point it at another site (WebInfo.Address).
        private static readonly string DownloadUrlBase = Prinotix.Manager.Settings.WebInfo.Address("https://models.example/content/product-info.php?onnx-language=");

        /// <param name="name">Label used in log messages.</param>
        /// <param name="downloadCode">Model code appended to the download address.</param>
        /// <param name="targetDirectory">Installation directory; an existing one is replaced.</param>
        /// <param name="minArchiveBytes">Smallest archive size accepted as a model.</param>
        /// <param name="isComplete">Checks the extracted directory before it replaces the installation.</param>
        /// <returns>Error text, or null on success.</returns>
        public static async Task<string> DownloadAsync(
            string name, string downloadCode, string targetDirectory,
            long minArchiveBytes, Func<string, bool> isComplete, string incompleteMessage,
            IProgress<int> progress, System.Threading.CancellationToken token)
        {
            // Staging sits beside the target with a ".download" suffix, so the final
            // Directory.Move only renames within one parent folder; a target X\de is staged in
            // X\de.download.
            string staging = targetDirectory + ".download";
            // The archive is named after the download code and is deleted in the finally block
            // whatever the outcome.
            string archive = Path.Combine(Path.GetTempPath(),
                "prinotix-model-" + downloadCode + ".zip");
            // The code is appended verbatim to the base address, which ends in a query parameter.
            Uri uri = new Uri(DownloadUrlBase + downloadCode);

            try
            {
                // Creates the parent folder, so both the staging folder and the final move have an
                // existing parent.
                Directory.CreateDirectory(Path.GetDirectoryName(targetDirectory));
                // Make sure TLS 1.2 is offered
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                // A failed download is retried once from the start
                int attempt = 1;
                // Leaves the loop through break after a successful download, or through an
                // exception the retry filter does not take.
                while (true)
                {
                    try
                    {
                        // The token registration is disposed together with the client, so a later
                        // cancellation does not call CancelAsync on a disposed client.
                        using (ExtWebClient client = new ExtWebClient())
                        using (token.Register((Action)client.CancelAsync))
                        {
                            client.Headers[HttpRequestHeader.UserAgent] = "PrinotixPlugin/1";
                            client.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs args)
                            {
                                progress?.Report(args.ProgressPercentage);
                            };
                            // However cancellation surfaces here, the retry filter declines it
                            // because the token is set, and the outer cancellation handler takes
                            // it.
                            await client.DownloadFileTaskAsync(uri, archive).ConfigureAwait(false);
                        }
                        // Reached only after the file has been fully written.
                        break;
                    }
                    catch (WebException ex) when (attempt < 2 && !token.IsCancellationRequested)
                    {
                        Logging.Instance.Warn(name + " model download attempt " + attempt.ToString() +
                            " failed: " + Describe(ex) + ". Retrying.");
                        // Removes the partial file before the next attempt writes to the same
                        // path.
                        TryDelete(archive);
                        // Pauses 1.5 s; a cancellation during the wait throws and goes to the
                        // cancellation handler.
                        await Task.Delay(1500, token).ConfigureAwait(false);
                    }
                    // Runs only after a caught failure. At attempt 2 the filter no longer matches,
                    // so a second WebException goes to the outer handler and is returned as text.
                    attempt++;
                }
                // Catches a cancellation that arrived without any exception being thrown.
                token.ThrowIfCancellationRequested();

                long archiveBytes = new FileInfo(archive).Length;
                // Uses integer division, so a 200,000-byte reply is reported as "195 KB" (200000 /
                // 1024 = 195.3).
                if (archiveBytes < minArchiveBytes)
                {
                    return $"The server returned {archiveBytes / 1024} KB instead of a model archive.";
                }

                // The token only stops a task that has not yet started, so the check after it
                // catches a cancellation that arrived during extraction.
                await Task.Run(() => ExtractFlat(archive, staging), token).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();

                // On failure the existing installation stays untouched and the finally block
                // discards the staging folder.
                if (!isComplete(staging))
                {
                    return incompleteMessage;
                }

                // Replace the existing model only after extraction succeeds
                if (Directory.Exists(targetDirectory))
                {
                    // The old installation is deleted only after the new files passed the check.
                    Directory.Delete(targetDirectory, true);
                }
                Directory.Move(staging, targetDirectory);
                return null;
            }
            catch (Exception ex) when (token.IsCancellationRequested)
            {
                // This handler comes before the error handler, so any exception raised while the
                // token is set, including an IOException, is reported as cancellation rather than
                // as error text.
                Logging.Instance.Warn(name + " model download cancelled: " + ex.Message);
                throw new OperationCanceledException(token);
            }
            catch (Exception ex) when (ex is WebException || ex is IOException ||
                                       ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                // Exception types not listed here propagate to the caller once the finally block
                // has run.
                Logging.Instance.Warn(name + " model download failed: " + Describe(ex));
                return Describe(ex);
            }
            finally
            {
                TryDelete(archive);
                // After a successful move the staging folder no longer exists, so this does
                // nothing.
                TryDeleteDirectory(staging);
            }
        }

        private static string Describe(Exception ex)
        {
            string inner = ex.InnerException?.Message;
            // For example, message "A" with inner message "B" gives "A (B)"; without an inner
            // message the outer message is returned alone.
            return string.IsNullOrEmpty(inner) ? ex.Message : ex.Message + " (" + inner + ")";
        }

        /// <summary>Extracts every file entry by its file name alone into one directory, overwriting existing files.</summary>
        private static void ExtractFlat(string archivePath, string directory)
        {
            // Clears leftovers of an earlier run so they do not mix with the new files.
            TryDeleteDirectory(directory);
            Directory.CreateDirectory(directory);
            using (System.IO.Compression.ZipArchive archive = ZipFile.OpenRead(archivePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Folder entries have an empty Name and are skipped.
                    if (string.IsNullOrEmpty(entry.Name)) continue;
                    // Folder parts of the entry path are dropped, so two entries with the same
                    // file name in different folders end as one file, with the later entry
                    // winning.
                    entry.ExtractToFile(Path.Combine(directory, entry.Name), true);
                }
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                // Errors are only logged, so cleanup in the finally block cannot replace the
                // download's own result or exception.
                if (File.Exists(path)) File.Delete(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Logging.Instance.Warn("Could not delete " + path + ": " + ex.Message);
            }
        }

        private static void TryDeleteDirectory(string path)
        {
            try
            {
                // Deletes recursively; access or I/O errors are logged rather than thrown.
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Logging.Instance.Warn("Could not delete " + path + ": " + ex.Message);
            }
        }
    }
}
