/*
 * Names two tables: node color records and options.
 */
namespace Prinotix.Manager.ColorProvider.Models.Enums
{
    public enum Table
    {
        NodeColorData,
        Options
    }
}
