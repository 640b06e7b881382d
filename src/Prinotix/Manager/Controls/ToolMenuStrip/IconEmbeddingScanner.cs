using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Prinotix.Manager.ColorProvider;
using Prinotix.Manager.Localization;
using Prinotix.Proxy;
using Prinotix.Shared;
using static Prinotix.Shared.AssetAI;

namespace Prinotix.Manager.Controls.ToolMenuStrip
{
    /// <summary>
    /// Фоновый добор эмбеддингов иконочных шрифтов (icon_embedding) на уже запущенном AI-сервисе.
    /// Локальная color.db обогащается нейронной проекцией старой эвристики: icon_ai_index и
    /// иконочный поиск сразу же подтягивают новые эмбеддинги living-схемой (ColorProvider take-lock
    /// + триггеры), без перезапуска Max. Умирает вместе с процессом.
    /// </summary>
    internal static class IconEmbeddingScanner
    {
        private sealed class BatchItem
        {
            public IconsLoader.IconData Icon;

            public ColorProvider.ColorProvider.IconEmbeddingUpdate Update;

            public string IdentityKey
            {
                // The \x01 separator keeps adjacent fields from merging. For example, font "A1"
                // with code 2 and font "A" with code 12 give different keys.
                get { return Update.IconId + "\x01" + Update.FontName + "\x01" + Update.CharCode + "\x01" + Update.SvgHash; }
            }
        }

        static readonly object _lock = new object();
        static readonly AutoResetEvent _wake = new AutoResetEvent(false);
        static Thread _thread;
        static volatile bool _stop;

        static Func<ColorProvider.ColorProvider> _colorProviderGetter;
        static string _defaultIconsDb;

        // Иконки, которые не удалось выразить эмбеддингом.
        // До смены провайдера сканер их больше не трогает.
        static readonly HashSet<long> _failedIds = new HashSet<long>();

        // Итоги — раз за run в лог, чтобы не засорять его на каждом батче.
        const int ProgressLogEveryBatches = 40;
        static int _processedInRun;
        static int _batchesInRun;

        static readonly int CurrentProcessId = GetCurrentProcessId();

        const int StartDelayMs = 2 * 60 * 1000;
        const int PauseBetweenBatchesMs = 500;           // пауза после успешного усвоения батча
        const int WaitServiceMs = 30 * 1000;             // сервис ещё не готов или занят классификацией
        const int IdleWaitMs = 10 * 60 * 1000;           // всё размечено или нет колонки эмбеддингов
        const int ErrorWaitMs = 60 * 1000;
        const int ConnectTimeoutMs = 15 * 1000;
        const int InteractiveYieldMs = 1000;             // пока открыто окно иконочного поиска — сканер его не душит
        const int MaxIconAttempts = 3;                   // столько провалов по иконке — пропуск
        const int MaxServiceBackoffMs = 10 * 60 * 1000;  // предел растущей паузы после срывов батча
        const int ServiceProblem = -1;                  // батч провалился на стороне сервиса — повтор позже
        const int YieldedToUser = -2;                   // отступление перед пользовательскими запросами
        const int CrashSuspectLimit = 2;                // столькими смертями сервиса иконка «подозрительная»

        // Уже записанные идентичности и счётчики провалов по иконкам. Иконки, на которых
        // падает сервис, учитываются отдельно, чтобы их батч шёл по одной иконке.
        static readonly HashSet<string> _writtenIdentities = new HashSet<string>();
        static readonly Dictionary<long, int> _iconFailures = new Dictionary<long, int>();
        static readonly Dictionary<long, int> _crashSuspects = new Dictionary<long, int>();

        static int _failedBatchesInRow;
        static IconsLoader _renderLoader;
        static ColorProvider.ColorProvider _renderLoaderSource;

        // Провайдер, для которого сканировался _failedIds. Наружный геттер может вернуть
        // новый провайдер в любой момент — без этой проверки пометки от одного файла
        // утекали бы в обработку другого, и прогресс «свежей» установки глох.
        static volatile ColorProvider.ColorProvider _scanProvider;

