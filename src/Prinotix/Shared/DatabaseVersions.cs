/*
 * Recommended MySQL and MariaDB server versions, kept as string constants.
 */
namespace Prinotix.Shared
{
    public static class DatabaseVersions
    {
        public const string RecommendedMySQL = "9.1.0";
        public const string RecommendedMariaDB = "11.6.2";
    }
}
