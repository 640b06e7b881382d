using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using static Prinotix.Manager.Assets.Dependents;

namespace Prinotix.IO.Shell
{
    /// <summary>
    /// The check boxes a file operation's confirmation offers for the files that go with the items (previews,
    /// descriptions, material libraries): one per kind, checked, its kind in Tag. The operation reads which kinds
    /// the user kept. <see cref="FileOperation"/> here asks no confirmation of its own, so the boxes keep the state
    /// they were given unless the caller changes them.
    /// </summary>
    public sealed class ShellSystemDialogManager : IDisposable
    {
        private readonly List<Control> _controls;

        public ShellSystemDialogManager(IntPtr ownerWindow, List<Control> controls)
        {
            OwnerWindow = ownerWindow;
            _controls = controls ?? new List<Control>();
        }

        public IntPtr OwnerWindow { get; }

        /// <summary>The caption above the boxes.</summary>
        public string SectionTitle { get; set; } = string.Empty;

        public bool IsStarted { get; private set; }

        /// <summary>A box per kind of dependent file that exists on disk; <paramref name="existsFiles"/> gets those files.</summary>
        public static List<Control> GetDependControls(Dictionary<DependentsType, List<NameMapping>> dependentFiles, ref List<string> existsFiles)
        {
            var controls = new List<Control>();
            existsFiles ??= new List<string>();
            foreach (var pair in dependentFiles)
            {
                var files = pair.Value.Select(mapping => mapping.OldPath).Where(path => File.Exists(path) || Directory.Exists(path)).Distinct().ToList();
                if (files.Count == 0) continue;
                existsFiles.AddRange(files);
                AddControls(files, controls, pair.Key);
            }
            return controls;
        }

        /// <summary>Adds a checked box for the files, named after the kind and the number of files.</summary>
        public static void AddControls(IEnumerable<string> files, List<Control> controls, DependentsType type = DependentsType.MapsFolder)
        {
            var count = files.Count();
            if (count == 0) return;
            controls.Add(new CheckBox
            {
                Text = $"{type.GetDescription()} ({count})",
                Checked = true,
                AutoSize = true,
                Tag = type,
            });
        }

        public List<CheckBox> GetCheckBoxes() => _controls.OfType<CheckBox>().ToList();

        /// <summary>Marks the confirmation as shown; the operation runs without a system dialog to add the boxes to.</summary>
        public void Start()
        {
            IsStarted = true;
        }

        public void Dispose()
        {
            foreach (var control in _controls)
            {
                control.Dispose();
            }
        }
    }
}