        public static void Start(Func<ColorProvider.ColorProvider> colorProviderGetter, string defaultIconsDb)
        {
            if (!AssetAIQuery.IsInstalled())
                return;
            lock (_lock)
            {
                _colorProviderGetter = colorProviderGetter;
                _defaultIconsDb = defaultIconsDb;
                // A second Start only updates the getter and path, and never creates another
                // thread.
                if (_thread != null)
                {
                    // Сканер уже запущен — разбудить, если провайдер сменился.
                    WakeIfProviderChanged();
                    return;
                }
                _stop = false;
                _thread = new Thread(Run) { IsBackground = true, Priority = ThreadPriority.Lowest, Name = "IconEmbeddingScanner" };
                _thread.Start();
            }
        }

        public static void Wake()
        {
            _wake.Set();
        }

        /// <summary>
        /// Разбудить scanner только если он запущен И его провайдер устарел.
        /// Scanner проверяет pending не чаще IdleWaitMs (10 мин) — без пробуждения новый
        /// провайдер ждал бы эту паузу. Но просто wake без этой проверки будил бы scanner
        /// на каждый вызов с тем же провайдером.
        /// </summary>
        public static void WakeIfProviderChanged()
        {
            if (_thread == null)
                return;
            // The getter is invoked on the caller's thread. Only a non-null provider that differs
            // from the one being scanned wakes the thread.
            var current = _colorProviderGetter?.Invoke();
            if (current != null && !ReferenceEquals(current, _scanProvider))
                _wake.Set();
        }

        public static void Stop()
        {
            // The loop checks _stop only between steps, so a batch already in progress finishes
            // first.
            _stop = true;
            _wake.Set();
        }

        static void Run()
        {
            Logging.Instance.Info("IconEmbeddingScanner: started");
            EnsureScanProvider(_colorProviderGetter?.Invoke());
            // The first scan waits StartDelayMs (2 min) after start unless Wake or Stop signals
            // earlier.
            _wake.WaitOne(StartDelayMs);

            while (!_stop)
            {
                try
                {
                    var provider = _colorProviderGetter?.Invoke();
                    if (provider == null || !provider.HasIconEmbeddingColumn())
                    {
                        _wake.WaitOne(IdleWaitMs);
                        continue;
                    }
                    EnsureScanProvider(provider);

                    // The scanner never competes with classification or a stopped service. It
                    // rechecks every WaitServiceMs.
                    if (!AssetAIQuery.IsServiceRunning() || IsClassifying())
                    {
                        _wake.WaitOne(WaitServiceMs);
                        continue;
                    }

                    // Пользователь листает поиск в ЭТОМ процессе — отступаемся квантами
                    // короче latency-бюджета поиска, а не ждём его глубоким опросом WaitServiceMs.
                    if (IconAiIndex.IsInteractiveQueryActive)
                    {
                        _wake.WaitOne(InteractiveYieldMs);
                        continue;
                    }

                    var batch = LoadBatch(provider);
                    if (batch.Count == 0)
                    {
                        if (_processedInRun > 0)
                        {
                            Logging.Instance.Info(string.Format(
                                "IconEmbeddingScanner: done, embedded {0} icons, skipped {1}",
                                _processedInRun,
                                _failedIds.Count));
                            _processedInRun = 0;
                        }
                        _wake.WaitOne(IdleWaitMs);
                        continue;
                    }

                    int embedded = ProcessBatch(provider, batch);
                    // A yield is not counted in _failedBatchesInRow, so the user's searching never
                    // lengthens the service backoff.
                    if (embedded == YieldedToUser)
                    {
                        // Батч приостановлен, а не провалился — backoff не растёт.
                        _wake.WaitOne(InteractiveYieldMs);
                        continue;
                    }
                    if (embedded == ServiceProblem)
                    {
                        _failedBatchesInRow++;
                        _wake.WaitOne(GetServiceBackoffMs());
                        continue;
                    }

                    // Only a batch that ended without a service problem resets the backoff streak,
                    // including a batch whose icons all failed locally.
                    _failedBatchesInRow = 0;
                    _processedInRun += embedded;
                    if (++_batchesInRun % ProgressLogEveryBatches == 0)
                    {
                        Logging.Instance.Info(string.Format(
                            "IconEmbeddingScanner: embedded {0} icons so far, skipped {1}",
                            _processedInRun,
                            _failedIds.Count));
                    }
                    _wake.WaitOne(PauseBetweenBatchesMs);
                }
                catch (Exception ex)
                {
                    Logging.Instance.Error(ex, "IconEmbeddingScanner");
                    _wake.WaitOne(ErrorWaitMs);
                }
            }
        }

