using Prinotix.MaxLayers;

using System;

namespace Prinotix.MaxBindings.Plugin
{
	[Serializable]
	public class Proxy : PluginBase
	{
		public Proxy()
		{
		}

		public RenderFlags RenderFlags { get; set; }

		protected bool _canGenerate;

		public bool CanGenerate
		{
			get
			{
				// For Indigo, a false value triggers a query, so the check repeats until it
				// returns true.
				if (RenderFlags == RenderFlags.Indigo && !_canGenerate)
				{
					var guery =
						"classOf IndigoMax == Interface and isProperty IndigoMax #export_mesh";
					_canGenerate = Maxscript.ExecuteBooleanMaxscriptQuery(guery);
				}

				// Both getters also require IsCreatable, so setting the flag alone does not enable
				// generate or load.
				return _canGenerate && IsCreatable;
			}
			set
			{
				_canGenerate = value;
			}
		}

		protected bool _canLoad;

		public bool CanLoad
		{
			get
			{
				return _canLoad && IsCreatable;
			}
			set
			{
				_canLoad = value;
			}
		}

		public override string ClassName { get; set; }

		public override string Synonym { get; set; }

		public override string DisplayName{ get; set; }


		public string[] Extensions { get; set; }

		public ProxyView ProxyView { get; set; }
	}

	[Serializable]
	public class ProxyView
	{
		public Display Default { get; set; }

		/// <summary>
		/// Keys are display modes; the int values are stored as given.
		/// </summary>
		public Generic.SerializableDictionary<Display, int> ViewType { get; set; }

		public Generic.SerializableDictionary<Display, Preview> NumElements { get; set; }

		public ProxyView()
		{
			ViewType = new Generic.SerializableDictionary<Display, int>();

			NumElements = new Generic.SerializableDictionary<Display, Preview>();
		}

		public enum Display
		{
			/// <summary>
			/// Used this flag to ignore this item.
			/// </summary>
			Unknown,

			Any,

			/// <summary>
			/// System default display.
			/// </summary>
			Default,

			/// <summary>
			/// Used for RenderMan and V-Ray proxies.
			/// </summary>
			[System.ComponentModel.Description("Bounding Box")]
			BoundingBox,

			/// <summary>
			/// Used for RenderMan and V-Ray proxies.
			/// </summary>
			[System.ComponentModel.Description("Point Cloud/Faces")]
			PointCloud,

			/// <summary>
			/// Used for RenderMan proxy.
			/// </summary>
			[System.ComponentModel.Description("From File")]
			FromFile,

			/// <summary>
			///  Used for V-Ray proxy, same as FullMesh.
			/// </summary>
			Low,

			/// <summary>
			///  Used for V-Ray proxy, same as FullMesh.
			/// </summary>
			Medium,

			/// <summary>
			///  Used for V-Ray proxy, same as FullMesh.
			/// </summary>
			High,

			/// <summary>
			/// Used for V-Ray proxy, same as High.
			/// </summary>
			[System.ComponentModel.Description("Full Mesh")]
			FullMesh,
		}

		[Serializable]
		public class Preview
		{
			public int MinValue { get; set; }

			public int MaxValue { get; set; }

			public int DefaultValue { get; set; }
		}
	}
}
