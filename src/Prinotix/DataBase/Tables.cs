/*
 * Lists the tables by name, each tagged with the version numbers in which it appears. Category,
 * node and node_type appear in 1 to 6, db_version and common_options in 2 to 6, and the other
 * eight tables in 4 to 6.
 */
namespace Prinotix.DataBase
{
    /// <summary>
    /// Values run from 0 to 12 in declaration order.
    /// </summary>
    public enum Tables
    {
        // ReSharper disable InconsistentNaming
        [Table(1,   2,  3,  4,  5,  6)]
        category        = 0,
        [Table(1,   2,  3,  4,  5,  6)]
        node            = 1,
        [Table(         2,  3,  4,  5,  6)]
        db_version      = 2,
        [Table(1,   2,  3,  4,  5,  6)]
        node_type       = 3,
        [Table(         2,  3,  4,  5,  6)]
        common_options  = 4,
        [Table(                     4,  5,  6)]
        asset_type      = 5,
        [Table(                     4,  5,  6)]
        path            = 6,
        [Table(                     4,  5,  6)]
        items           = 7,
        [Table(                     4,  5,  6)]
        cat             = 8,
        [Table(                     4,  5,  6)]
        path_to_cat     = 9,
        [Table(                     4,  5,  6)]
        gallery_link    = 10,
        [Table(                     4,  5,  6)]
        material_favor  = 11,
        [Table(                     4,  5,  6)]
        image           = 12,
        // ReSharper restore InconsistentNaming
    }
}
