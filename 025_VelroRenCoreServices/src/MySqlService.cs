using VelroRen.Core.Contracts;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.MySql;
using VelroRen.Core.Types;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;
using Prinotix.TimeUtils;
using MySqlConnector;

namespace VelroRen.Core.Services
{
    public sealed class MySqlService : DbService
    {
        public MySqlService(SQLAbsConnector dbConnector) : base(dbConnector)
        {
            // The cast is taken before the type check; mySqlConnector is only used after the check
            // below has thrown for any other connector type.
            var mySqlConnector = dbConnector as Connectors.MySqlConnector;
            if (!(dbConnector is Connectors.MySqlConnector))
            {
                throw new ArgumentException("dbConnector have to be of type MySqlConnector");
            }

            // The maintenance check runs before any schema work, so a restore or upgrade in
            // progress makes construction throw and no tables are touched. The 20 passed here is
            // handed to IsTableLocked unchanged.
            if (mySqlConnector.IsTableLocked(20))
            {
                throw new InvalidOperationException(
                    "The database is in maintenance mode (backup restore or upgrade in progress). " +
                    "Please wait a few minutes and start again.");
            }

            var missingTables = GetMissingTableNames();

            // GetMissingTableNames returns a Tables flag set; zero means every known table is
            // present and nothing is created.
            if (missingTables != 0)
            {
                // An old database returns before any table is created and before the version
                // update, so the constructor leaves it unchanged.
                if (IsOldDataBase()) return;

                // When the updater does not allow a full rebuild, only the missing tables are
                // created, and only for a database that already has a version above zero. When it
                // does allow one, the whole database is built instead.
                if (!Updater.AllowCreateOnMissingTables(missingTables, DbVersion))
                {
                    if (DbVersion > 0) CreateTables(missingTables);
                }
                else CreateDataBase();

            }

            // Runs on every start while DbVersion is below 350, even right after tables were
            // created just above; the update step has to cope with freshly created tables.
            if (DbVersion < 350) UpdateDataBase(false);
        }

