/*
 * Contract for an item that keeps its own and its parent's database index, plus an init flag.
 */
namespace Prinotix.Manager.ShellControls;

public interface IDataBaseItem
{
    long DbIndex { get; set; }
    int Index { get; }
    long ParentDbIndex { get; }
    bool IsInit { get; }
    void SetParentDbIndex(long dbIndex);
}