        static void EnsureScanProvider(ColorProvider.ColorProvider provider)
        {
            // Switching to a new provider resets every per-provider record: failures, written
            // identities, suspicions and counters. Marks from one database therefore never block
            // icons of another.
            if (provider == null || ReferenceEquals(provider, _scanProvider))
                return;
            _scanProvider = provider;
            // _failedIds is locked because LoadBatch and MarkFailed share it. The other
            // collections are touched only on the scanner thread.
            lock (_failedIds)
                _failedIds.Clear();
            _writtenIdentities.Clear();
            _iconFailures.Clear();
            _crashSuspects.Clear();
            _processedInRun = 0;
            _batchesInRun = 0;
            _failedBatchesInRow = 0;
            // Ready embeddings from DefaultIcons.db are imported once per provider, before any
            // icon is rendered.
            ImportFromDefaultIcons(provider);
        }

        /// <summary>
        /// Импорт готовых эмбеддингов из поставляемой DefaultIcons.db — иконки каталога,
        /// для которых они там есть, не нужно прогонять через AI-сервис.
        /// </summary>
        static void ImportFromDefaultIcons(ColorProvider.ColorProvider provider)
        {
            try
            {
                var imported = provider.ImportIconEmbeddingsFromDefault(_defaultIconsDb);
                Logging.Instance.Info(string.Format(
                    "IconEmbeddingScanner: imported {0} icon embeddings from '{1}'",
                    imported,
                    _defaultIconsDb));
                // The index is invalidated only when rows arrived, which avoids a rebuild on every
                // provider switch with nothing imported.
                if (imported > 0)
                    IconAiIndex.Invalidate();
            }
            catch (Exception ex)
            {
                Logging.Instance.Error(ex, "IconEmbeddingScanner: import from DefaultIcons.db failed");
            }
        }

        /// <summary>
        /// Следующий пакет иконок без эмбеддинга, кроме уже помеченных провалом.
        /// </summary>
        static List<BatchItem> LoadBatch(ColorProvider.ColorProvider provider)
        {
            var batch = new List<BatchItem>();
            long[] exclude;
            lock (_failedIds)
                exclude = _failedIds.ToArray();

            // Up to 5 icons are fetched per batch, excluding those marked failed for this
            // provider.
            using (var data = provider.LoadIconsWithoutEmbedding(5, exclude))
            {
                if (data == null)
                    return batch;

                foreach (DataRow row in data.Rows)
                {
                    var icon = ReadIcon(row);
                    var item = new BatchItem
                    {
                        Icon = icon,
                        Update = new ColorProvider.ColorProvider.IconEmbeddingUpdate
                        {
                            IconId = icon.ID,
                            FontId = icon.FontID,
                            CharCode = icon.CharCode,
                            FontName = row.IsNull("FontName") ? null : row["FontName"] as string,
                            SvgHash = row.IsNull("data_svg_hash") ? null : row["data_svg_hash"] as string
                        }
                    };
                    // charmap-иконка без имени шрифта или svg-иконка без хеша не
                    // идентифицируют никакие биты — в пометки провала.
                    if (icon.CharCode > 0 ? string.IsNullOrWhiteSpace(item.Update.FontName)
                                          : string.IsNullOrWhiteSpace(item.Update.SvgHash))
                        MarkFailed(icon.ID, "no identity (font name / svg hash)");
                    // Эмбеддинг для этой же идентичности уже записывался, а иконка всё ещё
                    // без него — запись отвергнута, повторять бессмысленно.
                    else if (_writtenIdentities.Contains(item.IdentityKey))
                        MarkFailed(icon.ID, "embedding write rejected");
                    else
                        batch.Add(item);
                }
            }

            return batch;
        }

        static IconsLoader.IconData ReadIcon(DataRow row)
        {
            return new IconsLoader.IconData
            {
                ID = Convert.ToInt64(row["ID"]),
                FontID = Convert.ToInt64(row["font_id"]),
                CharCode = row.IsNull("data_char") ? 0 : Convert.ToInt32(row["data_char"]),
                // SQLite declares data_svg a BLOB, so its text comes back as bytes there.
                Data = row["data_svg"] is byte[] svg ? Encoding.UTF8.GetString(svg) : row["data_svg"] as string,
                Name = row.IsNull("Name") ? null : row["Name"] as string
            };
        }

