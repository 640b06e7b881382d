using System;
using System.Threading;
using System.Threading.Tasks;
using static Prinotix.Shared.AssetAIQuery;

namespace Prinotix.Manager.Commands
{
    /// <summary>
    /// Descarga el modelo Florence con Prinotix.Manager.Commands.ModelArchiveDownloader.
    /// La descarga solo se da por buena si estan todos los archivos que exige
    /// <c>FlorenceModel.IsInstalled</c>.
    /// </summary>
    internal static class FlorenceModelDownloader
    {
        // Un archivo de menos de 50 MB no puede ser el modelo completo.
        private const long MinArchiveBytes = 50L << 20;

        public static Task<string> DownloadAsync(IProgress<int> progress, CancellationToken token)
        {
            // Validation goes through FlorenceModel.IsInstalled, and the error message lists
            // FlorenceModel.RequiredFiles, so the check and the message stay in step.
            return ModelArchiveDownloader.DownloadAsync(
                "Florence",
                "florence-base",
                FlorenceModel.Directory,
                MinArchiveBytes,
                FlorenceModel.IsInstalled,
                "The downloaded model is incomplete ("
                    + string.Join(", ", FlorenceModel.RequiredFiles)
                    + " are required).",
                progress,
                token
            );
        }
    }
}
