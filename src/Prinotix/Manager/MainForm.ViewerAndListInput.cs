/*
 * Starts or reuses an external asset viewer process for a list item, sends it the item's image and
 * metadata over a loopback TCP connection, and attaches files the viewer reports on its standard
 * output to the matching list item in the database. OpenViewportApplication launches or reuses the
 * process held in _assetViewerProcess, builds a preview bitmap and passes it to SendImage. Output
 * lines from the viewer go through Process_OutputDataReceived into ReadViewportData, which moves
 * the list update onto the list's UI thread. The remaining handlers cover list input: column-click
 * sorting, checks on drag targets, thumbnail resizing with Ctrl+wheel and +/- keys, and a key-up
 * dispatcher. The dispatcher tries context menu shortcuts, the open-file menu and customized
 * commands or programs first, then hardcoded keys, then commands registered for the key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using Prinotix.Configuration;
using Prinotix.Drawing;
using Prinotix.Forms;
using Prinotix.Forms.Extensions;
using Prinotix.Forms.VisualStyles;
using Prinotix.Forms.WinApi;
using Prinotix.IO;
using Prinotix.MaxOps;
using Prinotix.Manager.Assets;
using Prinotix.Manager.Commands;
using Prinotix.Manager.Controls.ManagerContextMenu;
using Prinotix.Manager.Forms;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.Proxy;
using Prinotix.Thumbnail;

namespace Prinotix.Manager;
using Prinotix.Manager.Localization.Properties;
using NativeMethods = Prinotix.Forms.NativeMethods;

public sealed partial class MainForm : MainFormBase
{
    /// <summary>
    /// When activateWindow is false, or no usable viewer is running, this either shows the viewer's
    /// hidden window again or starts a new viewer. When activateWindow is true and the viewer is
    /// alive, it goes straight to sending the image. Any failure while checking or starting the
    /// process is logged and nothing is sent.
    /// </summary>
    private void OpenViewportApplication(ListItemBase item, bool activateWindow = false)
    {
        // Passes quoted arguments in a fixed order: form handle, list handle, dark-theme flag,
        // viewport size, viewport location and culture name. Standard output and error are
        // redirected so each line arrives through the two event handlers. Returns null if
        // Process.Start gives no process.
        Process RunApplication()
        {
            GetViewportBounds(out Size rect, out Point location);

            string args = string.Format("\"{0}\" ", Handle);
            args += string.Format("\"{0}\" ", GetAssetViewerListHandle());
            args += string.Format("\"{0}\" ", UseDarkTheme);
            // Size and location are joined with '|'. For example, an 800x600 viewport at (10, 20)
            // yields "800|600" and "10|20". Each value is quoted and followed by a space.
            args += string.Format("\"{0}|{1}\" ", rect.Width, rect.Height);
            args += string.Format("\"{0}|{1}\" ", location.X, location.Y);
            // With no culture set, string.Format renders the null name as empty, so the argument
            // is an empty quoted string.
            args += string.Format("\"{0}\" ", Resources.Culture?.Name);

            ProcessStartInfo start = new ProcessStartInfo
            {
                FileName = Path.Combine(PluginContext.Paths.AssembliesRoot, "bin", "AssetViewer.exe"),
                Arguments = args,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            Process process = Process.Start(start);
            if (process != null)
            {
                process.OutputDataReceived += Process_OutputDataReceived;
                process.ErrorDataReceived += Process_ErrorDataReceived;
                // The handler captures the local process variable. Setting it to null after Kill
                // stops a later invocation from killing it again. Exceptions from HasExited or
                // Kill are swallowed so that closing the form is never blocked.
                FormClosing += (_, _) =>
                {
                    try
                    {
                        if (!process?.HasExited ?? false)
                        {
                            process?.Kill();
                            process = null;
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                };
                // Asynchronous reading starts only after both handlers are attached. The events
                // then fire on background threads, which is why ReadViewportData marshals its list
                // work with InvokeIfNeeded.
                process?.BeginOutputReadLine();
                process?.BeginErrorReadLine();
            }
            
            // Logged whether or not a process was actually started.
            Logging.Instance.Info($"Run AssetViewer {Handle}");
            return process;
        }

        // Read before any window is restored or any process is started, so it reflects the state
        // before this call. Later it chooses Activate over ActivateAlways.
        bool wasVisible = activateWindow && IsAssetViewerWindowVisible();
        // Material items send their display text with line breaks removed. Other items send their
        // shell parsing name, which may be null; SendImage then writes an empty string.
        string name = item is MaterialListItem ? Regex.Replace(item.DisplayText, "\n", string.Empty) : item.Shell?.ParsingName;

        string extension = AssetPath.GetExtension(item.Name).ToLowerInvariant();
        Bitmap image = null;
        // A preview is built only for items that are not 3D, not photometric, not thumbnail
        // containers or galleries, and not still loading. Otherwise image stays null and SendImage
        // writes a zero image length.
        if (!Extensions.Formats3D.Contains(extension) && !Extensions.IsPhotometric(extension) && !item.HasThumbnail.HasFlag(ThumbFlag.ThumbContainer) && !item.HasThumbnail.HasFlag(ThumbFlag.Gallery) &&
            item.ItemStatus != Status.Load)
        {
            // Enforce high quality for associated image
            Size bitmapSize = new Size(3000, 3000);
            // An embedded thumbnail is copied so that disposing image below leaves the list's
            // bitmap alone. Otherwise a thumbnail is rendered for a 3000x3000 request.
            if (item.HasThumbnail.HasFlag(ThumbFlag.Embded | ThumbFlag.Embded) && item.Thumbnail != null)
            {
                // create a copy of this thumbnail because it gets disposed later
                image = new Bitmap(item.Thumbnail);
            }
            else
            {
                image = (Bitmap)ThumbnailsRender.GetThumbnail(bitmapSize, item);
            }
        }

        try
        {
            // The outer condition is false only when activateWindow is true and a live viewer with
            // a main module exists. In that case no window handling or launch happens here.
            if (!activateWindow || _assetViewerProcess == null || _assetViewerProcess.HasExited || _assetViewerProcess.MainModule == null)
            {
                // The viewer is alive, but activation was not requested. Its first window that is
                // a top-level window within the process, is hidden and passes IsWindowExStyle is
                // shown without taking focus.
                if (_assetViewerProcess != null && !_assetViewerProcess.HasExited && _assetViewerProcess.MainModule != null)
                {
                    IntPtr[] windows = User32.GetProcessWindows(_assetViewerProcess.Id, IntPtr.Zero);
                    foreach (IntPtr handle in windows)
                    {
                        if (User32.IsWindow(handle))
                        {
                            IntPtr parent = User32.GetParent(handle);
                            if (!windows.Contains(parent) && !User32.IsWindowVisible(handle) && IsWindowExStyle(handle))
                            {
                                User32.WINDOWPLACEMENT wp = new User32.WINDOWPLACEMENT
                                {
                                    length = Marshal.SizeOf(typeof(User32.WINDOWPLACEMENT))
                                };
                                User32.GetWindowPlacement(handle, ref wp);
                                // A minimized window is restored first, so the following
                                // ShowNoActivate call shows it at its normal placement.
                                if (wp.showCmd == 2) // SW_SHOWMINIMIZED
                                {
                                    User32.ShowWindow(handle, User32.WindowState.Restore);
                                }

                                User32.ShowWindow(handle, User32.WindowState.ShowNoActivate);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // The short pause comes before the check below reads HasExited and MainModule
                    // on the freshly started process.
                    _assetViewerProcess = RunApplication();
                    Thread.Sleep(100);
                }
            }

            if (_assetViewerProcess == null || _assetViewerProcess.HasExited || _assetViewerProcess.MainModule == null)
            {
                return;
            }
        }
        catch (Exception e)
        {
            Logging.Instance.Error(e);
            return;
        }

        if (_assetViewerProcess == null)
        {
            return;
        }

        // Keep leaves the viewer's window state alone. With activation, a window that was already
        // visible gets Activate and a hidden one gets ActivateAlways.
        AssetViewerShow showMode = AssetViewerShow.Keep;
        if (activateWindow)
        {
            showMode = wasVisible ? AssetViewerShow.Activate : AssetViewerShow.ActivateAlways;
        }

        SendImage(image, name, showMode);
        // The bitmap is disposed only if it is not the same object as the item's thumbnail, which
        // the list still draws.
        if (!ReferenceEquals(item.Thumbnail, image))
        {
            image?.Dispose();
        }
    }

    /// <summary>
    /// Serializes everything into one buffer, then opens a new TCP connection to the loopback
    /// address for each send attempt. It gives up early when the viewer process is gone.
    /// </summary>
    private void SendImage(Image image, string filename, AssetViewerShow show = AssetViewerShow.Keep)
    {
        // The generator is seeded with the form's handle, so every call for this form computes the
        // same port. The port is at least FILTER_CHUNK and below 65535. The same handle is the
        // first launch argument.
        int port = new Random((int)Handle).Next(FILTER_CHUNK, 65535);

        IPEndPoint remoteEp = new IPEndPoint(IPAddress.Loopback, port);
        byte[] buffer;
        try
        {
            SendImageData data = new SendImageData
            {
                image = image,
                file = filename,
                parentHandle = Handle,
                show = show,
                listViewHandle = GetAssetViewerListHandle()
            };

            using MemoryStream memoryStream = new MemoryStream();
            // The layout is Int64 parent handle, Int32 show mode, Int64 list handle, then the
            // length-prefixed UTF-8 file name. Next comes an Int32 PNG byte count followed by the
            // bytes, or an Int32 zero when there is no image. leaveOpen keeps memoryStream usable
            // after the writer is disposed and flushed, before ToArray.
            using (BinaryWriter stream = new BinaryWriter(memoryStream, Encoding.UTF8, true))
            {
                stream.Write(data.parentHandle.ToInt64());
                stream.Write((int)data.show);
                stream.Write(data.listViewHandle.ToInt64());
                // BinaryWriter.Write(string) rejects null, so a missing name is written as an
                // empty string.
                stream.Write(data.file ?? string.Empty);
                if (data.image != null)
                {
                    using (MemoryStream imgStream = new MemoryStream())
                    {
                        data.image.Save(imgStream, ImageFormat.Png);
                        byte[] imageBuffer = imgStream.ToArray();

                        stream.Write(imageBuffer.Length);
                        stream.Write(imageBuffer);
                    }
                }
                else
                {
                    stream.Write(0);
                }
            }

            buffer = memoryStream.ToArray();
        }
        catch (Exception e1)
        {
            Logging.Instance.Error(e1, Logging.GetCurrentMethod());
            return;
        }

        bool sent = false;
        // A SocketException usually means nothing is listening yet. Each one costs a 100 ms wait
        // and a new connection attempt, up to 60 in all, unless the process is null or has exited.
        // Any other exception is logged and still ends the loop as sent.
        for (int i = 0; i < 60; ++i)
        {
            try
            {
                using (Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    sender.Connect(remoteEp);
                    sender.Send(buffer);
                }

                // After a successful send the method waits 250 ms before returning.
                Thread.Sleep(250);
            }
            catch (SocketException)
            {
                if (_assetViewerProcess == null || _assetViewerProcess.HasExited)
                {
                    return;
                }

                Thread.Sleep(100);
                continue; // Continue loop to connect after a short delay
            }
            catch (Exception e1)
            {
                Logging.Instance.Error(e1, Logging.GetCurrentMethod());
            }

            sent = true;
            break;
        }

        // Reached only when all 60 attempts failed to connect.
        if (!sent)
        {
            Logging.Instance.Debug($"SendImage: {ASSET_VIEWER} did not accept connection on port {port}");
        }
    }

    /// <summary>
    /// Handles one viewer output line of the form "parent:::file" or "parent:::file:::handle". For
    /// example, "C:\p\box.max:::C:\p\box.png" attaches box.png to the box.max item. Parse or I/O
    /// errors are caught and logged.
    /// </summary>
    private void ReadViewportData(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        try
        {
            // Empty fields are dropped, so repeated separators do not shift positions. A line with
            // fewer than two fields is ignored. The bitmap step below needs exactly three fields.
            string[] props = message.Split(new[] { ":::" }, StringSplitOptions.RemoveEmptyEntries);
            if (props.Length < 2)
            {
                return;
            }

            string parentFile = AssetPath.GetFullPath(props[0]);
            string fileName = AssetPath.GetFullPath(props[1]);

            // If the file does not exist yet, the third field is parsed as an integer bitmap
            // handle. The image is copied into a new Bitmap and saved as a thumbnail at fileName.
            // A non-numeric value throws and ends up in the catch.
            if (props.Length == 3 && !File.Exists(fileName))
            {
                int hpixels = int.Parse(props[2]);

                using Bitmap image = Image.FromHbitmap((IntPtr)hpixels);
                using Bitmap resized = new Bitmap(image);
                Drawing.Thumbnail.SaveThumbnail(resized, fileName);
            }

            // Nothing is attached unless the file exists after the optional save.
            if (!AssetPath.IsValidPath(fileName) || !File.Exists(fileName))
            {
                return;
            }

            // find the corresponding ListViewItem and add the file to THIS item
            ExplorerFilesList.InvokeIfNeeded(() =>
            {
                // Items are looked up by key, which is compared with the full parent path, without
                // searching subitems. If the parent is not listed, a detached item is created so
                // the database entry can still be updated.
                ListViewItem[] parentFind = ExplorerFilesList.Items.Find(parentFile, false);
                ShellListItem targetItem;
                if (parentFind.Length != 0)
                {
                    targetItem = (ShellListItem)parentFind[0];
                }
                else
                {
                    targetItem = new ShellListItem(parentFile);
                }

                IDataBaseItem dataItem = targetItem;
                // An existing database index is reused; otherwise the parent file is added. Only a
                // positive index continues.
                long? dbIndex = dataItem.DbIndex > 0 ? dataItem.DbIndex : PluginContext.DataBase.AddFile(targetItem.Name);
                if (dbIndex is > 0)
                {
                    dataItem.DbIndex = dbIndex.Value;

                    // The shortcut flag is the negation of OnCanImportBitmap for the item's first
                    // gallery entry. That entry is null when there is no gallery.
                    bool addShortCut = !MaxScript.OnCanImportBitmap(targetItem.ItemData.GetGallery()?.FirstOrDefault(), true);
                    List<string> list = new List<string> { fileName };
                    
                    if (PluginContext.DataBase.AddAttachShortCuts(dataItem, list, addShortCut))
                    {
                        // Only an item that is actually in this list is refreshed. Clearing the
                        // gallery count, thumbnail file and bitmap, plus setting ReAssign, makes
                        // the item load its thumbnail again. Toggling Selected raises the
                        // selection change again for a selected item.
                        if(targetItem.ListView == ExplorerFilesList)
                        {
                            targetItem.ItemData.GalleryCount = null;
                            targetItem.ItemData.ThumbFile = null;
                            targetItem.Thumbnail = null;
                            targetItem.HasThumbnail = ThumbFlag.ReAssign;

                            if (targetItem.Selected)
                            {
                                targetItem.Selected = false;
                                targetItem.Selected = true;
                            }

                            targetItem.Invalidate(true);
                        }
                    }
                }
            });
        }
        catch (Exception ex)
        {
            Logging.Instance.Error(ex);
        }
    }

    private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        // Runs on a background thread for each redirected stdout line. Data is null when the
        // stream ends, which ReadViewportData ignores.
        ReadViewportData(e.Data);
    }

    private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        // Each stderr line from the viewer is logged as an error.
        Logging.Instance.Error(e.Data);
    }

    private void ListView_CacheStart(object sender, EventArgs e)
    {
        StatusDataPanel.ShowCache = true;
    }

    /// <summary>
    /// Clicking the current sort column flips the direction: Descending becomes Ascending and
    /// anything else becomes Descending. Clicking another column keeps the current direction, and
    /// None becomes Ascending. For example, with the list sorted ascending by Name, clicking Name
    /// sorts descending, while clicking Size sorts Size ascending.
    /// </summary>
    private void ListViewColumnClick(object sender, ColumnClickEventArgs e)
    {
        FindSimilarObjects.DisableSort = false;
        ListViewColumn column = (ListViewColumn)CurrentList.Columns[e.Column];

        SortOrder order;
        if (CurrentList.SortColumn != null && CurrentList.SortColumn == column)
        {
            if (CurrentList.Sorting == SortOrder.Descending)
            {
                order = SortOrder.Ascending;
            }
            else
            {
                order = SortOrder.Descending;
            }
        }
        else
        {
            order = CurrentList.Sorting;
        }

        if (order == SortOrder.None)
        {
            order = SortOrder.Ascending;
        }

        // ForceSort is set only for the duration of this sort. The finally block resets it even if
        // sorting throws.
        FindSimilarObjects.ForceSort = true;
        try
        {
            CurrentList.SortByColumn(column, order);
        }
        finally
        {
            FindSimilarObjects.ForceSort = false;
        }
    }

    private void ExplorerFilesList_DragLeave(object sender, EventArgs e)
    {
        // The hint is shown for 2000 ms, except when the tree shows the texture category or no
        // tree exists.
        if (CurrentTreeView != null && CurrentTreeView.Type != AssetCategory.Textures)
        {
            PushStatusMessage("Hold Shift-key for use standard method of drag&drop", 2000);
        }
    }

    /// <summary>
    /// Cancels drops onto invalid targets. The order of checks matters: a target with an additional
    /// extension is accepted before the asset and material rules are checked.
    /// </summary>
    private void ExplorerFilesList_DragToTargetItem(object sender, DragToTargetItemEventArgs e)
    {
        if (e.TargetItem == null || ExplorerFilesList.CurrentNode is SceneMaterialFolder)
        {
            e.Cancel = true;
            return;
        }

        // fixes dragging bug where dragging from NavigationPanel to NavigationPanel TargetItem is the DragItem (https://forums.autodesk.com/t5/3ds-max-forum/dropping-files-in-the-asset-manager-reverts-to-old-path-name/m-p/12904471#M649893)
        if (e.DragItems.All(item => item == e.TargetItem))
        {
            // Cancels when every dragged item is the target itself.
            e.Cancel = true;
            return;
        }

        // An early return leaves Cancel untouched and also skips stopping the animation at the
        // end.
        if (ExtensionsManager.IsAdditionalExtensions(e.TargetItem.Name))
        {
            return;
        }

        // Dont allow target an asset, but the folder of an asset
        if (e.TargetItem is AssetListItem)
        {
            e.Cancel = true;
            return;
        }

        if (e.TargetItem is MaterialListItem)
        {
            // cant merge material to material
            if (e.DragItems.Any(item => item is MaterialListItem)) 
            {
                e.Cancel = true;
                return;
            }
        }

        // Cancels only when every dragged name already appears in the target's gallery, compared
        // case-insensitively. A single new item lets the drop proceed.
        if (e.TargetItem is ListItemBase item)
        {
            if (item.ItemData.GalleryCount is > 0)
            {
                string[] galleryItems = item.ItemData.GetGallery().ToArray();

                // Exclude any Items that already a part of the Target
                if (e.DragItems.All(item => galleryItems.Contains(item.Name, StringComparer.OrdinalIgnoreCase)))
                {
                    e.Cancel = true;
                    return;
                }
            }
        }


        // stop possibly started animation
        if (animator != null && animator.IsRunning)
        {
            // Before the animator stops, the checked control on the animated item is unchecked so
            // it does not stay marked.
            if (animator.Target is ListItemBase imgItem)
            {
                ListItemControl sel = imgItem.ItemControls.FirstOrDefault(itm => itm.Checked);
                if (sel != null)
                {
                    sel.Checked = false;
                }
            }

            animator.Stop();
        }
    }

    /// <summary>
    /// Ctrl plus the wheel, in large icon or header gallery view, moves the size slider by 32 per
    /// event, clamped to its range. For example, value 200 with maximum 220 becomes 220. A zero
    /// delta counts as a decrease.
    /// </summary>
    private void ListView_MouseWheel(object sender, MouseEventArgs e)
    {
        ListViewBase senderList = (ListViewBase)sender;
        if (senderList.LabelEdit || !senderList.Focused || ModifierKeys != Keys.Control)
        {
            return;
        }

        switch (senderList.View)
        {
            case ListViewType.LargeIcon:
            case ListViewType.HeaderGallery:
            {
                if (e.Delta > 0)
                {
                    int value = ImageSizeSlider.Value + 32;
                    if (value > ImageSizeSlider.Maximum)
                    {
                        value = ImageSizeSlider.Maximum;
                    }

                    if (value <= ImageSizeSlider.Maximum)
                    {
                        ImageSizeSlider.Value = value;
                    }
                }
                else
                {
                    int value = ImageSizeSlider.Value - 32;
                    if (value < ImageSizeSlider.Minimum)
                    {
                        value = ImageSizeSlider.Minimum;
                    }

                    if (value >= ImageSizeSlider.Minimum)
                    {
                        ImageSizeSlider.Value = value;
                    }
                }

                break;
            }
        }
    }

    private void ControlKeyUp(object sender, KeyEventArgs e)
    {
        ListViewBase senderList = (ListViewBase)sender;
        if (senderList.LabelEdit || !senderList.Focused)
        {
            return;
        }

        switch (e.KeyCode)
        {
            case Keys.Space:
            {
                // Space opens the 3D viewport only when exactly one item is selected. Space never
                // reaches the later handlers.
                if (senderList.SelectedIndices.Count == 1)
                {
                    OpenViewport3DWindow(senderList.GetSelectedItem(0), false);
                }

                return;
            }

            case Keys.A:
            {
                if (e.Control)
                {
                    // Plain A, without Ctrl, falls through to the other handlers.
                    CurrentList.SelectAllItems();
                    return;
                }

                break;
            }

            case Keys.I:
            {
                if (e.Control)
                {
                    // Inverts the selection. The selected indices are recorded and the selection
                    // is cleared, then every other index is set natively within an update block.
                    // For example, with five items and 1 and 3 selected, 0, 2 and 4 end up
                    // selected.
                    CurrentList.BeginUpdateRefresh();

                    List<int> selected = CurrentList.SelectedIndices.Cast<int>().ToList();
                    HashSet<int> unselected = new HashSet<int>(selected);
                    selected.Clear();

                    CurrentList.SelectedIndices.Clear();
                    for (int i = 0; i < CurrentList.Items.Count; i++)
                    {
                        if (!unselected.Contains(i))
                        {
                            NativeMethods.SetItemState(CurrentList.Handle, i, 2, 2);
                        }
                    }

                    unselected.Clear();
                    CurrentList.EndUpdateRefresh(true);
                    return;
                }

                break;
            }
        }

        bool internalCheck = false;
        if (ReferenceEquals(sender, CurrentList))
        {
            // check cm items of the listview
            foreach (object o in CurrentList.ContextMenuStrip.Items)
            {
                if (o is ToolStripMenuItemWithCommand cmd)
                {
                    // The command runs whenever its shortcut matches. The key counts as handled
                    // only if the command reports Enabled afterwards; otherwise the search
                    // continues.
                    if (e.KeyData == cmd.ShortcutKeys)
                    {
                        cmd.Command.Execute();
                        if (cmd.Command.Enabled)
                        {
                            e.Handled = true;
                            internalCheck = true;
                            break;
                        }
                    }
                }
            }

            if (!internalCheck)
            {
                // check Open DropDownMenu items
                foreach (object o in ExplorerNavigationPanel.OpenFileDropDown.DropDown.Items)
                {
                    if (o is ToolStripMenuItem mnu)
                    {
                        if (e.KeyData == mnu.ShortcutKeys)
                        {
                            // A matching menu item is force-enabled before the click, so it runs
                            // even if it was disabled.
                            mnu.Enabled = true;
                            mnu.PerformClick();
                            e.Handled = true;
                            internalCheck = true;
                            break;
                        }
                    }
                }
            }

            // check the absolut commands
            if (!internalCheck && UserCustomizeInterface != null)
            {
                // For a customized command whose shortcut equals the key, every toolbar item
                // tagged with that command is clicked. No loop stops after the first match.
                InterfaceElement element = UserCustomizeInterface.GetInterfaceElement(e.KeyData);
                if (element.CommandName is MaxScriptCommands commandName)
                {
                    if (element.Shortcut.Key == e.KeyData)
                    {
                        foreach (ToolStripItem toolStripItem in ExplorerUtilityToolStrip.ExplorerMenuStrip.Items)
                        {
                            object tag = toolStripItem.Tag;
                            if (tag is MaxScriptCommands x)
                            {
                                if (x == commandName)
                                {
                                    e.Handled = true;
                                    internalCheck = true;
                                    toolStripItem.PerformClick();
                                }
                            }
                        }
                    }
                }

                // execute programms by shortcut
                if (!internalCheck && element.IsProgramm)
                {
                    // The program is looked up by path. If the program exists on disk, the key is
                    // consumed even when no item is focused. The unzip command goes through the
                    // command manager; other programs receive the focused file's path.
                    ShellData selectedFile = ((ListItemBase)CurrentList.FocusedItem)?.Shell;
                    Programm programm = UserCustomizeInterface.AllProgramms.FirstOrDefault(p => AssetPath.IsPathEquals(element.Path, p?.Path));
                    if (programm != null && File.Exists(programm.Path))
                    {
                        if (selectedFile != null)
                        {
                            if (programm.CommandName == CommandNames.ExplorerGroupUnZip)
                            {
                                CommandManager.GetCommand(Plugin, programm.CommandName)?.Execute();
                            }
                            else
                            {
                                string fileName = "\"" + programm.Path + "\" \"" + selectedFile.ParsingName + "\"";
                                Process.Start(new ProcessStartInfo { FileName = fileName, UseShellExecute = false });
                            }
                        }

                        internalCheck = true;
                    }
                }
            }
        }

        if (internalCheck)
        {
            return;
        }

        AbstractCommand cmdShortcut = null;

        // Hardcoded commands
        switch (e.KeyData)
        {
            case Keys.F3:
            {
                e.Handled = true;
                // If the command is not found, the key is still marked handled and the switch
                // simply ends.
                cmdShortcut = CommandManager.GetCommand(Plugin, CommandNames.ExplorerSmallGallatyViewer);
                if (cmdShortcut != null)
                {
                    cmdShortcut.Execute();
                    return;
                }

                break;
            }
            case Keys.F5:
            {
                // F5 refreshes folders when the tree sent it and files when the list sent it. For
                // any other sender it does nothing.
                if (ReferenceEquals(sender, CurrentTreeView))
                {
                    e.Handled = true;
                    cmdShortcut = CommandManager.GetCommand(Plugin, CommandNames.ExplorerRefreshFolder);
                    if (cmdShortcut != null)
                    {
                        cmdShortcut.Execute();
                        return;
                    }
                }
                else if (ReferenceEquals(sender, CurrentList))
                {
                    e.Handled = true;
                    cmdShortcut = CommandManager.GetCommand(Plugin, CommandNames.ExplorerRefreshFiles);
                    if (cmdShortcut != null)
                    {
                        cmdShortcut.Execute();
                        return;
                    }
                }

                break;
            }

            case Keys.F7:
            {
                // Outside the project manager and app menu tab products, F7 is swallowed;
                // otherwise it opens the place dialog.
                if (!Product.IsProjectManager(Plugin) && Plugin != Product.Plugin.AppMenuTab)
                {
                    e.Handled = true;
                    return;
                }

                toolsContextMenu.PlaceDialogShow();
                return;
            }

            case Keys.F10:
            case Keys.F11:
            case Keys.F12:
            {
                // For the material scanner these keys are swallowed. Otherwise only the first view
                // style button whose shortcut matches is applied.
                if (Plugin == Product.Plugin.MaterialScanner)
                {
                    e.Handled = true;
                    return;
                }

                foreach (ToolStripMenuItem item in ViewStyleButtons.Cast<ToolStripMenuItem>().Where(item => item.ShortcutKeys == e.KeyData))
                {
                    ViewItemItemClicked(sender, new ToolStripItemClickedEventArgs(item));
                    e.Handled = true;
                    return;
                }

                break;
            }

            case Keys.Add:
            case Keys.Oemplus:
            {
                e.Handled = true;
                // Steps by 10 without clamping: a step past the limit leaves the slider unchanged
                // but still handled. For example, value 250 with maximum 256 stays 250.
                int value = ImageSizeSlider.Value + 10;
                if (value <= ImageSizeSlider.Maximum)
                {
                    ImageSizeSlider.Value = value;
                    return;
                }

                break;
            }

            case Keys.Subtract:
            case Keys.OemMinus:
            {
                e.Handled = true;
                int value = ImageSizeSlider.Value - 10;
                if (value >= ImageSizeSlider.Minimum)
                {
                    ImageSizeSlider.Value = value;
                    return;
                }

                break;
            }

            case Keys.Back:
            {
                // Backspace moves up one level: to the parent tree node if there is one, otherwise
                // to the parent of the current shell folder.
                if (ReferenceEquals(sender, CurrentTreeView) || ReferenceEquals(sender, ExplorerFilesList))
                {
                    e.Handled = true;

                    if (ExplorerFilesList != null && CurrentTreeView != null && ExplorerFilesList.CurrentNode != null)
                    {
                        if (ExplorerFilesList.CurrentNode.Parent != null)
                        {
                            CurrentTreeView.SelectedNode = ExplorerFilesList.CurrentNode.Parent;
                            return;
                        }

                        if (ExplorerFilesList.CurrentFolder != null && ExplorerFilesList.CurrentFolder.Parent != null)
                        {
                            ExplorerFilesList.Navigate(new Manager.ShellControls.SystemFolder(ExplorerFilesList.CurrentFolder.Parent), true, true);
                            return;
                        }
                    }
                }

                break;
            }

            default:
            {
                // Among the commands registered for this key, the first whose Subject equals the
                // sender runs, and only if its shortcut is enabled. Handled is set only in that
                // case.
                AbstractCommand[] all = CommandManager.GetCommandsByShortcut(e.KeyData);
                if (all != null && all.Length > 0)
                {
                    cmdShortcut = all.FirstOrDefault(cmd => Equals(cmd.Subject, sender));

                    if (cmdShortcut != null && cmdShortcut.ShortcutEnabled)
                    {
                        e.Handled = true;
                        cmdShortcut.Execute();
                    }
                }

                break;
            }
        }
    }

    private void ColorTheme_ThemeChanged(object sender, EventArgs e)
    {
        // The cached flag is read when the viewer is started and passed as its third argument.
        UseDarkTheme = ColorTheme.UseDarkTheme;
    }
}
