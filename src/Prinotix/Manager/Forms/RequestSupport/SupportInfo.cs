using Prinotix.MaxLayers;
using ManagedServices;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static ManagedServices.PathSDK;

namespace Prinotix.Manager.Forms.RequestSupport
{
    /// <summary>
    /// Represents a comprehensive support information structure for the application.
    /// </summary>
    /// <remarks>This serializable class aggregates system, environment, and configuration details to assist
    /// with troubleshooting and support requests. It includes information about the operating system, environment
    /// variables, memory usage, uptime, installed plugins, renderers, scripts, scene data, and more. Instances are
    /// typically used to collect and transmit diagnostic data when reporting issues or requesting technical
    /// assistance.</remarks>
    [System.Serializable]
    public class SupportInfo : RegistrationInfo
    {
        /// <summary>
        /// Property to return and to set user email address.
        /// </summary>
        public string UserMail { get; set; }

        /// <summary>
        /// Property to return and to set user message text.
        /// </summary>
        public string UserMessage { get; set; }

        /// <summary>
        /// Property to return system database as string
        /// </summary>
        public string DatabaseMySQL { get; set; }

        /// <summary>
        /// Property to return system units as a SystemUnits object.
        /// </summary>
        public SystemUnits Units { get; set; }

        /// <summary>
        /// Returns system memory usage as a special object. That structure has some
        /// basics stats of memory usage.
        /// </summary>
        public SystemMemory MemoryInfo { get; set; }

        /// <summary>
        /// Property to return and to set environment variables as list of strings.
        /// </summary>
        /// <remarks>
        /// Sets a list of environment setting items.
        /// </remarks>
        public string[] EnvironmentVariables
        {
            // Rebuilt from the live process environment on every read, so the result reflects the
            // moment of serialization rather than any stored state.
            get
            {
                List<string> variables = new List<string>();

                // Uses the non-generic enumerator because GetEnvironmentVariables returns an
                // IDictionary of objects; each entry becomes a "KEY: value" line.
                System.Collections.IDictionaryEnumerator enumerator = System.Environment.GetEnvironmentVariables().GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Entries with a null key or value are skipped so the formatted line never
                    // reads "KEY: " with nothing after it.
                    if (enumerator.Key != null && enumerator.Value != null)
                    {
                        variables.Add(($"{enumerator.Key}: {enumerator.Value}"));
                    }
                }

                // Sorting gives a stable, alphabetical order so two reports can be compared line
                // by line regardless of how the environment was enumerated.
                variables.Sort(); return variables.ToArray();
            }
            // The empty setter exists only so XmlSerializer treats this computed property as
            // read-write and includes it; any value assigned during deserialization is discarded.
            set { }
        }

        /// <summary>
        /// Property to return and to set customer Windows OS uptime value.
        /// </summary>
        public string UpTime
        {
            get
            {
                // Opening the counter requires the "System" performance category to be available;
                // if it is missing or access is denied, the constructor throws and the getter
                // fails.
                using (System.Diagnostics.PerformanceCounter counter = new System.Diagnostics.PerformanceCounter("System", "System Up Time"))
                {
                    // A performance counter returns zero on its first sample, so the first value
                    // is read and thrown away and only the second is used.
                    counter.NextValue();                                          // The first call causes the counter to start collecting data
                    System.TimeSpan upTimeSpan = System.TimeSpan.FromSeconds(counter.NextValue());

                    // Only non-zero units are listed, joined with ", ". For 93784 seconds the
                    // result is "1 day, 2 hours, 3 minutes, 4 seconds", and for 3600 seconds it is
                    // "1 hour".
                    List<string> parts = new List<string>();
                    if (upTimeSpan.Days > 0)
                    {
                        parts.Add(string.Format("{0} {1}", upTimeSpan.Days, (upTimeSpan.Days == 1) ? "day" : "days"));
                    }

                    if (upTimeSpan.Hours > 0)
                    {
                        parts.Add(string.Format("{0} {1}", upTimeSpan.Hours, (upTimeSpan.Hours == 1) ? "hour" : "hours"));
                    }

                    if (upTimeSpan.Minutes > 0)
                    {
                        parts.Add(string.Format("{0} {1}", upTimeSpan.Minutes, (upTimeSpan.Minutes == 1) ? "minute" : "minutes"));
                    }

                    // Seconds are always added when no larger unit was, so an uptime under one
                    // second still yields "0 seconds" instead of an empty string.
                    if (upTimeSpan.Seconds > 0 || parts.Count == 0)
                    {
                        parts.Add(string.Format("{0} {1}", upTimeSpan.Seconds, (upTimeSpan.Seconds == 1) ? "second" : "seconds"));
                    }

                    return string.Join(", ", parts);
                }
            }
            // The empty setter lets XmlSerializer include this computed value; deserialized input
            // is ignored.
            set { }
        }

