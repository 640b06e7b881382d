/*
 * Supplies the load and save cycle shared by settings classes. Load<T> reads an XML file into a
 * new T, or creates and saves defaults when the file is absent or cannot be read. It lets the
 * subclass migrate other versions through UpdateSettings and normalize values through
 * InitializeIfNull, and raises static events around these stages. Save writes the object's runtime
 * type as UTF-8 without a byte order mark, calling InitializeIfNull first so the file holds
 * repaired values. The helpers convert stored text into typed values with fallbacks, add
 * dictionary entries and read DefaultValue attributes from enum members.
 */
using Prinotix.Classes.Extensions;
using Prinotix.Proxy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Prinotix.Configuration
{
  [Serializable]
  public abstract class SettingsBase
  {
    /// <summary>
    /// These events are static, so one subscription hears every settings class.
    /// BeforeLoadSettingFile passes a null sender because no object exists yet; the others pass the
    /// settings object, and every event carries the file path.
    /// </summary>
    public static event EventHandler<DataEventArgs<string>> BeforeLoadSettingFile;
    public static event EventHandler<DataEventArgs<string>> AfterLoadSettings;
    public static event EventHandler<DataEventArgs<string>> AfterCreateSettings;
    public static event EventHandler<DataEventArgs<string>> SettingsSave;

    /// <summary>
    /// Not stored in the file; Load sets it to the path it read or created, and the parameterless
    /// Save writes back to it.
    /// </summary>
    [XmlIgnore]
    public string ConfigurationFile { get; protected set; }
    /// <summary>
    /// Serialized with the rest, so the file records which version wrote it; Load compares it with
    /// the expected number.
    /// </summary>
    public int Version { get; set; }

    #region Static Methods
    public static T Load<T>(string file, int version = 1) where T : SettingsBase, new()
    {
      OnBeforeLoadSettingFile(file);
      T settings;
      if(!File.Exists(file))
      {
        settings = new T();
        settings.InitializeIfNull(file);
        settings.ConfigurationFile = file;
        settings.Save(file);
        OnAfterCreateSettings(settings, file);
        return settings;
      }

      try
      {
        // https://stackoverflow.com/a/32768498 Byte order mark problem
        using(var fs = new StreamReader(file, Utf8NoBom))
        {
          var serializer = new XmlSerializer(typeof(T));
          using(var reader = new XmlTextReader(fs))
          {
            // With no resolver the reader fetches no external resources that the document refers
            // to.
            reader.XmlResolver = null;
            settings = (T)serializer.Deserialize(reader);
          }
          settings.ConfigurationFile = file;
          // UpdateSettings receives the old number before it is overwritten, so it can branch on
          // the version the file came from.
          if(settings.Version != version)
          {
            settings.UpdateSettings(settings.Version);
          }
          settings.Version = version;
        }
        settings.InitializeIfNull(file);
      }
      catch(Exception ex)
      {
        Console.WriteLine(ex.Message);
        Logging.Instance.Error(ex, $"{file}");
        // attempt to save a backup
        try
        {
          File.Copy(file, file + ".back", true);
        }
        catch(Exception) { }
        settings = new T();
        settings.ConfigurationFile = file;
        settings.Save(file);
        OnAfterCreateSettings(settings, file);
      }
      // Runs for both the parsed and the fallback object, even though each has already passed
      // through InitializeIfNull once; its rules give the same result when repeated.
      settings.InitializeIfNull(file);
      OnAfterLoadSettings(settings, file);
      return settings;
    }

    protected static void OnBeforeLoadSettingFile(string file)
    {
      BeforeLoadSettingFile?.Invoke(null, new DataEventArgs<string>(file));
    }
    protected static void OnAfterLoadSettings(SettingsBase sender, string file)
    {
      AfterLoadSettings?.Invoke(sender, new DataEventArgs<string>(file));
    }
    protected static void OnAfterCreateSettings(SettingsBase sender, string file)
    {
      AfterCreateSettings?.Invoke(sender, new DataEventArgs<string>(file));
    }
    #endregion

    public void Save()
    {
      Save(ConfigurationFile);
    }

    /// <summary>
    /// A null path falls back to ConfigurationFile. InitializeIfNull runs first, so a value blanked
    /// at runtime is repaired in the file. The file is truncated, not appended, and written with
    /// the runtime type's serializer, so a derived class's members are included. SettingsSave fires
    /// only after the writer closes, and an exception while writing skips it.
    /// </summary>
    public void Save(string file)
    {
      file = file ?? ConfigurationFile;
      InitializeIfNull(file);
      using(var writer = new StreamWriter(file, false, Utf8NoBom))
      {
        var serializer = new XmlSerializer(GetType());
        serializer.Serialize(writer, this);
      }

      SettingsSave?.Invoke(this, new DataEventArgs<string>(file));
    }

    protected abstract void InitializeIfNull(string configFile);

    protected abstract void UpdateSettings(int conFigVersion);

    #region Helpers

    /// <summary>
    /// Emits no byte order mark and is used for both reading and writing the settings file.
    /// </summary>
    protected static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);

    /// <summary>
    /// Converts stored text to T. Null, empty or whitespace text returns defaultValue, except that
    /// a null string default comes back as "". Text that fails to parse also returns defaultValue.
    /// </summary>
    internal static T GetSetting<T>(T defaultValue, string keyValue)
    {
      if(string.IsNullOrWhiteSpace(keyValue))
      {
        if(typeof(T) == typeof(string) && defaultValue == null)
        {
          return (T)(object)string.Empty;
        }
        return defaultValue;
      }

      object result = null;

      Type t = typeof(T);

      // Strings come back as given, with no trimming.
      if(t == typeof(string))
      {
        return (T)(object)keyValue;
      }
      if(t == typeof(int))
      {
        if(int.TryParse(keyValue, out int intValue) || defaultValue == null)
        {
          result = intValue;
        }
        else
        {
          result = defaultValue;
        }
      }
      else if(t == typeof(bool))
      {
        if(bool.TryParse(keyValue, out bool boolValue) || defaultValue == null)
        {
          result = boolValue;
        }
        else
        {
          result = defaultValue;
        }
      }
      else if(t == typeof(decimal))
      {
        // Decimal, float and double parse with the current culture and allow group separators, a
        // decimal point and a leading sign, but no exponent or surrounding spaces. Under en-US
        // "-1,234.5" gives -1234.5, while "1e3" fails and returns defaultValue.
        var culture = CultureInfo.CurrentCulture;
        if(decimal.TryParse(keyValue, NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, culture, out decimal decimalValue) || defaultValue == null)
        {
          result = decimalValue;
        }
        else
        {
          result = defaultValue;
        }
      }
      else if(t == typeof(float))
      {
        var culture = CultureInfo.CurrentCulture;
        if(float.TryParse(keyValue, NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, culture, out float floatValue) || defaultValue == null)
        {
          result = floatValue;
        }
        else
        {
          result = defaultValue;
        }
      }
      else if(t == typeof(double))
      {
        var culture = CultureInfo.CurrentCulture;
        if(double.TryParse(keyValue, NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, culture, out double doubleValue) || defaultValue == null)
        {
          result = doubleValue;
        }
        else
        {
          result = defaultValue;
        }
      }
      else if(t == typeof(Point))
      {
        // Splits on commas and square brackets, dropping empty pieces. "[10, 20]" gives "10" and "
        // 20", which parse to Point(10, 20) because int.Parse accepts surrounding spaces. Any
        // piece count other than two leaves result null, so defaultValue is returned.
        var q = keyValue.Split(",[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        if(q.Length == 2)
        {
          try
          {
            result = new Point(int.Parse(q[0]), int.Parse(q[1]));
          }
          catch
          {
            if(defaultValue == null)
            {
              result = new Point(500, 170);
            }
            else
            {
              result = defaultValue;
            }
          }
        }
      }
      else if(t == typeof(Size))
      {
        // Same splitting as for Point: "800,600" gives Size(800, 600).
        var q = keyValue.Split(",[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        if(q.Length == 2)
        {
          try
          {
            result = new Size(int.Parse(q[0]), int.Parse(q[1]));
          }
          catch
          {
            if(defaultValue == null)
            {
              result = new Size(628, 755);
            }
            else
            {
              result = defaultValue;
            }
          }
        }
      }
      else
      {
        // Any other type is handled by casting the text as an object. This succeeds only where T
        // can hold a string, such as object; otherwise defaultValue is returned.
        result = keyValue;
        try
        {
          return (T)result;
        }
        catch
        {
          return defaultValue;
        }
      }

      return result == null ? defaultValue : (T)result;
    }

    /// <summary>
    /// Each overload passes straight to the AddUnique extension; only the string-array overload
    /// changes its input first.
    /// </summary>
    public static void UpdateDictionary(Dictionary<AssetCategory, int> dictionary, AssetCategory key, int value)
    {
      dictionary.AddUnique(key, value);
    }

    public static void UpdateDictionary(Dictionary<string, string> dictionary, string key, string value)
    {
      dictionary.AddUnique(key, value);
    }
    public static void UpdateDictionary(Dictionary<string, bool> dictionary, string key, bool value)
    {
      dictionary.AddUnique(key, value);
    }
    public static void UpdateDictionary(Dictionary<AssetCategory, bool> dictionary, AssetCategory key, bool value)
    {
      dictionary.AddUnique(key, value);
    }
    public static void UpdateDictionary(Dictionary<AssetCategory, RenderSettings.CategoryData> dictionary, AssetCategory key, RenderSettings.CategoryData value)
    {
      dictionary.AddUnique(key, value);
    }

    public static void UpdateDictionary(Dictionary<AssetCategory, List<string>> dictionary, AssetCategory key, string[] value)
    {
      // Duplicates are dropped ignoring case, and the first spelling is kept in order: {"Wood",
      // "wood", "Metal"} becomes ["Wood", "Metal"].
      List<string> val = value.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
      dictionary.AddUnique(key, val);
    }

    /// <summary>
    /// Reads the DefaultValue attribute on the given enum member, and a member without one yields
    /// default(T). The attribute's value must already be of type T for the cast to succeed.
    /// </summary>
    public static T GetDefaultValue<T>(Enum value)
    {
      object attributeValue = GetAttribute<DefaultValueAttribute>(value)?.Value;
      return attributeValue == null ? default(T) : (T)attributeValue;
    }

    private static T GetAttribute<T>(Enum value) where T : class
    {
      var member = value.GetType().GetField(value.ToString());
      T customAttribute = Attribute.GetCustomAttribute(member, typeof(T)) as T;
      return customAttribute;
    }
    #endregion
  }
}
