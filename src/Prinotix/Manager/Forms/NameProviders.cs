using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Prinotix.Configuration;

namespace Prinotix.Manager.Forms
{
    /// <summary>The AI names of the renamer's files (the plug-in gives it in): the sources and their models.</summary>
    public interface IAiNameProvider
    {
        /// <summary>Null when the provider can be used, else what is missing.</summary>
        string CheckAvailability();

        NameSuggestionService CreateService(Func<string, long> fileDataIdOf, NameSourceKind kind);

        bool IsSourceInstalled(NameSourceKind kind);

        void PreloadSource(NameSourceKind kind);

        int SourceDownloadMegabytes(NameSourceKind kind);

        /// <summary>Null when the source was installed, else the reason it was not.</summary>
        Task<string> DownloadSourceAsync(NameSourceKind kind, IProgress<int> progress, CancellationToken token);
    }

    /// <summary>The AI names of folders, from the categories of what they hold.</summary>
    public interface IFolderNameProvider
    {
        string CheckAvailability();

        FolderNameResult SuggestName(string folderPath, FolderNameOptions options, CancellationToken token);

        IReadOnlyList<string> GetPreviewCandidates(string folderPath, AssetCategory category, int limit, CancellationToken token);
    }
}