        static int ProcessBatch(ColorProvider.ColorProvider provider, List<BatchItem> batch)
        {
            var loader = GetRenderLoader(provider);
            // Each batch gets its own folder named by process id plus a fresh GUID, so two running
            // processes or two batches never write PNGs into the same place. The folder is removed
            // in the finally block.
            var sessionDir = Path.Combine(Constants.RootPath, "IconEmbedding", CurrentProcessId + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sessionDir);

            var pathToId = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            var byId = batch.ToDictionary(item => item.Icon.ID);

            try
            {
                foreach (var icon in batch.Select(item => item.Icon))
                {
                    // Icons are rendered at 224 px. The meaning of 15 is defined by
                    // RenderForEmbedding.
                    using (var bitmap = loader.RenderForEmbedding(icon, 224, 15))
                    {
                        if (bitmap == null)
                        {
                            MarkFailed(icon.ID, "render failed");
                            continue;
                        }

                        var path = Path.Combine(sessionDir, icon.ID + ".png");
                        bitmap.Save(path, ImageFormat.Png);
                        pathToId[path] = icon.ID;
                    }
                }
                // If no icon rendered, 0 is returned. That counts as a success, not a service
                // problem, and the failures are already marked.
                if (pathToId.Count == 0)
                    return 0;

                Dictionary<long, float[]> embeddingsById = new Dictionary<long, float[]>();
                bool serviceProblem = false, yieldedToUser = false;
                // Checked again after rendering, because rendering can take long enough for the
                // user to start a search.
                if (IconAiIndex.IsInteractiveQueryActive)
                    return YieldedToUser;

                // Если среди иконок есть подозреваемые в падениях сервиса, батч идёт по одной
                // иконке, а перед этим сервис проверяется канарейкой.
                bool underSuspicion = pathToId.Values.Any(id => GetCrashSuspicion(id) >= CrashSuspectLimit);
                // Suspect icons are only sent one by one after a canary image gets a real
                // embedding. If the canary fails, the service is treated as down and no icon is
                // blamed.
                if (underSuspicion && !ProbeService(sessionDir))
                {
                    Logging.Instance.Warn("IconEmbeddingScanner: AI service unavailable before one-by-one retry, backing off");
                    return ServiceProblem;
                }

                if (!underSuspicion)
                {
                    var batchResults = AssetAIQuery.QueryAnalyzeImages(pathToId.Keys.ToList(), ConnectTimeoutMs);
                    // Null means the request itself broke. An empty collection of embeddings is
                    // handled separately below.
                    if (batchResults == null)
                    {
                        if (IconAiIndex.IsInteractiveQueryActive)
                            return YieldedToUser; // не сбой сервиса — пользователь в этом процессе опередил сканер
                        // A null batch result is a crash only if the service process is gone or
                        // the canary fails. Otherwise the service is alive, and the one-by-one
                        // pass below isolates the icon that broke the request.
                        if (!AssetAIQuery.IsServiceRunning() || !ProbeService(sessionDir))
                        {
                            // Сервис упал на батче — подозрение растёт у всех его иконок.
                            foreach (var id in pathToId.Values)
                                _crashSuspects[id] = GetCrashSuspicion(id) + 1;
                            Logging.Instance.Warn("IconEmbeddingScanner: batch request broke, AI service unavailable, backing off");
                            return ServiceProblem;
                        }

                        underSuspicion = true; // сервис жив — split найдёт виновника
                    }
                    else
                    {
                        embeddingsById = CollectEmbeddings(batchResults, pathToId);
                        // A response with no usable embeddings is a service fault only if the
                        // canary also fails. Otherwise the icons are tried one by one.
                        if (embeddingsById.Count == 0)
                        {
                            if (IconAiIndex.IsInteractiveQueryActive)
                                return YieldedToUser;
                            // Сервис не отвечает — батч вернётся в очередь, иконки не помечаются.
                            if (!ProbeService(sessionDir))
                            {
                                Logging.Instance.Warn(string.Format("IconEmbeddingScanner: AI service returns no embeddings (attempt {0}), backing off", _failedBatchesInRow + 1));
                                return ServiceProblem;
                            }

                            underSuspicion = true; // сервис жив — проверим иконки по одной
                        }
                    }
                }

                if (underSuspicion)
                {
                    // Сначала наименее подозрительные — если сервис упадёт на подозреваемой,
                    // остальные уже будут обработаны.
                    foreach (var kv in pathToId.OrderBy(kv => GetCrashSuspicion(kv.Value)))
                    {
                        // Пользователь начал поиск — уступаем.
                        if (IconAiIndex.IsInteractiveQueryActive)
                        {
                            yieldedToUser = true;
                            break;
                        }
                        var result = AssetAIQuery.QueryAnalyzeImages(new[] { kv.Key }, ConnectTimeoutMs);
                        if (result == null)
                        {
                            // Сервис жив — иконка провалится как «no embedding».
                            if (AssetAIQuery.IsServiceRunning())
                                continue;

                            // Only the icon that was in flight when the service died takes the
                            // failure and the extra suspicion. The loop stops, so icons not yet
                            // tried stay uncounted.
                            CountFailure(kv.Value, "AI service went down on this icon");
                            _crashSuspects[kv.Value] = GetCrashSuspicion(kv.Value) + 1;
                            serviceProblem = true;
                            break;
                        }
                        foreach (var item in CollectEmbeddings(result, pathToId))
                            embeddingsById[item.Key] = item.Value;
                    }
                }

                // Получившие эмбеддинг иконки больше не подозреваются.
                foreach (var id in embeddingsById.Keys)
                    _crashSuspects.Remove(id);

                // После падения сервиса или уступки пользователю непройденные иконки
                // провалом не считаются.
                if (!serviceProblem && !yieldedToUser)
                {
                    foreach (var id in pathToId.Values.Where(id => !embeddingsById.ContainsKey(id)))
                        CountFailure(id, "no embedding");
                }

                var updates = new List<ColorProvider.ColorProvider.IconEmbeddingUpdate>();
                var normalizedById = new Dictionary<long, float[]>();
                foreach (var kv in embeddingsById)
                {
                    var normalized = kv.Value;
                    // Normalize works in place on the array. That is safe because
                    // CollectEmbeddings cloned it. The same normalized array feeds both the
                    // encoded column value and the in-memory index.
                    IconAiIndex.Normalize(normalized);
                    normalizedById[kv.Key] = normalized;

                    var update = byId[kv.Key].Update;
                    update.Embedding = IconEmbeddingCodec.Encode(normalized);
                    updates.Add(update);
                }

                if (updates.Count == 0)
                    return serviceProblem ? ServiceProblem : yieldedToUser ? YieldedToUser : 0;

                // A failed write throws, so Run logs it and waits ErrorWaitMs. Identities are not
                // recorded for it.
                if (!provider.UpdateIconEmbeddings(updates))
                    throw new InvalidOperationException("UpdateIconEmbeddings failed: " + provider.Connector.LastError?.Message);

                // Identities are recorded before verification. If a later batch offers the same
                // identity still without an embedding, LoadBatch treats the write as rejected and
                // skips the icon.
                foreach (var id in normalizedById.Keys)
                    _writtenIdentities.Add(byId[id].IdentityKey);

                // Проверка, какие записи действительно сохранены: отказ триггера
                // неотличим от успеха UPDATE.
                HashSet<long> stored = null;
                try
                {
                    stored = provider.GetStoredIconEmbeddings(updates);
                }
                catch (Exception verifyEx)
                {
                    Logging.Instance.Error(verifyEx, "IconEmbeddingScanner: can't confirm written embeddings");
                }

                // With no confirmation, the whole index is invalidated rather than trusting
                // unverified rows. The batch still counts as updates.Count.
                if (stored == null)
                {
                    // Проверить не удалось — индекс перестроится заново.
                    IconAiIndex.Invalidate();

                    // A service problem or a yield still takes priority over the count, so the
                    // main loop applies backoff or a short yield even after partial writes.
                    return serviceProblem ? ServiceProblem : yieldedToUser ? YieldedToUser : updates.Count;
                }

                var verified = normalizedById.Where(kv => stored.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value);
                IconAiIndex.AddOrUpdate(provider, verified);

                return serviceProblem ? ServiceProblem : yieldedToUser ? YieldedToUser : verified.Count;
            }
            finally
            {
                try
                {
                    Directory.Delete(sessionDir, true);
                }
                catch
                {
                    // AI-процесс может ещё держать картинки
                }
            }
        }

