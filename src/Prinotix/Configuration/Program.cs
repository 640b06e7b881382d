using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Prinotix.Extensions;

namespace Prinotix.Configuration
{
	/// <summary>
	/// Provides a skeleton for the program item.
	/// </summary>
	[Serializable]
	public struct Program
	{
		/// <summary>
		/// Initializes a new instance of program object with the specified parameter.
		/// </summary>
		/// <param name="path">The full path of the program.</param>
		/// <param name="isDefault">A value indicating whether the program is marked as default.</param>
		/// <param name="image">The image of program to show.</param>
		public Program(string path, bool isDefault = false, Image image = null)
		{
			Path = path;
			// An empty or blank path yields empty texts and no icon lookup, because GetDisplayText
			// and ExtractAssociatedIcon cannot work without a path.
			if (string.IsNullOrWhiteSpace(path))
			{
				DisplayText = string.Empty;
				Tooltip = string.Empty;
				Default = isDefault;
				Image = image;
				Shortcut = new Shortcut();
				return;
			}

			string displayText = GetDisplayText(path);
			DisplayText = displayText;
			Tooltip = path;
			Default = isDefault;
			if (image == null)
			{
				var icon = Icon.ExtractAssociatedIcon(path);
				if (icon != null)
				{
					// Scales the associated icon to a 36 by 36 bitmap; the icon is disposed once
					// the copy exists.
					image = new Bitmap(icon.ToBitmap(), 36, 36);
					icon.Dispose();
				}
			}
			Image = image;
			Shortcut = new Shortcut();
		}

		/// <summary>
		/// The full path of the program.
		/// </summary>
		public string Path;

		public string DisplayText;
		public string Tooltip;
		public bool Default;

		/// <summary>
		/// Images are left out of XML, so a deserialized entry has no image.
		/// </summary>
		[XmlIgnoreAttribute]
		public Image Image;

		public Shortcut Shortcut;

		/// <summary>
		/// Find the specified program in the given program list.
		/// </summary>
		/// <param name="programs">The program list.</param>
		/// <param name="program">The specified program.</param>
		public static void FindProgram(List<Program> programs, ref Program program)
		{
			if (programs == null || programs.Count == 0)
				return;

			// IndexOf goes through Equals, which compares display names ignoring case, so this
			// returns the stored entry (with its image and shortcut) for any program of the same
			// name.
			int index = programs.IndexOf(program);
			if (index >= 0 && programs.Count > index)
			{
				program = programs[index];
				return;
			}
		}

		/// <summary>
		/// Add a program entry to the gave program list with specified path.
		/// </summary>
		/// <param name="programs">The program list.</param>
		/// <param name="programPath">The path of the program.</param>
		/// <returns>The index of new added program in the program list, -1 if operation is failed.</returns>
		public static int AddProgram(ref List<Program> programs, string programPath)
		{
			if (programs == null)
				programs = new List<Program>();

			// An empty list gets the entry at index 0 without a name lookup.
			if (programs.Count == 0)
			{
				programs.Add(new Program(programPath));
				return 0;
			}

			string displayText = GetDisplayText(programPath);
			// This match is case-sensitive, unlike Contains and Equals, so "Foo" and "foo" both
			// get added here even though Contains treats them as one.
			int index = programs.FindIndex((prog) => { return prog.DisplayText == displayText; });
			if (index < 0 || programs.Count <= index)
			{
				programs.Add(new Program(programPath));
				index = programs.Count - 1;
			}

			return index;
		}

		/// <summary>
		/// Find whether the given path will open a program that is on the list.
		/// </summary>
		/// <param name="programs">The program list.</param>
		/// <param name="programPath">The path that want to be opened.</param>
		/// <returns>True if a program with the same display text already exists in the list, otherwise, false.</returns>
		public static bool Contains(List<Program> programs, string programPath)
		{
			if (programs == null || programs.Count == 0)
				return false;

			string displayText = GetDisplayText(programPath);
			return programs.Any((prog) => { return prog.DisplayText.Equals(displayText, StringComparison.OrdinalIgnoreCase); });
		}

		/// <summary>
		/// Determine whether the specified <see cref="Program">program</see> is equal to the current object.
		/// </summary>
		/// <param name="other">The program that attempt to determine.</param>
		/// <returns>True if the specified <see cref="Program">program</see> is equal to the current object, otherwise, false.</returns>
		public override bool Equals(object other)
		{
			if (other == null)
				return false;

			Program otherProgram;
			if (other is Program)
				otherProgram = (Program)other;
			else
			{
				// A value that is not a Program is compared through its ToString() result treated
				// as a path, so a path string matches an entry with the same display name.
				return DisplayText.Equals(GetDisplayText(other.ToString()), StringComparison.OrdinalIgnoreCase);
			}

			return DisplayText.Equals(otherProgram.DisplayText, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current model.</returns>
		public override int GetHashCode()
		{
			// Hashes the display name case-sensitively while Equals ignores case, so two programs
			// that are equal can still hash differently.
			string properties = DisplayText;
			return properties.GetHashCode();
		}

		/// <summary>
		/// Returns the string represents the current object.
		/// </summary>
		/// <returns>A string represents the current object.</returns>
		public override string ToString()
		{
			return string.Format("[{0}:{1} {2}]", base.ToString(), DisplayText, this.Shortcut.Key);
		}

		// To get the display text of application.
		// If the path is rooted, it will query the file name without extension; '_'(underline) is replaced with ' '(space).
		private static string GetDisplayText(string path)
		{
			// A path that is not rooted is kept whole, so "my_app.exe" becomes "my app.exe", while
			// "C:\tools\my_app.exe" becomes "my app".
			string displayText = path;
			if (System.IO.Path.IsPathRooted(path))
				displayText = System.IO.Path.GetFileNameWithoutExtension(path);

			// Replace the underline with a space.
			displayText = displayText.Replace("_", " ");
			return displayText;
		}
	}
}