        /// <summary>
        /// Property to return and to set all installed renderers as SubClass objects
        /// </summary>
        public SubClass[] Renderers
        {
            get
            {
                // With no classes collected, an empty array is returned so serialization and
                // callers never see null.
                if (Classes == null) return System.Array.Empty<SubClass>();

                foreach (SuperClass superClass in Classes)
                {
                    // Only the first super class named exactly "RendererClass" is used; the
                    // comparison is case-sensitive and any later match is ignored.
                    if (superClass?.Class == "RendererClass")
                    {
                        return superClass.SubClasses ?? System.Array.Empty<SubClass>();
                    }
                }

                return System.Array.Empty<SubClass>();
            }
            // The empty setter only keeps the property serializable; renderers are always derived
            // from Classes.
            set { }
        }

        /// <summary>
        /// Property to return and to set all 3dsMax scripts used in the system.
        /// </summary>
        public ScriptsInfo Scripts { get; set; }

        /// <summary>
        /// Property to return and to set all installed plugin paths in an array. 
        /// </summary>
        public PluginInfo[] Plugins { get; set; }

        /// <summary>
        /// Property to return and to set all available renderer classes in an array. 
        /// </summary>
        public SuperClass[] Classes { get; set; }

        /// <summary>
        /// Property to return and to set all scene Nodes used in the scene.
        /// </summary>
        public NodeInfo[] Nodes { get; set; }

        /// <summary>
        /// Property to return and to set all Materials used in the scene. 
        /// </summary>
        public Material[] Materials { get; set; }

        /// <summary>
        /// Property to return and to set all retarget nodes used in the scene.
        /// </summary>
        public NodeInfo[] RetargetNodes { get; set; }

        /// <summary>
        /// Property to return and to set all retarget modifier in the scene.
        /// </summary>
        public SubClass[] RetargetModifiers { get; set; }

        /// <summary>
        /// Property to return and to set all SceneMaps defined in scene environment and node materials.
        /// </summary>
        public SceneMap[] SceneMaps { get; set; }

        /// <summary>
        /// Property to return and to set set path sessions with type (map) count.
        /// </summary>
        public int SessionPathsMap { get; set; }

        /// <summary>
        /// Property to return and to set set path sessions with type (xref) count.
        /// </summary>
        public int SessionPathsXref { get; set; }

        /// <summary>
        /// Property to return and to set all registered paths type (map) count.
        /// </summary>
        public int PathsMap { get; set; }

        /// <summary>
        /// Property to return and to set all registered paths type (xref) count.
        /// </summary>
        public int PathsXref { get; set; }

