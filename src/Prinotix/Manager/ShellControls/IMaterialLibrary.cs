/*
 * Contract for a material library that carries a readable and writable long AnimHandle.
 */
namespace Prinotix.Manager.ShellControls;

public interface IMaterialLibrary
{
    long AnimHandle { get; set; }
}
