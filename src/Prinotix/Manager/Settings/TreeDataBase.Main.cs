using System;
using System.Collections.Generic;
using System.Data;
using VelroRen.Core.Services;
using VelroRen.Core.Types;

namespace Prinotix.Manager.Settings
{
    /// <summary>The catalogue's members that the main window calls.</summary>
    public sealed partial class TreeDataBase
    {
        /// <summary>The AI categories of the catalogue's trees, as the category trees are filled from them.</summary>
        public sealed class AiRelations
        {
            public Dictionary<DbCategory, DataTable> RelationsData { get; } = new Dictionary<DbCategory, DataTable>();
        }

        /// <summary>The catalogue's service; null once the catalogue is closed.</summary>
        public DbService Database => DbService;

        /// <summary>Changes other clients made to the catalogue, as its listener reports them.</summary>
        public event EventHandler<DataBaseListener.DataBaseChangeEventArgs> DataBaseChanged
        {
            add
            {
                if (DbListener != null) DbListener.DataBaseChanged += value;
            }
            remove
            {
                if (DbListener != null) DbListener.DataBaseChanged -= value;
            }
        }

        /// <summary>The material data row of the material row (0 when the row has none).</summary>
        public long? GetMaterialDataItemID(long matDbIndex) => GetMaterialDataItemID(matDbIndex, 0);

        /// <summary>
        /// The categories (AI categories among them) of the model, material, texture and IES trees, read
        /// now; null when the catalogue is closed.
        /// </summary>
        public AiRelations GetAiRelations()
        {
            if (DbService == null)
                return null;
            var relations = new AiRelations();
            foreach (var category in new[] { DbCategory.Models, DbCategory.Materials, DbCategory.Textures, DbCategory.IES })
            {
                var table = DbService.GetAllCategories(category);
                if (table != null)
                    relations.RelationsData[category] = table;
            }
            return relations;
        }
    }
}