        /// <summary>
        /// Property to return and to set all scene map file extensions and count as array
        /// </summary>
        public string[] FileTypes
        {
            get
            {
                Dictionary<string, int> extCounts = new Dictionary<string, int>();

                // Counts map file extensions case-insensitively. For maps "a.PNG", "b.png" and
                // "c.exr", the result holds ".png count:2" and ".exr count:1".
                if (SceneMaps != null && SceneMaps.Length > 0)
                {
                    foreach (SceneMap map in SceneMaps)
                    {
                        // A map with a null File, or a path containing characters that
                        // GetExtension rejects, throws here and is left out of the counts instead
                        // of aborting the whole report.
                        try
                        {
                            // A file with no extension is counted under the empty key, so it
                            // appears as " count:N".
                            string ext = System.IO.Path.GetExtension(map.File.ToLowerInvariant());
                            if (extCounts.ContainsKey(ext))
                            {
                                extCounts[ext]++;
                            }
                            else
                            {
                                extCounts.Add(ext, 1);
                            }
                        }
                        catch { }
                    }
                }

                var list = new List<string>();
                // Output follows the dictionary's enumeration order, not a sorted order, so the
                // order of lines may vary between reports.
                foreach (var kvp in extCounts)
                {
                    list.Add(kvp.Key + " count:" + kvp.Value.ToString());
                }

                return list.ToArray();
            }
            // The empty setter lets XmlSerializer emit this computed list; assigned values are
            // discarded.
            set { }
        }

        /// <summary>
        /// Property to return and to set 3dsMax script listener callback.
        /// </summary>
        public string MaxScriptListener { get; set; }

        /// <summary>
        /// Helper method to return array of file paths for a given directory.
        /// </summary>
        private static string[] GetFiles(PathSDK.DirectoryID directoryId)
        {
            // Missing directories yield an empty array instead of throwing. The search is
            // recursive, so every file under the root is listed with its full path.
            string directoryPath = PathSDK.GetDirectoryPath(directoryId);
            if (System.IO.Directory.Exists(directoryPath))
            {
                // An access-denied subfolder anywhere in the tree makes GetFiles throw, and the
                // exception reaches the ScriptsInfo constructor.
                return System.IO.Directory.GetFiles(directoryPath, "*.*", System.IO.SearchOption.AllDirectories);
            }
            return System.Array.Empty<string>();
        }

        /// <summary>
        /// Represents a node in the scene hierarchy, including associated modifiers and child nodes.
        /// </summary>
        public class NodeInfo : SupportInfo.Node
        {
            /// <summary>
            /// Property to return and to set all modifiers associated with a nodes.
            /// </summary>
            public SubClass[] Modifers { get; set; }

            public NodeInfo(string name, int handleByAnim, string subClass) : base(name, handleByAnim, subClass) { }

            /// <summary>
            /// The parameterless constructor is required by XmlSerializer to rebuild instances.
            /// </summary>
            public NodeInfo() { }

            /// <inheritdoc/>
            public override SupportInfo.Node[] Childrens { get; set; }
        }

        /// <summary>
        /// This struct will be used for all 3dsMax map names. 
        /// </summary>
        public struct SceneMap
        {
            /// <summary>
            /// Store the value as Status. (SupportInfo.Status.[State])
            /// </summary>
            [XmlAttribute("Status")]
            public Status Status;

            /// <summary>
            /// Store the value as File (File name found in the scene, Map or Xref)
            /// </summary>
            [XmlAttribute("File")]
            public string File;

            /// <summary>
            /// Initializes a new SceneMap object and assigns the File and Status.
            /// </summary>
            public SceneMap(string file, int status)
            {
                File = file;
                // The integer is cast without range checking, so values other than 0, 1 or 2 are
                // stored as unnamed Status values.
                Status = (Status)status;
            }
        }
        
        /// <summary>
        /// Represents a material within the system, including its related 3ds Max subclass information.
        /// </summary>
        public class Material : SupportInfo.Node
        {
            /// <summary>
            /// Initializes a new instance of the Material class using the specified property name, handle, and 3ds Max subclass name.
            /// </summary>
            public Material(string name, int handleByAnim, string subClass) : base(name, handleByAnim, subClass) { }

