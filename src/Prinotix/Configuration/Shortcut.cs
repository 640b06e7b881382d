/*
 * A serializable keyboard shortcut: a key combination with a name, a description, and enabled and
 * customizable flags. ToString renders the keys through PrintShortcut, which lists held modifiers
 * in fixed Ctrl, Shift, Alt order, then the remaining key under a readable label. Equality and the
 * hash use only Name and Key, so shortcuts that differ only in description or flags count as
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Prinotix.Configuration
{
	[Serializable]
	public struct Shortcut : IEquatable<Shortcut>
	{
		public Keys Key { get; set; }
		public string Name;
		public bool Customizable { get; set; }
		public bool Enabled { get; set; }
		public string Description { get; set; }

		public override string ToString()
		{
			return PrintShortcut(Key);
		}

		public static string PrintShortcut(Keys keys)
		{
			// Keys.None gives an empty string, so an unbound shortcut prints nothing.
			if (keys == Keys.None)
			{
				return "";
			}

			List<string> parts = new List<string>();

			if (keys.HasFlag(Keys.Control))
			{
				parts.Add("Ctrl");
			}

			if (keys.HasFlag(Keys.Shift))
			{
				parts.Add("Shift");
			}

			if (keys.HasFlag(Keys.Alt))
			{
				parts.Add("Alt");
			}

			// Clearing the modifier bits leaves the key code. For example, Ctrl+Shift+S lists Ctrl
			// and Shift, then S, and is joined as "Ctrl + Shift + S".
			Keys mainKey = keys & ~Keys.Control & ~Keys.Shift & ~Keys.Alt;

			if (mainKey != Keys.None)
			{
				switch (mainKey)
				{
					case Keys.Enter:
						parts.Add("Enter");
						break;
					case Keys.Escape:
						parts.Add("Esc");
						break;
					case Keys.Back:
						parts.Add("Backspace");
						break;
					case Keys.Space:
						parts.Add("Space");
						break;
					case Keys.PageUp:
						parts.Add("Page Up");
						break;
					case Keys.PageDown:
						parts.Add("Page Down");
						break;
					case Keys.Oemplus:
						parts.Add("+");
						break;
					case Keys.OemMinus:
						parts.Add("-");
						break;
					case Keys.Oemcomma:
						parts.Add(",");
						break;
					case Keys.OemPeriod:
						parts.Add(".");
						break;
					case Keys.Delete:
						parts.Add("Delete");
						break;
					case Keys.Insert:
						parts.Add("Insert");
						break;
					case Keys.Home:
						parts.Add("Home");
						break;
					case Keys.End:
						parts.Add("End");
						break;
					case Keys.Up:
						parts.Add("Up");
						break;
					case Keys.Down:
						parts.Add("Down");
						break;
					case Keys.Left:
						parts.Add("Left");
						break;
					case Keys.Right:
						parts.Add("Right");
						break;
					default:
						// Keys without a label print their enum name, for example F5, or D1 for
						// the top-row 1 key.
						parts.Add(mainKey.ToString());
						break;
				}
			}

			return string.Join(" + ", parts);
		}

		public bool Equals(Shortcut other)
		{
			return Name == other.Name && Key == other.Key;
		}

		public override bool Equals(object obj)
		{
			if (obj is Shortcut)
			{
				Shortcut other = (Shortcut)obj;
				return Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A null Name contributes 0, and unchecked lets the multiply wrap instead of
				// throwing on overflow.
				return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (int) Key;
			}
		}
	}
}
