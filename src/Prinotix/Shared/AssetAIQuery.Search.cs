namespace Prinotix.Shared
{
    public static partial class AssetAIQuery
    {
        /// <summary>
        /// The main window's text search: the query in the output language setting, with the current language as
        /// the hint. The service answers the query's embedding, which the catalogue search ranks; the limit of
        /// results is the catalogue search's, so it is not sent.
        /// </summary>
        public static TextQueryResult QueryTextSearch(string text, int limit, int timeoutMs, string languageSetting, string currentLanguageSetting)
        {
            return QueryTextSearch(text, languageSetting, currentLanguageSetting, responseTimeoutMs: timeoutMs);
        }
    }
}