            /// <summary>
            /// Initializes a new instance of the Material class.
            /// </summary>
            public Material() { }

            /// <inheritdoc/>
            public override SupportInfo.Node[] Childrens { get; set; }
        }

        /// <summary>
        /// Represents a collection of script file paths organized by category, such as startup scripts, user scripts, and system macros.
        /// </summary>
        public class ScriptsInfo
        {
            /// <summary>
            /// Array for 3dsMax system installation (Default) startup scripts.
            /// </summary>
            public string[] SystemStartUp;

            /// <summary>
            /// Array for 3dsMax user installation (User define) startup scripts.
            /// </summary>
            public string[] UserStartUp;

            /// <summary>
            /// Array for 3dsMax system installation (Default) scripts and macroscripts.
            /// </summary>
            public string[] SystemScripts;

            /// <summary>
            /// Array for 3dsMax user installation (User define) scripts and macroscripts.
            /// </summary>
            public string[] UserScripts;

            /// <summary>
            /// Array for 3dsMax user installation (User define) macroscripts.
            /// </summary>
            public string[] UserMacros;

            /// <summary>
            /// Initializes a new instance of the ScriptsInfo class.
            /// </summary>
            public ScriptsInfo()
            {
                // Files are gathered eagerly in the constructor, so even the parameterless
                // instance that XmlSerializer creates scans the disk.
                SystemStartUp = GetFiles(PathSDK.DirectoryID.MaxSystemStartUp);
                UserStartUp = GetFiles(PathSDK.DirectoryID.MaxUserStartUp);
                SystemScripts = GetFiles(PathSDK.DirectoryID.MaxSystemScripts);
                UserScripts = GetFiles(PathSDK.DirectoryID.MaxUserScripts);
                UserMacros = GetFiles(PathSDK.DirectoryID.MaxUserMacroScripts);
            }
        }

        /// <summary>
        /// This struct used to store the plugin directory paths and filenames available in the directory.
        /// </summary>
        public struct PluginInfo
        {
            /// <summary>
            /// Store the value as Drectory (Store the string value as Plugin directory path).
            /// </summary>
            public string Directory;

            /// <summary>
            /// Store as array of filenames found in the plugin directory path.
            /// </summary>
            public string[] Plugins;

            /// <summary>
            /// Initializes a new PluginInfo object and assigns the Directory and Plugins.
            /// </summary>
            public PluginInfo(string directory)
            {
                Directory = directory;
                // Only the top level of the directory is listed and only file names are kept. The
                // directory must exist, or GetFiles throws.
                Plugins = System.IO.Directory.GetFiles(directory).Select(file => System.IO.Path.GetFileName(file)).ToArray();
            }
        }

        /// <summary>
        /// This class used to store the 3dsMax Renderer superclass name and array of available SubClass objects for this superclass.
        /// </summary>
        public class SuperClass
        {
            /// <summary>
            /// Store the value for the Superclass (eg. RendererClass).
            /// </summary>
            [XmlAttribute("Name")]
            public string Class;

            /// <summary>
            /// All availabe 3dsMax classes related to a superclass. (eg VRayAdv504)
            /// </summary>
            public SubClass[] SubClasses;

            /// <summary>
            /// The parameterless constructor is required by XmlSerializer.
            /// </summary>
            public SuperClass() { }

            /// <summary>
            /// Initializes a new SuperClass object and assigns the Class and SubClasses.
            /// </summary>
            public SuperClass(string superClass, SubClass[] subClasses) : this()
            {
                Class = superClass;
                SubClasses = subClasses;

                if (subClasses != null)
                {
                    foreach (SubClass subClass in subClasses)
                    {
                        // Each subclass is given its parent's name so that it can be traced back
                        // after being flattened out of the hierarchy. This mutates the caller's
                        // SubClass objects, and a null element in the array throws here.
                        subClass.ParentClass = Class;
                    }
                }
            }
        }