        //Creation of tables
        /// <summary>
        /// Retreive the way the table is created.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override DbTable GetDbTable(Tables table)
        {
            // Shared Id column, used as the first column of every table except AudioLevels,
            // Thumbnails and ArtViews, which use their own key columns. The same instance goes
            // into several table definitions, so changing it in one place changes all of them.
            var nameColumn = new DbColumn(Column.Id, ColumnType.Numeric, true, true, true, "", false, true, false, "");

            // These foreign-key column objects are shared between the Art, Booktitles and Comments
            // definitions in the same way.
            var fkArtIdColumn = new DbColumn(Column.FkArtId, ColumnType.Numeric);
            var fkSongIdColumn = new DbColumn(Column.FkSongId, ColumnType.Numeric);
            var mediaTypeColumn = new DbColumn(Column.MediaType, ColumnType.Numeric);
            var styleColumn = new DbColumn(Column.Style, ColumnType.Numeric);

            DbTable dbTable = null;

            switch (table)
            {
                case Tables.Content:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, false, false, true, "", true, false, true, ""),
                            new DbColumn(Column.LastPlayed, ColumnType.VarChar, false, false, false, "NULL", false, false, false, ""),
                            new DbColumn(Column.Archive, ColumnType.Numeric, false, false, false, "0", false, false, false, ""),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.Path, false)
                        }
                    };
                    break;
                case Tables.StreamingRadios:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.PlayCount, ColumnType.Numeric, false, false, false, "0", false, false, false, ""),
                            new DbColumn(Column.Name, ColumnType.VarChar, false, false, false, "", false, false, false, ""),
                            new DbColumn(Column.Favorite, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                        }
                    };
                    break;
                case Tables.Losedaudios:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, false, false, true, "", true, false, false, ""),
                            new DbColumn(Column.PreviousActivity, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Channels, ColumnType.Numeric, false, false, true, "", false, false, false, "")
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.Path, true)
                        }
                    };
                    break;
                case Tables.Cuefiles:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, false, false, true, "", true, false, false, ""),
                            new DbColumn(Column.FileSize, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.Modified, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.TrackCount, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.TotalTime, ColumnType.Numeric, false, false, true, "0", false, false, false, "")
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.Path, true),
                            new MySqlIndex(table, Column.TrackCount, false),
                            new MySqlIndex(table, Column.TotalTime, false),
                        }
                    };
                    break;
                case Tables.Art:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Position, ColumnType.Numeric, false, false, false, "0", false, false, false, ""),
                            new DbColumn(Column.Favorite, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Flags, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Time, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            fkArtIdColumn,
                            new DbColumn(Column.Count, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.FkContentId, ColumnType.Numeric),
                            new DbColumn(Column.Guid, ColumnType.Guid, false, false, false, "", true, false, true, "")
                        },
                    };
                    ((MySqlTable) dbTable).Indexes = new List<DbIndex>
                    {
                        new MySqlIndex(table, Column.Time, false),
                        new MySqlIndex(table, Column.FkContentId, false),
                        new MySqlIndex(table, new Enum[] { Column.FkArtId, Column.FkContentId }, false),
                    };
                    ((MySqlTable) dbTable).ForeignKeys = new List<DbForeignKey>
                    {
                        new MySqlForeignKey(
                            ForeignKeys.Art_FkArtId_ArtId,
                            Column.FkArtId,
                            Column.Id,
                            Tables.Art
                        )
                        {
                            OnDelete = DeleteUpdateAction.Cascade,
                            OnUpdate = DeleteUpdateAction.Cascade
                        },
                        new MySqlForeignKey(
                            ForeignKeys.Art_FkContentId_ContentId,
                            Column.FkContentId,
                            Column.Id,
                            Tables.Content
                        )
                        {
                            OnDelete = DeleteUpdateAction.Cascade,
                            OnUpdate = DeleteUpdateAction.Cascade
                        }
                    };
                    break;
                case Tables.ExoTracks:
                    // Path's file name is computed by the server and stored, so FilePath can be
                    // indexed below. Its text comes from GetFileNameQuery, so it must be valid SQL
                    // for this connector.
                    var masterKeyString = " GENERATED ALWAYS AS (" +
                                          DbConnector.GetFileNameQuery("Path") + ") STORED";
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, false, false, true, "", true, false, true, ""),
                            new DbColumn(Column.Checksum, ColumnType.Text, false, false, false, "", true, false, true, ""),
                            new DbColumn(Column.Rating, ColumnType.Numeric, false, false, false, "NULL", false, false, false, ""),
                            new DbColumn(Column.PlayCount, ColumnType.Numeric, false, false, false, "0", false, false, false, ""),
                            new DbColumn(Column.Added, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.Duration, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.FkParentTrackId, ColumnType.Numeric, false, false, false, "NULL", false, false, false, ""),
                            new DbColumn(Column.Favorite, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.Updated, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.Composer, ColumnType.VarChar, false, false, false, "NULL", false, false, false, ""),
                            new DbColumn(Column.Size, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.FilePath, ColumnType.VarChar, false, false, false, "", false, false, false, masterKeyString)
                        }
                    };
                    ((MySqlTable) dbTable).Indexes = new List<DbIndex>
                    {
                        new MySqlIndex(table, Column.Path, false),
                        new MySqlIndex(table, Column.FilePath, false),
                        new MySqlIndex(table, Column.Checksum, false, "(500)"),
                        new MySqlIndex(table, Column.Added, false),
                        new MySqlIndex(table, Column.FkParentTrackId, false),
                        new MySqlIndex(table, Column.Updated, false),
                        new MySqlIndex(table, Column.Composer, false, "(50)"),
                        new MySqlIndex(table, Column.Favorite, false),
                        new MySqlIndex(table, Column.Duration, false),
                        new MySqlIndex(table, Column.PlayCount, false),
                        new MySqlIndex(table, Column.Size, false),
                        new MySqlIndex(table, Column.Rating, false)
                    };
                    ((MySqlTable) dbTable).ForeignKeys = new List<DbForeignKey>
                    {
                        new MySqlForeignKey(
                            ForeignKeys.ExoTracks_FkParentTrackId_ExoTrackId,
                            Column.FkParentTrackId,
                            Column.Id,
                            Tables.ExoTracks
                        )
                        {
                            // Deleting a parent track sets the child's FkParentTrackId to NULL
                            // instead of deleting the child, so child tracks outlive their parent.
                            OnDelete = DeleteUpdateAction.SetNull
                        }
                    };
                    break;
                case Tables.Booktitles:
                    var fkExoTrackIdColumn = new DbColumn(Column.FkExoTrackId, ColumnType.Numeric);
                    var fkTrackIdColumn = new DbColumn(Column.FkTrackId, ColumnType.Numeric);
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Position, ColumnType.Numeric, false, false, false, "0", false, false, false, ""),
                            new DbColumn(Column.Flags, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            fkArtIdColumn,
                            styleColumn,
                            fkExoTrackIdColumn,
                            fkTrackIdColumn,
                            fkSongIdColumn,
                            new DbColumn(Column.Disc, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.StartTime, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                            new DbColumn(Column.TrackNumber, ColumnType.Numeric, false, false, true, "0", false, false, false, ""),
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.FkExoTrackId, false),
                            new MySqlIndex(table, Column.FkSongId, false),
                            new MySqlIndex(table, Column.StartTime, false),
                            new MySqlIndex(table, Column.TrackNumber, false),
                            new MySqlIndex(table, new Enum[] { Column.FkTrackId, Column.FkArtId }, false),
                            new MySqlIndex(table,
                                new Enum[] { Column.Disc, Column.FkArtId, Column.StartTime, Column.FkTrackId }, false),
                            new MySqlIndex(table, new Enum[] { Column.FkArtId, Column.TrackNumber }, false),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.Booktitles_FkArtId_ArtId, Column.FkArtId, Column.Id,
                                Tables.Art)
                            {
                                // Booktitles rows are removed along with their Art, Song or
                                // ExoTrack row. Two keys point at ExoTracks, and either one
                                // deleting the track removes the row.
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            },
                            new MySqlForeignKey(ForeignKeys.Booktitles_FkSongId_SongId, Column.FkSongId, Column.Id,
                                Tables.Songs)
                            {
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            },
                            new MySqlForeignKey(ForeignKeys.Booktitles_FkExoTrackId_ExoTrackId, Column.FkExoTrackId,
                                Column.Id, Tables.ExoTracks)
                            {
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            },
                            new MySqlForeignKey(ForeignKeys.Booktitles_FkTrackId_ExoTrackId, Column.FkTrackId,
                                Column.Id, Tables.ExoTracks)
                            {
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            }
                        }
                    };
                    break;
                case Tables.Comments:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Position, ColumnType.Numeric, false, false, false, "0", false, false, false, ""),
                            new DbColumn(Column.Flags, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            fkArtIdColumn,
                            styleColumn,
                            fkSongIdColumn,
                            mediaTypeColumn
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.FkArtId, false),
                            new MySqlIndex(table, Column.MediaType, false),
                            new MySqlIndex(table, Column.FkSongId, false),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.Comments_FkArtId_ArtId, Column.FkArtId, Column.Id,
                                Tables.Art)
                            {
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            },
                            new MySqlForeignKey(ForeignKeys.Comments_MediaType_SongId, Column.MediaType, Column.Id,
                                Tables.Songs)
                            {
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            },
                            new MySqlForeignKey(ForeignKeys.Comments_FkSongId_SongId, Column.FkSongId, Column.Id,
                                Tables.Songs)
                            {
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            }
                        }
                    };
                    break;
                case Tables.Songs:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Name, ColumnType.VarChar, false, false, true, "", true, false, true, ""),
                            new DbColumn(Column.Album, ColumnType.VarChar, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.Genre, ColumnType.VarChar, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.ExternalId, ColumnType.Numeric, false, false, false, "NULL", false, false, false, ""),
                            new DbColumn(Column.ReleaseDate, ColumnType.Date, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.LastPlayed, ColumnType.Numeric, false, false, false, "", false, true, false, ""),
                            new DbColumn(Column.Checksum, ColumnType.Text, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.Rating, ColumnType.Numeric, false, false, false, "NULL", false, false, false, ""),
                            new DbColumn(Column.PlayCount, ColumnType.Numeric, false, false, false, "0", false, false, false, "")
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.ExternalId, false),
                            new MySqlIndex(table, Column.Checksum, false, "(500)"),
                        }
                    };
                    break;
                case Tables.Covers:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Flags, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.ExternalId, ColumnType.VarChar, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.Image, ColumnType.Blob, false, false, false, "NULL", false, false, false, ""),
                            mediaTypeColumn
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.Covers_MediaType_SongId, Column.MediaType, Column.Id,
                                Tables.Songs)
                            {
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            }
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table, Column.ExternalId, false),
                            new MySqlIndex(table, Column.MediaType, true),
                        }
                    };
                    break;
                case Tables.Vlctracks:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Path, ColumnType.LongVarChar, false, false, true, "", true, false, true, ""),
                            new DbColumn(Column.Snapshot, ColumnType.Blob, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Part, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Subtitle, ColumnType.LongVarChar, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.Brightness, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Contrast, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Gamma, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Hue, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Saturation, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Deinterlace, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Timingoffset, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Mute, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Volume, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Flags, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                        },
                        Indexes = new List<DbIndex> { new MySqlIndex(table, Column.Path, false) }
                    };
                    break;
                case Tables.Options:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.OptionValue, ColumnType.VarChar, false, false, true, "", true, false, false, ""),
                            new DbColumn(Column.OptionDate, ColumnType.VarChar, false, false, true, "", true, false, false, ""),
                            new DbColumn(Column.PreviousActivity, ColumnType.Numeric, false, false, true, "", false, false, false, "")
                        },
                        Indexes = new List<DbIndex>()
                    };
                    break;
                case Tables.CuefilesTracks:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Source, ColumnType.VarChar, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.SampleRate, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Channels, ColumnType.Numeric, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Tags, ColumnType.VarChar, false, false, false, "NULL", true, false, false, ""),
                            new DbColumn(Column.Performer, ColumnType.VarChar, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.Songwriter, ColumnType.VarChar, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.Isrc, ColumnType.VarChar, false, false, false, "", true, false, false, ""),
                            new DbColumn(Column.Flags, ColumnType.Numeric, false, false, true, "", false, false, false, "")
                        }
                    };
                    ((MySqlTable) dbTable).Indexes = new List<DbIndex>
                    {
                        new MySqlIndex(table, Column.Flags, false),
                        new MySqlIndex(table,
                            new Enum[] { Column.Source, Column.SampleRate, Column.Channels, Column.Tags }, true),
                    };
                    break;
                case Tables.Keywords:
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            nameColumn,
                            new DbColumn(Column.Keyword, ColumnType.VarChar, false, false, true, "", true, true, false, "")
                        },
                        Indexes = new List<DbIndex>()
                    };
                    break;
                case Tables.AudioLevels:
                    // FkTrackId and Frame are created with the same first flag as the shared Id
                    // column, so together they form the row key. There is no separate Id column in
                    // this table.
                    var levelTrackIdColumn = new DbColumn(Column.FkTrackId, ColumnType.Numeric, true, false, true, "", false, false, false, "");
                    var frameColumn = new DbColumn(Column.Frame, ColumnType.Real, true, false, true, "", false, false, false, "");
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            levelTrackIdColumn,
                            frameColumn,
                            new DbColumn(Column.Minimum, ColumnType.Real, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Maximum, ColumnType.Real, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Average, ColumnType.Real, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Peak, ColumnType.Real, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Rms, ColumnType.Real, false, false, true, "", false, false, false, ""),
                            new DbColumn(Column.Loudness, ColumnType.Real, false, false, true, "", false, false, false, "")
                        },
                        Indexes = new List<DbIndex>
                        {
                            new MySqlIndex(table,
                                new Enum[]
                                {
                                    Column.Loudness, Column.Peak, Column.Rms, Column.Minimum, Column.Maximum,
                                    Column.Average, Column.FkTrackId
                                },
                                false),
                        },
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.AudioLevels_FkTrackId_ExoTrackId, Column.FkTrackId,
                                Column.Id, Tables.ExoTracks)
                            {
                                OnDelete = DeleteUpdateAction.Cascade,
                                OnUpdate = DeleteUpdateAction.Cascade
                            }
                        }
                    };
                    break;
                case Tables.Thumbnails:
                    var thumbnailTrackIdColumn = new DbColumn(Column.FkTrackId, ColumnType.Numeric, true, false, true, "", false, false, false, "");
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            thumbnailTrackIdColumn,
                            new DbColumn(Column.Data, ColumnType.LongBlob, false, false, false, "NULL", false, false, false, "")
                        },
                        Indexes = new List<DbIndex>(),
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.Thumbnails_FkTrackId_ExoTrackId, Column.FkTrackId,
                                Column.Id, Tables.ExoTracks)
                            {
                                // Only OnDelete is set here. OnUpdate keeps its default from
                                // MySqlForeignKey.
                                OnDelete = DeleteUpdateAction.Cascade
                            }
                        }
                    };
                    break;
                case Tables.ArtViews:
                    var artIdColumn = new DbColumn(Column.ArtId, ColumnType.Numeric, true, false, true, "", false, false, false, "");
                    dbTable = new MySqlTable
                    {
                        Name = table,
                        DbColumns = new DbColumnList
                        {
                            artIdColumn,
                            new DbColumn(Column.LastView, ColumnType.Date)
                        },
                        Indexes = new List<DbIndex>(),
                        ForeignKeys = new List<DbForeignKey>
                        {
                            new MySqlForeignKey(ForeignKeys.ArtViews_ArtId_ArtId, Column.ArtId, Column.Id, Tables.Art)
                            {
                                OnDelete = DeleteUpdateAction.Cascade
                            }
                        }
                    };
                    // Any Tables value without a case here leaves dbTable null, and
                    // GetCreatingQuery then adds nothing for it.
                    break;
            }

            return dbTable;
        }

        [SuppressMessage("ReSharper", "SwitchStatementMissingSomeEnumCasesNoDefault")]
        protected override string ConcatString(string escapedPath, int pathLength,
            Column columnName = Column.Path) =>
            string.Format("CONCAT(\"{0}\", SUBSTR({1},{2}))", escapedPath, columnName, pathLength);

        /// <summary>
        /// Concat two data.
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        protected override string Concat(string data1, string data2, string separator = ",") =>
            string.IsNullOrWhiteSpace(data2) ? "CONCAT(" + data1 + ",'" + separator + "')" :
            "CONCAT(" + data1 + ",'" + separator + "'," + data2 + ")";

        public override List<string> GetColumnNames(string table)
        {
            var columnNames = new List<string>();

            if (string.IsNullOrWhiteSpace(table)) return columnNames;

            // Backticks in the name are doubled so the name stays one quoted identifier. A blank
            // name returns an empty list before any query runs.
            using (var databaseTable = DbConnector.GetTable("SHOW COLUMNS FROM `" + table.Replace("`", "``") + "`;"))
            {
                // Get all the column names for a table
                foreach (DataRow row in databaseTable.Rows)
                    columnNames.Add(row.Field<string>("Field"));

                return columnNames;
            }
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public override void CreateTables(Tables tables)
        {
            Prinotix.Proxy.Logging.Instance.Info(
                $"{nameof(CreateTables)}: creating tables [{tables}] (CREATE TABLE IF NOT EXISTS).");
            var query = GetCreatingQuery(tables);
            if (!string.IsNullOrWhiteSpace(query))
            {
                var par = new List<DbParameter>
                {
                    DbConnector.GetDbParameter("@SLASH_PARAM", @"\")
                };

                ((Connectors.MySqlConnector) DbConnector).ExecuteNonQuery(query, par);

                // The SQL mode is applied only after tables were actually created; when the query
                // is empty neither statement runs.
                query = MY_SQL_SET_MODE;
                DbConnector.UpdateTable(query);
            }

            // The server limits are checked even when no table was created. force: true passes to
            // UpdateTable; these SET GLOBAL statements change the server for every client, not
            // just this connection.
            if (GeMaxConnections() < 100)
            {
                DbConnector.UpdateTable("SET GLOBAL max_connections = 200;", force: true);
            }

            if (GeWaitTimeout() < 150)
            {
                //Normally, all transactions should take less than 500ms. A default value of 150s would be a good start.
                DbConnector.UpdateTable("SET GLOBAL innodb_lock_wait_timeout = 150;", force: true);
            }
        }

        public override string GetCreatingQuery(Tables tables)
        {
            // None yields an empty query, so CreateTables runs no creation statement for it.
            if (tables == Tables.None) return string.Empty;

            var types = Enum.GetValues(typeof(Tables)).Cast<Tables>();
            var query = string.Empty;

            // Walks every single enum value and skips None and All, so a combined flag value
            // creates each included table once, in the enum's order. Foreign keys only work if
            // referenced tables come earlier in that order or already exist.
            foreach (var tbl in types)
                switch (tbl)
                {
                    case Tables.None:
                    case Tables.All:
                        break;
                    default:
                        DbTable dbTable = null;

                        if (tables.HasFlag(tbl))
                            dbTable = GetDbTable(tbl);

                        query += dbTable?.GetCreationQuery();
                        break;
                }

            return query;
        }

        /// <summary>
        /// Returns all tables of a database.
        /// </summary>
        /// <returns></returns>
        public override List<string> GetDataTables()
        {
            var tablesName = new List<string>();
            using (var table = DbConnector.GetTable("SHOW TABLES"))
                foreach (DataRow dtRow in table.Rows)
                    if (dtRow != null && dtRow.ItemArray.Length >= 1)
                    {
                        var tableName = dtRow.ItemArray[0]?.ToString();
                        // AddUnique keeps a name that appears twice only once. Null or blank names
                        // are skipped.
                        if (!string.IsNullOrWhiteSpace(tableName)) tablesName.AddUnique(tableName);
                    }

            return tablesName;
        }

        /// <summary>
        /// Drops tables.
        /// </summary>
        /// <param name="tables"></param>
        public override void DropTables(Tables tables)
        {
            if (tables == Tables.All)
            {
                Prinotix.Proxy.Logging.Instance.Warn($"{nameof(DropTables)}(All): dropping ALL data tables. " +
                                                    $"Call stack:\n{new System.Diagnostics.StackTrace(1, true)}");
            }
            else
            {
                Prinotix.Proxy.Logging.Instance.Info($"{nameof(DropTables)}: dropping [{tables}].");
            }

            // Called before the drop list is built and before any table is dropped.
            OnBeforeUpdateDataBase();
            var tablesToDrop = new List<string>();

            if (tables == Tables.All)
            {
                // For All, the server's actual table list is dropped rather than the enum's, which
                // includes tables this class does not define. The maintenance lock table is always
                // kept, so the lock check in the constructor still works afterwards.
                tablesToDrop = GetDataTables();
                tablesToDrop.RemoveAll(t => string.Equals(t, "db_maintenance_lock", StringComparison.OrdinalIgnoreCase));
            }
            else
                foreach (var tbl in Enum.GetValues(typeof(Tables)).Cast<Tables>())
                    switch (tbl)
                    {
                        case Tables.None:
                        case Tables.All:
                            break;
                        default:
                            // A table is dropped only when all of its bits are present in the
                            // requested flags. Table names are the enum member names.
                            if ((tables & tbl) == tbl && !tablesToDrop.Contains(tbl.ToString()))
                                tablesToDrop.Add(tbl.ToString());

                            break;
                    }

            DbConnector.DropTables(tablesToDrop);
        }

        /// <summary>
        /// Updates an option in the database.
        /// </summary>
        public override bool UpdateOption(string data, OptionId option)
        {
            // Blank data returns false and nothing is written, so an option cannot be cleared
            // through this method.
            if (string.IsNullOrWhiteSpace(data)) return false;

            var currentTimestamp = UnixTime.GetNowUnixTimestamp();
            var dbParams = new DbParameter[]
            {
                new MySqlParameter($"@{Column.OptionValue}", data)
            };

            // The row key is the option's integer value and the option value is passed as a
            // parameter. On a duplicate key, OptionValue is first set to the option's name and
            // then, later in the same UPDATE, to the parameter, so the parameter's value is what
            // remains. OptionDate is set from the parameter too, and PreviousActivity receives the
            // current Unix time.
            var qry = string.Format("INSERT INTO {0} (`{1}`, `{2}`, `{3}`, `{4}`) ",
                Tables.Options, Column.Id, Column.OptionValue, Column.OptionDate, Column.PreviousActivity) +
                      string.Format("VALUES({0}, '{1}', @{2} ,{3}) ON DUPLICATE KEY UPDATE `{4}`='{5}', `{6}`= @{7}, {8}={9};",
                          (int) option, option,
                          Column.OptionValue, currentTimestamp, Column.OptionValue, option, Column.OptionDate,
                          Column.OptionValue,
                          Column.PreviousActivity, currentTimestamp);
            DbConnector.UpdateTable(qry, dbParams, force: true);
            return true;
        }

        public override string GetDbVersion()
        {

            using (var databaseTable = DbConnector.GetTable("SELECT version();"))
                return databaseTable.Rows.Count > 0 ? databaseTable.Rows[0].Field<string>(0) : string.Empty;
        }

        public override long GeMaxConnections() =>
            GetVariablesValue("SHOW VARIABLES LIKE 'max_connections';");

        public override long GeWaitTimeout() =>
            GetVariablesValue("SHOW VARIABLES LIKE 'innodb_lock_wait_timeout';");

        private long GetVariablesValue(string maxConnectionsQuery)
        {
            using (var table = DbConnector.GetTable(maxConnectionsQuery))
            {
                // A missing or empty result reads as 1, so the callers' thresholds (fewer than 100
                // connections, under 150 seconds) treat an unreadable variable as too low and set
                // it.
                if (table == null || table.Rows.Count == 0) return 1;

                // Reads the first row's "Value" column as text and parses it as a whole number; a
                // non-numeric value throws FormatException.
                return long.Parse(table.Rows[0].Field<string>("Value"));
            }
        }
    }
}
