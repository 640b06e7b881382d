using Prinotix;
using Prinotix.DataBase;
using Prinotix.Proxy;
using Prinotix.TimeUtils;
using VelroRen.Core.Connectors;
using VelroRen.Core.Contracts;
using VelroRen.Core.Helpers;
using VelroRen.Core.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using Tables = VelroRen.Core.Types.Tables;

namespace Prinotix.Manager.Settings
{
	public sealed partial class DataBaseListener : IDisposable
	{
        private const long MaxChangeWindowSeconds = 3600L;
        private const long ChangelogRetentionSeconds = 86400L;
        private const long PurgeIntervalSeconds = 3600L;
        private const int PurgeBatchRows = 5000;
        private const int PurgeMaxBatchesPerRun = 40;
        private const int MaxChangeRows = 200000;

        public sealed class AiCategoriesChangedEventArgs : EventArgs, IDisposable
        {
            public Dictionary<DbCategory, DataTable> Categories { get; } =
                new Dictionary<DbCategory, DataTable>();
            public HashSet<long> CategoriesWithFiles { get; internal set; }
            public bool Applied { get; set; }

            /// <summary>
            /// Disposes only the tables held in Categories. It does not clear the dictionary.
            /// </summary>
            public void Dispose()
            {
                foreach (var table in Categories.Values)
                {
                    table.Dispose();
                }
            }
        }

        private readonly PluginContext _properties;
        private readonly Timer timer;
        private readonly AsyncOperation _asyncOperation;
        private volatile bool _isStopped;
        private volatile bool _isDisposed;
        private long _changeTime;
        private long? _timeDifference;
        private string _serverHost;
        private long _nextPurgeTime;
        private int _queryRunning;
        private bool _maintenancePaused;
        private int _aiUpdatePending;
        private DateTime _nextAiCheckUtc = DateTime.MinValue;
        private VelroRen.Core.Services.DbService _aiService;
        private long _lastAiFileId = -1;
        private static readonly Random PurgeJitter = new Random();
        public event EventHandler<DataBaseChangeEventArgs> DataBaseChanged;
		public event EventHandler<AiCategoriesChangedEventArgs> AiCategoriesChanged;

		public DataBaseListener(PluginContext properties, int interval = 10000)
		{
			_properties = properties;
			timer = new Timer(interval);
			timer.Elapsed += GetDbData;
			_changeTime = UnixTime.GetNowUnixTimestamp();
			_timeDifference = default(long?);
			lock (PurgeJitter)
			{
				// Random jitter within the first purge interval spreads purges from different
				// clients over time instead of having them all run at once. Random is not
				// thread-safe, hence the lock on the shared instance.
				_nextPurgeTime = _changeTime + PurgeJitter.Next(0, (int)PurgeIntervalSeconds);
			}
			// The operation captures the synchronization context of the constructing thread, so
			// Post later raises events on that thread.
			_asyncOperation = AsyncOperationManager.CreateOperation(null);
		}

		public void Start()
		{
			if (_isDisposed)
			{
				return;
			}
			_isStopped = false;
			timer?.Start();
		}

		public void Stop()
		{
			_isStopped = true;
			timer?.Stop();
		}

		public void ResetTime()
		{
			_changeTime = UnixTime.GetNowUnixTimestamp();
		}

		public void Dispose()
		{
			_isDisposed = true;
			Stop();
			timer?.Dispose();
		}

		private void GetDbData(object sender, ElapsedEventArgs e)
		{
			// The compare-exchange lets only one query run at a time. A tick that fires while a
			// poll is running returns without doing anything.
			if (_isStopped || _isDisposed || Interlocked.CompareExchange(ref _queryRunning, 1, 0) != 0)
			{
				return;
			}
			// The timer is stopped while a query runs and started again in DataBaseQueryThread's
			// finally block. This way polls are spaced by the interval after each one completes.
			timer.Stop();
			ThreadPool.QueueUserWorkItem((object o) => DataBaseQueryThread());
		}

        private void DataBaseQueryThread()
        {
            try
            {
                if (_isStopped || _isDisposed)
                {
                    return;
                }

                // While maintenance runs, no category checks or change queries are made.
                // _changeTime is not advanced, so changes made during the pause are picked up
                // afterwards, within the lookback limit.
                var maintenance = IsMaintenanceRunning();
                if (maintenance != _maintenancePaused)
                {
                    _maintenancePaused = maintenance;
                    Logging.Instance.Debug(maintenance
                        ? "DataBaseListener: paused, database maintenance is running"
                        : "DataBaseListener: resumed after database maintenance");
                }
                if (maintenance)
                {
                    return;
                }

                CheckAiCategories();

                if (_properties.SQLType != SQLType.MySql)
                {
                    return;
                }

                // A host change means a different server clock, so the cached offset is cleared
                // and measured again.
                if (_serverHost != _properties.Config.DataBase.Host)
                {
                    _serverHost = _properties.Config.DataBase.Host;
                    _timeDifference = default(long?);
                }

                if (!_timeDifference.HasValue)
                {
                    // This stays null if the time query returns no row, and it is retried on the
                    // next poll. Until then the offset is treated as zero.
                    _timeDifference = GetTimeDifference();
                }

                GetDataBaseChanges();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "DataBaseListener: polling failed");
            }
            finally
            {
                // The flag is cleared before the timer restarts so the next tick can acquire it.
                // It is cleared on every path, including early returns and exceptions.
                Interlocked.Exchange(ref _queryRunning, 0);
                if (!_isStopped && !_isDisposed)
                {
                    timer.Start();
                }
            }
        }

