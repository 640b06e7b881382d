using Prinotix.Settings;
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace Prinotix.Manager.Install
{
    // Additional plugin assets for search
    public class AdvancedAssets
    {
        readonly string _iniFile;

        /// <summary>
        /// iniFile is the settings file that every Add method checks and writes.
        /// </summary>
        public AdvancedAssets(string iniFile)
        {
            _iniFile = iniFile;
        }

        /// <summary>
        /// Returns null when the key or value is missing, not a string or empty, or when anything
        /// throws, including a path GetFullPath rejects. A relative value resolves against the
        /// current directory.
        /// </summary>
        private string GetVrayMtlLibDir()
        {
            try
            {
                // Query from the current user's registry (HKCU) to obtain the V-Ray Material Library settings
                const string keyPath = @"Software\Chaos Group\V-Ray Material Library";

                using (var baseKey = Registry.CurrentUser.OpenSubKey(keyPath, false))
                {
                    if (baseKey == null)
                    {
                        return null; // Return null if the registry key is missing
                    }

                    // Read the download path from the REG_SZ value "Download Path"
                    string downloadPath = baseKey.GetValue("Download Path") as string;
                    if (downloadPath != null && !string.IsNullOrEmpty(downloadPath))
                    {
                        return Path.GetFullPath(downloadPath);
                    }

                    return null; // Fall through when the value is a non-string type or empty
                }
            }
            catch
            {
                return null;
            }
        }

        public void AddChaosCosmos()
        {
            // If the key already exists, even with a value the user changed, this method stops, so
            // each key is written only once per settings file.
            if (IniSettings.HasIniSetting(_iniFile, "ChaosCosmos"))
            {
                return; // Do not touch settings
            }

            var cosmosDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Chaos Cosmos\\Updates");
            if (!Directory.Exists(cosmosDir))
            {
                return; // Missing folder - Chaos Cosmos is not installed on this PC
            }
            // The registered folder is "...\Chaos Cosmos\Updates\3D_Models\" with a trailing
            // separator. Creating it means the stored folder exists before anything is downloaded.
            // This is outside any try, so a creation failure reaches the caller.
            cosmosDir = cosmosDir.TrimEnd('\\') + Path.DirectorySeparatorChar + "3D_Models\\";
            Directory.CreateDirectory(cosmosDir);

            // Update the setting
            IniSettings.SetIniSetting(_iniFile, "ChaosCosmos", cosmosDir, "true");
        }

        public void AddVrayMtlLib()
        {
            if (IniSettings.HasIniSetting(_iniFile, "VrayMatlib"))
            {
                return; // Do not touch settings
            }

            string materialDir = GetVrayMtlLibDir();
            // A null lookup result and a recorded folder that no longer exists both leave the
            // setting unwritten.
            if (string.IsNullOrEmpty(materialDir) || !Directory.Exists(materialDir))
            {
                return; // V-Ray is not installed on this PC so no need to provide path
            }

            // Normalize path
            materialDir = materialDir.TrimEnd('\\') + Path.DirectorySeparatorChar;

            // Update the setting
            IniSettings.SetIniSetting(_iniFile, "VrayMatlib", materialDir, "true");
        }

        public void AddCoronaMtlLib()
        {
            if (IniSettings.HasIniSetting(_iniFile, "CoronaMatlib"))
            {
                return; // Do not touch settings
            }

            // Corona Material Library is looked up in a fixed location under Program Files
            var materialDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Corona\materials\");
            if (!Directory.Exists(materialDir))
            {
                return; // Corona is not installed on this PC so no need to provide path
            }

            // Normalize path
            materialDir = materialDir.TrimEnd('\\') + Path.DirectorySeparatorChar;

            // Update the setting
            IniSettings.SetIniSetting(_iniFile, "CoronaMatlib", materialDir, "true");

            // Check if library is available
            var xmlTools = Path.Combine(materialDir, "library.xml");
            // The path is registered before these checks, so it stays set even when the library
            // files are missing or the restore below fails.
            var imgTools = Path.Combine(materialDir, @"previews");
            if (!File.Exists(xmlTools) || !Directory.Exists(imgTools))
            {
                return;
            }

            // Restore library
            try
            {
                var libraryDir = Path.Combine(materialDir, @"library");

                // Create empty folder if it doesn't exist
                Directory.CreateDirectory(libraryDir);

                // Postprocessing (some names restoration)
                // Copy files to a proper extension location
                foreach (var imgLibrary in Directory.GetFiles(imgTools, "*.jpg"))
                {
                    // Previews are copied flat into library, overwriting files with the same name.
                    var imgOut = Path.Combine(libraryDir, Path.GetFileName(imgLibrary));

                    File.Copy(imgLibrary, imgOut, true);
                }

                // Read and add all UID from Corona assets
                var docTools = new XmlDocument();
                docTools.Load(xmlTools);
                // Only material elements directly under the root element are read.
                var itemList = docTools.SelectNodes("*/material");
                for (var hashIndex = 0; hashIndex < itemList.Count; hashIndex++)
                {
                    var libItem = itemList.Item(hashIndex);
                    if (libItem == null || !libItem.HasChildNodes)
                    {
                        continue;
                    }

                    var itemName = libItem.SelectSingleNode("name");
                    var itemImg = libItem.SelectSingleNode("preview");
                    if (itemName == null || string.IsNullOrEmpty(itemName.InnerText))
                    {
                        continue;
                    }

                    // The material name is used as a file name as is.
                    var subDir = itemName.InnerText;
                    var imgName = itemImg?.InnerText;
                    if (string.IsNullOrEmpty(imgName))
                    {
                        continue;
                    }

                    var imgSource = Path.Combine(libraryDir, imgName);
                    // For example, name "Brick" with preview "brick01.jpg" moves
                    // library\brick01.jpg to library\Brick.mat.jpg.
                    var imgDest = Path.Combine(libraryDir, subDir + ".mat" + Path.GetExtension(imgName));
                    // A preview that was never copied, or was already moved, is skipped.
                    if (!File.Exists(imgSource))
                    {
                        continue;
                    }

                    // Rename an image to expected form
                    File.Move(imgSource, imgDest);
                }
            }
            catch (Exception exc)
            {
                // Any failure, such as a rename onto an existing file, ends the whole restore.
                // Files already moved stay moved.
                Console.WriteLine(exc);
            }
        }
    }
}