        /// <summary>
        /// Проверка живости сервиса на синтетической картинке: сервис жив, если вернул
        /// для неё непустой эмбеддинг.
        /// </summary>
        static bool ProbeService(string tempDir)
        {
            // The canary is written into the batch folder, so it is removed together with that
            // folder.
            var canary = Path.Combine(tempDir, "canary.png");
            using (Bitmap bitmap = new Bitmap(224, 224, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    int size = 224;
                    g.Clear(Color.White);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.FillEllipse(Brushes.Black, size * 0.15f, size * 0.15f, size * 0.4f, size * 0.4f);
                    g.FillRectangle(Brushes.Black, size * 0.45f, size * 0.45f, size * 0.4f, size * 0.4f);
                }
                bitmap.Save(canary, ImageFormat.Png);
            }
            var results = AssetAIQuery.QueryAnalyzeImages(new[] { canary }, ConnectTimeoutMs);
            return results != null && results.Any(r => r?.Embedding != null && r.Embedding.Length > 0);
        }

        /// <summary>
        /// Растущая пауза после срыва батча: удваивается с каждым сорванным батчем подряд,
        /// от WaitServiceMs до MaxServiceBackoffMs, и сбрасывается после успешного батча.
        /// </summary>
        static int GetServiceBackoffMs()
        {
            // Worked example: 1 failed batch waits 30 s, 2 wait 60 s, 3 wait 120 s, 4 wait 240 s,
            // 5 wait 480 s. From 6 on, the wait is capped at 600 s.
            long ms = WaitServiceMs;
            // The loop stops once the cap is reached, and the value is a long, so large failure
            // streaks cannot overflow.
            for (int i = 1; i < _failedBatchesInRow && ms < MaxServiceBackoffMs; i++)
                ms *= 2;
            return (int)Math.Min(ms, MaxServiceBackoffMs);
        }

