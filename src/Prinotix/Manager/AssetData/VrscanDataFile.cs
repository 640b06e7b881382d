/*
 * Exposes values parsed from the text at the end of a scan file as display properties. Each
 * property getter runs Init on first use, guarded by the base IsInit flag. Init calls
 * VrscanInfo.GetData only when the base IsExist check passes, and marks the instance initialised
 * either way, so the file is read at most once. GetData opens the file named by item.Name, reads
 * its last 300 bytes as ASCII lines and copies the text after each known label into a new
 * VrscanData.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Manager.Assets;
using Prinotix.Manager.AssetData;
using Prinotix.Manager.ShellControls;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace Prinotix.Manager.AssetData
{
    public class VrscanDataFile : AssetDataFile
    {
        /// <summary>
        /// Filled by Init through VrscanInfo.GetData; it holds no parsed values until then, and
        /// stays unfilled if IsExist returns false.
        /// </summary>
        VrscanData _vrscanData;

        public VrscanDataFile(ListItemBase item) : base(item)
        {
            // Starting uninitialised makes the first property read trigger Init.
            IsInit = false;
        }


        #region Properties

        [Description("Physical Size: ")]
        public string PhysicalSize
        {
            get
            {
                if (IsInit)
                {
                    return _vrscanData.PhysicalSize;
                }
                Init();
                return _vrscanData.PhysicalSize;
            }
        }

        [Description("Sample Size: ")]
        public string SampleSize
        {
            get
            {
                if (IsInit)
                {
                    return _vrscanData.SampleSize;
                }
                Init();
                return _vrscanData.SampleSize;
            }
        }

        [Description("Enlarged Size: ")]
        public string EnlargedSize
        {
            get
            {
                if (IsInit)
                {
                    return _vrscanData.EnlargedSize;
                }
                Init();
                return _vrscanData.EnlargedSize;
            }
        }

        [Description("Height Map: ")]
        public string HeightMap
        {
            get
            {
                if (IsInit)
                {
                    return _vrscanData.HeightMap;
                }
                Init();
                return _vrscanData.HeightMap;
            }
        }

        [Description("Paint Map: ")]
        public string PaintMap
        {
            get
            {
                if (IsInit)
                {
                    return _vrscanData.PaintMap;
                }
                Init();
                return _vrscanData.PaintMap;
            }
        }

        [Description("Diffuse Map: ")]
        public string DiffuseMap
        {
            get
            {
                if (IsInit)
                {
                    return _vrscanData.DiffuseMap;
                }
                Init();
                return _vrscanData.DiffuseMap;
            }
        }

        [Description("Flakes: ")]
        public string Flakes
        {
            get
            {
                if (IsInit)
                {
                    return _vrscanData.Flakes;
                }
                Init();
                return _vrscanData.Flakes;
            }
        }

        #endregion

        public override void Init()
        {

            // A missing file still sets IsInit, so later reads return the unfilled data without
            // retrying.
            if (!IsExist())
            {
                IsInit = true;
                return;
            }
            VrscanInfo.GetData(this.item, out _vrscanData);
            IsInit = true;
        }
    }

    static class VrscanInfo
    {
        /// <summary>
        /// Assigns a fresh VrscanData before any reading, so callers get an object even when the
        /// item is null or reading fails; fields with no matching line keep their defaults.
        /// </summary>
        public static void GetData(ListItemBase item, out VrscanData vrscanData)
        {
            if (item == null)
            {
                vrscanData = new VrscanData();
                return;
            }
            vrscanData = new VrscanData();
            // Any exception while opening or reading is swallowed, leaving whatever fields were
            // filled before the failure.
            try
            {
                using (FileStream fs = new FileStream(item.Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var sr = new StreamReader(fs, Encoding.ASCII, false, 128);
                    // Only the last 300 bytes are scanned, so the first line read may start
                    // mid-line and labels earlier in the file are ignored; on a file shorter than
                    // 300 bytes the seek throws and the catch leaves the data empty.
                    sr.BaseStream.Seek(-300, SeekOrigin.End);

                    // Each line is tested against the labels in order and only the first match is
                    // used; a label seen again on a later line overwrites the earlier value.
                    while (sr.ReadLine() is string line)
                    {

                        // Size labels may appear anywhere in the line; the value is everything
                        // after the label with all spaces removed, e.g. "Physical Size: 10 x 20"
                        // becomes "10x20".
                        if (line.Contains("Physical Size:", true))
                        {
                            // This length test only ensures text follows the label when the label
                            // is at the start of the line.
                            if (line.Length > ("Physical Size:").Length)
                            {
                                int lengthStart = line.IndexOf("Physical Size:") + ("Physical Size:").Length;

                                string value = line.Remove(0, lengthStart);
                                vrscanData.PhysicalSize = value.Trim().Replace(" ", string.Empty);
                            }
                        }
                        else if (line.Contains("Sample Size:", true))
                        {
                            if (line.Length > ("Sample Size:").Length)
                            {
                                int lengthStart = line.IndexOf("Sample Size:") + ("Sample Size:").Length;

                                string value = line.Remove(0, lengthStart);
                                vrscanData.SampleSize = value.Trim().Replace(" ", string.Empty);
                            }
                        }
                        else if (line.Contains("Enlarged Size:", true))
                        {
                            if (line.Length > ("Enlarged Size:").Length)
                            {
                                int lengthStart = line.IndexOf("Enlarged Size:") + ("Enlarged Size:").Length;

                                string value = line.Remove(0, lengthStart);
                                vrscanData.EnlargedSize = value.Trim().Replace(" ", string.Empty);
                            }

                        }
                        else if (line.StartsWith("Height Map:"))
                        {
                            if (line.Length > ("Height Map:").Length)
                            {
                                string value = line.Remove(0, ("Height Map:").Length);
                                vrscanData.HeightMap = value.Trim();
                            }
                        }
                        else if (line.StartsWith("Paint Map:"))
                        {
                            if (line.Length > ("Paint Map:").Length)
                            {
                                string value = line.Remove(0, ("Paint Map:").Length);
                                vrscanData.PaintMap = value.Trim();
                            }
                        }
                        else if (line.StartsWith("Diffuse Map:"))
                        {
                            if (line.Length > ("Diffuse Map:").Length)
                            {
                                string value = line.Remove(0, ("Diffuse Map:").Length);
                                vrscanData.DiffuseMap = value.Trim();
                            }
                        }
                        else if (line.StartsWith("Flakes:"))
                        {
                            if (line.Length > ("Flakes:").Length)
                            {
                                string value = line.Remove(0, ("Flakes:").Length);
                                vrscanData.Flakes = value.Trim();
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
