/*
 * Migrates the application's database schema and data from the stored version to the current
 * layout. UpdateDataBase first converts a legacy layout kept in a "node" table through Version2.
 * It then runs UpdateDataBase1, which applies each numbered step above the stored version in
 * ascending order and finishes with a cleanup delete. Steps build SQL from the Tables and Column
 * names and send it through DbService and its DbConnector, and several rebuild a table by moving
 * its rows aside, recreating it and copying them back. Some steps branch on the MySQL service or
 * connector and otherwise use SQLite syntax such as sqlite_master and CREATE INDEX IF NOT EXISTS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Classes.Extensions;

using VelroRen.Core.Connectors;
using VelroRen.Core.Entities;
using VelroRen.Core.Entities.Common;
using VelroRen.Core.Entities.MySql;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using Logger = Prinotix.Proxy.Logging;
using DbColumn = VelroRen.Core.Entities.Common.DbColumn;

namespace VelroRen.Core.Services
{
    /// <summary>
    /// Поддерживает обновление версии в любую сторону и добавляет дополнительные таблицы и колонки
    /// </summary>
    [SuppressMessage("ReSharper", "CommentTypo")]
    public static partial class Updater
    {
        #region Public implementation

        /// <summary>
        /// Обновляет структуру базы данных
        /// </summary>
        /// <param name="service"></param>
        /// <param name="currentDbVersion"></param>
        public static bool UpdateDataBase( DbService service, long currentDbVersion )
        {
            // Version2.Update gets the same service as both target and source, so a legacy "node"
            // table is converted in place. It drops and recreates every table first, and only
            // after that does the numbered chain below run. A step that fails reports false, so
            // the caller keeps the old version and the update runs again on the next start.
            BeginUpdateDatabase?.Invoke( service, EventArgs.Empty );
            // Any exception from the legacy conversion or from a numbered step that does not catch
            // it lands in the catch below, so one failing statement stops every later step.
            try
            {
                Version2.Update( service, service );
                UpdateDataBase1( service, currentDbVersion );
                return true;
            }
            catch ( Exception e )
            {
                // The error is only logged; the false result is the caller's only signal that the
                // stored version should not be advanced.
                Logger.Instance.Error( e );
                return false;
            }
            finally
            {
                // Raised in finally, so listeners get the end event after success and after
                // failure alike, always with the service as sender.
                EndUpdateDatabase?.Invoke( service, EventArgs.Empty );
            }
        }

        #endregion Public implementation

        #region Internal implementation

        /// <summary>
        /// The result depends only on dbVersion. It is false for stored versions 1 through 311,
        /// which UpdateDataBase1 brings up to date, and true for 0, for negative values and for 312
        /// or higher. Example: 305 gives false, 0 gives true and 312 gives true.
        /// </summary>
        internal static bool AllowCreateOnMissingTables( Tables missingTables, long dbVersion )
        {
            if (
                //allow update
                dbVersion > 0
                //but the version of database 
                && 312 > dbVersion )
            {
                return false;
            }

            return true;
        }

        #endregion Internal implementation

        #region Private implementation

        /// <summary>
        /// Обновляет структуру базы данных
        /// </summary>
        /// <param name="dbService"></param>
        /// <param name="currentDbVersion"></param>
        private static void UpdateDataBase1( DbService dbService, long currentDbVersion )
        {
            // A version of 0 skips both the chain and FixDataBase. Versions above 312 also return
            // below, so only versions 1 to 312 reach the steps.
            if ( currentDbVersion == 0 )
            {
                return;
            }

            if ( currentDbVersion > 312 )
            {
                return;
            }

            // Only a stored version of exactly 300 gets this rewrite. Rows whose type column
            // equals the literal in the WHERE clause become Favorites.
            if ( currentDbVersion == 300 )
            {
                string updateFavorites = string.Format( "UPDATE {0} SET {1}={2} WHERE {3}=4", Tables.directory, Column.DirectoryType, (byte)DirectoryType.Favorites, Column.DirectoryType );
                dbService.DbConnector.UpdateTable( updateFavorites, null, true );
            }

            // Each check compares with the stored version, not with the version just reached, so
            // every step above it runs. Stored 308 runs 310, 311 and 312. Stored 312 runs none of
            // them and goes straight to FixDataBase.
            if ( currentDbVersion < 303 )
            {
                UpdateToversion303( dbService );
            }

            if ( currentDbVersion < 307 )
            {
                UpdateToversion307( dbService );
            }

            if ( currentDbVersion < 308 )
            {
                UpdateToversion308( dbService );
            }

            if ( currentDbVersion < 310 )
            {
                UpdateToversion310( dbService );
            }

            if ( currentDbVersion < 311 )
            {
                UpdateToversion311( dbService );
            }

            if ( currentDbVersion < 312 )
            {
                UpdateToversion312( dbService );
            }

            FixDataBase( dbService );
        }

        /// <summary>
        /// only fixes
        /// </summary>
        /// <param name="dbService"></param>
        private static void FixDataBase( DbService dbService )
        {
            // Runs after the chain on each call that passes the guards. It removes material rows
            // whose MaterialDataId is zero or negative.
            string sqlDelete = string.Format( "DELETE FROM {0} WHERE {1} <= 0", Tables.material, Column.MaterialDataId );
            dbService.DbConnector.UpdateTable( sqlDelete, null, false );
        }

        /// <summary>
        /// Gives the file table a ParentMaterialId column with a cascading foreign key to
        /// materialdata. MySQL gets it through ALTER TABLE. SQLite cannot add a foreign key with
        /// ALTER TABLE, so its branch rebuilds the table from the current definition.
        /// </summary>
        private static void UpdateToversion302( DbService dbService )
        {
            // material is dropped before anything else. The closing CreateTables(Tables.All) call
            // is where tables are created again.
            dbService.DbConnector.DropTables( new List<string>() { Tables.material.ToString() } );
            if ( dbService.DbConnector is Connectors.MySqlConnector )
            {
                DbColumn colIdParent = new DbColumn( Column.ParentMaterialId, ColumnType.BigInt );
                dbService.DbConnector.AddNewColumn( Tables.file, colIdParent, true );
                DbColumn colId = new DbColumn( Column.ID, ColumnType.BigInt, true, true, true );
                DbForeignKey key = new MySqlForeignKey( ForeignKeys.Directory_Material_Files, Column.ParentMaterialId, Column.ID, Tables.materialdata ) { OnDelete = DeleteUpdateAction.CASCADE, OnUpdate = DeleteUpdateAction.CASCADE };

                string sql = string.Format( "ALTER TABLE {0} ", Tables.file );
                // One ALTER statement adds an index on the key's referencing column and then the
                // constraint itself. The trailing whitespace and comma of GetCreationQuery are
                // stripped because the constraint is the statement's last clause here.
                sql += string.Format( " ADD INDEX `{0}` ({1}),", key.Name, key.References );
                sql += " ADD " + key.GetCreationQuery().TrimEnd().TrimEnd( ',' );
                try
                {
                    dbService.DbConnector.UpdateTable( sql, null, false );
                }
                catch ( Exception e )
                {
                    Logger.Instance.Error( e, sql );
                }
            }
            else
            {
                //Try to add colIdParent column to the table
                string q = dbService.GetCreatingQuery( Tables.file );
                // Reads the stored CREATE TABLE text of file, so the temporary table can be
                // declared with the old column definitions.
                string columnsQ = string.Format( "SELECT sql FROM sqlite_master WHERE type='table' AND name='{0}'", Tables.file );
                using ( DataTable fileCreation = dbService.DbConnector.GetTable( columnsQ ) )
                {
                    if ( fileCreation != null )
                    {
                        columnsQ = fileCreation.Rows[0].Field<string>( "sql" );
                        // Each unescaped dot matches any single character, such as the quote marks
                        // around the name. For example, `CREATE TABLE "file" (` is removed,
                        // leaving only the column definitions.
                        columnsQ = Regex.Replace( columnsQ, "CREATE\\s*TABLE\\s*." + Tables.file + ".\\s\\(", string.Empty, RegexOptions.IgnoreCase );
                        // Removes, from a comma followed by whitespace and FOREIGN KEY, to the end
                        // of that line. Without Singleline the dot does not cross a newline, and
                        // the temporary table gets no foreign keys.
                        columnsQ = Regex.Replace( columnsQ, "(,)\\s{1,}FOREIGN\\s*KEY.*", string.Empty, RegexOptions.IgnoreCase );
                        columnsQ = columnsQ.TrimEnd( ',' );

                        // The same column list fills the temporary table and copies the rows back.
                        // Only columns of the old table are carried over, and columns new in q
                        // take their defaults.
                        List<string> colNames = dbService.GetColumnNames( Tables.file.ToString() );
                        string colNamesQ = string.Join( ",", colNames );

                        // One batch creates temp_file, copies the rows, drops file, recreates it
                        // from q, copies the rows back and drops the temporary table. A failure is
                        // logged and the step goes on to CreateTables.
                        string updateQuery = string.Format( "CREATE TEMPORARY TABLE temp_{0} (", Tables.file )
                            + columnsQ + "  );"
                            + string.Format( " INSERT INTO temp_{0} (SELECT {1} FROM {2});", Tables.file, colNamesQ, Tables.file )
                            + string.Format( " DROP TABLE {0};", Tables.file ) + "  "
                            + q + ";"
                            + string.Format( " INSERT INTO {0} (", Tables.file )
                            + " SELECT " + colNamesQ
                            + string.Format( "  FROM temp_{0}", Tables.file ) + ");"
                            + string.Format( " DROP TABLE temp_{0};", Tables.file );

                        try
                        {
                            dbService.DbConnector.UpdateTable( updateQuery, null, false );
                        }
                        catch ( Exception e )
                        {
                            Logger.Instance.Error( e, updateQuery );
                        }
                    }
                }
            }

            dbService.CreateTables( Tables.All );
        }

        /// <summary>
        /// Adds HashData to the folders
        /// </summary>
        /// <param name="dbService"></param>
        private static void UpdateToversion303( DbService dbService )
        {
            // HashData is a nullable long text column with a NULL default, so existing rows start
            // without a value.
            var colHashData = new DbColumn( Column.HashData, ColumnType.LongVarChar, false, false, false, "NULL" );
            dbService.DbConnector.AddNewColumn( Tables.directory, colHashData, false );

            //Setting HashData for all the files
            string getFilesQ = string.Format( "SELECT {0}, {1} ", Column.ID, Column.Path )
                        + string.Format( " FROM {0}", Tables.directory )
                        + string.Format( " WHERE {0}={1}", Column.DirectoryType, (byte)DirectoryType.Directory );

            using ( DataTable dt = dbService.DbConnector.GetTable( getFilesQ ) )
            {
                //such query is correct
                if ( dt != null && dt.Rows.Count > 1 )
                {
                    foreach ( DataRow row in dt.Rows )
                    {
                        long id = row.Field<long>( Column.ID );
                        string path = row.Field<string>( Column.Path );
                        // Rows whose path is not an existing file are skipped and keep NULL in
                        // HashData.
                        if ( !File.Exists( path ) )
                        {
                            continue;
                        }

                        FileInfo fileInfo = new FileInfo( path );
                        // Stores the string form of DateTime.GetHashCode for the last write time.
                        // The value changes when the write time changes and says nothing about the
                        // contents.
                        string hash = fileInfo.LastWriteTime.GetHashCode().ToString();
                        getFilesQ = string.Format( "UPDATE {0} SET {1} = '{2}' ", Tables.directory, Column.HashData, hash )
                                    + string.Format( " WHERE {0}={1};", Column.ID, id );
                        // Each row gets its own UPDATE. A failure is logged and the loop moves on
                        // to the next row.
                        try
                        {
                            dbService.DbConnector.UpdateTable( getFilesQ, null, false );
                        }
                        catch ( Exception e )
                        {
                            Logger.Instance.Error( e, getFilesQ );
                        }
                    }

                    return;
                }
            }
        }

        private static void UpdateToversion307( DbService dbService )
        {
            // The three material tables are dropped and recreated empty below, which discards
            // their rows.
            dbService.DbConnector.DropTables( new List<string>() { Tables.material.ToString(), Tables.materialdata.ToString(), Tables.matrenderimage.ToString() } );
            // Deletes only plain Directory rows, so catalogs and favorites stay.
            string updateFavorites = string.Format( "DELETE FROM {0} ", Tables.directory )
                                     + string.Format( " WHERE {0}={1} ", Column.DirectoryType, (byte)DirectoryType.Directory );
            dbService.CreateTables( Tables.material | Tables.materialdata | Tables.matrenderimage );
            try
            {
                dbService.DbConnector.UpdateTable( updateFavorites, null, true );
            }
            catch
            {
                // If the delete throws, the whole directory table is dropped and recreated empty.
                // Catalogs and favorites are lost as well.
                dbService.DbConnector.DropTables( new List<string>() { Tables.directory.ToString() } );
                dbService.CreateTables( Tables.directory );
            }
        }

        /// <summary>
        /// Splits each directory row into a directorydata row that holds the path and a new
        /// directory row that points at it through DirectoryDataId. The old directory ids are kept.
        /// </summary>
        private static void UpdateToversion308( DbService dbService )
        {
            dbService.DbConnector.DropTables( new List<string>()
            {
                Tables.material.ToString(),
                Tables.materialdata.ToString(),
                Tables.matrenderimage.ToString(),
                Tables.directorydata.ToString(),
            } );

            dbService.CreateTables( Tables.directorydata | Tables.material | Tables.materialdata | Tables.matrenderimage );
            // The old rows are moved aside under the _old name. The drop then clears any table
            // still called directory, so CreateTables builds it with the new schema.
            string alterQuery = string.Format( "ALTER TABLE {0} RENAME TO {1}_old", Tables.directory, Tables.directory );
            dbService.DbConnector.UpdateTable( alterQuery, null, false );
            dbService.DbConnector.DropTables( new List<string>() { Tables.directory.ToString() } );
            dbService.CreateTables( Tables.directory );
            // pathId numbers directorydata rows from 1, and pathIdParam names the SQL parameters.
            // Neither is reset between batches, so ids and parameter names keep counting upward
            // across pages.
            int pathIdParam = 0;
            int pathId = 1;

            //Copy directory data
            int limit = 0;
            // Reads the old table in pages of 500 with MySQL/SQLite LIMIT offset,count, at offsets
            // 0, 500, 1000 and so on. The loop ends at the first null or empty page.
            int step = 500;
            while ( true )
            {
                string directoryDataCopyQ = string.Format( "SELECT* FROM {0}_old LIMIT {1},{2}", Tables.directory, limit, step );
                DataTable oldTable = dbService.DbConnector.GetTable( directoryDataCopyQ );
                if ( oldTable == null || oldTable.Rows.Count == 0 )
                {
                    break;
                }

                limit += step;

                string directoryDataInsertQ = string.Format( "INSERT INTO {0} ({1}, {2}) VALUES ", Tables.directorydata, Column.ID, Column.Path );
                StringBuilder createDirectoryQB = new StringBuilder( directoryDataInsertQ );
                List<DbParameter> pars = new List<DbParameter>();
                // The path map is rebuilt for every page, so duplicate paths are merged only
                // within the same 500-row page.
                var directoryDataPaths = new Dictionary<string, long>();
                var directoryDataIdsMap = new Dictionary<long, long>();
                foreach ( DataRow row in oldTable.Rows )
                {
                    string path = row.Field<string>( Column.Path );
                    long id = row.Field<long>( Column.ID );
                    var type = (DirectoryType)row.Field<long>( Column.DirectoryType );
                    if ( type == DirectoryType.Directory )
                    {
                        // Paths are compared lowercased. Rows 5 "C:\A" and 9 "c:\a", both of type
                        // Directory, both map to pathId 1, and only one directorydata row is
                        // written. Non-Directory rows always get their own row.
                        if ( directoryDataPaths.ContainsKey( path.ToLower() ) )
                        {
                            directoryDataIdsMap.Add( id, directoryDataPaths[path.ToLower()] );
                            continue;
                        }
                    }

                    if ( type == DirectoryType.Directory )
                    {
                        directoryDataPaths.Add( path.ToLower(), pathId );
                    }

                    directoryDataIdsMap.Add( id, pathId );
                    createDirectoryQB.Append( $"({pathId}, @Path{pathIdParam})," );
                    pars.Add( dbService.DbConnector.GetDbParameter( $"@Path{pathIdParam}", path ) );
                    pathId++;
                    pathIdParam++;
                }

                // Drops the trailing comma. If no tuple was appended, this strips the header's
                // last character instead, so the length check below skips the insert.
                createDirectoryQB.Remove( createDirectoryQB.Length - 1, 1 );
                try
                {
                    if ( createDirectoryQB.Length > directoryDataInsertQ.Length )
                    {
                        dbService.DbConnector.UpdateTable( createDirectoryQB.ToString(), pars, false );
                    }
                }
                catch ( Exception e )
                {
                    // A failed path insert wipes and recreates every table and ends the step. Data
                    // from earlier pages is lost, and the exception does not reach UpdateDataBase.
                    Logger.Instance.Error( e );
                    oldTable.Dispose();
                    dbService.DropTables( Tables.All );
                    dbService.CreateTables( Tables.All );
                    return;
                }

                //Add new directories
                directoryDataInsertQ = string.Format( "INSERT INTO {0} ", Tables.directory )
                                       + string.Format( " ( {0}, {1},{2},{3},{4},{5},{6}) VALUES ", Column.ID, Column.ListIndex, Column.Category, Column.Timestamp, Column.DirectoryType, Column.ParentId, Column.DirectoryDataId );
                StringBuilder insertDirectoriesQuery = new StringBuilder( directoryDataInsertQ );

                foreach ( DataRow row in oldTable.Rows )
                {
                    long id = row.Field<long>( Column.ID );
                    long index = row.Field<long>( Column.ListIndex );
                    int category = (int)row.Field<long>( Column.Category );
                    long timestamp = row.Field<long>( Column.Timestamp );
                    long? parentId = row.Field<long?>( Column.ParentId );
                    var type = (DirectoryType)row.Field<long>( Column.DirectoryType );
                    string parentIdS = parentId.HasValue ? parentId.Value.ToString() : "NULL";
                    // The map holds every old id because the first loop adds each row, either as a
                    // new entry or as a merged duplicate.
                    insertDirectoriesQuery.Append( $"({id}, {index},{category},{timestamp}, {(byte)type}, {parentIdS}, {directoryDataIdsMap[id]} )," );
                }

                insertDirectoriesQuery.Remove( insertDirectoriesQuery.Length - 1, 1 );
                try
                {
                    if ( insertDirectoriesQuery.Length > directoryDataInsertQ.Length )
                    {
                        dbService.DbConnector.UpdateTable( insertDirectoriesQuery.ToString(), null, false );
                    }
                }
                catch ( Exception e )
                {
                    // A failed directory insert is only logged, and the next page is still
                    // processed.
                    Logger.Instance.Error( e );
                }

                oldTable.Dispose();
            }

            // Once all pages are copied, the _old table is dropped and the service's
            // de-duplication of files and directories runs.
            dbService.DbConnector.DropTables( new List<string>() { Tables.directory.ToString() + "_old" } );
            dbService.MakeFilesUnique();
            dbService.MakeDirectoryUnique();
        }

        private static void UpdateToversion310( DbService dbService )
        {
            // Rebuilds materialdata on the current schema. A temp table left over from an earlier
            // run is dropped first, so the rename cannot collide.
            string materialDataTemp = Tables.materialdata + "temp";
            dbService.DbConnector.DropTables( new List<string>() { materialDataTemp } );
            string temp = string.Format( "ALTER TABLE {0} RENAME TO {1};", Tables.materialdata, materialDataTemp );
            dbService.DbConnector.UpdateTable( temp, null, false );
            dbService.CreateTables( Tables.materialdata );
            // INSERT … SELECT * copies by position, so the recreated table must list the same
            // columns in the same order. There is no catch here, and a failure makes
            // UpdateDataBase return false.
            string temp2 = string.Format( "INSERT INTO {0} SELECT * FROM {1};", Tables.materialdata, materialDataTemp );
            dbService.DbConnector.UpdateTable( temp2, null, false );
            dbService.DbConnector.DropTables( new List<string>() { materialDataTemp } );
        }

        private static void UpdateToversion311( DbService dbService )
        {
            // Change-log triggers are installed only for the MySQL service. Other databases skip
            // this step.
            if ( !( dbService is MySqlService ) )
            {
                return;
            }

            string GetTriggerStatment( Tables table, EntityState state )
            {
                // options is accepted here, but logTables below leaves it out, so this step
                // creates no options trigger.
                if ( !new[] { Tables.directory, Tables.directorydata, Tables.file, Tables.filedata, Tables.material, Tables.materialdata, Tables.options }.Contains( table ) )
                {
                    return string.Empty;
                }

                var triggerSQL = new StringBuilder();
                // The name is table plus state plus Log, for example fileAddedLog. Dropping it
                // first lets a rerun replace the trigger instead of failing.
                triggerSQL.Append( $"DROP TRIGGER IF EXISTS {table}{state}Log; " )
                    .Append( $" CREATE TRIGGER {table}{state}Log " );
                string valueName;
                switch ( state )
                {
                    case EntityState.Added:
                        triggerSQL.Append( $" AFTER INSERT ON {table} " );
                        valueName = " NEW.Id ";
                        break;
                    case EntityState.Deleted:
                        triggerSQL.Append( $" BEFORE DELETE ON {table} " );
                        // A deletion trigger fires before the row is removed and reads its id
                        // through OLD.
                        valueName = " OLD.Id ";
                        break;
                    case EntityState.Updated:
                        triggerSQL.Append( $" AFTER UPDATE ON {table} " );
                        valueName = " NEW.Id ";
                        break;
                    default:
                        // The loop at 471 passes every EntityState value. Any value besides these
                        // three throws here, and the whole update then returns false.
                        throw new ArgumentOutOfRangeException( nameof( state ), state, null );
                }

                triggerSQL.Append( " FOR EACH ROW " )
                          .Append( $" INSERT INTO {Tables.changelog}({Column.ObjectName}, {Column.ObjectId}, {Column.State}, {Column.Timestamp}) " )
                          .Append( $" VALUES('{table}', {valueName}, {(byte)state} , UNIX_TIMESTAMP()); " );


                return triggerSQL.ToString();
            }

            Tables[] logTables = new[] { Tables.directory, Tables.directorydata, Tables.file, Tables.filedata, Tables.material, Tables.materialdata };
            Tables[] allTables = ( (Tables[])Enum.GetValues( typeof( Tables ) ) ).Cast<Tables>().ToArray();
            EntityState[] entityStates = ( (EntityState[])Enum.GetValues( typeof( EntityState ) ) ).Cast<EntityState>().ToArray();
            var sb = new StringBuilder();
            // Every Tables value has its triggers dropped under each current name, as well as
            // under the InsertLog and DeleteLog names, before any are created. The last two drops
            // repeat once per state without effect.
            foreach ( Tables table in allTables )
            foreach ( EntityState state in entityStates )
            {
                sb.Append( $"DROP TRIGGER IF EXISTS {table}{state}Log; " );
                sb.Append( $"DROP TRIGGER IF EXISTS {table}InsertLog; " );
                sb.Append( $"DROP TRIGGER IF EXISTS {table}DeleteLog; " );
            }

            dbService.DbConnector.UpdateTable( sb.ToString(), null, false );
            sb.Clear();
            string allTableSql = string.Empty;
            foreach ( Tables table in allTables )
            {
                if ( logTables.Contains( table ) )
                {
                    foreach ( EntityState state in entityStates )
                    {
                        allTableSql += GetTriggerStatment( table, state );
                    }
                }
            }

            // All CREATE statements for the six logged tables go to the server in one UpdateTable
            // call.
            dbService.DbConnector.UpdateTable( allTableSql, null, false );
        }

        private static void UpdateToversion312( DbService dbService )
        {
            //update for the latest structure
            var ireg = new Random( 27 );
            // The fixed seed 27 yields the same number sequence on every run. The index names,
            // such as the column name plus a number from 0 to 99999, are therefore stable, and
            // SQLite's IF NOT EXISTS finds them on a rerun. The MySQL branch has no such guard.
            string renderImageIndexesQuery;
            if ( dbService is MySqlService )
            {
                //no way to define if index already exists
                renderImageIndexesQuery = string.Format( " CREATE INDEX {0}{1} ON {2} ({3});", Column.DirectoryType, ireg.Next( 0, 100000 ), Tables.directory, Column.DirectoryType );
            }
            else
            {
                //the only way to define that index had been already created
                renderImageIndexesQuery = string.Format( " CREATE INDEX IF NOT EXISTS {0}{1} ON {2} ({3});", Column.DirectoryType, ireg.Next( 0, 100000 ), Tables.directory, Column.DirectoryType );
                renderImageIndexesQuery += string.Format( " CREATE INDEX IF NOT EXISTS {0}{1} ON {2} ({3});", Column.Renderer, ireg.Next( 0, 100000 ), Tables.matrenderimage, Column.Renderer );
                renderImageIndexesQuery += string.Format( " CREATE INDEX IF NOT EXISTS {0}{1} ON {2} ({3});", Column.MaterialDataId, ireg.Next( 0, 100000 ), Tables.matrenderimage, Column.MaterialDataId );
            }

            dbService.DbConnector.UpdateTable( renderImageIndexesQuery, null, false );
        }

        /// <summary>
        /// Converts the legacy layout, where every entry is a row of "node", into directorydata,
        /// directory and shortcut rows. Options are carried over from common_options.
        /// </summary>
        public static class Version2
        {
            #region Public implementation

            public static void Update( DbService dbService, DbService sourceService )
            {
                // Without both services or without a "node" table nothing is touched, so the
                // conversion happens at most once per database.
                if ( sourceService == null || dbService == null || !sourceService.DbConnector.IsTableExist( "node" ) )
                {
                    return;
                }

                DataTable options = null;
                //common task
                if ( sourceService.DbConnector.IsTableExist( "common_options" ) )
                {
                    // Options and nodes are read before the target is dropped. This matters when
                    // both services point at the same database, as UpdateDataBase passes them.
                    options = sourceService.DbConnector.GetTable( "SELECT * FROM common_options" );
                }

                //Get directories
                DataTable directoriesTable = sourceService.DbConnector.GetTable( "SELECT * FROM node" );

                //In any case create whole database
                dbService.DropTables( Tables.All );
                // The target schema is rebuilt even when "node" is empty. An empty or unreadable
                // node table leaves empty tables and skips the rest.
                dbService.CreateTables( Tables.All );

                if ( directoriesTable == null || directoriesTable.Rows.Count == 0 )
                {
                    return;
                }

                // One timestamp is shared by every converted directory row.
                long timestamp = Prinotix.TimeUtils.UnixTime.GetNowUnixTimestamp();

                //Split it to certain amount of parts
                IEnumerable<IEnumerable<DataRow>> parts = directoriesTable.Rows.Cast<DataRow>().ToList().Chunk( 500 );
                // pathId and pathIdParam keep counting across chunks, so directorydata ids and
                // parameter names stay unique. The path maps below are reset per chunk.
                int pathIdParam = 0;
                int pathId = 1;
                foreach ( IEnumerable<DataRow> chunk in parts )
                {
                    //Create directories data
                    string directoryDataInsertQ = string.Format( "INSERT INTO {0} ({1}, {2}) VALUES ", Tables.directorydata, Column.ID, Column.Path );

                    var directoryDataPaths = new Dictionary<string, long>();
                    var directoryDataIdsMap = new Dictionary<long, long>();
                    StringBuilder createDirectoryQB = new StringBuilder( directoryDataInsertQ );
                    List<DbParameter> pars = new List<DbParameter>();
                    // Materialises the chunk once, because it is walked twice: first for paths and
                    // then for directory rows.
                    DataRow[] dataRows = chunk as DataRow[] ?? chunk.ToArray();
                    foreach ( DataRow row in dataRows )
                    {
                        long oldType = row.Field<long>( "type" );
                        string path = row.Field<string>( "path" );
                        long id = row.Field<long>( "id" );
                        // Old type 0 rows are shortcuts. They get no directorydata row here and
                        // are collected in the second pass instead.
                        if ( oldType == 0 )
                        {
                            continue;
                        }

                        DirectoryType mode = DirectoryType.Catalog;
                        // Old types 1, 2 and 3 map to Directory, Catalog and Favorites. Any other
                        // nonzero value stays Catalog.
                        switch ( oldType )
                        {
                            case 1:
                                mode = DirectoryType.Directory;
                                break;
                            case 2:
                                mode = DirectoryType.Catalog;
                                break;
                            case 3:
                                mode = DirectoryType.Favorites;
                                break;
                        }

                        //Write directory data as unique directories
                        if ( mode == DirectoryType.Directory )
                        {
                            // Directory paths are merged case-insensitively within the chunk. A
                            // second "d:\tex" after "D:\Tex" reuses the first pathId.
                            if ( directoryDataPaths.ContainsKey( path.ToLower() ) )
                            {
                                directoryDataIdsMap.Add( id, directoryDataPaths[path.ToLower()] );
                                continue;
                            }
                        }

                        //Write directory data as unique directories
                        if ( mode == DirectoryType.Directory )
                        {
                            directoryDataPaths.Add( path.ToLower(), pathId );
                        }

                        directoryDataIdsMap.Add( id, pathId );
                        createDirectoryQB.Append( $"({pathId}, @Path{pathIdParam})," );
                        pars.Add( dbService.DbConnector.GetDbParameter( $"@Path{pathIdParam}", path ) );
                        pathId++;
                        pathIdParam++;
                    }

                    createDirectoryQB.Remove( createDirectoryQB.Length - 1, 1 );

                    try
                    {
                        if ( createDirectoryQB.Length > directoryDataInsertQ.Length )
                        {
                            dbService.DbConnector.UpdateTable( createDirectoryQB.ToString(), pars, false );
                        }
                    }
                    catch ( Exception e )
                    {
                        Logger.Instance.Error( e );
                        // Returning here skips the remaining chunks and the final steps.
                        // UpdateDataBase still goes on to the numbered chain.
                        return;
                    }

                    //Create directories
                    directoryDataInsertQ = string.Format( "INSERT INTO {0} ", Tables.directory )
                                           + string.Format( " ( {0}, {1},{2},{3},{4},{5},{6}) VALUES ", Column.ID, Column.ListIndex, Column.Category, Column.Timestamp, Column.DirectoryType, Column.ParentId, Column.DirectoryDataId );
                    StringBuilder insertDirectoriesQuery = new StringBuilder( directoryDataInsertQ );
                    var shortcuts = new Dictionary<long, List<string>>();
                    foreach ( DataRow row in dataRows )
                    {
                        long oldType = row.Field<long>( "type" );
                        // category_id may come back as long or int depending on the provider. Any
                        // other value, including DBNull, leaves oldCategory at 0.
                        object oldCategoryObj = row.Field<object>( "category_id" );
                        long oldCategory = 0;
                        if ( oldCategoryObj is long l )
                        {
                            oldCategory = l;
                        }
                        else
                        {
                            if ( oldCategoryObj is int i )
                            {
                                oldCategory = i;
                            }
                        }

                        string path = row.Field<string>( "path" );
                        // The columns cross over: old "id" becomes the new row's ID and the key
                        // into directoryDataIdsMap, and old node_index becomes ListIndex.
                        long id = row.Field<long>( "node_index" );
                        long index = row.Field<long>( "id" );
                        long? parentId = row.Field<long?>( "parent_id" );

                        // A parent of 0 marks a root entry and is stored as NULL.
                        if ( parentId == 0 )
                        {
                            parentId = null;
                        }

                        byte directoryType;
                        // Maps the old category number to the new category stored in the Category
                        // column. Unknown values become Empty.
                        switch ( oldCategory )
                        {
                            case (int)OldDbCategory.Nodes:
                                directoryType = (byte)DbCategory.Models;
                                break;
                            case (int)OldDbCategory.Textures:
                                directoryType = (byte)DbCategory.Textures;
                                break;
                            case (int)OldDbCategory.Materials when oldType == 0:
                                directoryType = (byte)DbCategory.Textures;
                                break;
                            case (int)OldDbCategory.Materials:
                                directoryType = (byte)DbCategory.Materials;
                                break;
                            case (int)OldDbCategory.Ibl:
                                directoryType = (byte)DbCategory.IES;
                                break;
                            default:
                                directoryType = (byte)DbCategory.Empty;
                                break;
                        }

                        //Create whole directories itself
                        if ( oldType == 0 )
                        {
                            // Shortcut paths are grouped by parent id and de-duplicated
                            // case-insensitively. Shortcuts without a parent are dropped.
                            if ( parentId.HasValue )
                            {
                                if ( !shortcuts.ContainsKey( parentId.Value ) )
                                {
                                    shortcuts.Add( parentId.Value, new List<string>() );
                                }

                                AddUnique( shortcuts[parentId.Value], path, true );
                            }

                            continue;
                        }

                        DirectoryType mode = DirectoryType.Catalog;
                        switch ( oldType )
                        {
                            case 1:
                                mode = DirectoryType.Directory;
                                break;
                            case 2:
                                mode = DirectoryType.Catalog;
                                break;
                            case 3:
                                mode = DirectoryType.Favorites;
                                break;
                        }

                        string parentIdS = parentId.HasValue ? parentId.Value.ToString() : "NULL";
                        insertDirectoriesQuery.Append( $"({index}, {id},{directoryType},{timestamp}, {(byte)mode}, {parentIdS}, {directoryDataIdsMap[index]} )," );
                    }

                    insertDirectoriesQuery.Remove( insertDirectoriesQuery.Length - 1, 1 );
                    try
                    {
                        if ( insertDirectoriesQuery.Length > directoryDataInsertQ.Length )
                        {
                            dbService.DbConnector.UpdateTable( insertDirectoriesQuery.ToString(), null, false );
                        }

                        // Shortcuts are added only after this chunk's directory rows are inserted,
                        // so parents from the same chunk already exist.
                        if ( shortcuts.Count > 0 )
                        {
                            foreach ( KeyValuePair<long, List<string>> pair in shortcuts )
                            {
                                dbService.AddShortCuts( pair.Key, pair.Value );
                            }
                        }
                    }
                    catch ( Exception e )
                    {
                        // A failure in the directory insert or in the shortcuts is logged, and the
                        // next chunk still runs.
                        Logger.Instance.Error( e );
                    }
                }

                directoriesTable?.Dispose();

                // These steps run once after all chunks: the HDRI rows move to Textures,
                // duplicates are removed, options are restored and the database is optimised.
                MoveHdriToTextures( dbService, (int)OldDbCategory.Ibl );
                dbService.MakeFilesUnique();
                dbService.MakeDirectoryUnique();
                UpdateOptions( dbService, options );
                options?.Dispose();

                dbService.DbConnector.OptimizeDatabase();
            }

            #endregion Public implementation

            #region Private implementation

            private static void UpdateOptions( DbService dbService, DataTable optionsTable )
            {
                if ( optionsTable == null || optionsTable.Rows.Count < 1 )
                {
                    return;
                }

                // The options are written through TryReplaceTableData. Empty or missing tables are
                // skipped above.
                dbService.DbConnector.TryReplaceTableData( Tables.options, optionsTable );
            }

            /// <summary>
            /// Changes category for the items that was placed into hdri category to textures
            /// </summary>
            private static void MoveHdriToTextures( DbService dbService, int hdriIndex )
            {
                //select all the root shortcuts into hdri category
                string sql = string.Format( "SELECT * FROM {0} WHERE {1} = {2} AND {3} IS NULL", Tables.directory, Column.Category, hdriIndex, Column.ParentId );
                // Root rows whose Category equals hdriIndex are the ones to move.
                using ( DataTable shortcuts = dbService.DbConnector.GetTable( sql ) )
                {
                    //get favorites
                    sql = string.Format( "SELECT * FROM {0} WHERE {1}={2} AND {3}={4} AND {5} IS NULL"
                        , Tables.directory, Column.Category, (int)DbCategory.Textures, Column.DirectoryType, (byte)DirectoryType.Favorites, Column.ParentId );
                    using ( DataTable dTable = dbService.DbConnector.GetTable( sql ) )
                    {
                        long? favoriteId;
                        // A root Favorites entry in Textures is reused if one exists; otherwise
                        // one is created. This happens even when there is nothing to move.
                        if ( dTable == null || dTable.Rows.Count == 0 )
                        {
                            favoriteId = dbService.AddDirectory( DirectoryType.Favorites, "Favorites", null, 0, DbCategory.Textures );
                        }
                        else
                        {
                            // When several Favorites roots exist, the first returned row is used.
                            favoriteId = dTable.Rows[0].Field<long>( Column.ID );
                        }

                        //move nodes
                        if ( shortcuts != null && shortcuts.Rows.Count > 0 )
                        {
                            //add hdri item with textures category
                            long? hdriId = dbService.AddDirectory( DirectoryType.Catalog, "HDRI", null, 0, DbCategory.Textures );

                            // Directories and catalogs go under a new "HDRI" catalog in Textures,
                            // and favorites go under the Textures favorites root. Everything lands
                            // at position 0.
                            foreach ( DataRow row in shortcuts.Rows )
                            {
                                var type = (DirectoryType)row.Field<long>( Column.DirectoryType );
                                long id = row.Field<long>( Column.ID );
                                switch ( type )
                                {
                                    case DirectoryType.Directory:
                                        dbService.MoveNode( id, hdriId, DbCategory.Textures, 0 );
                                        break;
                                    case DirectoryType.Catalog:
                                        dbService.MoveNode( id, hdriId, DbCategory.Textures, 0 );
                                        break;
                                    case DirectoryType.Favorites:
                                        dbService.MoveNode( id, favoriteId, DbCategory.Textures, 0 );
                                        break;
                                    case DirectoryType.Default:
                                    default:
                                        // A Default or unknown type throws. The exception leaves
                                        // Version2.Update, and UpdateDataBase returns false.
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns true only when the value was added. With ignoreCase the duplicate check uses
            /// the case-insensitive Contains overload, so "A.png" is not added after "a.png".
            /// </summary>
            private static bool AddUnique( ICollection<string> list, string value, bool ignoreCase = false )
            {
                if ( list.Contains( value, ignoreCase ) )
                {
                    return false;
                }

                list.Add( value );
                return true;
            }

            /// <summary>
            /// Null and empty count as equal. Other paths are compared after NormalizePath, so
            /// "C:\Foo\" and "c:/foo" both become "C:FOO" and match.
            /// </summary>
            private static bool IsPathEquals( string path1, string path2 )
            {
                if ( path1 == path2 )
                {
                    return true;
                }

                if ( string.IsNullOrEmpty( path1 ) )
                {
                    path1 = string.Empty;
                }

                if ( string.IsNullOrEmpty( path2 ) )
                {
                    path2 = string.Empty;
                }

                return NormalizePath( path1 ) == NormalizePath( path2 );
            }

            private static string NormalizePath( string path )
            {
                // Every separator is removed, not just a trailing one, before trimming and
                // upper-casing with invariant rules.
                path = path.Replace( Path.DirectorySeparatorChar.ToString(), string.Empty );
                path = path.Replace( Path.AltDirectorySeparatorChar.ToString(), string.Empty );
                return path.Trim().ToUpperInvariant();
            }

            #endregion Private implementation
        }

        #endregion Private implementation
    }
}
