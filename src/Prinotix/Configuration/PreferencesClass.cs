/*
 * Serializable user preferences: a few typed properties plus a dictionary of string values keyed
 * by PrefNames. Values are stored as their ToString text. They are read back through
 * SettingsBase.GetSetting, which receives the default alongside the stored text. A missing key
 * returns the default, taken from the caller or from the key's DefaultValue attribute. The
 * string-keyed overloads parse the name case-insensitively into PrefNames, throw
 * NullReferenceException when parsing fails, and then dispatch to the typed methods by runtime
 * type.
 */
using System;
using System.Xml.Serialization;
using Prinotix.Classes.Extensions;
using Prinotix.Extensions;
using Prinotix.Generic;

namespace Prinotix.Configuration
{
	[Serializable]
	public class PreferencesClass
	{
		public bool HideHeaderLogo { get; set; }

		public void AddSetting<T>(PrefNames key, T newValue)
		{
			// A null value is stored as an empty string, replacing any earlier entry for the key.
			string value = newValue?.ToString() ?? string.Empty;
			Settings[key] = value;
		}

		public T GetSetting<T>(PrefNames key, T defaultValue)
		{
			if (!Settings.ContainsKey(key))
			{
				return defaultValue;
			}

			string value = Settings[key] ?? string.Empty;

			return SettingsBase.GetSetting(defaultValue, value);
		}

		public T GetSetting<T>(PrefNames key)
		{
			// A key with no DefaultValue attribute, such as UserName, gets its default from
			// GetDefaultValue.
			T defaultValue = key.GetDefaultValue<T>();

			if (!Settings.ContainsKey(key))
			{
				return defaultValue;
			}

			return GetSetting(key, defaultValue);
		}

		public void AddSetting(string key, object newValue)
		{
			// Aliased names such as RemoveMaterials and ClearMatEditor parse to the same value, so
			// they read and write one shared entry.
			if (!Enum.TryParse(key, true, out PrefNames recastKey))
			{
				throw new NullReferenceException(key);
			}

			// A null newValue throws NullReferenceException here.
			Type type = newValue.GetType();
			if (type == typeof(bool))
			{
				AddSetting(recastKey, (bool) newValue);
			}
			else if (type == typeof(int))
			{
				AddSetting(recastKey, (int) newValue);
			}
			else if (type == typeof(string))
			{
				AddSetting(recastKey, (string) newValue);
			}
			else
			{
				AddSetting(recastKey, newValue);
			}
		}

		public object GetSetting(string key)
		{
			return GetSetting(key, null);
		}

		public object GetSetting(string key, object defaultValue)
		{
			if (!Enum.TryParse(key, true, out PrefNames recastKey))
			{
				throw new NullReferenceException(key);
			}

			if (defaultValue == null)
			{
				defaultValue = recastKey.GetDefaultValue<object>();
			}

			// With neither a caller default nor an attribute default, the lookup runs as a string
			// with an empty default.
			if (defaultValue == null)
			{
				return GetSetting(recastKey, string.Empty);
			}

			Type type = defaultValue.GetType();
			if (type == typeof(bool))
			{
				return GetSetting(recastKey, (bool) defaultValue);
			}

			if (type == typeof(int))
			{
				return GetSetting(recastKey, (int) defaultValue);
			}

			return GetSetting(recastKey, defaultValue);
		}

		public bool UseDarkTheme { get; set; } = true;
		public bool IncludeOutputTranslate { get; set; } = true;

		public SearchFlags SearchFlag { get; set; } =
			SearchFlags.AND | SearchFlags.UserComment | SearchFlags.FileName | SearchFlags.EverywhereDatabase |
			SearchFlags.DirectoryName | SearchFlags.AiSearch;

		public SearchFlags FilterFlag { get; set; } =
			SearchFlags.AND | SearchFlags.FileName | SearchFlags.AiSearch;

		public SearchFlags FilterFlagCurrent { get; set; } =
			SearchFlags.AND | SearchFlags.FileName | SearchFlags.AiSearch;

		public SerializableDictionary<PrefNames, string> Settings { get; set; } = new SerializableDictionary<PrefNames, string>();

		public bool InteractiveSearch { get; set; } = true;
	}
}
