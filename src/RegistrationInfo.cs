using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Prinotix;

/// <summary>
/// The machine description that the identification file (RegistrationForm) and the support report
/// (SupportInfo) carry: product, version, network interfaces, drives, system and host details.
/// Serialised with XmlSerializer, so every part has a public parameterless constructor.
/// </summary>
[Serializable]
public class RegistrationInfo
{
    public string Plugin { get; set; }

    public string Version { get; set; }

    public string SupportedLicense { get; set; }

    public string UserName { get; set; } = Environment.UserName;

    public NetworkInterfaceInfo[] NetworkInterfaces { get; set; }

    public DriveInfo[] DrivesInfo { get; set; }

    public SystemInfo AdditionalSystemInfo { get; set; } = new SystemInfo();

    public HostInfo Max3dInfo { get; set; } = new HostInfo();

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetDllDirectoryW")]
    private static extern bool NativeSetDllDirectory(string path);

    /// <summary>
    /// Lets the native libraries beside the plug-in (its bin folder) load before the system details
    /// are read. Elsewhere than Windows the runtime looks beside the assemblies already.
    /// </summary>
    public static void SetDllDirectory()
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
        var root = Path.GetDirectoryName(typeof(RegistrationInfo).Assembly.Location);
        NativeSetDllDirectory(Path.Combine(root ?? string.Empty, "bin"));
    }

    /// <summary>
    /// The licences the product accepts: its own, and for a Project Manager also those of the
    /// products numbered after it, whose licence files it takes over (RegistrationForm.ApplyLicense).
    /// </summary>
    public static string GetSupportedLicense(Product.Plugin plugin)
    {
        var names = new[] { plugin }.AsEnumerable();
        if (Product.IsProjectManager(plugin))
        {
            names = names.Concat(Enum.GetValues(typeof(Product.Plugin)).Cast<Product.Plugin>().Where(p => (int)p > (int)plugin));
        }
        return string.Join(",", names.Select(p => p.ToString()));
    }

    public class NetworkInterfaceInfo
    {
        public string Name;
        public string Description;
        public string Type;
        public string MacAddress;
        public string Status;

        public NetworkInterfaceInfo() { }

        public NetworkInterfaceInfo(NetworkInterface networkInterface)
        {
            Name = networkInterface.Name;
            Description = networkInterface.Description;
            Type = networkInterface.NetworkInterfaceType.ToString();
            Status = networkInterface.OperationalStatus.ToString();
            try { MacAddress = networkInterface.GetPhysicalAddress().ToString(); }
            catch (Exception) { MacAddress = string.Empty; }
        }
    }

    public class DriveInfo
    {
        public string Name;
        public string Type;
        public string Format;
        public string Label;
        public long TotalSize;
        /// <summary>True for the drive that holds the system folder.</summary>
        public bool System;

        public DriveInfo() { }

        public DriveInfo(System.IO.DriveInfo drive, string windowsDirectory)
        {
            Name = drive.Name;
            Type = drive.DriveType.ToString();
            Format = drive.DriveFormat;
            Label = drive.VolumeLabel;
            TotalSize = drive.TotalSize;
            System = !string.IsNullOrEmpty(windowsDirectory)
                     && string.Equals(Path.GetPathRoot(windowsDirectory), drive.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class SystemInfo
    {
        public string MachineName = Environment.MachineName;
        public string OSVersion = Environment.OSVersion.VersionString;
        public bool Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
        public int ProcessorCount = Environment.ProcessorCount;
        public string RuntimeVersion = Environment.Version.ToString();
        /// <summary>The Windows folder; elsewhere the root folder, where the system lives.</summary>
        public string WindowsDirectory = Environment.OSVersion.Platform == PlatformID.Win32NT
            ? Environment.GetFolderPath(Environment.SpecialFolder.Windows)
            : "/";
    }

    public class HostInfo
    {
        /// <summary>The host's full version number, e.g. 26000.</summary>
        public int MaxVersionFull = ManagedServices.MaxscriptSDK.ExecuteIntMaxscriptQuery("(maxVersion())[1]");
    }
}
