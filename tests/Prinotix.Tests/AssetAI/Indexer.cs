/*
 * Builds a throwaway plug-in profile for the indexer. It places pictures and OBJ models in a
 * folder beside the test binaries, and a settings file and SQLite catalogue that register that
 * folder as models. It also writes the AI configuration files and a tiny text encoder. StartInfo
 * runs the indexer under mono with HOME set to the profile, the folder under which the constructor
 * lays out .local/share/Prinotix and under which Log expects the log. Start leaves the indexer
 * running until its log shows it waiting for a client, and Run waits for one command line and
 * returns what it printed. ReadLog, Listens and Query inspect the results while Until polls, and
 * Dispose kills the process and deletes the asset folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using VelroRen.Core.Connectors;
using VelroRen.Core.Services;
using VelroRen.Core.Types;
using Xunit;

namespace Prinotix.Tests.AssetAI
{
    /// <summary>
    /// A profile for the AI indexer: a plug-in installation whose SQLite catalogue (made by the
    /// catalogue's own create path) registers a folder of pictures and models, the indexer's AI
    /// configuration (category tree, class names, a tiny CLIP text encoder), and the indexer
    /// started on it as its own process.
    /// </summary>
    internal sealed class Indexer : IDisposable
    {
        public readonly string Home;
        public readonly string Assets;
        public readonly string Catalogue;
        public readonly string Config;
        public Process Process { get; private set; }

        public Indexer(string name)
        {
            Home = TestFiles.NewFolder(name);
            // The indexer skips the temp folder, so the pictures lie beside the tests.
            Assets = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ai-assets", Path.GetFileName(Home));
            Directory.CreateDirectory(Path.Combine(Assets, "furniture"));
            Directory.CreateDirectory(Path.Combine(Assets, "lights"));
            TestFiles.Png(Path.Combine(Assets, "furniture"), "red_chair.png", Color.Red);
            TestFiles.Png(Path.Combine(Assets, "lights"), "lamp.png", Color.Yellow);
            // Each OBJ is one triangle: three vertices and one face joining them. lamp.obj has
            // lamp.png beside it, while table.obj has no picture in its folder.
            File.WriteAllText(Path.Combine(Assets, "lights", "lamp.obj"), "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
            File.WriteAllText(Path.Combine(Assets, "furniture", "table.obj"), "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");

            string prinotix = Path.Combine(Home, ".local", "share", "Prinotix");
            string settings = Path.Combine(prinotix, "ProjectManager_3", "3ds Max 2024", "Settings");
            Directory.CreateDirectory(settings);
            string configFile = Path.Combine(settings, "ProjectManager_3.config");
            // Loading and then saving puts a settings file at configFile beside the catalogue that
            // is created next.
            Prinotix.Configuration.Settings.Load(configFile).Save(configFile);
            Catalogue = Path.Combine(settings, "ProjectManager_3.db");
            // The service is disposed as soon as the folder is registered, before any indexer
            // process is started.
            using (var db = new SQLiteService(new SQLiteConnector(Catalogue)))
                db.AddDirectory(DirectoryType.Directory, Assets, null, 0, DbCategory.Models);

            Config = Path.Combine(prinotix, "AI-Engines", "config");
            string features = Path.Combine(Config, "ViT-L_14", "text_features");
            Directory.CreateDirectory(features);
            // The class names (Chairs, Lamps, Tables) match the subcategories in
            // categories-data.json. levels-parents.json maps each of them back to its parent
            // (Furniture or Lighting).
            File.WriteAllText(Path.Combine(features, "class_names_a.txt"), "Chairs\nLamps\nTables\n");
            File.WriteAllText(Path.Combine(features, "class_names_styles.txt"), "Modern\n");
            File.WriteAllText(Path.Combine(Config, "categories-data.json"),
                "{ \"Furniture\": { \"Chairs\": [\"chair\"], \"Tables\": [\"table\"] }, \"Lighting\": { \"Lamps\": [\"lamp\"] } }");
            File.WriteAllText(Path.Combine(Config, "levels-parents.json"),
                "{ \"Chairs\": { \"Categories\": [\"Furniture\"] }, \"Tables\": { \"Categories\": [\"Furniture\"] }, \"Lamps\": { \"Categories\": [\"Lighting\"] } }");
            string encoder = Path.Combine(Config, "ViT-L_14", "text_encoder");
            Directory.CreateDirectory(encoder);
            TinyOnnx.WriteTextEncoder(Path.Combine(encoder, "clip_text_l14.onnx"));
            // The merges build the word step by step: c+h gives ch, ch+a gives cha, cha+i gives
            // chai, and chai+r</w> gives chair</w>.
            TinyOnnx.WriteClipVocabulary(Path.Combine(encoder, "bpe_simple_vocab_16e6.txt.gz"), "c h", "ch a", "cha i", "chai r</w>");
        }

        public string Log => Path.Combine(Home, ".local", "share", "Prinotix", "data", "logs", "prinotix.assetai.log");

        public static string Exe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Prinotix.AssetAI.exe");

        public ProcessStartInfo StartInfo(string arguments = "")
        {
            // Exe is quoted so a path with spaces stays one argument, while arguments are appended
            // as given, so callers quote their own. Standard output is redirected so Run can read
            // it, which means Start must drain it.
            var start = new ProcessStartInfo("mono", $"\"{Exe}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Home,
            };
            start.EnvironmentVariables["HOME"] = Home;
            // Removing XDG_DATA_HOME keeps a value inherited from the test runner from moving data
            // away from HOME/.local/share, the default under the XDG base directory rules.
            // MONO_IOMAP asks Mono to map path case and backslashes.
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return start;
        }

        /// <summary>Starts the resident indexer and waits until its command pipe listens.</summary>
        public void Start(string arguments = "")
        {
            Process = Process.Start(StartInfo(arguments));
            // The empty handler and BeginOutputReadLine drain the redirected output, so a
            // long-running indexer does not block on a full pipe buffer.
            Process.OutputDataReceived += (s, e) => { };
            Process.BeginOutputReadLine();
            // The existence check comes first because ReadLog opens with FileMode.Open, which
            // throws on a missing file. The && stops before that call.
            Until(() => File.Exists(Log) && ReadLog().Contains("Waiting for client connection"), "the indexer did not start");
        }

        /// <summary>What a command-line run prints.</summary>
        public string Run(string arguments)
        {
            using (var process = Process.Start(StartInfo(arguments)))
            {
                // Output is read to its end before waiting, so the child cannot stall on a full
                // pipe while this thread waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), "the indexer did not end: " + arguments);
                return output;
            }
        }

        public string ReadLog()
        {
            // Sharing ReadWrite and Delete lets the read succeed while the indexer still holds the
            // log open for writing.
            using (var stream = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>The command pipe listens again after the last line of the log that holds the text.</summary>
        public bool Listens(string after)
        {
            string log = ReadLog();
            // For example, with "Received arguments" near the end, the search for the waiting
            // message starts at its last occurrence. The result is true only if the indexer logged
            // waiting again after that point, and false if the text never appears.
            int last = log.LastIndexOf(after, StringComparison.Ordinal);
            return last >= 0 && log.IndexOf("Waiting for client connection", last, StringComparison.Ordinal) >= 0;
        }

        /// <summary>Rows of a query on the catalogue (or another database file), each as its columns' values.</summary>
        public List<object[]> Query(string sql, string database = null)
        {
            var rows = new List<object[]>();
            // Each call opens its own connection and closes it on return, so nothing stays locked
            // between queries.
            using (var connection = new SQLiteConnection($"Data Source={database ?? Catalogue};Version=3;"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        // GetValues fills the row in column order, with DBNull.Value for SQL
                        // NULLs.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public static void Until(Func<bool> condition, string message, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before any time check, so one that is already true returns
            // at once. Otherwise it is polled every 250 ms, and the assertion fails once the given
            // number of seconds has passed. Exceptions thrown by the condition are not caught.
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, message);
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
            try
            {
                // The process can exit between HasExited and Kill, in which case Kill throws
                // InvalidOperationException; catching it covers that race.
                if (Process != null && !Process.HasExited)
                    Process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            // Only the asset folder is removed here; Home stays. An IOException during deletion is
            // ignored, while other exceptions are not caught.
            try { Directory.Delete(Assets, true); } catch (IOException) { }
        }
    }
}
