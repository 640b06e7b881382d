/*
 * Rounds a control's corners by setting its Region to a rounded-rectangle path. Apply stores each
 * control's radius and hooks SizeChanged once, so a resize rebuilds the region from the stored
 * radius. Remove drops the entry, unhooks the handler and clears the region.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Prinotix.Forms
{
    /// <summary>Clips a control to a rectangle with rounded corners, kept as the control is resized.</summary>
    public static class RoundedCorners
    {
        /// <summary>
        /// Weak keys keep an entry from holding its control alive; the StrongBox lets a later Apply
        /// change the radius in place.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, StrongBox<int>> Radii = new ConditionalWeakTable<Control, StrongBox<int>>();

        public static void Apply(Control control, int radius)
        {
            if (control == null || radius <= 0)
                return;
            // A repeat Apply on the same control only updates the radius, so SizeChanged is never
            // hooked twice.
            if (Radii.TryGetValue(control, out var box))
            {
                box.Value = radius;
            }
            else
            {
                Radii.Add(control, new StrongBox<int>(radius));
                control.SizeChanged += Control_SizeChanged;
            }
            SetRegion(control, radius);
        }

        public static void Remove(Control control)
        {
            if (control == null || !Radii.TryGetValue(control, out _))
                return;
            Radii.Remove(control);
            control.SizeChanged -= Control_SizeChanged;
            var region = control.Region;
            control.Region = null;
            region?.Dispose();
        }

        private static void Control_SizeChanged(object sender, EventArgs e)
        {
            if (sender is Control control && Radii.TryGetValue(control, out var box))
                SetRegion(control, box.Value);
        }

        private static void SetRegion(Control control, int radius)
        {
            // The diameter is capped by the shorter side. Radius 20 on a 30x100 control gives
            // min(40, 30) = 30, so opposite arcs never cross.
            int width = control.Width, height = control.Height, diameter = Math.Min(radius * 2, Math.Min(width, height));
            if (diameter <= 0)
                return;
            using var path = new GraphicsPath();
            path.AddArc(0, 0, diameter, diameter, 180, 90);
            path.AddArc(width - diameter, 0, diameter, diameter, 270, 90);
            path.AddArc(width - diameter, height - diameter, diameter, diameter, 0, 90);
            path.AddArc(0, height - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            var old = control.Region;
            control.Region = new Region(path);
            // The replaced region is disposed only after the control holds the new one.
            old?.Dispose();
        }
    }
}
