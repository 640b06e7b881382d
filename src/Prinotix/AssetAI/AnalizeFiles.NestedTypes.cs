/*
 * Holds the nested types that AnalizeFiles uses around image classification. AnalyzeData is the
 * per-file record: a path and preview, the mode and asset type, lists of AiResult and AiData
 * scores, colour data and an embedding. AiComparison's static constructor fills every rule table
 * once, before any other member of that class runs: keyword sets, category groupings, doubt lists
 * and pairs, amplifiers and material blacklists. The order of those assignments matters, because
 * _transport and _commercialCategories are built first and then placed, as the same list
 * instances, inside later tables. InteractiveHold reports, once, on its owning AnalizeFiles
 * instance that an interactive period has ended.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VelroRen.Core;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Prinotix.Configuration;
using static Prinotix.Shared.AssetAI;


namespace Prinotix.AssetAI
{
    public partial class AnalizeFiles
    {
        public partial class AnalyzeData
        {
            /// <summary>
            /// The ToString below passes this through System.IO.Path.GetFileName, so a null path
            /// gives just the "AnalyzeData: " prefix.
            /// </summary>
            public string? Path { get; set; }
            public string? Preview { get; set; }
            public AnalyzeMode Mode { get; set; }
            /// <summary>
            /// New records count as models unless the creator sets another category.
            /// </summary>
            public DbCategory AssetType { get; set; } = DbCategory.Models;
            /// <summary>
            /// All four category lists start empty rather than null, so callers can add to them at
            /// once; ClearCategories empties them in place.
            /// </summary>
            public List<AiResult> Result { get; set; } = new List<AiResult>();
            public List<AiData> AiObjectData { get; set; } = new List<AiData>();
            public List<AiData> AiStylesData { get; set; } = new List<AiData>();
            public List<AiData> AiMaterialData { get; set; } = new List<AiData>();
            /// <summary>
            /// Starts as an empty array, not null, so code that loops over it needs no null check;
            /// ColorData and Embedding below have no default and stay null until assigned.
            /// </summary>
            public LabColor[] MaybeBackground { get; set; } = Array.Empty<LabColor>();
            public ColorInfo[]? ColorData { get; set; }
            public float[]? Embedding { get; set; }
            public string? URL { get; set; }

            public override string ToString()
            {
                // The type name is fully qualified because, inside this class, the Path property
                // hides the System.IO.Path type.
                return "AnalyzeData: " + System.IO.Path.GetFileName(Path);
            }

            /// <summary>
            /// Empties the result and score lists while keeping the same list objects, so any other
            /// reference to them also sees them empty. Path, mode, colours, embedding and URL are
            /// left unchanged, which lets a file be classified again without losing its other data.
            /// </summary>
            public void ClearCategories()
            {
                Result.Clear();
                AiObjectData.Clear();
                AiStylesData.Clear();
                AiMaterialData.Clear();
            }
        }

        public class AiResult
        {
            public string Category;
            public string Keyword;
            /// <summary>
            /// Score is fixed once constructed, while Category, Keyword and Level stay writable
            /// after construction.
            /// </summary>
            public readonly int Score;
            public int Level;

            public AiResult(string category, string keyword, int score, int level)
            {
                Category = category;
                Keyword = keyword;
                Score = score;
                Level = level;
            }
        }

        public class AiData
        {
            public string ParserCategory;
            public string AiCategory;
            /// <summary>
            /// Holds the prob argument unchanged as a float, next to the name from the parser side
            /// and the name from the AI side.
            /// </summary>
            public float Score;

            /// <summary>
            ///     the higher, the better
            /// </summary>
            public AiData(string parserCategory, string aiCategory, float prob)
            {
                ParserCategory = parserCategory;
                AiCategory = aiCategory;
                Score = prob;
            }
        }

        public static partial class AiComparison
        {
            /// <summary>
            /// Runs once per application domain, before the first use of any AiComparison member,
            /// so each table below already exists when other members read it.
            /// </summary>
            static AiComparison()
            {
                UseIncreaseLogic = false;
                // UnscaleScore divides by this value, so it must be set here before any score is
                // unscaled.
                SCORE_MULTIPLIER = MULTIPLIER;

                _lock = new object();

                // Build keyword filters (HashSet for faster lookups)
                FurnitureKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "chair", "sofa", "table", "bed", "wardrobe", "dresser", "shelf", "desk", "storage", "bench",
                    "stool", "nightstand", "fireplace", "furniture", "booth", "counter", "seating", "armchair"
                };

                // Uses the same case-insensitive comparer as the furniture set, so "Lamp" and
                // "LAMP" both match "lamp".
                LightKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "lamp", "light", "spotlight"
                };

                // Both lookups start empty and compare keys without regard to case. The sorted one
                // also enumerates its keys in case-insensitive ordinal order.
                _existingCategories = new ConcurrentDictionary<string, CategoryLoader.CategoryEntry>(StringComparer.OrdinalIgnoreCase);
                _levelToParents = new SortedDictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                // Maps a category name to a list of other category names, matched without regard
                // to case; for example a lookup of "lighting" returns the list holding "Technical
                // lighting".
                _otherCategories = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Commercial Furniture"] = new List<string> { "Commercial Other", "Service Carts" },
                    ["Buildings"] = new List<string> { "Building Accessories" },
                    ["Seating Furniture"] = new List<string> { "Other seating furniture" },
                    ["Lighting"] = new List<string> { "Technical lighting" }
                };
                // Each key maps to a pair of strings; "Texture" is the only entry.
                _newCategories = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["Texture"] = ("Miscellaneous", "Miscellaneous/Texture")
                    };
                // Must be assigned before _doubtPairs is built, since that table uses this one
                // list instance in several pairs; any change to it shows up in each of them.
                _transport = ExpandLevel1(new List<string> { "Vehicles" });
                // This list object also becomes the last group of _doubtList, so the two tables
                // share it.
                _commercialCategories = new List<string>
                {
                    "Office Desks", "Conference Tables", "Reception Desks", "Office Furniture Sets", "Display Cabinets", "Beauty salon fixtures", "Salon Chairs",
                    "Restaurant furniture"
                };
                // Each inner list groups category names; some groups hold a single name.
                _doubtList = new List<List<string>>
                {
                    new List<string>{ "Doors", "Windows" },
                    new List<string>{ "Living Beings", "Vehicles", "Mannequins" },
                    new List<string>{ "Vehicles" },
                    new List<string>{ "Lighting" },
                    new List<string>{ "Buildings" },
                    new List<string>{ "Carpets", "Coffee Tables", "Dining Tables" },
                    new List<string>{ "Office Furniture Sets", "Dining Chairs" },
                    new List<string>{ "Office Chairs", "Dining Chairs" },
                    new List<string>{ "Kitchen accessories", "Kitchen appliances", "Kitchen Sinks", "Table lamps" },
                    new List<string>{ "Kitchen Faucets", "Table lamps" },
                    new List<string>{ "Plants and Flowers", "Frames" },
                    new List<string> { "Sofas", "Armchairs", "Indoor Benches", "Outdoor Benches", "Stools", "Other seating furniture" },
                    _commercialCategories
                };
                // Category's second argument defaults to true, so only the entries given false
                // (doors, windows, toilets and bidets, paintings, frames and murals) have
                // UseBestScore turned off.
                _singleClassList = new List<Category>
                {
                    new Category("Lighting"),
                    new Category("Doors", false),
                    new Category("Windows", false),
                    new Category("Musical instruments"),
                    new Category("Beds"),
                    new Category("Curtains"),
                    new Category("Mirrors"),
                    new Category("Weapon"),
                    new Category("Playground equipment"),
                    new Category("Toilets & Bidets", false),
                    new Category("Sports Gear"),
                    new Category("Toys"),
                    new Category("Desk Games"),
                    new Category("Toys & Games"),
                    new Category("Paintings", false),
                    new Category("Frames", false),
                    new Category("Murals", false)
                };
                // Each value is a tuple of amplified categories, higher categories, an optional
                // multiplier and an optional expand flag, and null marks a part that is not given.
                // Only "Mannequins" gives higher categories. Only it and "Mammals" give the flag,
                // both false. Explicit multipliers are 1.25 for "Humans", 0.5 for "Mammals" and 1
                // for "Urban elements", "Toys" and "Mannequins". The integer 1 converts implicitly
                // to float?.
                _amplifierList = CreateAmplifiers(new Dictionary<string, (string[], string[], float?, bool?)>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Humans"] = (new[] { "Mannequins", "Garments" }, null, 1.25f, null),
                    ["Books"] = (new[] { "Shelving Units" }, null, null, null),
                    ["Food"] = (new[] { "Kitchen accessories", "Footwear" }, null, null, null),
                    ["Urban elements"] = (new[] { "Bathroom Faucets" }, null, 1, null),
                    ["Bathroom furniture"] = (new[] { "Bathroom accessories" }, null, null, null),
                    ["Bathroom Faucets"] = (new[] { "Bathroom accessories" }, null, null, null),
                    ["Washbasins"] = (new[] { "Bathroom accessories" }, null, null, null),
                    ["Showers"] = (new[] { "Bathroom accessories" }, null, null, null),
                    ["Bathtubs"] = (new[] { "Bathroom accessories" }, null, null, null),
                    ["Toilets & Bidets"] = (new[] { "Bathroom accessories" }, null, null, null),
                    ["Catering Equipment"] = (new[] { "Kitchen appliances" }, null, null, null),
                    ["Toys"] = (new[] { "Vehicles" }, null, 1, null),
                    ["Mannequins"] = (new[] { "Living Beings" }, new[] { "Humans" }, 1.0f, false),
                    ["Mammals"] = (new[] { "Fantasy creatures" }, null, 0.5f, false)
                });

                // Each pair holds two lists of category names. _transport appears as a first
                // element in several pairs and as the second element of the animals pair, always
                // as the same shared instance.
                _doubtPairs = new List<(List<string>, List<string>)>
                {
                    (new List<string>{ "Humans" }, new List<string>{ "Footwear", "Garments", "Fashion Accessories", "Garments and Footwear", "Electronics", "Mobile phones", "Seating Furniture", "Checkout Counters", "Landscape Elements", "Urban elements", "Paving", "Office Chairs", "Stones", "Tools", "Clothing Racks", "Toilets & Bidets" }),
                    (new List<string>{ "Garments" }, new List<string>{ "Carpets" }),
                    (new List<string>{ "Food", "Beverages" }, new List<string>{ "Footwear", "Stones", "Decorative Plaster Elements", "Urban elements", "Paving" }),
                    (new List<string>{ "Urban elements" }, new List<string>{ "Bathroom accessories", "Sanitaryware" }),
                    (new List<string>{ "Exercise Equipment", "Medical Equipment" }, new List<string>{ "Office Chairs" }),
                    (new List<string>{ "Furniture for Children" }, new List<string>{ "Office Chairs", "Office Desks", "Conference Tables", "Reception Desks", "Office Furniture Sets" }),
                    (new List<string>{ "Sanitaryware", "Bathroom accessories" }, new List<string>{ "Buildings" }),
                    (new List<string>{ "Bathroom accessories" }, new List<string>{ "Bathroom Faucets", "Bathtubs", "Showers", "Toilets & Bidets", "Washbasins" }),
                    (new List<string>{ "Kitchen furniture" }, new List<string>{ "Kitchen appliances", "Home Appliances" }),
                    (new List<string>{ "Showers" }, new List<string>{ "Bathroom furniture" }),
                    (new List<string>{ "Buses", "Boats", "Airplanes", "Cars", "Trains", "Trams", "Minivans", "Motorcycles and Bikes", "Helicopters and drones" }, new List<string>{ "Trucks", "Tractors", "Cranes", "Military vehicles", "Other vehicles", "Wheels" }),
                    (new List<string>{ "Lighting" }, new List<string>{ "Beauty salon fixtures" }),
                    (new List<string>{ "Sculptures", "Plants and Flowers", "Moldings and Trim", "Architectural Moldings", "Decorative Plaster Elements" }, new List<string>{ "Decorative objects", "Toys", "Musical instruments", "Garments and Footwear", "Building Accessories" }),
                    (new List<string>{ "Plants and Flowers" }, new List<string>{ "Moldings and Trim", "Architectural Moldings", "Decorative Plaster Elements" }),
                    (new List<string>{ "Food", "Beverages", "Books", "Magazines", "Plants and Flowers" }, new List<string>{ "Pillows", "Paintings", "Frames", "Murals", "Frescoes", "Humans" }),
                    (new List<string>{ "Kitchen Sinks", "Kitchen Faucets" }, new List<string>{ "Washbasins", "Bathtubs", "Showers", "Bathroom Faucets" }),
                    (_transport, new List<string>{ "Footwear", "3D panels", "Personal accessories objects", "Tableware", "Kitchen accessories", "Bathroom accessories", "Mobile phones", "Toys", "Desk Games", "Toys & Games", "Birds", "Insects", "Reptiles" }),
                    (new List<string>{ "Residential building", "Building Accessories", "Cityscape" }, new List<string>{ "Tableware", "Footwear", "Personal accessories objects", "Mobile phones", "Toys", "Desk Games", "Toys & Games", "Food", "Beverages" }),
                    (new List<string>{ "Restaurant furniture", "Restaurant fixtures", "Store fixtures", "Beauty salon fixtures" }, new List<string>{ "Beds", "Wardrobes", "Bathroom furniture", "Entryway furniture" }),
                    (new List<string>{ "Mammals", "Birds", "Sea Animals", "Insects", "Fantasy creatures" }, new List<string>{ "Kitchen appliances", "Household appliances", "Electronics", "Computers", "Audio equipment", "Lighting", "Armchairs", "Tables and Chairs", "Garments" }),
                    (new List<string>{ "Mammals", "Birds", "Sea Animals", "Reptiles", "Insects", "Fantasy creatures" }, _transport),
                    (new List<string>{ "Trees", "Bushes", "Grass", "Outdoor plants", "Flowers" }, new List<string>{ "TVs", "Computers", "Mobile phones", "Kitchen appliances", "Audio equipment", "Household appliances", "Lighting" }),
                    (new List<string>{ "Trees", "Bushes", "Grass", "Outdoor plants", "Flowers" }, new List<string>{ "TVs", "Computers", "Mobile phones", "Kitchen appliances", "Audio equipment", "Household appliances", "Lighting" }),
                    (new List<string>{ "Bathtubs", "Showers", "Toilets & Bidets", "Wash basins", "Sinks" }, new List<string>{ "Food", "Beverages", "Footwear", "Garments" }),
                    (new List<string>{ "Landscape elements", "Paving", "Fences" }, new List<string>{ "Kitchen appliances", "Household appliances", "TVs", "Audio equipment" }),
                    (new List<string>{ "Sports equipment", "Fitness equipment", "Billiards", "Playground equipment" }, new List<string>{ "Office furniture", "Display cabinets", "Sideboards" }),
                    (new List<string>{ "Weapons" }, new List<string>{ "Curtains", "Pillows", "Vases", "Decorative sets", "Sculptures", "Paintings", "Frescoes", "Stained glass" }),
                    (new List<string>{ "Sofas", "Beds", "Wardrobes", "Sideboards" }, new List<string>{ "Mobile phones", "Personal accessories objects", "Tableware" }),
                    (_transport, new List<string>{ "Lighting", "Decorative Plaster Elements" }),
                    (_transport, new List<string>{ "Kitchen furniture", "Kitchen appliances", "Kitchen accessories" }),
                    (new List<string>{ "Trees", "Bushes", "Landscape elements", "Paving", "Street lighting" }, new List<string>{ "Bathroom furniture", "Bathroom accessories", "Bathtubs", "Showers", "Toilets & Bidets", "Wash basins" }),
                    (_transport, new List<string>{ "Bathroom furniture", "Bathroom accessories", "Bathtubs", "Showers", "Toilets & Bidets", "Wash basins" }),
                    (new List<string>{ "Kitchen appliances", "Computers", "TVs" }, new List<string>{ "Curtains", "Carpets", "Pillows" }),
                    (_transport, new List<string>{ "Curtains", "Carpets", "Pillows" }),
                    (new List<string>{ "Airplanes" }, new List<string>{ "Helicopters and drones" }),
                    (new List<string>{ "Pictures with people", "Floor lamps", "Garments" }, new List<string>{ "Human Figure" }),
                    (new List<string>{ "Urban environment" }, new List<string>{ "Mammals" }),
                    (new List<string>{ "Architectural element", "Decorative plaster", "Musical Instruments" }, new List<string>{ "Birds" }),
                    (new List<string>{ "Architectural element", "Fences" }, new List<string>{ "Towel rails", "Fireplaces" }),
                    (new List<string>{ "Office Chairs" }, new List<string>{ "Salon Chairs", "Armchairs" }),
                    (new List<string>{ "Mannequins" }, new List<string>{ "Clothing Racks", "Toilets & Bidets" })
                };

                // Maps a furniture or object group to the material names listed against it. Unlike
                // the tables above, this dictionary uses the default comparer, so its keys match
                // with case. "Props and Accessories" has an entry whose list is empty.
                MaterialBlacklist = new Dictionary<string, List<string>>
                    {
                        {
                            "Seating Furniture", new List<string>
                            {
                                "Glass", "Stones", "Brick", "Ceramic", "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Table Furniture", new List<string>
                            {
                                "Brick", "Textile", "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Storage Furniture", new List<string>
                            {
                                "Stones", "Brick", "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Beds", new List<string>
                            {
                                "Glass", "Stones", "Brick", "Ceramic", "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Commercial Furniture", new List<string>
                            {
                                "Stones", "Brick", "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Lighting", new List<string>
                            {
                                "Stones", "Brick", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Sanitaryware", new List<string>
                            {
                                "Wood", "Brick", "Leather", "Textile", "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Appliances", new List<string>
                            {
                                "Stones", "Brick", "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Equipment", new List<string>
                            {
                                "Glass", "Brick", "Ceramic", "Paper", "Vegetation"
                            }
                        },
                        {
                            "Garments and Footwear", new List<string>
                            {
                                "Metal", "Wood", "Glass", "Stones", "Brick", "Plastic", "Ceramic", "Paper", "Vegetation"
                            }
                        },
                        {
                            "Textiles", new List<string>
                            {
                                "Metal", "Wood", "Glass", "Stones", "Brick", "Plastic", "Ceramic", "Paper", "Vegetation",
                                "Rubber"
                            }
                        },
                        {
                            "Props and Accessories", new List<string>
                            {
                            }
                        },
                        {
                            "Plants and Flowers", new List<string>
                            {
                                "Glass", "Stones", "Brick", "Leather", "Textile", "Paper", "Rubber"
                            }
                        },
                        {
                            "Living Beings", new List<string>
                            {
                                "Metal", "Wood", "Glass", "Stones", "Brick", "Plastic", "Leather", "Textile", "Ceramic",
                                "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Architectural Elements", new List<string>
                            {
                                "Leather", "Textile", "Paper", "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Buildings", new List<string>
                            {
                                "Leather", "Textile", "Ceramic", "Paper",
                                "Vegetation", "Rubber"
                            }
                        },
                        {
                            "Vehicles", new List<string>
                            {
                                "Wood", "Stones", "Brick", "Ceramic", "Paper", "Vegetation"
                            }
                        },
                        {
                            "Outdoor Structures", new List<string>
                            {
                                "Leather", "Textile", "Paper", "Rubber"
                            }
                        }
                    };
            }

            #region New Sort Rules

            /// <summary>
            /// Divides by SCORE_MULTIPLIER from the static constructor, which undoes a
            /// multiplication by that factor.
            /// </summary>
            internal static float UnscaleScore(float score) => score / SCORE_MULTIPLIER;

            /// <summary>
            /// Compares each name in the Level2 list of _commercialCategoryData without regard to
            /// case.
            /// </summary>
            internal static bool IsCommercialCategory(string categoryName) => _commercialCategoryData.Level2.Contains(categoryName, StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Level1 starts null while both lists start empty, so a new instance can be filled
            /// without null checks on the lists.
            /// </summary>
            private class SpecialCategory
            {
                public string Level1 = null;
                public List<string> Level2 = new List<string>();
                public List<string> OtherList = new List<string>();
            }

            /// <summary>
            /// Immutable value type pairing a class name with a UseBestScore flag.
            /// </summary>
            private readonly struct Category : IEquatable<Category>
            {
                public readonly string Class;
                public readonly bool UseBestScore;

                public Category(string @class, bool useBestScore = true)
                {
                    Class = @class;
                    UseBestScore = useBestScore;
                }

                /// <summary>
                /// Compares the name with ==, which is ordinal and case-sensitive, and also
                /// compares the flag. The CategoryData overload below ignores case and the flag, so
                /// a Category may match a CategoryData without equalling another Category of the
                /// same name.
                /// </summary>
                public bool Equals(Category other)
                {
                    return Class == other.Class && UseBestScore == other.UseBestScore;
                }

                public bool Equals(Database.CategoryData data)
                {
                    return string.Equals(Class, data.AiCategoryName, StringComparison.OrdinalIgnoreCase);
                }

                public override bool Equals(object obj)
                {
                    return obj is Category other && Equals(other);
                }

                public override int GetHashCode()
                {
                    unchecked
                    {
                        // Mixes the name hash, multiplied by 397 and wrapped on overflow inside
                        // unchecked, with the flag hash. It agrees with the case-sensitive Equals
                        // above, and throws if Class is null.
                        return (Class.GetHashCode() * 397) ^ UseBestScore.GetHashCode();
                    }
                }
            }

            private class Amplifier
            {
                public readonly string Class;

                /// <summary>
                /// Recomputed on every read rather than stored. It takes the first element of the
                /// entry for Class, and First throws when that entry is empty.
                /// </summary>
                public string Level1Class => AiComparison.GetLevelsToParents()[Class].First();

                public readonly List<string> AmplifiedCategories;

                public string[] HigherCategories { get; }
                public float Multiplier { get; set; }
                public bool ExpandLevels { get; }

                /// <summary>
                /// A null higherCategories becomes an empty array, so HigherCategories is never
                /// null. The amplified categories are copied into a new list at once. When the last
                /// two arguments are left out, the multiplier is 0.75 and level expansion is on.
                /// </summary>
                public Amplifier(string @class, IEnumerable<string> amplifiedCategories, string[] higherCategories, float multiplier = .75f, bool expand = true)
                {
                    Class = @class;
                    AmplifiedCategories = amplifiedCategories.ToList();
                    HigherCategories = higherCategories ?? Array.Empty<string>();
                    Multiplier = multiplier;
                    ExpandLevels = expand;
                }

                /// <summary>
                /// The older form: the class, its multiplier, the category it raises and further
                /// categories; the flags and the last value do not take part in the newer logic.
                /// </summary>
                public Amplifier(string @class, float multiplier, string amplifiedCategory, List<Category> categories, bool singleClass, bool expand, float threshold)
                    : this(@class, new[] { amplifiedCategory }.Concat(categories.Select(c => c.Class)), null, multiplier, expand)
                {
                }
            }

            #endregion
        }

        /// <summary>
        /// Dispose records, on the owner, a deadline for an interactive period and lowers its count
        /// of active holds. The constructor only stores the owner and linger time and does not
        /// raise that count.
        /// </summary>
        private sealed class InteractiveHold : IDisposable
        {
            private readonly AnalizeFiles _owner;
            private readonly TimeSpan _linger;
            /// <summary>
            /// 0 until the first Dispose, then 1; it is changed only through Interlocked so that
            /// concurrent Dispose calls agree.
            /// </summary>
            private int _disposed;

            public InteractiveHold(AnalizeFiles owner, TimeSpan linger)
            {
                _owner = owner;
                _linger = linger;
            }

            public void Dispose()
            {
                // Only the first call sees 0 and goes on, so the owner's counter drops once per
                // hold even if Dispose is called twice or from two threads.
                if (Interlocked.Exchange(ref _disposed, 1) != 0)
                {
                    return;
                }

                // The deadline is now plus the linger time, in UTC ticks of 100 ns; for a 2-second
                // linger that is 20,000,000 ticks after the current time. It is stored before the
                // decrement, and both Interlocked calls are full fences, so once the counter shows
                // one fewer hold the new deadline is already visible.
                Interlocked.Exchange(ref _owner._interactiveUntilTicks, (DateTime.UtcNow + _linger).Ticks);
                Interlocked.Decrement(ref _owner._interactiveActive);
            }
        }

        private sealed class DatabaseClassificationRequest
        {
            /// <summary>
            /// Declared non-null with null!, so whoever creates the request must assign the file
            /// list before it is read.
            /// </summary>
            public List<string> Files = null!;
            public DbCategory AssetType;
            public AnalyzeMode Mode;
            public bool ForceReclassify;
            public int MaxVersion;
        }

        /// <summary>
        /// The settings are mutable static properties, whose initializers run in the order written.
        /// </summary>
        private static class Defaults
        {
            public static string Name { get; set; } = "ViT-L_14";
            public static int Version { get; set; } = 1;
            /// <summary>
            /// Built once from Name's initial value when the class is first used, so a later change
            /// to Name does not update this path. The verbatim string keeps the backslash as a
            /// literal separator.
            /// </summary>
            public static string ClipModel { get; set; } = $@"{Name}\clip_visual_l14@226.onnx";
        }
    }
}