        private bool IsMaintenanceRunning()
        {
            return _properties.DataBase?.GetDbService()?.DbConnector?.IsMaintenanceRunning ?? false;
        }

        private long? GetTimeDifference()
        {
            var query = "SELECT UNIX_TIMESTAMP() as TIME";
            using var dataTable = _properties.DataBase?.GetDbService()?.DbConnector?.GetTable(query);
            if (dataTable == null || dataTable.Rows.Count < 1)
            {
                return default(long?);
            }

            var mysqlNow = dataTable.Rows[0].Field<long>("TIME");
            var localNow = UnixTime.GetNowUnixTimestamp();
            // The result is positive when the local clock is ahead of the server.
            return localNow - mysqlNow;
        }

        private void GetDataBaseChanges()
        {
            if (_properties.SQLType != SQLType.MySql || _isStopped || _isDisposed)
            {
                return;
            }

            var connector = _properties.DataBase?.GetDbService()?.DbConnector;
            if (connector == null)
            {
                return;
            }

            var localNow = UnixTime.GetNowUnixTimestamp();
            var difference = _timeDifference ?? 0L;
            // The offset is local minus server, so subtracting it turns local time into server
            // time. A missing offset is treated as zero.
            var serverNow = localNow - difference;
            // The extra second makes the strict ">" comparison include changes stamped in the same
            // second as the previous poll. For example, _changeTime 1000 with offset 5 gives a
            // server bound of 994, which matches server second 995 onward.
            var serverChangeTime = _changeTime - difference - 1L;

            // Bound the lookback window after sleep/resume or clock changes.
            if (serverNow - serverChangeTime > MaxChangeWindowSeconds)
            {
                Logging.Instance.Warn(
                    $"DataBaseListener: change window {serverNow - serverChangeTime}s exceeds limit,"
                    + $" clamped to {MaxChangeWindowSeconds}s, older notifications skipped");
                serverChangeTime = serverNow - MaxChangeWindowSeconds;
            }

            // Purging runs before the change query, but its cutoff is a day back. It therefore
            // never removes rows inside the query window, which is at most an hour.
            PurgeOldChangeLog(connector, localNow);

            if (_isStopped || _isDisposed)
            {
                return;
            }

            var query = string.Empty;
            if (_properties.DataBase.SQLType == SQLType.MySql)
            {
                query = "SET sql_mode=(SELECT REPLACE(@@sql_mode, 'ONLY_FULL_GROUP_BY', ''));SET"
                    + " group_concat_max_len = 1000000;";
            }

            query = query + $"SELECT changelog_recent.{Column.ObjectName}, changelog_recent."
                          + $"{Column.ObjectId}, changelog_recent.{Column.State}, "
                          + $"changelog_recent.{Column.Timestamp}, "
                          + $"COALESCE({Tables.filedata}.{Column.ID}, {Tables.file}.{Column.ID}) AS {Column.ID}, "
                          + $"{Tables.file}.{Column.FileDataId} AS {Column.FileDataId} FROM (" +
                          $"SELECT {Tables.changelog}.{Column.ObjectName}, {Tables.changelog}.{Column.ObjectId}"
                          + $", {Tables.changelog}.{Column.State}," +
                          $" MAX({Tables.changelog}.{Column.Timestamp}) AS {Column.Timestamp}" +
                          $" FROM {Tables.changelog}" + $" WHERE {Tables.changelog}." +
                          $"{Column.Timestamp} > {serverChangeTime}" +
                          $" AND ({Tables.changelog}.{Column.ClientId} IS NULL OR " +
                          $"{Tables.changelog}.{Column.ClientId} <> '{VelroRen.Core.Connectors.MySqlConnector.ClientId}')" +
                          $" GROUP BY" + $" {Tables.changelog}.{Column.ObjectName}," +
                          $" {Tables.changelog}.{Column.ObjectId}," +
                          $" {Tables.changelog}.{Column.State}) changelog_recent" +
                          $" LEFT JOIN {Tables.filedata} ON changelog_recent.{Column.ObjectName}" +
                          $"='{Tables.filedata}'" +
                          $" AND changelog_recent.{Column.ObjectId}={Tables.filedata}.{Column.ID}" +
                          $" LEFT JOIN {Tables.file} ON changelog_recent.{Column.ObjectName}" +
                          $"='{Tables.file}'" +
                          $" AND changelog_recent.{Column.ObjectId}={Tables.file}.{Column.ID}" +
                          $" ORDER BY changelog_recent.{Column.Timestamp} ASC" +
                          $" LIMIT {MaxChangeRows};";

            using var dataTable = connector.GetTable(query);
            if (connector.LastError != null)
            {
                // An error caused by maintenance starting mid-query is logged only at debug level.
                // _changeTime is left as it is, so the same window is read again later.
                if (connector.IsMaintenanceRunning)
                {
                    Logging.Instance.Debug("DataBaseListener: changelog query interrupted by database maintenance");
                    return;
                }
                Logging.Instance.Error(connector.LastError, "DataBaseListener: changelog query failed");
                return;
            }

            var rowCount = dataTable?.Rows.Count ?? 0;
            var rows = rowCount > 0
                ? dataTable.Rows.Cast<DataRow>().ToArray()
                : Array.Empty<DataRow>();

            // Below the cap the result is complete, so the next poll can start from this poll's
            // local time.
            if (rowCount < MaxChangeRows)
            {
                _changeTime = localNow;
            }
            else
            {
                // Hit the row cap: advance only past fully captured seconds.
                var lastTimestamp = RowTimestamp(rows[rowCount - 1]);
                // When the capped result spans more than one second, rows of the last second may
                // be cut off by the LIMIT, so they are dropped here and that second is read again
                // on the next poll. Rows with earlier timestamps are complete because the query
                // orders by timestamp ascending.
                if (lastTimestamp > RowTimestamp(rows[0]))
                {
                    rows = rows.Where(row => RowTimestamp(row) < lastTimestamp).ToArray();
                    // _changeTime is kept in local time, so the server timestamp is shifted back
                    // by the offset. Together with the -1 in the next query this makes that query
                    // read again from lastTimestamp.
                    _changeTime = lastTimestamp + difference;
                }
                else
                {
                    // Every row shares one second, so nothing earlier can be dropped to make
                    // progress; skipping past that second is the only way to avoid returning the
                    // same capped set forever.
                    _changeTime = lastTimestamp + 1 + difference;
                    Logging.Instance.Warn(
                        $"DataBaseListener: over {MaxChangeRows} changes within a single second {lastTimestamp},"
                        + " remainder of that second is skipped");
                }
            }

            if (rows.Length < 1)
            {
                return;
            }

            if (DataBaseChanged != null && !_isDisposed)
            {
                var args = new DataBaseChangeEventArgs(rows);
                if (_asyncOperation != null)
                {
                    _asyncOperation.Post(OnDataBaseChanged, args);
                }
                else
                {
                    DataBaseChanged(this, args);
                }
            }
        }

