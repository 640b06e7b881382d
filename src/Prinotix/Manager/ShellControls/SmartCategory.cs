/*
 * A favorites node that holds a search request. It uses its own image key and
 * SmartCategory_TooltipFormat tooltip.
 */
using Prinotix.Configuration;
using static Prinotix.Manager.Assets.Properties;
using Prinotix.Manager.Localization;
using System;

namespace Prinotix.Manager.ShellControls
{
    [Serializable]
    public class SmartCategory : Favorites
    {
        /// <summary>
        /// Not serialized, so after deserialization Query is null until set again.
        /// </summary>
        [NonSerialized]
        SearchRequest _query;

        public SmartCategory() { }

        public SmartCategory(string text)
            : base(text)
        {
        }

        public override string DefaultImageKey => "SmartCategory";

        protected override void SetupNode()
        {
            base.SetupNode();
            // base.SetupNode runs first, and this then replaces its tooltip.
            ToolTipText = string.Format(Prinotix.Manager.Localization.Properties.Resources.SmartCategory_TooltipFormat, systemPath);
        }

        public SearchRequest Query
        {
            get { return _query; }
            set { _query = value; }
        }

        public override object Clone()
        {
            var clone = (SmartCategory)base.Clone();
            // The clone gets the result of Query.Clone(), or null when Query is null.
            clone.Query = Query?.Clone();
            return clone;
        }
    }
}
