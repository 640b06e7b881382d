using System.Collections.Generic;
using System.Linq;

namespace Prinotix.AssetAI
{
    public sealed partial class Database
    {
        /// <summary>
        /// Marks each analysed item that its analysis tagged: it matched catalogue categories or
        /// got AI classes.
        /// </summary>
        public void EvaluateHasTagsForItems(IEnumerable<AnalizeFiles.AnalyzeData> items)
        {
            foreach (AnalizeFiles.AnalyzeData item in items)
                item.HasTags = item.Result.Count > 0 || item.AiObjectData.Any() || item.AiStylesData.Any() || item.AiMaterialData.Any();
        }
    }
}
