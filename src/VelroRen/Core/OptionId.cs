/*
 * Names option entries with the explicit numbers 1 to 5.
 */
namespace VelroRen.Core;

public enum OptionId
{
    cache = 1,
    version = 2,
    LastAttach = 3,
    Classifier = 4,
    colorprovider_version = 5,
}