        /// <summary>
        /// Store the 3dsMax SubClass name for registered Renderer superclass. (eg VRayAdv504)
        /// </summary>
        public class SubClass
        {
            /// <summary>
            /// Store the 3dsMax Renderer localized name of the subclass (eg VRay Adv. 5.04).
            /// </summary>
            [XmlAttribute("LocalizedName")]
            public string LocalizedName;

            /// <summary>
            /// Store the 3dsMax SubClass name (eg VRayAdv504)
            /// </summary>
            [XmlAttribute("Name")]
            public string Class;

            /// <summary>
            /// Stores the value to indicate the used parent class of subclass "RenderClass (VRayAdv504) or ModifierClass (Retarget)"
            /// </summary>
            public string ParentClass;

            /// <summary>
            /// This value is used by ScriptClass Object Classes (Material, Node), and this values is used to distinct user created class objects.
            /// </summary>
            public bool IsMapUsedClass;

            /// <summary>
            /// The parameterless constructor is required by XmlSerializer.
            /// </summary>
            public SubClass() { }

            /// <summary>
            /// Initializes new SubClass object and configures its behavior according to the given specifications.
            /// </summary>
            public SubClass(string subClass, string localizedName, bool isMapUsedClass) : this()
            {
                Class = subClass;
                LocalizedName = localizedName;
                ParentClass = null; // This value used when asset SuperClass is Renderer, Modifier
                IsMapUsedClass = isMapUsedClass;
            }
        }

        /// <summary>
        /// Provides a snapshot of the system's memory usage, including heap size, free heap, and state.
        /// </summary>
        public class SystemMemory
        {
            /// <summary>
            /// Store the heap size in Megabytes.
            /// </summary>
            public int HeapSize;
            /// <summary>
            /// Store the free (available) heap size in Megabytes.
            /// </summary>
            public int HeaFree;
            /// <summary>
            /// Store the string value of the heap state. 
            /// </summary>
            public string HeapCheckInfo;

            /// <summary>
            /// Max (Scene Editable Poly, Mesh) Memory usage value for 3dsMax script.
            /// </summary>
            public int MaxMemoryInfo;

            /// <summary>
            /// Initializes a new instance of the SystemMemory class and populates its properties with current system memory and heap usage information.
            /// </summary>
            public SystemMemory()
            {
                // The script divides bytes by 1024*1024 and truncates to whole megabytes, so 1.9
                // MB is reported as 1.
                HeapSize = Maxscript.ExecuteIntMaxscriptQuery("(heapSize/(1024*1024)) as integer");
                HeaFree = Maxscript.ExecuteIntMaxscriptQuery("(heapFree/(1024*1024)) as integer");

                // Known heapCheck codes are mapped to readable text. Any other result, including
                // unexpected strings, is reported as consistent.
                switch (Maxscript.ExecuteStringMaxscriptQuery("(heapCheck()) as string"))
                {
                    case "-1": { HeapCheckInfo = "Heap has not been initialized (_HEAPEMPTY)"; break; }
                    case "-3": { HeapCheckInfo = "Initial header information is bad or cannot be found. (_HEAPBADBEGIN)"; break; }
                    case "-4": { HeapCheckInfo = "Bad node has been found or heap is damaged. (_HEAPBADNODE)"; break; }
                    case "-6": { HeapCheckInfo = "Pointer into Heap is not valid (_HEAPBADPTR)"; break; }
                    default: { HeapCheckInfo = "Heap appears to be consistent (_HEAPOK)"; break; }
                }

                // Element 3 of getMAXMemoryInfo is taken and scaled to whole megabytes the same
                // way as the heap values.
                MaxMemoryInfo = Maxscript.ExecuteIntMaxscriptQuery("((sysinfo.getMAXMemoryInfo())[3]/(1024*1024)) as integer");

            }
        }

        /// <summary>
        /// Represents the system unit configuration, including display, type, scale, and custom measurement settings.
        /// </summary>
        public class SystemUnits
        {
            /// <summary>
            /// Stores the system display type from the 3d Max.
            /// </summary>
            public string DisplayType;

