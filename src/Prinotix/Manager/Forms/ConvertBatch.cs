using System.Diagnostics;

namespace Prinotix.Manager.Forms
{
    /// <summary>
    /// 이미지 변환 배치를 병렬(제한된 동시성)로 실행.
    ///
    /// 핵심 원칙:
    ///  - 의미적 그룹(같은 출력 키, 같은 원본, 출력 대상이 다른 파일의 원본인 경우) 단위로
    ///    Union-Find 병합하여, 같은 그룹은 한 스레드에서 순차 처리한다.
    ///  - 취소(중지/DiskFull) 시 아직 시작하지 않은 항목은 즉시 건너뛴다.
    /// </summary>
    internal static class ConvertBatch
    {
        /// <summary>파일 크기(바이트) — 읽기 실패(공유 잠금·소실)는 0으로 간주</summary>
        private static long ReadSize(string file)
        {
            // A missing or locked file counts as 0 bytes, so it adds nothing to the byte-based
            // estimate but still counts as one started file.
            try { return new System.IO.FileInfo(file).Length; }
            catch (System.Exception) { return 0; }
        }

        /// <summary>
        /// 남은 시간 추정 (순수 함수 — 스레드 세이프).
        /// bytesDone > 0 이면 바이트 비율(파일 크기 편차에 강함), 아니면 파일 수 비율.
        /// filesDone이 0이거나 filesTotal 이상이면 null(미확정).
        /// </summary>
        internal static System.TimeSpan? EstimateRemaining(System.TimeSpan elapsed, int filesDone, int filesTotal,
                                                           long bytesDone, int filesStarted, long bytesStarted)
        {
            // With nothing done there is no rate to scale, and once every file is done there is
            // nothing left to estimate.
            if (filesDone <= 0 || filesDone >= filesTotal) { return null; }

            // Byte ratio is used only once some bytes are done; otherwise dividing by bytesDone
            // would be a division by zero.
            if (bytesDone > 0 && filesStarted > 0)
            {
                // 시작한 파일의 평균 크기로 전체 바이트를 추정 (이미 시작한 바이트보다 작지 않게)
                double j = System.Math.Max(bytesStarted, (double)bytesStarted / filesStarted * filesTotal);
                // Clamped at zero because bytesDone can exceed the projected total when the
                // started files were larger than average.
                double remaining = System.Math.Max(0.0, j - bytesDone);
                // Example: 20 s for 50 MB done, 150 MB projected, 100 MB remaining, gives 40 s.
                return System.TimeSpan.FromTicks((long)(elapsed.Ticks / (double)bytesDone * remaining));
            }
            // Integer tick division; e.g. 30 s for 3 of 10 files gives 10 s per file times 7, so
            // 70 s.
            return System.TimeSpan.FromTicks(elapsed.Ticks / filesDone * (filesTotal - filesDone));
        }

        /// <summary>병렬도 — 코어 수 절반(최소 1), 상한 8</summary>
        internal static int GetMaxDegreeOfParallelism()
        {
            // Example: 6 cores give 3 workers, 2 cores give 1, 32 cores are capped at 8.
            return System.Math.Max(1, System.Math.Min(8, System.Environment.ProcessorCount / 2));
        }

        /// <summary>
        /// 배치 실행. 그룹 단위로 병렬 처리하며 각 그룹 안의 파일은 순차 변환한다.
        /// </summary>
        internal static void Run(System.Collections.Generic.IReadOnlyList<string> files, int maxDegree,
                                 ImageConverter converter,
                                 System.Func<bool> isCancelled,
                                 System.Action<long> onFileStarted, System.Action<int, long> onProgress)
        {
            // Shared by all workers, so it is only advanced through Interlocked.Increment.
            int completed = 0;
            System.Threading.Tasks.ParallelOptions options =
                new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = System.Math.Max(1, maxDegree) };

            // Groups run in parallel, but files inside one group stay sequential on one worker, so
            // related outputs never race.
            System.Threading.Tasks.Parallel.ForEach(BuildConversionGroups(files), options,
                (string[] group, System.Threading.Tasks.ParallelLoopState state) =>
            {
                foreach (string file in group)
                {
                    // Checked before each file, so a stop or full disk skips every file not yet
                    // started; a file already converting finishes.
                    if (isCancelled() || converter.DiskFull)
                    {
                        // Stop keeps new groups from starting; groups already running notice the
                        // flag at their next file.
                        state.Stop();
                        return;
                    }
                    try
                    {
                        // Measured before conversion because the output may replace or change the
                        // source.
                        long bytes = ReadSize(file);                          // Convert 전에 측정 (원본 기준)
                        onFileStarted?.Invoke(bytes);
                        converter.ConvertFile(file);
                        // The count reports files finished rather than succeeded; a throwing file
                        // is never counted here.
                        onProgress?.Invoke(System.Threading.Interlocked.Increment(ref completed), bytes);
                    }
                    catch (System.Exception ex)
                    {
                        // One failing file is logged and skipped so the rest of its group still
                        // runs.
                        Trace.WriteLine("Convert worker error: " + file + " | " + ex);
                    }
                }
            });
        }

