/*
 * An immutable value that pairs a fingerprint string with a skipped flag. Because the constructor
 * is private, the Created and Skipped factories are the only way to build one.
 */
namespace VelroRen.Core.Contracts;

public sealed class BackupOutcome {
    private BackupOutcome(bool isSkipped, string fingerprint) {
        IsSkipped = isSkipped;
        Fingerprint = fingerprint;
    }
    public bool IsSkipped { get; }
    public string Fingerprint { get; }
    public static BackupOutcome Created(string fingerprint) => new(false, fingerprint);
    public static BackupOutcome Skipped(string fingerprint) => new(true, fingerprint);
}