            /// <summary>
            /// Stores the system type from the 3d Max installed units.
            /// </summary>
            public string SystemType;

            /// <summary>
            /// Stores the system scale from the 3d Max installed units.
            /// </summary>
            public string SystemScale;

            /// <summary>
            /// Stores the system metric type from the 3d Max installed units.
            /// </summary>
            public string MetricType;

            /// <summary>
            /// Stores the system US unit type from the 3d Max installed units.
            /// </summary>
            public string USType;

            /// <summary>
            /// Stores the system US fractional unit  type from the 3d Max installed units.
            /// </summary>
            public string USFrac;

            /// <summary>
            /// Stores the user defined names from the 3d Max.
            /// </summary>
            public string CustomName;

            /// <summary>
            /// Stores the user defined value from the 3d Max.
            /// </summary>
            public string CustomValue;

            /// <summary>
            /// Stores the user defined unit from the 3d Max.
            /// </summary>
            public string CustomUnit;

            /// <summary>
            /// Initializes a new instance of the <see cref="SystemUnits"/> class, setting the unit display, type, scale, and custom unit values.
            /// </summary>
            public SystemUnits()
            {
                // Each unit setting is read as a string exactly as the script returns it, so no
                // parsing or validation happens here.
                DisplayType = Maxscript.ExecuteStringMaxscriptQuery("units.DisplayType as string");
                SystemType = Maxscript.ExecuteStringMaxscriptQuery("units.SystemType as string");
                SystemScale = Maxscript.ExecuteStringMaxscriptQuery("units.SystemScale as string");
                MetricType = Maxscript.ExecuteStringMaxscriptQuery("units.MetricType as string");
                USType = Maxscript.ExecuteStringMaxscriptQuery("units.USType as string");
                USFrac = Maxscript.ExecuteStringMaxscriptQuery("units.USFrac as string");

                CustomName = Maxscript.ExecuteStringMaxscriptQuery("units.CustomName as string");
                CustomValue = Maxscript.ExecuteStringMaxscriptQuery("units.CustomValue as string");
                CustomUnit = Maxscript.ExecuteStringMaxscriptQuery("units.CustomUnit as string");
            }
        }

        /// <summary>
        /// Represents an instance state of a 3dsMax scene to handle BitmapTexture asset type objects. 
        /// </summary>
        public abstract class Node
        {
            /// <summary>
            /// Property to return and to set the child objects of this node.
            /// </summary>
            public abstract Node[] Childrens { get; set; }

            /// <summary>
            /// Store the value as Name.
            /// </summary>
            [XmlAttribute("Name")]
            public string Name { get; set; }

            /// <summary>
            /// Store the handle by animation property for listener controller.
            /// </summary>
            [XmlIgnore]
            public int HandleByAnim { get; set; }

            /// <summary>
            /// Store the value as 3dsMax node Class.
            /// </summary>
            [XmlAttribute("Class")]
            public string Class { get; set; }

            /// <summary>
            /// Initializes a new instance of the Node class.
            /// </summary>
            protected Node() { }

            /// <summary>
            /// Initializes a new Node object and assigns the Name, HandleByAnim and Class.
            /// </summary>
            protected Node(string name, int handleByAnim, string subClass) : this()
            {
                Name = name;
                HandleByAnim = handleByAnim;
                Class = subClass;
            }
        }

        /// <summary>
        /// Represents the possible status values for a given asset.
        /// </summary>
        /// <remarks>Use the Status enumeration to determine the current state of an item, such as whether
        /// it is available, found, or missing. This enumeration can be applied to assets or resources where
        /// tracking availability is required.</remarks>
        public enum Status
        {
            /// <summary>
            /// The asset state is ok.
            /// </summary>
            Ok = 0, Found = 1, Missing = 2
        }
    }
}
