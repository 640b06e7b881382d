using System.Reflection;
using Prinotix.Configuration;

namespace Prinotix.Manager.SettingsUpdate
{
    /// <summary>
    /// Takes over the settings of an earlier installation, left beside the configuration as
    /// "&lt;name&gt;-Backup.config": every section the backup holds replaces the current one.
    /// </summary>
    internal static class SettingsMerge
    {
        internal static void Merge<T>(T settings, T backup) where T : SettingsBase
        {
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0 ||
                    property.Name == nameof(SettingsBase.Version))
                    continue;
                var value = property.GetValue(backup);
                if (value != null)
                    property.SetValue(settings, value);
            }
        }
    }

    /// <summary>The main window's settings from an earlier installation.</summary>
    public static class Manager_3_New
    {
        public static void UpdateConfig(Prinotix.Configuration.Settings settings, string backupConfigFile)
        {
            SettingsMerge.Merge(settings, Prinotix.Configuration.Settings.Load(backupConfigFile));
        }
    }

    /// <summary>The batch window's settings from an earlier installation.</summary>
    public static class BatchSettings_3_New
    {
        public static void UpdateConfig(BatchSettings settings, string backupConfigFile)
        {
            SettingsMerge.Merge(settings, BatchSettings.Load(backupConfigFile));
        }
    }
}
