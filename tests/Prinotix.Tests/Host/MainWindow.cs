using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Manager;
using Prinotix.MaxOps;
using Prinotix.Shared;

namespace Prinotix.Tests.Host
{
    /// <summary>
    /// The main window as the host example runs it: the installer's part first (the settings folder, the renderer
    /// files), then <c>new MainForm(plugin)</c> run on a thread of its own; the tests call into it on that thread.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        private readonly Thread _thread;

        public MainForm Form { get; private set; }

        /// <summary>The texts of the message boxes the window showed; each was answered with its first button.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> Messages { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public MainWindow(Product.Plugin plugin, Action<PluginPaths> beforeStart = null)
        {
            var paths = new PluginPaths(plugin, MaxScript.MaxVersion);
            Directory.CreateDirectory(paths.Settings);
            HostTests.ForgetLoadedRenderers();
            var assets = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "data", "assets");
            Directory.CreateDirectory(assets);
            foreach (var file in new[] { "Renderer.xml", "Material.xml" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "assets", file), Path.Combine(assets, file), true);
            beforeStart?.Invoke(paths);

            ExceptionDispatchInfo failure = null;
            var shown = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                try
                {
                    // A message box (a warning at the start, a question) is answered as a user would.
                    var answer = new System.Windows.Forms.Timer { Interval = 100 };
                    answer.Tick += (sender, e) =>
                    {
                        foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                        {
                            if (open.GetType().Name != "MessageBoxForm")
                                continue;
                            Messages.Enqueue(string.Join(" ", open.Controls.Cast<Control>().Select(c => c.Text).Prepend(open.Text)));
                            open.Close();
                        }
                    };
                    answer.Start();
                    Form = new MainForm((int)plugin);
                    Form.Shown += (sender, e) => shown.Set();
                    Application.Run(Form);
                }
                catch (Exception e)
                {
                    failure = ExceptionDispatchInfo.Capture(e);
                    shown.Set();
                }
            }) { IsBackground = true };
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            if (!shown.Wait(TimeSpan.FromMinutes(3)))
                throw new TimeoutException("the main window did not show");
            failure?.Throw();
        }

        /// <summary>Runs <paramref name="call"/> on the window's thread.</summary>
        public T Run<T>(Func<MainForm, T> call) => (T)Form.Invoke(call, Form);

        /// <summary>Waits, with the window's thread free to work, until <paramref name="condition"/> holds there.</summary>
        public bool WaitFor(Func<MainForm, bool> condition, int seconds = 60)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>The host shuts down: the window closes for good (it only hides otherwise).</summary>
        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed)
                Run(form => { form.FormHide = false; form.Close(); Application.ExitThread(); return 0; });
            _thread.Join(TimeSpan.FromMinutes(1));
            HostTests.ForgetLoadedRenderers();
        }
    }
}