        private static long RowTimestamp(DataRow row)
        {
            return Convert.ToInt64(row["Timestamp"]);
        }

        // Batched retention cleanup so the changelog table
        // cannot grow without bound.
        private void PurgeOldChangeLog(SQLAbsConnector connector, long localNow)
        {
            if (localNow < _nextPurgeTime)
            {
                return;
            }
            // The next purge time is set before the batches run, so a failed or partial purge
            // waits a full interval instead of retrying on every poll.
            _nextPurgeTime = localNow + PurgeIntervalSeconds;

            var removed = 0;
            // Each run deletes at most PurgeBatchRows × PurgeMaxBatchesPerRun = 200000 rows. Any
            // backlog beyond that is left for later runs.
            for (var i = 0; i < PurgeMaxBatchesPerRun; i++)
            {
                if (_isStopped || _isDisposed)
                {
                    return;
                }

                var query = $"DELETE FROM {Tables.changelog}" +
                            $" WHERE {Tables.changelog}.{Column.Timestamp} <"
                            + $" UNIX_TIMESTAMP() - {ChangelogRetentionSeconds}" +
                            $" ORDER BY {Tables.changelog}.{Column.Timestamp}" +
                            $" LIMIT {PurgeBatchRows};";
                var result = connector.UpdateTable(new List<string> {query}, null, true, 60);
                if (!result.IsSuccess)
                {
                    Logging.Instance.Warn($"DataBaseListener: changelog purge stopped after {removed} rows");
                    return;
                }

                removed += result.AffectedRows;
                // A batch smaller than the limit means no qualifying rows are left.
                if (result.AffectedRows < PurgeBatchRows)
                {
                    break;
                }
            }

            if (removed > 0)
            {
                Logging.Instance.Info(
                    $"DataBaseListener: purged {removed} changelog rows older than {ChangelogRetentionSeconds}s");
            }
        }

		private void OnDataBaseChanged(object arg)
		{
			var eventHandler = this.DataBaseChanged;
			if (eventHandler != null)
			{
				var e = (arg as DataBaseChangeEventArgs);
				// The disposed flag is checked again because disposal may have happened between
				// Post and this callback.
				if (e != null && !_isDisposed)
				{
					eventHandler(this, e);
				}
			}
		}

		public class DataBaseChangeEventArgs : EventArgs
		{
			public DataRow[] DataRows { get; }

			public DataBaseChangeEventArgs(DataRow[] dataRows)
			{
				DataRows = dataRows;
			}
		}
	}
}