        static IconsLoader GetRenderLoader(ColorProvider.ColorProvider provider)
        {
            // The loader is rebuilt when the provider changes, because it renders from that
            // provider's data. The previous one is disposed first.
            if (_renderLoader == null || !ReferenceEquals(_renderLoaderSource, provider))
            {
                _renderLoader?.Dispose();
                _renderLoader = new IconsLoader(Color.Black, provider);
                _renderLoaderSource = provider;
            }

            return _renderLoader;
        }

        static Dictionary<long, float[]> CollectEmbeddings(
            IEnumerable<AssetAIQuery.ExternalImageAnalysis> results,
            Dictionary<string, long> pathToId)
        {
            var map = new Dictionary<long, float[]>();
            foreach (var result in results)
            {
                // Results without a path or with an empty embedding are ignored. Paths match
                // case-insensitively through pathToId's comparer.
                if (result?.Path == null || result.Embedding == null || result.Embedding.Length == 0)
                    continue;
                if (pathToId.TryGetValue(result.Path, out var id))
                    map[id] = (float[])result.Embedding.Clone();
            }

            return map;
        }

        /// <summary>Сколько раз эта иконка «совпала» со смертями сервиса. От CrashSuspectLimit её батч идёт по одной иконке.</summary>
        static int GetCrashSuspicion(long iconId)
        {
            return _crashSuspects.TryGetValue(iconId, out var n) ? n : 0;
        }

        static void CountFailure(long iconId, string reason)
        {
            // TryGetValue leaves attempts at 0 for an unseen icon, so the first failure records 1.
            _iconFailures.TryGetValue(iconId, out var attempts);
            _iconFailures[iconId] = ++attempts;
            // The third failure marks the icon failed until the provider changes.
            if (attempts >= MaxIconAttempts)
            {
                MarkFailed(iconId, reason + ", " + attempts + " attempts");
            }
            else
            {
                Logging.Instance.Debug(string.Format("IconEmbeddingScanner: icon {0} {1} (attempt {2} of {3})", iconId, reason, attempts, MaxIconAttempts));
            }
        }

        static void MarkFailed(long iconId, string reason)
        {
            lock (_failedIds)
            {
                _failedIds.Add(iconId);
            }

            Logging.Instance.Debug(string.Format("IconEmbeddingScanner: skip icon {0} ({1})", iconId, reason));
        }

        static int GetCurrentProcessId()
        {
            using (var process = Process.GetCurrentProcess())
            {
                return process.Id;
            }
        }

        static bool IsClassifying()
        {
            try
            {
                // Classification is signalled by a named event. If the event does not exist, or
                // opening it throws, this counts as not classifying.
                if (EventWaitHandle.TryOpenExisting("PrinotixAssetAI_Classifying", out var evt))
                {
                    using (evt)
                        return evt.WaitOne(0);
                }
            }
            catch (Exception)
            {
                // событие недоступно — считаем, что классификации нет
            }

            return false;
        }
    }
}
