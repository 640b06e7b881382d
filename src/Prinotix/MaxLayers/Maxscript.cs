using static ManagedServices.MaxscriptSDK;

namespace Prinotix.MaxLayers
{
    /// <summary>
    /// Contains static methods to execute maxscript queries and commands.
    /// </summary>
    public static class Maxscript
    {
        /// <summary>
        /// Executes a Maxscript query that returns a float.
        /// </summary>
        /// <param name="aCommand">The Maxscript query to execute.</param>
        /// <returns>The result of the query.</returns>
        public static System.ValueType ExecuteFloatMaxscriptQuery(string aCommand)
        {
            // The local's name says Python, but it holds ScriptSource.NonEmbedded, which every
            // wrapper in this class passes as the script source.
            var exPythonClass = ScriptSource.NonEmbedded;
            // The result is boxed as a ValueType, so callers must unbox it to the numeric type
            // they expect.
            return ManagedServices.MaxscriptSDK.ExecuteFloatMaxscriptQuery(aCommand, exPythonClass);
        }

        /// <summary>
        /// Executes a Maxscript command.
        /// </summary>
        /// <param name="aCommand">The command to execute.</param>
        public static void ExecuteMaxscriptCommand(string aCommand)
        {
            // Same script source as the queries, so commands and queries run under one setting.
            var exPythonClass = ScriptSource.NonEmbedded;
            ManagedServices.MaxscriptSDK.ExecuteMaxscriptCommand(aCommand, exPythonClass);
        }

        /// <summary>
        /// Executes a Maxscript query that returns a string.
        /// </summary>
        /// <param name="aCommand">The Maxscript command to execute.</param>
        /// <returns>The result of the query as a string.</returns>
        public static string ExecuteStringMaxscriptQuery(string aCommand)
        {
            // Every wrapper builds the script source the same way; change them together to keep
            // the behaviour uniform.
            var exPythonClass = ScriptSource.NonEmbedded;
            return ManagedServices.MaxscriptSDK.ExecuteStringMaxscriptQuery(aCommand, exPythonClass);
        }

        /// <summary>
        /// Executes a Maxscript query that returns an integer.
        /// </summary>
        /// <param name="aCommand">The Maxscript query to execute.</param>
        /// <returns>The result of the query as an integer.</returns>
        public static int ExecuteIntMaxscriptQuery(string aCommand)
        {
            // The int returned here comes straight from the SDK call with no conversion or range
            // check in this wrapper.
            var exPythonClass = ScriptSource.NonEmbedded;
            return ManagedServices.MaxscriptSDK.ExecuteIntMaxscriptQuery(aCommand, exPythonClass);
        }

        /// <summary>
        /// Executes a Maxscript query that returns a boolean.
        /// </summary>
        /// <param name="aCommand">The Maxscript query to execute.</param>
        /// <returns>The result of the query as a boolean.</returns>
        public static bool ExecuteBooleanMaxscriptQuery(string aCommand)
        {
            // Callers get the SDK's boolean unchanged; no default is applied here when the script
            // fails.
            var exPythonClass = ScriptSource.NonEmbedded;
            return ManagedServices.MaxscriptSDK.ExecuteBooleanMaxscriptQuery(aCommand, exPythonClass);
        }
    }
}
