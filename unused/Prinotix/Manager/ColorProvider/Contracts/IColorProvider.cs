/*
 * Declares a color store over node color records, where every record is addressed by a path
 * together with a database index. Callers can look records up, list subdirectory records, add,
 * update, rename, copy and remove them singly or by cascade, and override colors. Rename and copy
 * each take both an old and a new path and index.
 */
namespace Prinotix.Manager.ColorProvider.Contracts
{
    public interface IColorProvider
    {
        long DbVersion { get; }
        void Update(string oldPath, long dbIndex, Models.Dto.NodeColorDataDto newNode);
        void UpdateDbIndex(string path, long oldDbIndex, long newDbIndex);
        void Rename(string oldPath, long oldDbIndex, string newPath, long newDbIndex);
        void OverrideColors(string path, long dbIndex, int newColor);
        Prinotix.Manager.ColorProvider.Models.Dto.NodeColorDataDto GetByPath(string path, long dbIndex);
        System.Collections.Generic.IEnumerable<Prinotix.Manager.ColorProvider.Models.Dto.NodeColorDataDto> GetSubdirs(string path, long dbIndex);
        void Add(Models.Dto.NodeColorDataDto colorData);
        void Remove(string path, long dbIndex);
        void RemoveCascade(string path, long dvIndex);
        void Copy(string oldPath, string newPath, long oldDbIndex, long newDbIndex);
    }
}
