/*
 * Loads the plugin's renderer and material catalogue from Renderer.xml and Material.xml under the
 * user's local application data. It links each renderer to a material, texture, IES data and
 * proxy, then serves lookups over that catalogue. The data lives in static lists that GetRenderers
 * fills once. The singleton's constructor calls GetRenderers, then asks the host through MaxScript
 * which renderer classes exist, marks matching entries creatable and gives them the host's class
 * names. The nested Renderer, Proxy and Material helpers answer queries against these lists, and
 * Material's add and remove methods change the live material list and raise MaterialsChanged.
 * Inside this class the short names Renderer, Proxy and Material mean the nested helpers, so the
 * data classes are written fully qualified.
 */
using Prinotix.AssetData;
using Prinotix.Classes.Extensions;
using Prinotix.IO;
using Prinotix.MaxLayers;
using Prinotix.MaxOps;
using Prinotix.Proxy;
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Prinotix.MaxBindings.Plugin
{
	public sealed class PluginManager
	{
		/// <summary>
		/// Raised on the singleton by Material.AddMaterials when at least one new display name is
		/// added, and by Material.RemoveMaterials when any given name is found, even one that is
		/// kept as built-in.
		/// </summary>
		public event EventHandler MaterialsChanged;

		public const string DefaultMaterialDisplayText = "Default Material";

		private const string InstallerUninstallKey =
			@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{83ED29B6-8087-41E6-ABB3-F325A664D112}}_is1";

		/// <summary>
		/// Catalogue loaded once by GetRenderers and shared by every caller; it stays null until
		/// that load succeeds.
		/// </summary>
		private static List<Prinotix.MaxBindings.Plugin.Renderer> renderers;
		private static List<Prinotix.MaxBindings.Plugin.Proxy> proxies;
		/// <summary>
		/// Creatable materials from Material.xml, plus any added at run time through AddMaterials.
		/// </summary>
		private static List<MaterialBase> materials;
		/// <summary>
		/// Display names of every material in Material.xml, captured before non-creatable ones are
		/// dropped; RemoveMaterials never removes these from the list.
		/// </summary>
		private static List<string> defMatNames;
		private readonly static object _lockObject = new object();
		private static List<string> _allProxyExtensions;
		/// <summary>
		/// Null until the first IsVRayScannedMtlSupport call queries the host, then holds that
		/// answer.
		/// </summary>
		private static bool? isVRayScannedMtlSupport;

		private static PluginManager _instance = null;

		/// <summary>
		/// Created lazily. Two threads racing here may each run the constructor, but
		/// CompareExchange stores only the first instance, so every caller gets the same object.
		/// </summary>
		public static PluginManager Instance
		{
			get
			{
				if (_instance == null)
				{
					PluginManager instance = new PluginManager();
					System.Threading.Interlocked.CompareExchange(ref _instance, instance, null);
				}

				return _instance;
			}
		}

		private PluginManager()
		{
			// The host returns an array of pairs #(class name, ClassId), where ClassId is itself a
			// two-number array. This local hides the static renderers field, so the null check
			// below tests the query result.
			var renderers =
				MaxScript.OnExecuteMaxScript<object>(@"(local classIds = #();for rend in RendererClass.Classes where isProperty rend #ClassId do append classIds #(rend as string, rend.ClassId);classIds)");

			// Loads the XML catalogue first, so a missing file throws FileNotFoundException out of
			// the constructor and the Instance getter before any host data is used.
			GetRenderers();

			if (renderers == null)
			{
				Logging.Instance.Error(new NullReferenceException(), "PluginManager: ");
				return;
			}

			var rendererDic = new Dictionary<string, long[]>();

			var rendererArrays = (object[])renderers;
			Logging.Instance.Info(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
			foreach (object rend in rendererArrays)
			{
				var rendElement = rend as object[];
				// Entries that are not a pair whose second item is an array are skipped.
				if (rendElement == null || rendElement.Length != 2 || !(rendElement[1] is object[]) )
				{
					continue;
				}

				var name = rendElement[0] as string;
				var classElements = (object[])rendElement[1];
				if (name != null && classElements.Length == 2)
				{
					var classIds = new long[]
					               {
						               Convert.ToInt64(classElements[0]),
						               Convert.ToInt64(classElements[1])
					               };

					// A later duplicate class name overwrites the earlier pair.
					rendererDic[name] = classIds;
					Logging.Instance.Info("Renderer:" + name);
				}
			}

			//Apply support renderers
			foreach (var rend in rendererDic)
			{
				// Only XML renderers whose ClassID holds both numbers are switched on; renderers
				// the host lacks keep their XML IsCreatable value and class name.
				Prinotix.MaxBindings.Plugin.Renderer renderer = GetRendererByClass(rend.Value);
				if (renderer != null)
				{
					renderer.IsCreatable = true;
					renderer.SetClassName(rend.Key);
				}
			}
		}

		/// <summary>
		/// Matches when both numbers appear at different positions in a renderer's ClassID, in
		/// either order. ClassID [5, 9] matches [9, 5], while [5, 5] finds index 0 twice and is
		/// rejected. Null or non-pair input returns null.
		/// </summary>
		public Prinotix.MaxBindings.Plugin.Renderer GetRendererByClass(long[] rendClassId)
		{
			if (rendClassId == null || rendClassId.Length != 2)
			{
				return null;
			}

			foreach (Prinotix.MaxBindings.Plugin.Renderer rend in Renderers)
			{
				int index0 = rend.ClassID.IndexOf(rendClassId[0]);
				int index1 = rend.ClassID.IndexOf(rendClassId[1]);
				if (index0 != index1 && index0 > -1 && index1 > -1)
				{
					return rend;
				}
			}

			return null;
		}

		public List<Prinotix.MaxBindings.Plugin.Renderer> Renderers { get { return renderers; } }

		/// <summary>
		/// Read-only view over the live list, so materials added later show through. The list is
		/// set by GetRenderers, which the constructor runs.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<MaterialBase> Materials
		{
			get
			{
				return materials.AsReadOnly();
			}
		}

		/// <summary>
		/// Built once from the Proxy that GetRenderers resolved for each renderer (the first
		/// creatable entry of its Proxies, or its parent's), then cached. Renderers with no proxy
		/// add nothing.
		/// </summary>
		public static List<Prinotix.MaxBindings.Plugin.Proxy> Proxies
		{
			get
			{
				if (proxies != null) return proxies;
				else
				{
					if (renderers == null) GetRenderers();

					if (renderers != null)
					{
						proxies = new List<Prinotix.MaxBindings.Plugin.Proxy>();

						foreach (Prinotix.MaxBindings.Plugin.Renderer renderer in renderers)
						{
							if (renderer.Proxy != null)
							{
								proxies.AddUnique(renderer.Proxy);
							}
						}
					}
					else
					{
						throw new NullReferenceException();
					}


					return proxies;
				}
			}
		}

		/// <summary>
		/// Extensions of every proxy, collected on first use and cached. Their order follows
		/// Proxies, which decides the extension IsProxyExtension reports.
		/// </summary>
		public static List<string> ProxyExtensions
		{
			get
			{
				if (_allProxyExtensions != null)
					return _allProxyExtensions;

				var extensions = new List<string>();
				foreach (var proxy in Proxies)
				{
					extensions.AddUnique(proxy.Extensions);
				}

				return _allProxyExtensions = extensions;
			}
		}

		/// <summary>
		/// Compares LocalizedName ignoring case, checking only creatable renderers in catalogue
		/// order; blank input or no match returns null.
		/// </summary>
		public static TextureBase GetTexture(string localizedName)
		{
			if (string.IsNullOrWhiteSpace(localizedName))
				return null;

			foreach (Prinotix.MaxBindings.Plugin.Renderer rend in Instance.Renderers)
			{
				if (rend.IsCreatable && rend.Texture != null && localizedName.Equals(rend.Texture.LocalizedName, StringComparison.OrdinalIgnoreCase))
					return rend.Texture;
			}

			return null;
		}

		/// <summary>
		/// Builds the text for the missing-XML error. The installer's uninstall entry is read from
		/// the 32-bit view of HKLM, and a missing key leaves both values null.
		/// </summary>
		private static string BuildMissingXmlMessage(string currentLocalAppData, string missingFile)
		{
			string baseMessage = "Please reinstall plugin!\nXML files not found!\n" + missingFile;

			string installerLocalAppData = null;
			string installerUserName = null;
			try
			{
				using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
				using (RegistryKey key = hive.OpenSubKey(InstallerUninstallKey))
				{
					installerLocalAppData = key?.GetValue("PrinotixUserLocalAppData") as string;
					installerUserName = key?.GetValue("PrinotixUserName") as string;
				}
			}
			catch (Exception ex)
			{
				// A registry failure only loses the extra detail, so the plain message is
				// returned.
				Logging.Instance.Error(ex, "PluginManager: unable to read installer registry key");
				return baseMessage;
			}

			if (string.IsNullOrWhiteSpace(installerLocalAppData) ||
				string.Equals(installerLocalAppData.TrimEnd('\\', '/'), currentLocalAppData.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
			{
				return baseMessage;
			}

			// The installer recorded a different LOCALAPPDATA than the one we are running under.
			if (string.IsNullOrWhiteSpace(installerUserName))
				installerUserName = installerLocalAppData;
			// When no user name was recorded, the installer's LOCALAPPDATA path is shown in its
			// place.
			string currentUserName = Environment.UserName;

			return "Project Manager is installed for Windows user \"" + installerUserName + "\".\n" +
				"The current user \"" + currentUserName + "\" has no plugin data.\n\n" +
				"Run the installer while logged in as \"" + currentUserName + "\", or copy the folders\n" +
				"%LOCALAPPDATA%\\Prinotix\\data\n" +
				"%LOCALAPPDATA%\\Prinotix\\ProjectManager_4\n" +
				"from the profile of \"" + installerUserName + "\".";
		}

		/// <summary>
		/// Runs once and returns at once when renderers is already set. Materials are read before
		/// renderers because renderer linking picks from them. Both files must exist, or
		/// FileNotFoundException is logged as fatal and thrown.
		/// </summary>
		private static void GetRenderers()
		{
			if (renderers != null) return;

			string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

			string rendXmlPath = AssetPath.Combine(localAppData, @"Prinotix\data\assets\Renderer.xml");
			string matXmlPath = AssetPath.Combine(localAppData, @"Prinotix\data\assets\Material.xml");

			if (!File.Exists(rendXmlPath) || !File.Exists(matXmlPath))
			{
				var error = new FileNotFoundException(BuildMissingXmlMessage(localAppData, rendXmlPath));
				Logging.Instance.Fatal(error);
				throw error;
			}

			materials = new List<MaterialBase>();
			defMatNames = new List<string>();
			using (FileStream fs = new FileStream(matXmlPath, FileMode.Open))
			{
				var deserializer = new XmlSerializer(typeof(Prinotix.MaxBindings.Plugin.Material[]));
				var tempMats = (Prinotix.MaxBindings.Plugin.Material[])deserializer.Deserialize(fs);
				materials.AddRange(tempMats);
				// Names are captured before non-creatable materials are dropped, so every XML
				// material counts as built-in for RemoveMaterials.
				defMatNames = materials.Select(mat => mat.DisplayName).ToList();
				materials.RemoveAll(mat => !mat.IsCreatable);
			}

			using (FileStream fs = new FileStream(rendXmlPath, FileMode.Open))
			{
				var deserializer = new XmlSerializer(typeof(Prinotix.MaxBindings.Plugin.Renderer[]));
				var tempRenderers = (Prinotix.MaxBindings.Plugin.Renderer[])deserializer.Deserialize(fs);
				renderers = new List<Prinotix.MaxBindings.Plugin.Renderer>();
				renderers.AddRange(tempRenderers);
				// The renderer with Unknown flags is the default. It is skipped below and supplies
				// the fallback texture and IES data.
				Prinotix.MaxBindings.Plugin.Renderer update = Renderer.GetDefaultRenderer();

				foreach (Prinotix.MaxBindings.Plugin.Renderer renderer in renderers)
				{
					if (renderer != update)
					{
						if (renderer.Material == null)
						{
							// First creatable material that shares any render flag with the
							// renderer; null when none does.
							renderer.Material =
								materials.FirstOrDefault(
									material => material.RenderFlags.HasAnyEnum(renderer.RenderFlags) && material.IsCreatable);
						}

						if (renderer.Texture == null)
						{
							if (renderer.Parent != 0)
							{
								// First throws when no other renderer has flags equal to Parent.
								Prinotix.MaxBindings.Plugin.Renderer parent = renderers.First(
									rend => rend != renderer && rend.RenderFlags == renderer.Parent);
								renderer.Texture = parent.Texture;
							}

							if (renderer.Texture == null)
							{
								// Fallback order is the parent's texture, then the material's
								// texture, then the default renderer's texture.
								renderer.Texture = renderer.Material?.Texture != null
									? (Texture)renderer.Material.Texture
									: update.Texture;
							}
						}

						if (renderer.IES == null)
						{
							renderer.IES = update.IES;
						}

						if (renderer.Proxies != null && renderer.Proxies.Length > 0)
						{
							// Takes the first non-null proxy with IsCreatable true; if none
							// qualifies, Proxy keeps its deserialized value.
							foreach (Prinotix.MaxBindings.Plugin.Proxy proxy in renderer.Proxies)
							{
								if (proxy != null && proxy.IsCreatable == true)
								{
									renderer.Proxy = proxy;
									break;
								}
							}
						}

					}
				}

				// Child renderers then take all four links from their parent, replacing what the
				// first pass set. A parent that is itself a child passes on whatever it holds at
				// that moment, so list order matters.
				foreach (Prinotix.MaxBindings.Plugin.Renderer renderer in renderers)
				{
					if (renderer.Parent != 0)
					{
						Prinotix.MaxBindings.Plugin.Renderer parent = renderers.First(
									rend => rend != renderer && rend.RenderFlags == renderer.Parent);
						renderer.Proxy = parent.Proxy;
						renderer.Material = parent.Material;
						renderer.Texture = parent.Texture;
						renderer.IES = parent.IES;
					}
				}


				foreach (MaterialBase material in materials)
				{
					// Each material takes the texture of the first renderer that shares a flag and
					// has a creatable texture, else the default renderer's texture. A null result
					// leaves the material's own texture.
					Prinotix.MaxBindings.Plugin.Renderer renderer = renderers.FirstOrDefault(rend => rend.RenderFlags.HasAnyEnum(material.RenderFlags) && rend.Texture.IsCreatable == true)
										??
										update;
					if (renderer.Texture != null)
					{
						material.Texture = renderer.Texture;
					}
				}
			}
		}

		#region Render

		/// <summary>
		/// Static helpers over the catalogue; within PluginManager this name hides the data class
		/// of the same name.
		/// </summary>
		public sealed class Renderer
		{
			/// <summary>
			/// Asks the host for the class name of the active renderer. With material set, it asks
			/// for the material editor's renderer instead: the current one when the editor is
			/// locked, otherwise renderers.medit. The string is then matched through each
			/// renderer's Equals.
			/// </summary>
			private static RendererBase GetRenderer(bool material = false)
			{
				string rendString = material ?
					"(classOf(if renderers.medit_locked then renderers.current else renderers.medit)) as string" : "(classOf renderers.current) as string";
				var rendererString = MaxScript.OnExecuteMaxScript<string>(rendString);

				var myRenderer = Instance.Renderers.FirstOrDefault(rend => rend.Equals(rendererString));
				if (myRenderer == null)
				{
					// Unmatched names fall back to the first renderer whose flags are exactly Unknown;
					// First throws if there is none.
					myRenderer = Instance.Renderers.First(rend => rend.RenderFlags == RenderFlags.Unknown);
				}

				return myRenderer;
			}

			public static RendererBase CurrentRenderer
			{
				get
				{
					return GetRenderer();
				}
			}

			public static RendererBase MaterialRenderer
			{
				get
				{
					return GetRenderer(true);
				}
			}

			/// <summary>
			/// A non-zero Parent marks a renderer that copies its links from another.
			/// </summary>
			public static bool HasParent(RendererBase renderer)
			{
				return renderer != null && renderer.Parent != 0;
			}

			/// <summary>
			/// Reads the static list directly rather than through Instance, so GetRenderers can
			/// call it while the singleton is still being built. First throws when no renderer has
			/// Unknown flags.
			/// </summary>
			internal static Prinotix.MaxBindings.Plugin.Renderer GetDefaultRenderer()
			{
				Prinotix.MaxBindings.Plugin.Renderer renderer = renderers.First(rend => rend.RenderFlags == RenderFlags.Unknown);

				return renderer;
			}
		}

		/// <summary>
		/// Proxy lookups by file name, extension, object class or renderer; Proxies and
		/// ProxyExtensions are loaded on first use.
		/// </summary>
		public static class Proxy
		{
			/// <summary>
			/// Returns the first creatable top-level renderer with a proxy that shares any flag
			/// with the given proxy; that renderer's own Proxy may be a different object.
			/// </summary>
			public static RendererBase GetRenderer(Prinotix.MaxBindings.Plugin.Proxy proxy)
			{
				if (proxy == null) return null;
				return Instance.Renderers.FirstOrDefault(rend => rend.IsCreatable && rend.Proxy != null && proxy.RenderFlags.HasAnyEnum(rend.RenderFlags) && rend.Parent == RenderFlags.Unknown);
			}

			public static RendererBase GetRenderer(string objClass)
			{
				var proxy = GetProxyClassByClassName(objClass);
				if (proxy == null) return null;
				return GetRenderer(proxy);
			}

			/// <summary>
			/// True only when some proxy claims the file's ending and that proxy is creatable.
			/// </summary>
			public static bool IsProxyFile(string file)
			{
				if (string.IsNullOrWhiteSpace(file))
					return false;

				var proxy = GetProxyClass(file);
				return proxy != null && proxy.IsCreatable;
			}

			/// <summary>
			/// Returns the first proxy, in Proxies order, with an extension the file ends with,
			/// ignoring case; creatability is not checked here.
			/// </summary>
			public static Prinotix.MaxBindings.Plugin.Proxy GetProxyClass(string file)
			{
				if (string.IsNullOrWhiteSpace(file))
					return null;

				foreach (var proxy in Proxies)
				{
					if (proxy.Extensions.Any(ext => file.EndsIgnoreCase(ext)))
						return proxy;
				}

				return null;
			}

			/// <summary>
			/// 首先IsCreatable=True，并且RenderFlags不Thea proxy
			/// </summary>
			public static bool IsRenderable(Prinotix.MaxBindings.Plugin.Proxy proxy)
			{
				if (proxy == null || proxy.RenderFlags.HasFlag(RenderFlags.Thea_Render) || !IsProxyClass(proxy)) return false;

				return true;
			}

			public static bool IsProxyClass(Prinotix.MaxBindings.Plugin.Proxy proxy)
			{
				return proxy != null && proxy.IsCreatable;
			}

			public static bool IsProxyClass(string objClass)
			{
				return IsProxyClass(GetProxyClassByClassName(objClass));
			}

			/// <summary>
			/// Checks only file endings, so a match does not imply that its proxy is creatable.
			/// </summary>
			public static bool IsProxyExtension(string file)
			{
				if (string.IsNullOrWhiteSpace(file))
					return false;

				return ProxyExtensions.Any(ext => file.EndsIgnoreCase(ext));
			}

			/// <summary>
			/// On success, extension holds the first matching entry of ProxyExtensions; otherwise
			/// it is empty.
			/// </summary>
			public static bool IsProxyExtension(string file, out string extension)
			{
				extension = string.Empty;

				if (string.IsNullOrWhiteSpace(file))
					return false;

				foreach (string ext in ProxyExtensions)
				{
					if (file.EndsIgnoreCase(ext))
					{
						extension = ext;

						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Widens the first two ids. An array shorter than two throws IndexOutOfRangeException,
			/// and null throws NullReferenceException.
			/// </summary>
			public static Prinotix.MaxBindings.Plugin.Proxy GetProxyClassByRenderer(int[] rendClassId)
			{
				return GetProxyClassByRenderer(new long[] { rendClassId[0], rendClassId[1] });
			}

			public static Prinotix.MaxBindings.Plugin.Proxy GetProxyClassByRenderer(long[] rendClassId)
			{
				var renderer = Instance.GetRendererByClass(rendClassId);
				if (renderer == null)
					return null;

				return renderer.Proxy;
			}

			/// <summary>
			/// Matches through Proxy.Equals with the class name; blank input returns null.
			/// </summary>
			public static Prinotix.MaxBindings.Plugin.Proxy GetProxyClassByClassName(string objClass)
			{
				if (string.IsNullOrWhiteSpace(objClass))
				{
					return null;
				}

				return Proxies.FirstOrDefault(prox => prox != null && prox.Equals(objClass));
			}

			/// <summary>
			/// Returns null for blank input, but an empty string when no proxy matches or it lists
			/// no extensions; otherwise the first extension.
			/// </summary>
			public static string GetProxyExtensionByClassName(string objClass)
			{
				if (string.IsNullOrWhiteSpace(objClass))
				{
					return null;
				}

				var proxy = Proxies.FirstOrDefault(prox => prox != null && prox.Equals(objClass));
				if (proxy == null || proxy.Extensions.Length < 1)
				{
					return string.Empty;
				}

				return proxy.Extensions.First();
			}

			public static string GetProxyExtensionByRenderer(long[] rendClassId)
			{
				var proxy = GetProxyClassByRenderer(rendClassId);
				if (proxy == null || proxy.Extensions.Length < 1)
				{
					return string.Empty;
				}

				return proxy.Extensions.First();
			}

			/// <summary>
			/// Looks for an existing file of the object's proxy class. For each extension, a Thea
			/// proxy whose file already ends with it is checked as given. Otherwise the extension
			/// is appended to the directory and base name joined by AssetPath.Combine. fileType
			/// changes only on success.
			/// </summary>
			public static bool GetExistProxyFile(string objClass, string file, ref string fileType)
			{
				if (string.IsNullOrWhiteSpace(file))
				{
					return false;
				}

				foreach (var proxy in Proxies)
				{
					//Proxy maybe null
					if (proxy != null && proxy.Equals(objClass))
					{
						foreach (string extension in proxy.Extensions)
						{
							var whoFile = proxy.RenderFlags.HasFlag(RenderFlags.Thea_Render) && file.EndsIgnoreCase(extension)
											  ? file
											  : GetFilenameWithoutExtension(file) + extension;

							if (FileEx.Exists(whoFile))
							{
								fileType = extension;
								return true;
							}
						}
					}
				}

				return false;
			}

			/// <summary>
			/// Blank input gives an empty string, so the candidate path becomes the bare extension.
			/// </summary>
			private static string GetFilenameWithoutExtension(string file)
			{
				if (file == null || string.IsNullOrWhiteSpace(file.Trim()))
					return string.Empty;

				return AssetPath.Combine(AssetPath.GetDirectoryName(file), AssetPath.GetFileNameWithoutExtension(file));
			}
		}
		#endregion Proxy

		#region Material

		public static class Material
		{
			/// <summary>
			/// The Default Material label resolves to the current renderer's material, which needs
			/// a host query. Otherwise it tries an exact, case-sensitive display-name match, then
			/// the first Scanline material, and returns null when neither exists.
			/// </summary>
			public static MaterialBase GetDefaultMaterial(string displayName)
			{
				if (string.IsNullOrWhiteSpace(displayName))
				{
					return null;
				}

				if (displayName == DefaultMaterialDisplayText)
				{
					var currentRenderer = Renderer.CurrentRenderer;
					if (currentRenderer != null && currentRenderer.Material != null)
					{
						return currentRenderer.Material;
					}
				}

				var defaultMaterial =
					Instance.Materials.FirstOrDefault(mat => mat.DisplayName.Equals(displayName));

				//when missing plugins
				if (defaultMaterial == null)
				{
					defaultMaterial =
						Instance.Materials.FirstOrDefault(mat => mat.RenderFlags.HasFlag(RenderFlags.Scanline));
				}

				return defaultMaterial;
			}

			/// <summary>
			/// Builds a material with the default renderer's texture without listing it; it appears
			/// in Materials only after AddMaterials.
			/// </summary>
			public static MaterialBase CreateMaterial(string className, string displayName, int defaultSlotIndex)
			{
				return new Prinotix.MaxBindings.Plugin.Material
				{
					IsCreatable = true,
					ClassName = className,
					DisplayName = displayName,
					DiffuseSlotIndex = defaultSlotIndex, Texture = Renderer.GetDefaultRenderer().Texture
				};
			}

			/// <summary>
			/// Skips any name already present, including names added earlier in the same call,
			/// since Materials wraps the live list. MaterialsChanged is raised once, and only if
			/// something was added.
			/// </summary>
			public static void AddMaterials(MaterialBase[] newMaterials)
			{
				bool addNew = false;
				foreach (var material in newMaterials)
				{
					if (!Instance.Materials.Any(mat => mat.DisplayName.Equals(material.DisplayName)))
					{
						materials.Add(material);
						addNew = true;
					}
				}

				if (addNew && Instance.MaterialsChanged != null)
				{
					Instance.MaterialsChanged(Instance, EventArgs.Empty);
				}
			}

			/// <summary>
			/// Built-in names from Material.xml are found but kept, yet they still count as a
			/// change, so MaterialsChanged can fire with the list unchanged.
			/// </summary>
			public static void RemoveMaterials(string[] displayNames)
			{
				bool changed = false;
				foreach (var displayName in displayNames)
				{
					var mat = Instance.Materials.FirstOrDefault(mat1 => mat1.DisplayName.Equals(displayName));
					Logging.Instance.Debug("Try Remove mat: " + displayName + " matFind:" + (mat == null));
					if (mat != null)
					{
						if (!defMatNames.Contains(mat.DisplayName))
						{
							materials.Remove(mat);
						}
						changed = true;
						Logging.Instance.Debug("Remove mat: " + mat.DisplayName);
					}
				}

				if (changed && Instance.MaterialsChanged != null)
				{
					Instance.MaterialsChanged(Instance, EventArgs.Empty);
				}
			}

			/// <summary>
			/// Queries the host once and caches the result for the rest of the process.
			/// </summary>
			public static bool IsVRayScannedMtlSupport()
			{
				if (isVRayScannedMtlSupport == null)
					isVRayScannedMtlSupport =
						MaxScript.OnExecuteMaxScript<bool>("classof VRayScannedMtl == material");
				return (bool)isVRayScannedMtlSupport;
			}
		}
		#endregion Material
	}
}
