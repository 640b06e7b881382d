/*
 * Attribute, used at most once on a property or field and not inherited, that records whether a
 * command may have a shortcut, a toolbar button or a menu entry, its menu caption, and which
 * plugins it supports.
 */
using System;

using Plugin = Prinotix.Product.Plugin;

namespace Prinotix.Manager.Commands
{
	#region attributes
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	public sealed class CustomizeInterfaceAttribute : Attribute
	{
		/// <summary>
		/// For a MAXScript command: also whether it may go on a menu, and its caption there.
		/// </summary>
		public CustomizeInterfaceAttribute(bool shortcut, bool toolbar, bool menu, Plugin[] supportedPlugins, string caption)
			: this(shortcut, toolbar, supportedPlugins)
		{
			Menu = menu;
			Caption = caption;
		}
		public bool Menu { get; }
		public string Caption { get; }
		public CustomizeInterfaceAttribute(bool shortcut = false, bool toolbar = false, Plugin[] supportedPlugins = null)
		{
			Shortcut = shortcut;
			Toolbar = toolbar;
			// A null plugin list becomes an empty array, so readers of SupportedPlugins need no
			// null check.
			SupportedPlugins = supportedPlugins != null ? supportedPlugins : Array.Empty<Plugin>();
		}
		public bool Shortcut { get; }
		public bool Toolbar { get; }
		public Plugin[] SupportedPlugins { get; }
	}
	#endregion
}