        /// <summary>
        /// 변환 대상 파일들을 같은 출력 키, 같은 원본 경로, 또는 출력 대상이 다른 파일의 원본인 경우
        /// 하나의 그룹으로 묶는다.
        /// 출력키 계산 실패 시 고유 센티널 키가 되어 다른 파일과 묶이지 않는다.
        /// 각 그룹은 매니페스트 순서를 유지하고, 그룹들은 첫 파일의 매니페스트 순서로 정렬된다.
        /// </summary>
        internal static System.Collections.Generic.List<string[]> BuildConversionGroups(System.Collections.Generic.IReadOnlyList<string> files)
        {
            int[] parent = new int[files.Count];
            for (int i = 0; i < parent.Length; i++) { parent[i] = i; }

            int Find(int x)
            {
                // Path halving shortens chains while walking up to the root.
                while (parent[x] != x) { parent[x] = parent[parent[x]]; x = parent[x]; }
                return x;
            }
            // 병합 시 더 낮은 인덱스(매니페스트 첫 파일)를 루트로 — 그룹 식별 결정성 보장
            void Union(int a, int b)
            {
                int ra = Find(a);
                int rb = Find(b);
                // The lower index always becomes the root, so a root is the first file of its
                // group in manifest order.
                if (ra != rb) { parent[System.Math.Max(ra, rb)] = System.Math.Min(ra, rb); }
            }

            string[] outputKeys = new string[files.Count];
            System.Collections.Generic.Dictionary<string, int> keyOwner =
                new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.Ordinal);
            System.Collections.Generic.Dictionary<string, int> pathOwner =
                new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.Ordinal);

            for (int i = 0; i < files.Count; i++)
            {
                // A failed prediction gives a "?"-prefixed key, which does not collide with real
                // full-path keys.
                outputKeys[i] = ConvertPaths.PredictOutputKey(files[i]);
                if (keyOwner.TryGetValue(outputKeys[i], out int existing))
                {
                    Union(i, existing);            // 같은 출력 내용 → 순차 처리로 번호부여 결정성 확보
                }
                else
                {
                    keyOwner[outputKeys[i]] = i;
                }

                try
                {
                    // Upper-cased so paths that differ only in case, as on case-insensitive
                    // Windows volumes, count as the same file.
                    string fullPath = System.IO.Path.GetFullPath(files[i]).ToUpperInvariant();
                    if (pathOwner.TryGetValue(fullPath, out int samePath))
                    {
                        Union(i, samePath);        // 같은 원본 중복 → 순차 처리
                    }
                    else
                    {
                        pathOwner[fullPath] = i;
                    }
                }
                catch (System.Exception) { /* 경로 정규화 실패 — 출력 단계에서 오류 처리됨 */ }
            }

            // 출력 대상이 다른 파일의 원본과 같은 경우 병합
            for (int i = 0; i < files.Count; i++)
            {
                // Output keys and path keys use the same upper-cased full-path form, so a direct
                // lookup finds a file whose output would overwrite another file's source.
                if (pathOwner.TryGetValue(outputKeys[i], out int owner))
                {
                    Union(i, owner);
                }
            }

            // 그룹(루트) → 아이템 매니페스트 순서로 수집
            System.Collections.Generic.SortedDictionary<int, System.Collections.Generic.List<string>> grouped =
                new System.Collections.Generic.SortedDictionary<int, System.Collections.Generic.List<string>>();
            // Iterating in manifest order keeps each group's files in their original order.
            for (int i = 0; i < files.Count; i++)
            {
                int root = Find(i);
                if (!grouped.TryGetValue(root, out System.Collections.Generic.List<string> list))
                {
                    grouped[root] = list = new System.Collections.Generic.List<string>();
                }
                list.Add(files[i]);
            }
            // 루트 인덱스 순으로 각 그룹의 파일 목록만 남긴다
            return System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Select(grouped.Values, (list) => list.ToArray()));
        }
    }
}
