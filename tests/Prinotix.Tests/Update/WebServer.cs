/*
 * Starts a Python HTTP server script on a free loopback port, serving the update XML and a files
 * folder, and kills the process on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Prinotix.Tests
{
    /// <summary>Runs stubs/WebServer (web_server.py) on a free local port, on an update XML and a folder of files.</summary>
    public sealed class WebServer : IDisposable
    {
        private readonly Process _process;

        public WebServer()
        {
            Folder = TestFiles.NewFolder("web-server");
            Directory.CreateDirectory(Path.Combine(Folder, "files"));
            // Binding port 0 lets the system pick a free port; the listener is stopped right away
            // so the script can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Site = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();

            var script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/WebServer/web_server.py"));
            _process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" --port {new Uri(Site).Port} --xml \"{Xml}\" --files \"{Path.Combine(Folder, "files")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Waiting for the first output line holds the constructor back until the server has
            // printed it. The rest of the output is drained in the background so the pipe does not
            // fill.
            _process.StandardOutput.ReadLine();
            System.Threading.Tasks.Task.Run(() => _process.StandardOutput.ReadToEnd());
        }

        public string Folder { get; }
        public string Site { get; }
        public string Xml => Path.Combine(Folder, "update.xml");

        public string AddFile(string name, string text)
        {
            File.WriteAllText(Path.Combine(Folder, "files", name), text);
            // The returned URL is the site followed by the file name, for example Site +
            // "Setup.zip".
            return Site + name;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }
}
