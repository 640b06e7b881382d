/*
 * Describes one search: its text, flag set and optional AI parameters. It serializes to compact
 * JSON through DataContractJsonSerializer using short member names. Create and ForSmartCategoryRun
 * strip the transient flags via NormalizeFlags. FromJson returns null for blank or unparsable
 * input instead of throwing. IsSmartCategory is never serialized and is set only on the clone that
 * ForSmartCategoryRun returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace Prinotix.Configuration
{
    [DataContract]
    public sealed class SearchRequest
    {
        /// <summary>
        /// Written into every new instance as "v"; FromJson does not check it.
        /// </summary>
        public const int CurrentVersion = 1;

        /// <summary>
        /// NormalizeFlags removes these flags from any set passed through it.
        /// </summary>
        public const SearchFlags TransientFlags =
            SearchFlags.ByColor |
            SearchFlags.ByAiCategories |
            SearchFlags.ByColorLabel |
            SearchFlags.ByEmbedding |
            SearchFlags.ByFilePaths;

        [DataMember(Name = "v", Order = 0)]
        public int Version { get; set; } = CurrentVersion;

        [DataMember(Name = "text", Order = 1)]
        public string Text { get; set; }

        [DataMember(Name = "flags", Order = 2)]
        public SearchFlags Flags { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, a null value is left out of the JSON, and the same holds
        /// for the following AI members.
        /// </summary>
        [DataMember(Name = "aiLang", Order = 3, EmitDefaultValue = false)]
        public string AiLanguage { get; set; }

        [DataMember(Name = "aiMinSimilarity", Order = 4, EmitDefaultValue = false)]
        public float? AiMinSimilarity { get; set; }

        [DataMember(Name = "aiSrcLang", Order = 5, EmitDefaultValue = false)]
        public string AiSourceLanguage { get; set; }

        [DataMember(Name = "aiTranslated", Order = 6, EmitDefaultValue = false)]
        public string AiTranslatedText { get; set; }

        /// <summary>
        /// Uses AiSourceLanguage when it is not blank, otherwise AiLanguage, which may be null.
        /// </summary>
        [IgnoreDataMember]
        public string EffectiveAiLanguage
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(AiSourceLanguage))
                {
                    return AiSourceLanguage;
                }

                return AiLanguage;
            }
        }

        [IgnoreDataMember]
        public bool IsSmartCategory { get; set; }

        [IgnoreDataMember]
        public bool IsAiSearch => this.Flags.HasFlag(SearchFlags.AiSearch);

        public static SearchRequest Create(string text, SearchFlags flags, string aiLanguage, float? aiMinSimilarity)
        {
            var request = new SearchRequest
            {
                Text = text,
                Flags = NormalizeFlags(flags),
                AiLanguage = aiLanguage,
                AiMinSimilarity = aiMinSimilarity
            };
            return request;
        }

        /// <summary>
        /// For example, AiSearch | ByColor becomes AiSearch.
        /// </summary>
        public static SearchFlags NormalizeFlags(SearchFlags flags)
        {
            return flags & ~TransientFlags;
        }

        /// <summary>
        /// AI text search applies only on the Models tab and only when the text is not blank.
        /// </summary>
        public bool UsesAiTextSearch(AssetCategory tab)
        {
            return this.IsAiSearch && tab == AssetCategory.Models && !string.IsNullOrWhiteSpace(this.Text);
        }

        /// <summary>
        /// A smart category takes precedence, then interactive mode, then the button state. In
        /// interactive mode, "ab " trims to length 2 and gives false, while "abc" gives true.
        /// </summary>
        public bool ShouldStartTextSearch(bool interactiveSearch, bool searchButtonChecked)
        {
            if (this.IsSmartCategory)
            {
                return !string.IsNullOrWhiteSpace(this.Text);
            }

            if (interactiveSearch)
            {
                return !string.IsNullOrWhiteSpace(this.Text) && this.Text.Trim().Length >= 3;
            }

            return searchButtonChecked;
        }

        /// <summary>
        /// Returns true only when neither Categories nor EverywhereDatabase is set.
        /// </summary>
        public bool RequiresSelectedDirectory
        {
            get
            {
                return
                    !this.Flags.HasFlag(SearchFlags.Categories) &&
                    !this.Flags.HasFlag(SearchFlags.EverywhereDatabase);
            }
        }

        /// <summary>
        /// Makes a shallow copy; every member is a string, a value type or a nullable float, so
        /// later assignments on the copy leave the original unchanged.
        /// </summary>
        public SearchRequest Clone()
        {
            return (SearchRequest)this.MemberwiseClone();
        }

        /// <summary>
        /// Works on a clone so the stored request keeps its flags. AI searches are widened to
        /// EverywhereDatabase, which also makes RequiresSelectedDirectory false.
        /// </summary>
        public SearchRequest ForSmartCategoryRun()
        {
            var execution = this.Clone();
            execution.IsSmartCategory = true;
            execution.Flags = NormalizeFlags(execution.Flags);
            if (execution.IsAiSearch)
            {
                execution.Flags |= SearchFlags.EverywhereDatabase;
            }

            return execution;
        }

        public string ToJson()
        {
            var serializer = new DataContractJsonSerializer(typeof(SearchRequest));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Catches only these three exception types; any other exception propagates to the caller.
        /// </summary>
        public static SearchRequest FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                var serializer = new DataContractJsonSerializer(typeof(SearchRequest));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    // The as cast yields null if the result is not a SearchRequest.
                    return serializer.ReadObject(stream) as SearchRequest;
                }
            }
            catch (SerializationException)
            {
                return null;
            }
            catch (XmlException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
        }
    }
}
