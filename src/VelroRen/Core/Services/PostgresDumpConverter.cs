/*
 * Converts a PostgreSQL plain-text dump into a new SQLite database file. Convert reads the dump
 * once and uses it twice. PreprocessDump strips or rewrites PostgreSQL-only DDL, and
 * SplitIntoCommands cuts the result into semicolon-terminated statements. ConvertCopyToInsert
 * turns each COPY data block of the unaltered text into one INSERT per row. ExecuteCommands runs
 * the schema batch first and then the inserts, each in its own transaction on the shared
 * connection, passing every statement through ProcessInsertCommand, which keeps only CREATE TABLE
 * and INSERT INTO statements and adjusts their syntax.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using static Prinotix.Proxy.Logging;

namespace VelroRen.Core.Services
{
    public class PostgresDumpConverter
    {
        private readonly string _dumpFilePath;

        /// <summary>
        /// Shared by both ExecuteCommands calls, each of which opens it at the start and closes it
        /// in its finally block, so it is closed between batches and after Convert.
        /// </summary>
        private readonly SQLiteConnection _sqliteConnection;

        public PostgresDumpConverter(string dumpFilePath, string sqliteFilePath)
        {
            _dumpFilePath = dumpFilePath;

            // Any existing database at the target path is deleted so the tables are created in an
            // empty file; the connection is only created here, not opened.
            if (File.Exists(sqliteFilePath))
                File.Delete(sqliteFilePath);

            _sqliteConnection = new SQLiteConnection($"Data Source={sqliteFilePath}");
        }

        public void Convert()
        {
            string content = File.ReadAllText(_dumpFilePath);

            var sqliteCompatibleDump = PreprocessDump(content);

            // COPY blocks are read from the raw text because PreprocessDump turns "COPY public.x"
            // into "COPY x", which the COPY pattern no longer matches, and its removals would also
            // reach into data rows.
            var inserts = ConvertCopyToInsert(content);

            var commands = SplitIntoCommands(sqliteCompatibleDump);

            ExecuteCommands(commands);

            // The schema runs first so the tables exist when the inserts run.
            ExecuteCommands(inserts);
        }

        private static string PreprocessDump(string content)
        {
            // 1. Remove comments completely: whole lines, as pg_dump writes them, so a value may hold "--"
            content = Regex.Replace(content, @"^--.*$", "", RegexOptions.Multiline);

            // 2. Remove PostgreSQL specific DDL that don't apply to SQLite
            var pgSpecificsToRemove = new[]
            {
                @"^SET .*?;",
                @"ALTER TABLE [^;]* OWNER TO [^;]*?;",
                @"CREATE SEQUENCE.*?;",
                @"ALTER SEQUENCE.*?;",
                @"SELECT pg_catalog\.setval\(.*?;",
                @"CREATE INDEX.*?;",
                @"ALTER TABLE [^;]* ADD CONSTRAINT [^;]* FOREIGN KEY [^;]*?;",
                @"CREATE TRIGGER.*?;",
                @"CREATE VIEW.*?;",
                @"COMMENT ON.*?;",
                //Replace Postgres schema references
                "\\spublic\\.",
            };

            foreach (var pgSpecific in pgSpecificsToRemove)
            {
                // Singleline lets .*? run across lines up to the first semicolon, so a multi-line
                // statement is removed whole, and Multiline lets ^SET match at any line start.
                // Each match becomes one space, so " public.users" becomes " users".
                content = Regex.Replace(content, pgSpecific, " ", RegexOptions.Singleline | RegexOptions.Multiline);
            }

            // 3. Type substitutions & Constraints. A type is replaced only where it follows a column's name on
            // an indented line (CREATE TABLE), so data values and column names keep such words.
            const string columnType = @"(?<=^[ \t]+[\w""]+ )";
            // Keys are regex patterns run with IgnoreCase and Multiline. With the columnType
            // lookbehind, "    name character varying(255) NOT NULL," becomes "    name TEXT NOT
            // NULL,", and "    id serial NOT NULL" becomes "    id INTEGER PRIMARY KEY
            // AUTOINCREMENT"; .*? stays on that line because Singleline is not set.
            var replacements = new Dictionary<string, string>
            {
                // AUTOINCREMENT

                { columnType + "bigserial.*?NOT NULL", "INTEGER PRIMARY KEY AUTOINCREMENT" },
                { columnType + "serial.*?NOT NULL"   , "INTEGER PRIMARY KEY AUTOINCREMENT" },
            
                // Various postgres data types
                { columnType + "character varying\\(\\d+\\)" , "TEXT"                    },
                { columnType + "varchar\\(\\d+\\)"           , "TEXT"                    },
                { columnType + "boolean"                     , "INTEGER"                 },  // Postgres 'true'/'false' usually handled by Postgres insert regex below and converted to 1,0, but text inserts may still exist
                { columnType + "bytea"                       , "BLOB"                    },
                { columnType + "double precision"            , "REAL"                    },
                { columnType + "decimal\\(\\d+,\\d+\\)"      , "REAL"                    },
                { columnType + "json"                        , "TEXT"                    },
                { columnType + "jsonb"                       , "TEXT"                    },
                { columnType + "text"                        , "TEXT"                    },
                { "guid uuid DEFAULT uuid_generate_v4\\(\\)" , "guid uuid DEFAULT uuid_generate_v4" },
                //Replace reserved key word index
                {"index integer NOT NULL"               , "`index` integer NOT NULL"},
                {", index,"                             , ",`index`,"               },
                {
                    Regex.Escape("\"timestamp\" timestamp without time zone DEFAULT timezone('utc'::text, now()) NOT NULL"),
                    "\"timestamp\" TEXT DEFAULT (datetime('now')) NOT NULL"
                },
            };

            foreach (var pair in replacements)
            {
                content = Regex.Replace(content, pair.Key, pair.Value, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            }
            return content;
        }

        /// <summary>
        /// Collects trimmed, non-blank lines until one ends with a semicolon, so "CREATE TABLE t
        /// (", "    a TEXT", ");" yield one command joined by newlines. A semicolon in mid-line
        /// does not split, and text after the last semicolon-terminated line is dropped.
        /// </summary>
        private static List<string> SplitIntoCommands(string content)
        {
            var commands = new List<string>();
            StringBuilder builder = new StringBuilder();

            foreach (var line in content.Split('\n'))
            {
                var trimmedLine = line.Trim();
                if (string.IsNullOrWhiteSpace(trimmedLine)) 
                    continue;

                builder.AppendLine(trimmedLine);

                if (trimmedLine.EndsWith(";"))
                {
                    string cmd = builder.ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(cmd))
                        commands.Add(cmd);
                    builder.Clear();
                }
            }
            return commands;
        }

        /// <summary>
        /// Builds one INSERT per data row of each COPY block, skipping the listed tables. The
        /// pattern needs the public schema prefix and ends a block at the first "\." after FROM
        /// stdin; rows are split on newlines and fields on tabs.
        /// </summary>
        private static List<string> ConvertCopyToInsert(string content)
        {
            var inserts = new List<string>();
            // Non-greedy matching avoids crossing boundaries between tables
            var regex = new Regex(@"COPY\s+public\.(\w+)\s+\((.*?)\)\s+FROM\s+stdin;(.+?)\\\.",
                RegexOptions.Singleline);

            var matches = regex.Matches(content);
            
            var blacklistedTables = new[]
            {
                "repositoryattributes", 
                "tagattributes",        
                "workspaceevents"       
            };

            foreach (Match copyMatch in matches)
            {
                var tableName = copyMatch.Groups[1].Value;
                if (blacklistedTables.Contains(tableName)) 
                    continue;
                // The column list goes through PreprocessDump so that, for example, ", index,"
                // gets the same backtick quoting as in the table definition.
                var columns = PreprocessDump(copyMatch.Groups[2].Value);
                var dataLines = copyMatch.Groups[3].Value.Trim().Split('\n');

                foreach (var dataLine in dataLines)
                {
                    if (string.IsNullOrWhiteSpace(dataLine)) 
                        continue;
                    string[] values = dataLine.Split('\t');

                    // A field equal to true or false in any case becomes 1 or 0, inner double
                    // quotes are doubled, and the result is wrapped in double quotes unless it is
                    // \N; the row 5<TAB>a"b<TAB>\N gives "5", "a""b", NULL.
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (values[i].Equals("True", StringComparison.OrdinalIgnoreCase))
                            values[i] = "1";
                        if (values[i].Equals("False", StringComparison.OrdinalIgnoreCase))
                            values[i] = "0";
                        
                        values[i] = values[i].Replace("\"", "\"\"");
                        // \N is COPY's NULL.
                        values[i] = values[i] == "\\N" ? "NULL" : '"' + values[i]+ '"';
                
                    }

                    // For table users with columns id, name this yields INSERT INTO users (id,
                    // name) VALUES ("5", "a""b");.
                    string insertQuery = $"INSERT INTO {tableName} ({columns}) VALUES ({string.Join(", ", values)});";
                    inserts.Add(insertQuery);
                }
            }

            return inserts;
        }

        /// <summary>
        /// Runs one batch in a single transaction. A failing statement is logged with its first 500
        /// characters and counted while the loop goes on; only an exception outside that inner
        /// catch, such as from Commit, rolls back the whole batch and is rethrown.
        /// </summary>
        private void ExecuteCommands(List<string> commands)
        {
            int executedCount = 0;
            int failedCount = 0;

            _sqliteConnection.Open();

            // Using a transaction significantly improves performance for large dumps (avoids fsync per command)
            using (var transaction = _sqliteConnection.BeginTransaction())
            {
                try
                {
                    foreach (var command in commands)
                    {
                        // Extract the Postgres inserts into a format SQLite understands
                        var sqliteCommand = ProcessInsertCommand(command);

                        // ProcessInsertCommand returns null for anything but CREATE TABLE or
                        // INSERT INTO, so leftover SET text, COPY blocks and the like are skipped
                        // without counting as failures.
                        if (!string.IsNullOrWhiteSpace(sqliteCommand))
                        {
                            try
                            {
                                using (var sqliteCommandObj = new SQLiteCommand(sqliteCommand, _sqliteConnection, transaction))
                                {
                                    sqliteCommandObj.ExecuteNonQuery();
                                }

                                executedCount++;
                            }
                            catch (Exception ex)
                            {
                                failedCount++;
                                Prinotix.Proxy.Logging.Instance.Warn($"PostgresDumpConverter: {ex.Message} | {Truncate(sqliteCommand, 500)}");
                            }
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Prinotix.Proxy.Logging.Instance.Error(ex, "PostgresDumpConverter: critical error, transaction rolled back", null);
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    _sqliteConnection.Close();
                    // The total counts every command passed in, including skipped ones, so
                    // executed plus failed can be less than it.
                    Prinotix.Proxy.Logging.Instance.Info($"{nameof(PostgresDumpConverter)}: executed {executedCount} of {commands.Count} statements, {failedCount} failed");
                }
            }
        }

        /// <summary>
        /// Null, empty and short values come back unchanged; a 600-character value becomes its
        /// first 500 characters plus an ellipsis.
        /// </summary>
        private static string Truncate(string value, int maxLength) =>
            string.IsNullOrEmpty(value) || value.Length <= maxLength ? value : value.Substring(0, maxLength) + "…";  

        /// <summary>
        /// Keeps a statement only if it starts with INSERT INTO or CREATE TABLE, ignoring case. The
        /// INSERT branch covers both inserts written in the dump and those built from COPY rows.
        /// </summary>
        private static string ProcessInsertCommand(string command)
        {
            if (command.StartsWith("INSERT INTO", StringComparison.OrdinalIgnoreCase))
            {
                //All the single Quote strings are interfacing as error on ExecuteNonQuery.
                command = Regex.Replace(command, "'true'" , "1", RegexOptions.IgnoreCase);
                command = Regex.Replace(command, "'false'", "0", RegexOptions.IgnoreCase);
                // Turns two backslash characters into one, so a\\b becomes a\b; the next line
                // likewise turns each pair of single quotes into one.
                command = command.Replace("\\\\", "\\");
                command = command.Replace("''", "'");
                // Case-sensitive and applied to the whole statement, so every uppercase DEFAULT
                // becomes NULL wherever it appears.
                command = Regex.Replace(command, "DEFAULT", "NULL");
            }
            else if (command.StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase))
            {
                // Drops a WITH (...) clause within one line and cuts any TABLESPACE clause up to
                // the closing semicolon, keeping the semicolon.
                command = Regex.Replace(command, @"WITH \(.*?\)", "");
                command = Regex.Replace(command         , @"TABLESPACE.*?;"       , ";");
            }
            else return null;
            return command;
        }
    }
}
