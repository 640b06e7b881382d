namespace VelroRen.Core;

/// <summary>
/// Explicit values identify each option.
/// </summary>
public enum OptionId
{
    cache = 1,
    version = 2,
    LastAttach = 3,
    Classifier = 4,
    colorprovider_version = 5,

    // Other names the code gives these options. An option's row is found by its number; the name
    // stored beside it is only a label.
    Cache = cache,
    DatabaseLwCache = cache,
    TeamWork = cache,
    TeamWorkPath = cache,
    Db = version,
    DbVersion = version,
    ConnectOptions = LastAttach,
    AssetAI = Classifier,
    CachePath = cache,
}
