using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Forms.VisualStyles;

namespace Prinotix.Manager;

/// <summary>
/// The asset viewer program (bin\AssetViewer.exe) that the main window starts
/// (MainForm.OpenViewportApplication): a window with AssetViewPanel that shows each file the main
/// window sends it.
/// </summary>
internal static class Program
{
    /// <summary>
    /// The lower bound of the port range; the main window picks the port with the same seed and
    /// bound (its FILTER_CHUNK).
    /// </summary>
    private const int MIN_PORT = 4000;

    /// <summary>
    /// args, in the main window's order: its window handle, the list view handle, the dark theme
    /// flag, "width|height", "x|y" and the culture name.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        var parentHandle = args.Length > 0 && long.TryParse(args[0], out var handle) ? handle : 0;
        if (args.Length > 2 && bool.TryParse(args[2], out var dark))
            ColorTheme.UseDarkTheme = dark;
        if (args.Length > 5 && !string.IsNullOrWhiteSpace(args[5]))
            Localization.Properties.Resources.Culture = new CultureInfo(args[5]);

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        var panel = new AssetViewPanel { Dock = DockStyle.Fill };
        var form = new Form { Text = Localization.Properties.Resources.AssetViewer_Title, StartPosition = FormStartPosition.Manual };
        form.Controls.Add(panel);
        if (args.Length > 1 && long.TryParse(args[1], out var listHandle))
            panel.SetListView(new IntPtr(listHandle));
        // No viewport to match (an empty size) leaves the window's own size.
        if (args.Length > 4 && TryParsePair(args[3], out var width, out var height) && TryParsePair(args[4], out var x, out var y) && width > 0 && height > 0)
            form.Bounds = new Rectangle(x, y, width, height);

        // The main window reads "parent file:::saved file" lines from the viewer's output.
        panel.OnScreenshotSave += (parentFile, savedFile) => Console.WriteLine(parentFile + ":::" + savedFile);
        panel.TextChanged += (_, _) => form.Text = panel.Text;

        var listener = new TcpListener(IPAddress.Loopback, new Random((int)parentHandle).Next(MIN_PORT, 65535));
        listener.Start();
        // Listen hands each file to the window, so it starts once the window has its handle; a file sent
        // before that waits in the listener's queue.
        form.Load += (_, _) => new Thread(() => Listen(listener, form, panel)) { IsBackground = true }.Start();
        Application.Run(form);
        listener.Stop();
    }

    private static bool TryParsePair(string value, out int first, out int second)
    {
        first = second = 0;
        var parts = value.Split('|');
        return parts.Length == 2 && int.TryParse(parts[0], out first) && int.TryParse(parts[1], out second);
    }

    /// <summary>
    /// One message a connection, in the main window's field order (MainForm.SendImage): parent
    /// handle, show mode, list view handle, file name, then the PNG's length and bytes.
    /// </summary>
    private static void Listen(TcpListener listener, Form form, AssetViewPanel panel)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (SocketException)
            {
                return;
            }

            try
            {
                using (client)
                using (var reader = new BinaryReader(client.GetStream(), Encoding.UTF8))
                {
                    reader.ReadInt64();
                    var show = (AssetViewerShow)reader.ReadInt32();
                    var listViewHandle = new IntPtr(reader.ReadInt64());
                    var file = reader.ReadString();
                    var length = reader.ReadInt32();
                    var image = length > 0 ? Image.FromStream(new MemoryStream(reader.ReadBytes(length))) : null;
                    form.BeginInvoke(new MethodInvoker(() => Show(form, panel, show, listViewHandle, file, image)));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is EndOfStreamException)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }
    }

    private static void Show(Form form, AssetViewPanel panel, AssetViewerShow show, IntPtr listViewHandle, string file, Image image)
    {
        if (listViewHandle != IntPtr.Zero)
            panel.SetListView(listViewHandle);
        panel.Update(file, image);
        switch (show)
        {
            case AssetViewerShow.Activate:
                if (form.Visible)
                    form.Activate();
                break;
            case AssetViewerShow.ActivateAlways:
                form.Show();
                form.Activate();
                break;
            case AssetViewerShow.Maximized:
                form.WindowState = FormWindowState.Maximized;
                break;
        }
    }
}
