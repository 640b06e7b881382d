/*
 * Decides whether a list-view item passes each asset filter (isolate selection, text query,
 * version, renderer, color label, preview, description, categories, color and embedding), and
 * holds the state those filters read. Version, renderer, color-label and flag-style settings live
 * in the shared configuration, so Disable, Update and ClearFilters write straight into it. Color
 * palettes, selected categories, the filter text and the embedding predicates live only on the
 * instance; color search values reach configuration only through SyncToSettings. The public
 * IsVisible runs every filter in the order built by GetAssetFilters and reports the first one that
 * rejects the item. The category filter can query the database for subcategories, through a cache
 * whose timestamp check is throttled to about once every 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.Configuration;
using Prinotix.DataBase;
using Prinotix.Generic;
using Prinotix.IO;
using Prinotix.AssetData;
using Prinotix.Manager.Localization.Properties;
using Prinotix.Manager.Settings;
using Prinotix.Manager.ShellControls;
using Prinotix.MaxBindings.Plugin;
using Prinotix.Proxy;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Data;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Prinotix.Forms.Extensions;

namespace Prinotix.Manager
{
    using Prinotix.Manager.Localization.Properties;
	/// <summary>
	/// Two instances built on the same Settings object share every setting stored in it, but not
	/// palettes, selections, predicates or filter text.
	/// </summary>
	public sealed class AssetFilters
	{
		/// <summary>
		/// Many public properties read or write this object directly, so their changes are visible
		/// to all code holding the same configuration.
		/// </summary>
		private readonly Prinotix.Configuration.Settings settings;
		/// <summary>
		/// Both file versions and modification years are compared against this value in the Version
		/// filter; anything below it is handled as an old version.
		/// </summary>
		private const int VERSION_START = 2007;
		/// <summary>
		/// Version key whose checked state decides whether files with version -1, or any version
		/// below VERSION_START, are shown.
		/// </summary>
		private const int VERSION_START_OLD = 9;

		/// <summary>
		/// Built once per type; its order decides which rejecting filter IsVisible reports and
		/// which checks run before the later ones.
		/// </summary>
		private static readonly FilterSettings.AssetFilter[] _allFilters = GetAssetFilters();
		/// <summary>
		/// A filter in this list passes every item in the private IsVisible, whatever its settings
		/// say.
		/// </summary>
		private readonly List<FilterSettings.AssetFilter> _ignoreFilters = new List<FilterSettings.AssetFilter>();
		/// <summary>
		/// Flat palette for the Color filter; when image groups are set it holds the union of all
		/// group colors.
		/// </summary>
		private List<FileColorInfo> _colorFilterPalette = new List<FileColorInfo>();
		private List<FileColorInfo> _customSearchColorFilterPalette = new List<FileColorInfo>();
		/// <summary>
		/// Null unless UpdateColorsFilterGroups set it; UpdateColorsFilter and ClearFilters(Color)
		/// reset it to null, which switches the Color filter back to the flat palette.
		/// </summary>
		private List<FileColorInfo[]> _colorFilterGroups;

		/// <summary>
		/// Fallback palette that the CustomSearchColors getter copies into a new list whenever the
		/// custom palette is empty, so edits to that list never reach this static one.
		/// </summary>
		private static readonly List<FileColorInfo> _defaultCustomColors = new List<FileColorInfo>
		{
			new FileColorInfo { L = 1000, A = 0, B = 0 },  // White
			new FileColorInfo { L = 800,  A = 0, B = 0 },  // Gray
			new FileColorInfo { L = 534,  A = 0, B = 0 },  // Gray 50% (Targa)
			new FileColorInfo { L = 250,  A = 0, B = 0 },  // Black
			new FileColorInfo { L = 920, A = 20, B = 250 },
			new FileColorInfo { L = 700, A = 150, B = 500 },
			new FileColorInfo { L = 500, A = 400, B = 350 },
			new FileColorInfo { L = 300, A = 200, B = 200 },
			new FileColorInfo { L = 880, A = -150, B = 100 },
			new FileColorInfo { L = 650, A = -250, B = 250 },
			new FileColorInfo { L = 450, A = -350, B = 200 },
			new FileColorInfo { L = 250, A = -150, B = 100 },
			new FileColorInfo { L = 850, A = -50, B = -150 },
			new FileColorInfo { L = 600, A = -100, B = -350 },
			new FileColorInfo { L = 400, A = 50, B = -550 },
			new FileColorInfo { L = 220, A = 80, B = -350 },
			new FileColorInfo { L = 820, A = 180, B = 50 },
			new FileColorInfo { L = 550, A = 350, B = -150 },
			new FileColorInfo { L = 350, A = 300, B = -350 },
			new FileColorInfo { L = 220, A = 150, B = -50 }
		};

		/// <summary>
		/// Source values for ResetColorFilterParameters; nothing here changes them after
		/// construction.
		/// </summary>
		private readonly ColorSearcher.Parameters _defaultParameters = new ColorSearcher.Parameters()
		{
			Similarity = 600,      // Coincidence threshold
			Percentage = 50,        // Dominant occupancy threshold
			Search = ColorSearcher.SearchType.AND,
			Lightness = ColorSearcher.Lightness.Ignore  // Ignore brightness
		};

		private readonly CacheCategories _cacheCategories = new CacheCategories();

		/// <summary>
		/// Each array has a matching ID set, and both are replaced together only in the
		/// SelectedCategories and SelectedMaterials setters; the category filter reads both.
		/// </summary>
		private Category[] _selectedCategories = Array.Empty<Category>();
		private HashSet<long> _selectedCategoriesIds = new HashSet<long>();

		private Category[] _selectedMaterials = Array.Empty<Category>();
		private HashSet<long> _selectedMaterialsIds = new HashSet<long>();

		/// <summary>
		/// Replaced as a whole object and never changed afterwards, so a reader always sees a Text,
		/// Day and Query that belong together.
		/// </summary>
		private sealed class FilterQueryCache
		{
			public string Text;
			public DateTime Day;
			public FilterQuery Query;
		}

		/// <summary>
		/// Loads the color search values from configuration, casting the stored ints back to the
		/// enums, and rebuilds the custom palette from its "L;A;B" strings.
		/// </summary>
		public AssetFilters(Prinotix.Configuration.Settings configSettings)
		{
			settings = configSettings;

			ColorFilterParameters = new ColorSearcher.Parameters
			{
				Similarity = configSettings.Filters.ColorFilterThreshold,
				Percentage = configSettings.Filters.ColorFilterPercentage,
				Search = (ColorSearcher.SearchType)configSettings.Filters.ColorFilterSearch,
				Lightness = (ColorSearcher.Lightness)configSettings.Filters.ColorFilterLightness
			};

			var storedList = configSettings.Filters.CustomSearchColorPalette;

			// When nothing is stored the palette stays empty, and the CustomSearchColors getter
			// later substitutes the defaults.
			if (storedList != null && storedList.Count > 0)
			{
				// Entries that fail to parse are dropped: a stored list of "534;0;0" and "x" gives
				// a palette of one color.
				_customSearchColorFilterPalette = storedList
					.Select(ColorInfoFromString)
					.Where(c => c.HasValue)
					.Select(c => c.Value)
					.ToList();
			}
		}

		/// <summary>
		/// The getter returns the live list, so callers who change it directly change the instance
		/// state; configuration follows only on the next SyncToSettings.
		/// </summary>
		public List<FileColorInfo> CustomSearchColors
		{
			get
			{
				if (_customSearchColorFilterPalette == null || _customSearchColorFilterPalette.Count == 0)
				{
					// An empty palette, including one cleared by ResetColorFilterParameters, is
					// replaced here by a copy of the defaults.
					_customSearchColorFilterPalette = new List<FileColorInfo>(_defaultCustomColors);
				}

				return _customSearchColorFilterPalette;
			}
			// Assigning null or an empty list saves an empty palette to configuration, while the
			// next read in this session returns the defaults.
			set
			{
				_customSearchColorFilterPalette = value ?? new List<FileColorInfo>();
				SyncToSettings();
			}
		}

		public void ResetColorFilterParameters(bool clearColors)
		{
			// A new Parameters object is built from the default values, so later changes to
			// ColorFilterParameters leave _defaultParameters untouched.
			ColorFilterParameters = new ColorSearcher.Parameters
			{
				Similarity = _defaultParameters.Similarity,
				Percentage = _defaultParameters.Percentage,
				Search = _defaultParameters.Search,
				Lightness = _defaultParameters.Lightness
			};

			if (clearColors)
			{
				// Clears the list in place; the getter then refills it from the defaults, but the
				// settings written just below hold no colors.
				_customSearchColorFilterPalette.Clear();
			}

			SyncToSettings();
		}

		/// <summary>
		/// Writes the search parameters and the custom palette into configuration; the enums are
		/// stored as ints, matching the casts in the constructor.
		/// </summary>
		internal void SyncToSettings()
		{
			// copy current runtime values back into settings
			settings.Filters.ColorFilterThreshold = ColorFilterParameters.Similarity;
			settings.Filters.ColorFilterPercentage = ColorFilterParameters.Percentage;
			settings.Filters.ColorFilterSearch = (int)ColorFilterParameters.Search;
			settings.Filters.ColorFilterLightness = (int)ColorFilterParameters.Lightness;

			// Each color is stored as "L;A;B", for example L 534, A 0, B 0 becomes "534;0;0",
			// which ColorInfoFromString reads back.
			settings.Filters.CustomSearchColorPalette = _customSearchColorFilterPalette
				.Select(c => $"{c.L};{c.A};{c.B}").ToList();
		}

		/// <summary>
		/// An ignored filter lets every item through in the private IsVisible until it is removed
		/// again with ignore set to false.
		/// </summary>
		public void IgnoreFilter(FilterSettings.AssetFilter filter, bool ignore)
		{
			if (ignore)
			{
				_ignoreFilters.AddUnique(filter);
			}
			else
			{
				_ignoreFilters.Remove(filter);
			}
		}

		/// <summary>
		/// A version missing from the dictionary counts as checked. With Versions {2019: false},
		/// version 2020 returns true and 2019 returns false; a null or empty dictionary makes every
		/// version checked.
		/// </summary>
		public bool IsVersionChecked(int version)
		{
			if (settings.Filters.Versions == null || settings.Filters.Versions.Count == 0)
			{
				return true;
			}

			return settings.Filters.Versions.ContainsKey(version) == false || settings.Filters.Versions[version];
		}

		/// <summary>
		/// Same rule as IsVersionChecked: renderers not in the dictionary, or any renderer when the
		/// dictionary is null or empty, count as checked.
		/// </summary>
		public bool IsRenderersChecked(string renderer)
		{
			if (settings.Filters.Renderers == null || settings.Filters.Renderers.Count == 0)
			{
				return true;
			}

			return settings.Filters.Renderers.ContainsKey(renderer) == false || settings.Filters.Renderers[renderer];
		}

		public bool IsColorLabelChecked(int color)
		{
			return settings.Filters.ColorLabels.Contains(color);
		}

		/// <summary>
		/// Ignores lightness and uses a percentage of 0, with a default threshold of 950; an empty
		/// palette means no color counts as checked.
		/// </summary>
		public bool IsColorChecked(FileColorInfo color, int threshold = 950)
		{
			if (_colorFilterPalette == null || _colorFilterPalette.Count == 0) { return false; }
			return ColorSearcher.HasClosestColors(_colorFilterPalette, new[] { color }, ColorSearcher.Lightness.Ignore, ColorSearcher.SearchType.AND, threshold, 0);
		}

		/// <summary>
		/// Only Preview, Description and Categories keep flag values; every other filter returns
		/// false.
		/// </summary>
		public bool HasFlag(FilterSettings.AssetFilter filter, FilterSettings.FilterHas filterHas)
		{
			switch (filter)
			{
				case FilterSettings.AssetFilter.Preview:
				return settings.Filters.Preview.HasFlag(filterHas);

				case FilterSettings.AssetFilter.Description:
				return settings.Filters.Description.HasFlag(filterHas);

				case FilterSettings.AssetFilter.Categories:
				return settings.Filters.Categories.HasFlag(filterHas);
			}

			return false;
		}

		/// <summary>
		/// Returns true whenever a filter does not apply. Items that are not ListItemBase pass
		/// every filter, and any filter without a case falls through to the final true.
		/// </summary>
		private bool IsVisible(FilterSettings.AssetFilter filter, ListViewItem item)
		{
			if (_ignoreFilters.Contains(filter))
			{
				return true;
			}

			if (!(item is ListItemBase listItem))
			{
				return true;
			}

			// Stays null for items of other types, which makes the Version and Renderer filters
			// pass them.
			var maxFileItem = item as MaxFileListItem;

			switch (filter)
			{
				case FilterSettings.AssetFilter.IsolateSelection:
				// With isolation on, only selected items stay; with it off the case breaks and the
				// item passes.
				if (IsolateSelection)
				{
					return item.Selected;
				}

				break;

				case FilterSettings.AssetFilter.Text:
				{
					// Read once here so the range test and the text test use the same parsed
					// snapshot.
					FilterQuery query = FilterQuery;

					// Ranges are applied even in Highlight mode, where the text itself no longer
					// hides items.
					if (query.HasRanges && !IsFileRangeMatch(query, listItem))
					{
						return false;
					}

					// In Highlight mode the text only marks matches, so it does not reject the
					// item here.
					if (!settings.Preferences.FilterFlagCurrent.HasFlag(SearchFlags.Highlight) && !string.IsNullOrWhiteSpace(query.Text))
					{
						return IsFilterByText(listItem, settings.Preferences.FilterFlagCurrent);
					}

					break;
				}

				case FilterSettings.AssetFilter.Version:
				{
					if (!EnableFilterVersion)
					{
						return true;
					}

					// When every version is checked nothing is excluded, and items are not
					// inspected at all.
					if (maxFileItem == null || settings?.Filters?.Versions == null || settings.Filters.Versions.All(itm => itm.Value))
					{
						return true;
					}

					List<int> checkedVersions = settings.Filters.Versions.Where(v => v.Value).Select(v => v.Key).ToList();

					// If every listed version is unchecked, every Max file item is hidden.
					if (!checkedVersions.Any())
					{
						return false;
					}

					// Worked example: checked keys {9, 2020} give a minimum of 9, which is below
					// VERSION_START and becomes 2006; checked {2020, 2021} keep 2020.
					int minVersion = checkedVersions.Min();

					if (minVersion < VERSION_START)
					{
						minVersion = VERSION_START - 1;
					}

					// files modified long before the oldest checked version cannot match
					int modifiedYear = maxFileItem.Shell?.Modified.Year ?? 0;

					// Cheap test that avoids reading file metadata: with minVersion 2020, a file
					// modified in 2018 gives 2019 < 2020 and is hidden, while one from 2019 goes
					// on to the metadata check.
					if (modifiedYear > 0 && modifiedYear + 1 < minVersion)
					{
						return false;
					}

					// Metadata has to be cached before FileVersion and FileRenderer are read.
					listItem.ItemData.EnsureFileMetaCached();
					int fileVersion = listItem.ItemData.FileVersion;

					// A version of 0 is never filtered out.
					if (fileVersion == 0)
					{
						return true;
					}

					// Version -1 and versions below VERSION_START are decided by the
					// VERSION_START_OLD entry; if that key is missing the item passes.
					if (fileVersion == -1 || fileVersion < VERSION_START)
					{
						return !settings.Filters.Versions.TryGetValue(VERSION_START_OLD, out bool oldChecked) || oldChecked;
					}

					// A version that has no entry in the dictionary passes.
					return !settings.Filters.Versions.TryGetValue(fileVersion, out bool versionChecked) || versionChecked;
				}

				case FilterSettings.AssetFilter.Renderer:
				{
					if (!EnableFilterRenderer)
					{
						return true;
					}

					if (maxFileItem == null || settings.Filters.Renderers == null || settings.Filters.Renderers.All(itm => itm.Value))
					{
						return true;
					}

					listItem.ItemData.EnsureFileMetaCached();
					// Items without a known short renderer name pass, and so do names that have no
					// dictionary entry.
					string rendererShort = Prinotix.MaxBindings.Plugin.Renderer.GetRendererShort(listItem.ItemData.FileRenderer);

					if (string.IsNullOrEmpty(rendererShort))
					{
						return true;
					}

					return settings.Filters.Renderers.ContainsKey(rendererShort) == false || settings.Filters.Renderers[rendererShort];
				}

				case FilterSettings.AssetFilter.ColorLabel:
				{
					// With the filter off or no labels chosen every item passes; otherwise the
					// item's label must be one of the chosen ints.
					if (!EnableFilterColorLabels || !settings.Filters.ColorLabels.Any())
					{
						return true;
					}

					if (!listItem.ItemData.IsInit)
					{
						// reading the gallery count initializes the item data
						_ = listItem.ItemData.GalleryCount;
					}

					return settings.Filters.ColorLabels.Contains(listItem.ItemData.ColorLabel);
				}

				case FilterSettings.AssetFilter.Preview:
				{
					// Ignore, No|Yes (both answers allowed) and plain Disable place no
					// restriction. Other values combined with Disable fall to the default case,
					// which also passes them.
					switch (settings.Filters.Preview)
					{
						case FilterSettings.FilterHas.Ignore:
						case FilterSettings.FilterHas.No | FilterSettings.FilterHas.Yes:
						case FilterSettings.FilterHas.Disable:
						return true;

						case FilterSettings.FilterHas.Yes:
						// A name ending in ".rpc" always counts as having a preview, so it passes
						// Yes and is hidden by No.
						if (listItem.Text.EndsIgnoreCase(".rpc"))
						{
							return true;
						}

						if (listItem.ItemData.GalleryCount > 0)
						{
							return true;
						}

						// A thumbnail path counts only if the file exists on disk, so this case
						// can touch the file system for each item.
						return !string.IsNullOrWhiteSpace(listItem.ItemData.ThumbFile) && System.IO.File.Exists(listItem.ItemData.ThumbFile);

						case FilterSettings.FilterHas.No:
						if (listItem.Text.EndsIgnoreCase(".rpc"))
						{
							return false;
						}

						// GalleryCount is nullable: null counts as 0 here, and in the Yes case a
						// null never satisfies the > 0 test.
						return listItem.ItemData.GalleryCount.GetValueOrDefault() == 0 &&
							(string.IsNullOrWhiteSpace(listItem.ItemData.ThumbFile) || !System.IO.File.Exists(listItem.ItemData.ThumbFile));

						// An unexpected value without Disable is logged, and the break leads to
						// the final return true, so the item is still shown.
						default:
						if (settings.Filters.Preview.HasFlag(FilterSettings.FilterHas.Disable))
						{
							return true;
						}

						Prinotix.Proxy.Logging.Instance.Error("IsVisible", "Unknown filter value", settings.Filters.Preview.ToString());
						break;
					}

					break;
				}

				case FilterSettings.AssetFilter.Description:
				{
					switch (settings.Filters.Description)
					{
						case FilterSettings.FilterHas.Ignore:
						case FilterSettings.FilterHas.No | FilterSettings.FilterHas.Yes:
						case FilterSettings.FilterHas.Disable:
						return true;

						case FilterSettings.FilterHas.Yes:
						// Reading GalleryCount first initializes the item data, so HasUserComment
						// is loaded before it is checked.
						if (!listItem.ItemData.IsInit)
						{
							_ = listItem.ItemData.GalleryCount;
						}

						// Only ItemFlag.Yes counts as having a comment; every other flag value is
						// treated as having none.
						return listItem.ItemData.HasUserComment == ItemFlag.Yes;

						case FilterSettings.FilterHas.No:
						if (!listItem.ItemData.IsInit)
						{
							_ = listItem.ItemData.GalleryCount;
						}

						return listItem.ItemData.HasUserComment != ItemFlag.Yes;

						default:
						if (settings.Filters.Description.HasFlag(FilterSettings.FilterHas.Disable))
						{
							return true;
						}

						Prinotix.Proxy.Logging.Instance.Error("IsVisible", "Unknown filter value", settings.Filters.Description.ToString());
						break;
					}

					break;
				}

				case FilterSettings.AssetFilter.Categories:
				{
					// Only database-backed items take part in category filtering; all others pass.
					if (!(listItem is IDataBaseItem dbItem))
					{
						return true;
					}

					switch (settings.Filters.Categories)
					{
						case FilterSettings.FilterHas.Ignore:
						case FilterSettings.FilterHas.No | FilterSettings.FilterHas.Yes:
						case FilterSettings.FilterHas.Disable:
						return true;

						case FilterSettings.FilterHas.Yes:
						// An item with DbIndex 0 is treated as having no categories, whatever its
						// flag says.
						return dbItem.DbIndex > 0 && listItem.ItemData.HasCategories == ItemFlag.Yes;

						case FilterSettings.FilterHas.No:
						return dbItem.DbIndex == 0 || listItem.ItemData.HasCategories != ItemFlag.Yes;

						// Selected mode: no selection passes everything; an item without
						// categories is hidden; a selection of materials only needs one matching
						// material; otherwise the category rule (AND or OR) applies, and when
						// materials are also selected one of them must match as well.
						case FilterSettings.FilterHas.Selected:
						{
							if (_selectedCategories.Length == 0 && _selectedMaterials.Length == 0)
							{
								return true;
							}

							if (dbItem.DbIndex <= 0 || listItem.ItemData.HasCategories != ItemFlag.Yes)
							{
								return false;
							}

							CategoriesData[] itemCategories = listItem.ItemData.Categories;
							bool filterMaterials = _selectedMaterials.Length != 0;

							if (_selectedCategories.Length == 0)
							{
								return itemCategories.Any(mat => mat.Type == DirectoryType.MaterialLibrary && _selectedMaterialsIds.Contains(mat.ID));
							}

							// Starts as true when no materials are selected, so that only the
							// category match decides.
							bool materialMatch = !filterMaterials;

							// In AND mode only direct assignments count, not subcategories. With
							// selection {A, B}, an item tagged only A is hidden.
							if (CategoriesFilterAnd && _selectedCategories.Length > 1)
							{
								// every selected category must be assigned to the item
								foreach (Category selected in _selectedCategories)
								{
									if (!itemCategories.Any(assigned => assigned.ID == selected.ID))
									{
										return false;
									}
								}

								if (!filterMaterials)
								{
									return true;
								}

								return itemCategories.Any(mat => mat.Type == DirectoryType.MaterialLibrary && _selectedMaterialsIds.Contains(mat.ID));
							}

							// OR mode first checks direct assignments and stops as soon as both
							// conditions are met.
							bool categoryMatch = false;

							foreach (CategoriesData cat in itemCategories)
							{
								if (!categoryMatch && _selectedCategoriesIds.Contains(cat.ID))
								{
									categoryMatch = true;
								}

								if (!materialMatch && cat.Type == DirectoryType.MaterialLibrary && _selectedMaterialsIds.Contains(cat.ID))
								{
									materialMatch = true;
								}

								if (categoryMatch && materialMatch)
								{
									break;
								}
							}

							// Subcategories are looked up only when no selected category is
							// assigned directly.
							if (!categoryMatch)
							{
								// look in the sub categories of the selected ones
								PluginContext context = PluginContext.Get(listItem.Plugin);

								if (context?.DataBase != null)
								{
									// Usually returns the cached timestamp; the database is read
									// at most about once every 30 seconds.
									long timestamp = _cacheCategories.GetCategoriesMaxTimestamp(context.DataBase);

									// The tree is rebuilt when the database timestamp has moved or
									// the selection differs from the one the cache was built for.
									if (_cacheCategories.IsUpdateNeeded(_selectedCategories, timestamp))
									{
										Category[] subCategories = CacheCategories.GetSubCategoryIds(context.DataBase, _selectedCategories);
										_cacheCategories.Update(_selectedCategories, timestamp, subCategories);
									}
								}

								// Reads whatever tree is cached at this point, including when no
								// database context was found.
								Category[] categoriesTree = _cacheCategories.CategoriesTree;

								foreach (CategoriesData treeCat in itemCategories)
								{
									// The ID is converted to a Category through the implicit long
									// operator, and Contains compares by ID only.
									if (!categoryMatch && categoriesTree.Contains((Category)treeCat.ID))
									{
										categoryMatch = true;
									}

									if (!materialMatch && treeCat.Type == DirectoryType.MaterialLibrary && _selectedMaterialsIds.Contains(treeCat.ID))
									{
										materialMatch = true;
									}

									if (categoryMatch && materialMatch)
									{
										break;
									}
								}
							}

							return categoryMatch && materialMatch;
						}

						default:
						return true;
					}
				}

				case FilterSettings.AssetFilter.Color:
				{
					// Disabled, or no colors chosen: everything passes. Once active, items that
					// have no color data are always hidden.
					if (!EnableFilterColors || _colorFilterPalette.Count == 0)
					{
						return true;
					}

					if (listItem.ItemData.ColorsData == null || listItem.ItemData.ColorsData.Length == 0)
					{
						return false;
					}

					// Image groups take precedence over the flat palette. An item passes if any
					// one group matches with SearchType.OR. Percentage is capped at 40 and
					// Similarity at 500, so with the defaults of 50 and 600 the values used are 40
					// and 500.
					if (_colorFilterGroups != null && _colorFilterGroups.Count > 0)
					{
						var groupParams = new ColorSearcher.Parameters
						{
							Search = ColorSearcher.SearchType.OR,
							Lightness = ColorFilterParameters.Lightness,
							Percentage = Math.Min(40, ColorFilterParameters.Percentage),
							Similarity = Math.Min(500, ColorFilterParameters.Similarity)
						};

						return _colorFilterGroups.Any(group => ColorSearcher.HasClosestColors(group, listItem.ItemData.ColorsData, groupParams));
					}

					var searchParams = new ColorSearcher.Parameters
					{
						Search = ColorFilterParameters.Search,
						Lightness = ColorFilterParameters.Lightness,
						Percentage = Math.Min(40, ColorFilterParameters.Percentage),
						Similarity = Math.Min(500, ColorFilterParameters.Similarity)
					};

					// The same caps apply as for groups: a Similarity of 700 becomes 500, while a
					// Percentage of 30 stays 30.
					return ColorSearcher.HasClosestColors(_colorFilterPalette, listItem.ItemData.ColorsData, searchParams);
				}

				case FilterSettings.AssetFilter.Embedding:
				{
					// Both volatile fields are copied into locals, so a concurrent Set or Clear
					// cannot turn a predicate null between the check and the call.
					Func<long, bool> embeddingPredicate = _embeddingPredicate;
					Func<long, bool> textVectorPredicate = _textVectorPredicate;
					bool byEmbedding = FilterSimilarObjects && embeddingPredicate != null;
					bool byTextVector = FilterByTextVector && textVectorPredicate != null;

					if (!byEmbedding && !byTextVector)
					{
						return true;
					}

					// Once an embedding filter is active, items without a positive database index
					// are hidden.
					long dbIndex = (listItem as IDataBaseItem)?.DbIndex ?? 0;

					if (dbIndex <= 0)
					{
						return false;
					}

					// When both predicates are active, the item must satisfy both.
					if (byEmbedding && !embeddingPredicate(dbIndex))
					{
						return false;
					}

					if (byTextVector && !textVectorPredicate(dbIndex))
					{
						return false;
					}

					return true;
				}
			}

			return true;
		}

		/// <summary>
		/// Static, so one subscription receives changes raised for every AssetFilters instance.
		/// </summary>
		public static event Action<object, FilterSettings.AssetFilter> OnFiltersChanged;

		/// <summary>
		/// When the sender is a Control, the event is raised through that control's InvokeIfNeeded
		/// extension; any other sender raises it directly on the calling thread.
		/// </summary>
		public static void RaiseFiltersChanged(object sender, FilterSettings.AssetFilter filter)
		{
			if (sender is Control ctrl)
			{
				ctrl.InvokeIfNeeded(() => OnFiltersChanged?.Invoke(sender, filter));
			}
			else
			{
				OnFiltersChanged?.Invoke(sender, filter);
			}
		}

		/// <summary>
		/// Reports true only if the stored flag is on and at least one renderer is unchecked, so
		/// setting it to true can still read back as false.
		/// </summary>
		public bool EnableFilterRenderer
		{
			get => settings.Filters.EnableFilterRenderer && settings.Filters.Renderers?.Any(itm => !itm.Value) == true;
			set => settings.Filters.EnableFilterRenderer = value;
		}

		public bool EnableFilterColorLabels
		{
			get => settings.Filters.EnableFilterColorLabels;
			set => settings.Filters.EnableFilterColorLabels = value;
		}

		/// <summary>
		/// Returns a copy; changing the array does not change the settings.
		/// </summary>
		public int[] ColorLabels => settings.Filters.ColorLabels.ToArray();

		/// <summary>
		/// Kept only on the instance, not in configuration.
		/// </summary>
		public bool EnableFilterColors { get; set; }

		public FileColorInfo[] FilterColors => _colorFilterPalette.ToArray();

		/// <summary>
		/// Changes reach configuration only when SyncToSettings runs.
		/// </summary>
		public ColorSearcher.Parameters ColorFilterParameters
		{
			get; set;
		}

		public int FindSimilarByImageTopK
		{
			get => settings.Filters.FindSimilarByImageTopK;
			set => settings.Filters.FindSimilarByImageTopK = value;
		}

		/// <summary>
		/// Volatile because the predicate can be replaced while the filter is running; the
		/// Embedding case reads it once into a local.
		/// </summary>
		private volatile Func<long, bool> _embeddingPredicate;


		/// <summary>Enables or disables the similarity filter.</summary>
		public bool FilterSimilarObjects { get; set; }

		public bool FilterByTextVector { get; set; }

		/// <summary>
		/// True only while colors are enabled and image groups are set, which is when the Color
		/// filter matches groups instead of the flat palette.
		/// </summary>
		public bool EnableFilterColorsByImage => EnableFilterColors && _colorFilterGroups?.Count > 0;

		/// <summary>
		/// Replaces the predicate deciding which DB indices pass the embedding filter.
		/// </summary>
		public void SetEmbeddingPredicate(Func<long, bool> predicate)
		{
			_embeddingPredicate = predicate;
		}

		/// <summary>
		/// Assigns item-level text-embedding similarity predicate.
		/// </summary>
		public void SetTextVectorPredicate(Func<long, bool> predicate) => _textVectorPredicate = predicate;

		/// <summary>
		/// Clears the text-similarity active predicate.
		/// </summary>
		public void ClearTextVectorFilter()
		{
			// The flag is turned off as well, so IsFilterEnabled stops reporting Embedding through
			// text vectors.
			_textVectorPredicate = null;
			FilterByTextVector = false;
		}


		private volatile Func<long, bool> _textVectorPredicate;

		public string FilterText { get; set; }

		private FilterQueryCache _filterQueryCache;

		/// <summary>
		/// Remembers the last invalid pattern that was shown, so the error dialog appears once per
		/// pattern rather than once per item; a successful compile clears it.
		/// </summary>
		private string _regexErrorPattern;

		/// <summary>
		/// The cache is keyed on both the text, compared ordinally, and DateTime.Today, so the same
		/// text is parsed again once the day changes.
		/// </summary>
		public FilterQuery FilterQuery
		{
			get
			{
				string text = FilterText;
				DateTime day = DateTime.Today;
				FilterQueryCache cache = _filterQueryCache;
				if (cache != null && cache.Day == day && string.Equals(cache.Text, text, StringComparison.Ordinal))
				{
					return cache.Query;
				}
				// Parse only when the date or the input has changed.
				FilterQuery query = FilterQuery.Parse(text);
				_filterQueryCache = new FilterQueryCache
				{
					Text = text,
					Day = day,
					Query = query
				};
				return query;
			}
		}

		/// <summary>
		/// Materials, items without shell data and items with a default modification date all pass;
		/// the rest must match both the date and the size range.
		/// </summary>
		private static bool IsFileRangeMatch(FilterQuery query, ListItemBase item)
		{
			// Materials have no file date/size — always pass the range filter
			if (item is MaterialListItem)
				return true;

			var shell = item.Shell;
			if (shell == null || shell.Modified == default)
				return true;
			return query.MatchesModified(shell.Modified) && query.MatchesSize(shell.Size);
		}

		/// <summary>
		/// Equality and hashing use ID only, so Name and Type do not matter: a Category made from
		/// the long 5 equals one read from data with ID 5.
		/// </summary>
		public struct Category : IEquatable<Category>
		{
			public long ID { get; private set; }
			public string Name { get; }
			public DirectoryType Type { get; }

			private Category(long id, string name, DirectoryType type)
			{
				ID = id;
				Name = name;
				Type = type;
			}

			public static Category FromCategoriesData(CategoriesData cat)
			{
				return new Category(cat.ID, cat.GetName(), cat.Type);
			}

			public static Category[] FromCategoriesData(IEnumerable<CategoriesData> cats)
			{
				return cats.Select(FromCategoriesData).ToArray();
			}

			/// <summary>
			/// Only the two favorites node types are supported; any other node throws.
			/// </summary>
			public static Category FromTreeNode(TreeNode node)
			{
				switch (node)
				{
					case AiFavorites ai:
					return new Category(ai.DbIndex, ai.Text, DirectoryType.AiFavorites);

					case Favorites fav:
					return new Category(fav.DbIndex, fav.Text, DirectoryType.Favorites);

					default:
					throw new Exception("Unsupported TreeNode type");
				}
			}

			public bool Equals(Category other)
			{
				return ID == other.ID;
			}

			public override bool Equals(object obj)
			{
				return obj is Category other && Equals(other);
			}

			public override int GetHashCode()
			{
				return ID.GetHashCode();
			}

			/// <summary>
			/// Lets a Category be compared with raw category data by ID alone.
			/// </summary>
			public bool Equals(CategoriesData other)
			{
				return ID == other.ID;
			}

			public static bool operator ==(Category left, Category right)
			{
				return left.Equals(right);
			}

			public static bool operator !=(Category left, Category right)
			{
				return !left.Equals(right);
			}

			public static implicit operator Category(CategoriesData fav)
			{
				return FromCategoriesData(fav);
			}

			/// <summary>
			/// The result has a null Name and the default Type; it is used to build categories from
			/// bare database IDs.
			/// </summary>
			public static implicit operator Category(long id)
			{
				return new Category { ID = id };
			}
		}

		/// <summary>
		/// The lock guards every field, but the database queries run outside it, so a slow query
		/// never blocks readers of CategoriesTree.
		/// </summary>
		private sealed class CacheCategories
		{
			private readonly object _sync = new object();
			private Category[] _associatedCategories = Array.Empty<Category>();
			private long _timestamp = -1;
			private long _lastcheckTime = -1;
			private Category[] _categoriesTree = Array.Empty<Category>();

			public Category[] CategoriesTree
			{
				get
				{
					lock (_sync)
					{
						return _categoriesTree;
					}
				}
			}

			/// <summary>
			/// Returns True if the cache needs to be updated for the given categories and timestamp.
			/// </summary>
			public bool IsUpdateNeeded(Category[] newCategories, long currentTimestamp)
			{
				// An empty selection never asks for a rebuild.
				if (newCategories == null || newCategories.Length == 0)
				{
					return false;
				}

				lock (_sync)
				{
					// SequenceEqual compares element by element in order, so the same IDs selected
					// in a different order still cause a rebuild.
					return _timestamp != currentTimestamp || !_associatedCategories.SequenceEqual(newCategories);
				}
			}

			public void Update(Category[] categories, long timestamp, Category[] tree)
			{
				lock (_sync)
				{
					_associatedCategories = categories;
					_timestamp = timestamp;
					_categoriesTree = tree;
				}
			}

			/// <summary>
			/// Returns the maximum Timestamp (a Unix timestamp) across all categories.
			/// Call this each time the filter fires to detect changes since the last cache update.
			/// </summary>
			public long GetCategoriesMaxTimestamp(TreeDataBase dataBase)
			{
				bool checkNeeded;
				long currentTimestamp;

				lock (_sync)
				{
					// Environment.TickCount is in milliseconds. The new check time is stored
					// inside the lock, so concurrent callers see it and skip the query themselves.
					checkNeeded = Math.Abs(_lastcheckTime - Environment.TickCount) > 30000;
					currentTimestamp = _timestamp;

					// Throttle to avoid checking DB very frequently.
					if (checkNeeded)
					{
						_lastcheckTime = Environment.TickCount;
					}
				}

				// Check DB timestamps only if needed.
				if (!checkNeeded)
				{
					return currentTimestamp;
				}

				try
				{
					// Every DbCategory value becomes an int in the IN list of the query.
					IEnumerable<DbCategory> enumValues = Enum.GetValues(typeof(DbCategory)).Cast<DbCategory>();
					string castAsInt64Expression = dataBase.GetDbService().DbConnector.GetCastAsInt64Query(Column.Timestamp);

					// COALESCE turns an empty result into 0 instead of NULL.
					string castToq = $"SELECT COALESCE(MAX({castAsInt64Expression}), 0) as {Column.Timestamp} FROM {VelroRen.Core.Types.Tables.directory} " +
									 $"WHERE {Column.Category} IN ({string.Join(",", enumValues.Select(c => (int)c))})";

					using (var dbTable = dataBase.GetDbService().DbConnector.GetTable(castToq))
					{
						if (dbTable?.Rows.Count > 0)
						{
							// A NULL field also gives 0.
							return dbTable.Rows[0].Field<long?>(Column.Timestamp) ?? 0;
						}
					}
				}
				catch
				{
				}

				// Reached when the query fails or returns no rows; any exception is swallowed, so
				// the caller sees 0.
				return 0;
			}

			/// <summary>
			/// Returns all descendant category IDs of the given parents,
			/// EXCLUDING the parents themselves (so the caller can always add the parent explicitly).
			/// </summary>
			public static Category[] GetSubCategoryIds(TreeDataBase dataBase, Category[] parentCategories)
			{
				// No parents means an empty tree and no query.
				if (parentCategories == null || parentCategories.Length == 0)
				{
					return Array.Empty<Category>();
				}

				try
				{
					// IDs are longs, so the IN list holds only numbers and commas.
					string ids = string.Join(",", parentCategories.Select(c => c.ID));

					string query =
						// WITH RECURSIVE query walks the Directory tree downward (Parent -> Child) for all parents.
						"WITH RECURSIVE cat_tree(catId) AS (" +
						$"  SELECT {Column.ID} FROM {VelroRen.Core.Types.Tables.directory} WHERE {Column.ID} IN ({ids})" +
						"  UNION ALL" +
						$"  SELECT d.{Column.ID} FROM {VelroRen.Core.Types.Tables.directory} d" +
						$"  INNER JOIN cat_tree ct ON d.{Column.ParentId} = ct.catId" +
						") " +
						// Exclude the parents themselves — the caller already adds them.
						$"SELECT catId FROM cat_tree WHERE catId NOT IN ({ids})";

					using (var dbTable = dataBase.GetDbService().DbConnector.GetTable(query))
					{
						if (dbTable?.Rows.Count > 0)
						{
							// Rows with a NULL ID are skipped; the rest become Categories through
							// the implicit long conversion.
							return dbTable.AsEnumerable()
								.Select(r => r.Field<long?>("catId"))
								.Where(id => id.HasValue)
								.Select(id => (Category)id.Value)
								.ToArray();
						}
					}
				}
				catch
				{
				}

				return Array.Empty<Category>();
			}
		}

		/// <summary>
		/// Null becomes an empty array, and the ID set is rebuilt on every assignment so it always
		/// matches the array.
		/// </summary>
		public Category[] SelectedCategories
		{
			get => _selectedCategories;
			set
			{
				_selectedCategories = value ?? Array.Empty<Category>();
				_selectedCategoriesIds = new HashSet<long>(_selectedCategories.Select(c => c.ID));
			}
		}

		public Category[] SelectedMaterials
		{
			get => _selectedMaterials;
			set
			{
				_selectedMaterials = value ?? Array.Empty<Category>();
				_selectedMaterialsIds = new HashSet<long>(_selectedMaterials.Select(c => c.ID));
			}
		}

		public bool CategoriesFilterAnd
		{
			get => settings.Filters.CategoriesFilterAnd;
			set => settings.Filters.CategoriesFilterAnd = value;
		}

		public bool IsFilterCategories()
		{
			return IsFlagFilterActive(settings.Filters.Categories);
		}

		/// <summary>
		/// Returns the active flag value with the Disable bit cleared, or plain Disable when the
		/// filter is inactive.
		/// </summary>
		public FilterSettings.FilterHas EnableFilterCategories
		{
			get
			{
				if (IsFlagFilterActive(settings.Filters.Categories))
				{
					var filterHas = settings.Filters.Categories;
					filterHas = filterHas & ~FilterSettings.FilterHas.Disable;
					return filterHas;
				}

				return FilterSettings.FilterHas.Disable;
			}
		}

		/// <summary>
		/// Like EnableFilterRenderer: true only if the stored flag is on and at least one version
		/// is unchecked.
		/// </summary>
		public bool EnableFilterVersion
		{
			get => settings.Filters.EnableFilterVersion && settings.Filters.Versions?.Any(itm => !itm.Value) == true;
			set => settings.Filters.EnableFilterVersion = value;
		}

		public bool IsolateSelection { get; set; }

		/// <summary>
		/// A null item reports (false, 0). Otherwise the first rejecting filter, in _allFilters
		/// order, is returned; if none rejects, the result is (true, 0).
		/// </summary>
		public (bool visible, FilterSettings.AssetFilter filter) IsVisible(ListViewItem item)
		{
			if (item == null)
			{
				return (false, (FilterSettings.AssetFilter)0);
			}

			foreach (var flag in _allFilters)
			{
				if (!IsVisible(flag, item))
				{
					return (false, flag);
				}
			}

			return (true, (FilterSettings.AssetFilter)0);
		}

		/// <summary>
		/// Without invert it lists the excluded (unchecked) entries, with invert the checked ones:
		/// Versions {2019: true, 2020: false} gives ["2020"] and ["2019"].
		/// </summary>
		public string[] GetActiveFilters(FilterSettings.AssetFilter filter, bool invert)
		{
			switch (filter)
			{
				case FilterSettings.AssetFilter.Version:
				var versions = settings.Filters.Versions;

				if (versions == null || versions.Count == 0)
				{
					return Array.Empty<string>();
				}

				List<string> activeVersions = new List<string>();

				foreach (var version in versions.Keys)
				{
					if (invert)
					{
						if (versions[version])
						{
							activeVersions.Add(version.ToString());
						}
					}
					else
					{
						if (versions[version] == false)
						{
							activeVersions.Add(version.ToString());
						}
					}
				}

				return activeVersions.ToArray();

				case FilterSettings.AssetFilter.Renderer:
				var renderers = settings.Filters.Renderers;

				if (renderers == null || renderers.Count == 0)
				{
					return Array.Empty<string>();
				}

				List<string> activeRenderers = new List<string>();

				foreach (var renderer in renderers.Keys)
				{
					if (invert)
					{
						if (renderers[renderer])
						{
							activeRenderers.Add(renderer);
						}
					}
					else
					{
						if (renderers[renderer] == false)
						{
							activeRenderers.Add(renderer);
						}
					}
				}

				return activeRenderers.ToArray();

				// Labels are returned as their int ARGB values in text form.
				case FilterSettings.AssetFilter.ColorLabel:
				if (EnableFilterColorLabels == false || settings.Filters.ColorLabels.Any() == false)
				{
					return Array.Empty<string>();
				}

				List<string> colorLabels = new List<string>();

				foreach (var color in settings.Filters.ColorLabels)
				{
					colorLabels.Add(color.ToString());
				}

				return colorLabels.ToArray();

				// Filters without a case here return an empty array.
				case FilterSettings.AssetFilter.Color:
				if (EnableFilterColors == false || _colorFilterPalette.Count == 0)
				{
					return Array.Empty<string>();
				}

				return _colorFilterPalette.Select(c => $"L:{c.L} A:{c.A} B:{c.B})").ToArray();
			}

			return Array.Empty<string>();
		}

		/// <summary>
		/// For flag filters only the Disable bit is set or cleared, keeping Yes or No; for the
		/// others the stored enable flag becomes the opposite of disable. Filters without a case
		/// are ignored.
		/// </summary>
		public void Disable(FilterSettings.AssetFilter filter, bool disable)
		{
			switch (filter)
			{
				case FilterSettings.AssetFilter.Preview:

				if (disable)
				{
					settings.Filters.Preview |= FilterSettings.FilterHas.Disable;
				}
				else
				{
					settings.Filters.Preview &= ~FilterSettings.FilterHas.Disable;
				}

				break;

				case FilterSettings.AssetFilter.Description:
				if (disable)
				{
					settings.Filters.Description |= FilterSettings.FilterHas.Disable;
				}
				else
				{
					settings.Filters.Description &= ~FilterSettings.FilterHas.Disable;
				}

				break;

				case FilterSettings.AssetFilter.Renderer:

				settings.Filters.EnableFilterRenderer = disable == false;
				break;

				case FilterSettings.AssetFilter.Version:
				settings.Filters.EnableFilterVersion = disable == false;
				break;

				case FilterSettings.AssetFilter.ColorLabel:
				settings.Filters.EnableFilterColorLabels = disable == false;
				break;

				case FilterSettings.AssetFilter.Color:
				EnableFilterColors = disable == false;
				break;

				case FilterSettings.AssetFilter.Categories:

				if (disable)
				{
					settings.Filters.Categories |= FilterSettings.FilterHas.Disable;
				}
				else
				{
					settings.Filters.Categories &= ~FilterSettings.FilterHas.Disable;
				}

				break;
			}
		}

		/// <summary>
		/// Writes the raw value for Preview and Description only; other filters are left unchanged.
		/// </summary>
		public void Update(FilterSettings.AssetFilter filter, FilterSettings.FilterHas flag)
		{
			switch (filter)
			{
				case FilterSettings.AssetFilter.Preview:
				settings.Filters.Preview = flag;
				break;

				case FilterSettings.AssetFilter.Description:
				settings.Filters.Description = flag;
				break;
			}
		}

		/// <summary>
		/// Installs a flat palette and drops any image groups, so the Color filter goes back to
		/// matching the flat palette.
		/// </summary>
		public void UpdateColorsFilter(IEnumerable<FileColorInfo> colorsData)
		{
			_colorFilterPalette = colorsData.ToList();
			_colorFilterGroups = null;
		}

		/// <summary>
		/// Empty and null groups are dropped, and the palette becomes their union: [[a, b], [],
		/// [c]] gives groups [[a, b], [c]] and palette [a, b, c]. A null argument leaves no groups
		/// and an empty palette.
		/// </summary>
		public void UpdateColorsFilterGroups(IEnumerable<FileColorInfo[]> groups)
		{
			_colorFilterGroups = groups?.Where(g => g != null && g.Length != 0).ToList();
			_colorFilterPalette = _colorFilterGroups?.SelectMany(g => g).ToList() ?? new List<FileColorInfo>();
		}

		/// <summary>
		/// Clears filters in enum order; any enum value without a case in ClearFilters(filter)
		/// throws.
		/// </summary>
		public void ClearFilters()
		{
			var allFilters = Enum.GetValues(typeof(FilterSettings.AssetFilter));

			foreach (FilterSettings.AssetFilter it in allFilters)
			{
				ClearFilters(it);
			}
		}

		public void ClearFilters(FilterSettings.AssetFilter filter)
		{
			switch (filter)
			{
				// Keys are kept and every value is set back to true, so the set of known versions
				// is not lost.
				case FilterSettings.AssetFilter.Version:

				// reset all versions to true

				if (settings.Filters.Versions == null)
				{
					settings.Filters.Versions = new SerializableDictionary<int, bool>();
				}

				foreach (var key in settings.Filters.Versions.Keys.ToList())
				{
					settings.Filters.Versions[key] = true;
				}
				break;

				case FilterSettings.AssetFilter.Renderer:

				// reset all renderers to true

				if (settings.Filters.Renderers == null)
				{
					settings.Filters.Renderers = new SerializableDictionary<string, bool>();
				}

				foreach (var key in settings.Filters.Renderers.Keys.ToList())
				{
					settings.Filters.Renderers[key] = true;
				}

				break;

				case FilterSettings.AssetFilter.ColorLabel:
				settings.Filters.ColorLabels.Clear();
				break;

				case FilterSettings.AssetFilter.Color:
				_colorFilterPalette.Clear();
				_colorFilterGroups = null;
				break;

				case FilterSettings.AssetFilter.Embedding:
				FilterSimilarObjects = false;
				_embeddingPredicate = null;
				FilterByTextVector = false;
				_textVectorPredicate = null;
				break;

				// Neither Text nor IsolateSelection is reset here; the filter text and the
				// selection flag keep their values.
				case FilterSettings.AssetFilter.Text:
				case FilterSettings.AssetFilter.IsolateSelection:
				break;

				case
				FilterSettings.AssetFilter.Preview:

				case FilterSettings.AssetFilter.Description:
				case FilterSettings.AssetFilter.Categories:

				// Preview and Description become No|Yes, the value meaning no restriction.
				// Categories reaches this switch but its value is left as it is.
				switch (filter)
				{
					case FilterSettings.AssetFilter.Preview:
					settings.Filters.Preview = FilterSettings.FilterHas.No | FilterSettings.FilterHas.Yes;
					break;

					case FilterSettings.AssetFilter.Description:
					settings.Filters.Description = FilterSettings.FilterHas.No | FilterSettings.FilterHas.Yes;
					break;
				}

				break;

				default: throw new ArgumentOutOfRangeException(nameof(filter), filter, null);
			}
		}

		/// <summary>
		/// The key is unboxed according to the filter, so a key of the wrong type throws an
		/// InvalidCastException; a null key does nothing.
		/// </summary>
		public void Update<N>(FilterSettings.AssetFilter filter, N key, bool enable)
		{
			if (key == null) { return; }

			// The result depends only on flag and enable: Ignore becomes No|Yes, and then the
			// Disable bit is cleared or set. For example, flag Yes with enable false gives
			// Yes|Disable.
			FilterSettings.FilterHas GetUpdateFlag(
				FilterSettings.FilterHas filterSetting,
				FilterSettings.FilterHas flag)
			{
				filterSetting = flag;

				if (flag == FilterSettings.FilterHas.Ignore)
				{
					filterSetting = FilterSettings.FilterHas.No | FilterSettings.FilterHas.Yes;
				}

				if (enable)
				{
					filterSetting &= ~FilterSettings.FilterHas.Disable;
				}
				else
				{
					filterSetting |= FilterSettings.FilterHas.Disable;
				}

				return filterSetting;
			}

			switch (filter)
			{
				case FilterSettings.AssetFilter.Version:

				if (settings.Filters.Versions == null)
				{
					settings.Filters.Versions = new SerializableDictionary<int, bool>();
				}

				// Version keys must be boxed ints.
				var version = (int)(object)key;
				settings.Filters.Versions[version] = enable;

				break;

				case FilterSettings.AssetFilter.Renderer:

				if (settings.Filters.Renderers == null)
				{
					settings.Filters.Renderers = new SerializableDictionary<string, bool>();
				}

				// The dictionary key is the RenderNames value's description string.
				var renderer = (RenderNames)(object)key;
				settings.Filters.Renderers[renderer.GetDescription()] = enable;

				break;

				case FilterSettings.AssetFilter.ColorLabel:

				int color;

				// Accepts an int ARGB value or a Color, which is turned into its ARGB int.
				if ((object)key is int argb)
				{
					color = argb;
				}
				else
				{
					color = ((Color)(object)key).ToArgb();
				}

				if (!enable)
				{
					settings.Filters.ColorLabels.Remove(color);
				}
				else
				{
					settings.Filters.ColorLabels.AddUnique(color);
				}

				break;

				case FilterSettings.AssetFilter.Color:

				// Only a sequence of FileColorInfo is used, and it goes through
				// UpdateColorsFilter, which also drops the image groups; any other key is ignored.
				if (key is IEnumerable<FileColorInfo> colors)
				{
					UpdateColorsFilter(colors);
				}

				break;

				case FilterSettings.AssetFilter.Preview:
				case FilterSettings.AssetFilter.Description:
				case FilterSettings.AssetFilter.Categories:

				var filterHas = (FilterSettings.FilterHas)(object)key;

				switch (filter)
				{
					case FilterSettings.AssetFilter.Preview:
					settings.Filters.Preview = GetUpdateFlag(settings.Filters.Preview, filterHas);
					break;

					case FilterSettings.AssetFilter.Description:
					settings.Filters.Description = GetUpdateFlag(settings.Filters.Description, filterHas);
					break;

					case FilterSettings.AssetFilter.Categories:
					settings.Filters.Categories = GetUpdateFlag(settings.Filters.Categories, filterHas);
					break;
				}

				break;

				default: throw new ArgumentOutOfRangeException(nameof(filter), filter, null);
			}
		}

		/// <summary>
		/// Gets whether any filtering is active for the specified filter.
		/// For Description and Preview: returns false when set to IgnoreFilter mode.
		/// For other filters: returns true if filter is configured/enabled.
		/// </summary>
		public bool IsFilterEnabled(FilterSettings.AssetFilter filter)
		{
			switch (filter)
			{
				case FilterSettings.AssetFilter.Preview:
					return IsFlagFilterActive(settings.Filters.Preview);

				case FilterSettings.AssetFilter.Description:
					return IsFlagFilterActive(settings.Filters.Description);

				case FilterSettings.AssetFilter.Categories:
					return IsFlagFilterActive(settings.Filters.Categories);

				case FilterSettings.AssetFilter.Version:
					return EnableFilterVersion;

				case FilterSettings.AssetFilter.Renderer:
					return EnableFilterRenderer;

				case FilterSettings.AssetFilter.ColorLabel:
					return EnableFilterColorLabels;

				case FilterSettings.AssetFilter.Color:
					return EnableFilterColors;

				// Only the filter text is checked here, not parsed date or size ranges.
				case FilterSettings.AssetFilter.Text:
					return !string.IsNullOrWhiteSpace(FilterText);

				case FilterSettings.AssetFilter.IsolateSelection:
					return IsolateSelection;

				case FilterSettings.AssetFilter.Embedding:
					return FilterSimilarObjects || FilterByTextVector;

				default:
					return false;
			}
		}

		/// <summary>
		/// Returns whether any filter is currently enabled/configured.
		/// </summary>
		public bool IsAnyFilterEnabled()
		{
			// Stops at the first filter that IsFilterEnabled reports as on.
			foreach (var filter in _allFilters)
			{
				if (IsFilterEnabled(filter))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Filters that work with flag values (Ignore/Miss/Have/Hide).
		/// Returns true if the value represents an active filter (not Ignore or Hide).
		/// </summary>
		private static bool IsFlagFilterActive(FilterSettings.FilterHas value)
		{
			// "Ignore" means no filtering
			if (value == FilterSettings.FilterHas.Ignore)
			{
				return false;
			}

			// "Ignore" as a flag combination (Miss | Have) means no filtering
			if (value.HasFlag(FilterSettings.FilterHas.No | FilterSettings.FilterHas.Yes))
			{
				// HasFlag with both bits matches any value that contains No and Yes, whatever
				// other bits are set. Examples: Yes is active, while No|Yes and Yes|Disable are
				// not.
				return false;
			}

			// "Hide" means the filter is disabled
			if (value.HasFlag(FilterSettings.FilterHas.Disable))
			{
				return false;
			}

			// Any other value combination is a real filter
			return true;
		}

		/// <summary>
		/// Passes everything when the query text is blank or no match mode (AND, OR, Regex,
		/// CustomRegex) is set; CustomRegex takes precedence over the other modes.
		/// </summary>
		private bool IsFilterByText(ListItemBase item, SearchFlags filterFlags)
		{
			if (string.IsNullOrWhiteSpace(FilterQuery.Text) || (
				filterFlags.HasFlag(SearchFlags.AND) == false &&
				filterFlags.HasFlag(SearchFlags.OR) == false &&
				filterFlags.HasFlag(SearchFlags.Regex) == false &&
				filterFlags.HasFlag(SearchFlags.CustomRegex) == false))
			{
				return true;
			}

			if (filterFlags.HasFlag(SearchFlags.CustomRegex))
			{
				return MatchCustom(item, filterFlags);
			}

			return MatchStandard(item, filterFlags);
		}

		/// <summary>
		/// Standard mode: terms [T1,T2,...] from the filter text split by ','.
		/// Or=false: ALL terms must match (cross-field AND).
		/// Or=true:  ANY term must match (cross-field OR).
		/// Matching is a case-insensitive substring search; with RegularExpression
		/// the whole text is used as one case-insensitive .NET regex.
		/// </summary>
		private bool MatchStandard(ListItemBase item, SearchFlags filterFlags)
		{
			string src = FilterQuery.Text;

			// Terms are split on commas, trimmed, and blanks dropped: "chair, wood ,," gives
			// ["chair", "wood"]. Regex mode ignores them and uses the whole text.
			string[] terms = src.Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
			.Select(t => t.Trim())
			.Where(t => string.IsNullOrWhiteSpace(t) == false)
			.ToArray();

			StringComparison cmp = StringComparison.OrdinalIgnoreCase;
			const RegexOptions opts =
				RegexOptions.IgnoreCase;

			System.Func<string, bool> predicate;
			if (filterFlags.HasFlag(SearchFlags.Regex))
			{
				try
				{
					// Compiled again on every call, once for each item that is filtered.
					var regex = new Regex(src, opts);
					_regexErrorPattern = null;
					predicate = text => string.IsNullOrEmpty(text) == false && regex.IsMatch(text);
				}
				catch (Exception exp)
				{
					if (!string.Equals(_regexErrorPattern, src, StringComparison.Ordinal))
					{
						_regexErrorPattern = src;
						MessageBox.Show(
							exp.Message,
							Resources.RegexError_Caption,
							MessageBoxButtons.OK,
							MessageBoxIcon.Error,
							MessageBoxDefaultButton.Button1,
							0,
							"https://en.wikipedia.org/wiki/Regular_expression",
							"Help");
					}
					// An invalid pattern shows the error and then lets the item pass, so the list
					// is not emptied. The dialog comes up once for each new invalid pattern.
					return true;
				}

				// In regex mode FileName tests Text and DisplayText, and DirectoryName tests the
				// directory of a rooted Name. The full path is tested only when FileName is set
				// too; names that are not rooted skip the path tests.
				bool anyF = false;
				bool needsText    = filterFlags.HasFlag(SearchFlags.FileName);
				bool needsFilePath  = filterFlags.HasFlag(SearchFlags.DirectoryName);
				if (needsText)
				{
					anyF |= predicate(item.Text) || predicate(item.DisplayText);
				}

				if (needsFilePath)
				{
					string path = item.Name;
					if (AssetPath.IsPathRooted(path))
					{
						anyF |= predicate(AssetPath.GetDirectoryName(path));
						if (needsText)
						{
							anyF |= predicate(path);
						}
					}
				}

				if (filterFlags.HasFlag(SearchFlags.UserComment) &&
					item.ItemData.HasUserComment == ItemFlag.Yes)
				{
					anyF |= predicate(item.ItemData.Description);
				}

				if (filterFlags.HasFlag(SearchFlags.Categories) &&
					item.ItemData.HasCategories == ItemFlag.Yes)
				{
					// Only favorites, AI favorites and material-library categories take part in
					// the match.
					anyF |= item.ItemData.Categories.Any(cat => IsStandartCategory(cat) && predicate(cat.GetName()));
				}

				return anyF;
			}

			// Collect the texts of all selected fields
			var fieldValues = new List<string>();
			if (filterFlags.HasFlag(SearchFlags.FileName))
			{
				fieldValues.Add(item.Text);
				fieldValues.Add(item.DisplayText);
			}

			if (filterFlags.HasFlag(SearchFlags.DirectoryName)
				&& !string.IsNullOrWhiteSpace(item.Name) && AssetPath.IsPathRooted(item.Name))
			{
				fieldValues.Add(AssetPath.GetDirectoryName(item.Name));
			}

			if (filterFlags.HasFlag(SearchFlags.UserComment) &&
				item.ItemData.HasUserComment == ItemFlag.Yes)
			{
				fieldValues.Add(item.ItemData.Description);
			}

			if (filterFlags.HasFlag(SearchFlags.Categories) &&
				item.ItemData.HasCategories == ItemFlag.Yes)
			{
				fieldValues.AddRange(
					item.ItemData.Categories
						.Where(cat => IsStandartCategory(cat))
						.Select(cat => cat.GetName()));
			}

			// Blank field values are removed so they can never match.
			fieldValues.RemoveAll(string.IsNullOrWhiteSpace);
			// Each term is an ordinal, case-insensitive substring test. Terms ["chair", "wood"]
			// against the field "OakChair.max" fail without OR and pass with OR.
			System.Func<string, bool> termMatches = term => fieldValues.Any(f => string.IsNullOrEmpty(f) == false && f.IndexOf(term, cmp) >= 0);

			// Without Or every term must be found in some field
			if (!filterFlags.HasFlag(SearchFlags.OR))
			{
				// Edge case: text made only of commas leaves no terms, so All passes every item
				// while Any in OR mode hides every item.
				return terms.All(termMatches);
			}

			return terms.Any(termMatches);
		}

		/// <summary>
		/// Custom mode: groups separated by '|'.
		/// Each group: all '+' keywords must occur, none of the ',' keywords after '-'.
		/// item must match AT LEAST ONE group (OR-of-groups).
		/// </summary>
		private bool MatchCustom(ListItemBase item, SearchFlags filterFlags)
		{
			// Groups are split on '|' and trimmed, and the query is evaluated again on each Any:
			// "chair+oak-pine|table" gives the two groups "chair+oak-pine" and "table".
			var groups = FilterQuery.Text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
										.Select(g => g.Trim());

			// Materials have no file path, comment or category — match by name only
			if (!(item is MaterialListItem))
			{
				// Pass: File Path
				if (filterFlags.HasFlag(SearchFlags.DirectoryName))
				{
					// With DirectoryName and FileName both set the whole Name is matched; with
					// DirectoryName alone only its directory part.
					string path = item.Name;
					if (!filterFlags.HasFlag(SearchFlags.FileName))
					{
						path = AssetPath.GetDirectoryName(path);
					}

					if (groups.Any(g => GroupMatches(path, g)))
					{
						return true;
					}
				}
				// Pass: Item Name only
				else if (filterFlags.HasFlag(SearchFlags.FileName))
				{
					if (groups.Any(g => GroupMatches(item.Text, g)))
					{
						return true;
					}
				}
			}
			else if (filterFlags.HasFlag(SearchFlags.FileName))
			{
				// For materials, both Text and DisplayText are tried, and DirectoryName is not
				// used.
				if (groups.Any(g => GroupMatches(item.Text, g)))
				{
					return true;
				}

				if (groups.Any(g => GroupMatches(item.DisplayText, g)))
				{
					return true;
				}
			}

			// Pass: User Comment
			if (filterFlags.HasFlag(SearchFlags.UserComment) &&
				item.ItemData.HasUserComment == ItemFlag.Yes &&
				groups.Any(g => GroupMatches(item.ItemData.Description, g)))
			{
				return true;
			}

			// Pass: Category names
			if (filterFlags.HasFlag(SearchFlags.Categories) &&
				item.ItemData.HasCategories == ItemFlag.Yes &&
				item.ItemData.Categories.Any(
					cat => IsStandartCategory(cat) &&
						   groups.Any(g => GroupMatches(cat.GetName(), g))))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true if text satisfies a single custom-mode group.
		/// Group syntax: include terms separated by '+', optionally followed by '-'
		/// and exclude terms separated by ','.
		/// All include terms must occur and no exclude term may occur.
		/// </summary>
		private static bool GroupMatches(string text, string group)
		{
			// Empty text never matches any group.
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}

			// Format: inc1+inc2-exc1,exc2
			string[] parts = group.Split(new[] { '-' }, 2);
			// Only the first '-' separates the parts, so "a-b-c" includes "a" and excludes the
			// single term "b-c". A group such as "-pine" has no include terms and matches any text
			// that lacks "pine".
			string includeGroup = parts[0];
			string excludeGroup = parts.Length > 1 ? parts[1] : null;

			IEnumerable<string> includes = includeGroup.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries)
													 .Select(t => t.Trim());
			IEnumerable<string> excludes = string.IsNullOrEmpty(excludeGroup) ? Enumerable.Empty<string>()
													  : excludeGroup.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
																	.Select(t => t.Trim());

			StringComparison cmp = StringComparison.OrdinalIgnoreCase;
			// Example: group "chair+oak-pine,red" against "OakChair_pine" finds both includes but
			// also the exclude "pine", so the result is false.
			bool inclusionMatch = includes.All(term => text.IndexOf(term, cmp) >= 0);
			bool exclusionMatch = excludes.Any(term => text.IndexOf(term, cmp) >= 0);   // ANY match fails

			return inclusionMatch && !exclusionMatch;
		}

		/// <summary>
		/// With onlyObjects the material library type is left out, leaving only the two favorites
		/// types.
		/// </summary>
		internal static bool IsStandartCategory(CategoriesData cat, bool onlyObjects = false)
		{
			if (onlyObjects)
			{
				return (cat.Type == DirectoryType.AiFavorites
					|| cat.Type == DirectoryType.Favorites);
			}

			return (cat.Type == DirectoryType.AiFavorites
					|| cat.Type == DirectoryType.MaterialLibrary
					|| cat.Type == DirectoryType.Favorites);
		}

		/// <summary>
		/// Named colors return their own name. Otherwise the nearest opaque KnownColor by Euclidean
		/// RGB distance wins; for (250, 0, 0) the distance to (255, 0, 0) is 5. The input alpha is
		/// ignored, and on a tie the first color in enum order is kept.
		/// </summary>
		internal static string GetClosestKnownColorName(Color color)
		{
			if (color.IsNamedColor)
			{
				return color.Name;
			}

			double closestDistance = double.MaxValue;
			string closestColor = string.Empty;

			foreach (KnownColor kc in Enum.GetValues(typeof(KnownColor)))
			{
				Color namedColor = Color.FromKnownColor(kc);

				if (namedColor.A < 255)
					continue;

				double distance = Math.Sqrt(
					Math.Pow(color.R - namedColor.R, 2) +
					Math.Pow(color.G - namedColor.G, 2) +
					Math.Pow(color.B - namedColor.B, 2)
				);

				if (distance < closestDistance)
				{
					closestDistance = distance;
					closestColor = namedColor.Name;
				}
			}

			return closestColor;
		}

		// Parse "L;A;B" storage format back to FileColorInfo
		private static FileColorInfo? ColorInfoFromString(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return null;
			}

			// Fewer than three parts, or any part that is not an int, gives null; parts after the
			// third are ignored.
			var parts = s.Split(';');

			if (parts.Length < 3)
			{
				return null;
			}

			if (int.TryParse(parts[0], out int l) &&
				int.TryParse(parts[1], out int a) &&
				int.TryParse(parts[2], out int b))
			{
				return new FileColorInfo { L = l, A = a, B = b };
			}

			return null;
		}

		private static FilterSettings.AssetFilter[] GetAssetFilters()
		{
			// Filters keep their enum order, except that Description, Version and Renderer are
			// moved to the end in that order.
			var allFilters = (FilterSettings.AssetFilter[])Enum.GetValues(typeof(FilterSettings.AssetFilter));

			// these filters are checked last
			var leftFilters = new[]
			{
				FilterSettings.AssetFilter.Description,
				FilterSettings.AssetFilter.Version,
				FilterSettings.AssetFilter.Renderer,
			};

			return allFilters.Except(leftFilters).Concat(leftFilters).ToArray();
		}

		/// <summary>Where the item's file lies: on an external (removable) drive, else on a local one.</summary>
		public static NavCategory DetermineContentType(Prinotix.Manager.AssetData.ItemData data)
		{
			var path = data?.Item?.Name;
			// Empty or relative paths are treated as local without touching any drive.
			if (string.IsNullOrEmpty(path) || !System.IO.Path.IsPathRooted(path)) return NavCategory.Local;
			try
			{
				var root = System.IO.Path.GetPathRoot(path);
				// Only a removable drive counts as external; an ArgumentException from DriveInfo
				// falls back to Local.
				return !string.IsNullOrEmpty(root) && new System.IO.DriveInfo(root).DriveType == System.IO.DriveType.Removable
					? NavCategory.ExternalDevices
					: NavCategory.Local;
			}
			catch (ArgumentException)
			{
				return NavCategory.Local;
			}
		}

		/// <summary>Where the item is kept: <see cref="NavCategory.Local"/> while the catalogue holds no category for it.</summary>
		public static NavCategory DetermineNavCategory(Prinotix.Manager.AssetData.ItemData data)
		{
			// An item with no categories is Local without any drive check; otherwise the drive
			// type of its path decides.
			return data?.Categories == null || data.Categories.Length == 0 ? NavCategory.Local : DetermineContentType(data);
		}
	};
}
