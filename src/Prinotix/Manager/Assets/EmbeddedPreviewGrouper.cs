/*
 * Works out how many distinct asset groups remain once .max and .maxc files whose embedded
 * thumbnails look alike are merged, using image embeddings from the AssetAI service.
 * CountMergedGroups extracts each thumbnail and drops missing or nearly uniform ones via
 * IsEmptyScene. It writes the rest as PNGs to a temporary folder, sends them to AssetAI in batches
 * through QueryWithTimeout, and joins group keys in a union-find when both the embedding dot
 * product and the key Dice score clear their thresholds. A refusal, timeout, cancellation or
 * exception returns the plain distinct-key count instead.
 */
namespace Prinotix.Manager.Assets
{
    using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Threading.Tasks;
	using System.Windows.Forms;

    using Drawing;
    using StringComparsions;

    using Shared;

	/// <summary>
	/// Uses the native Max embedded thumbnail as an AssetAI-query-only evidence source.
	/// </summary>
	internal static class EmbeddedPreviewGrouper
	{
		/// <summary>
		/// A pair merges only if the embedding dot product is at least 0.92 and the key Dice score
		/// at least 0.50; a preview counts as an empty scene when under 1% of sampled pixels differ
		/// from the median luminance by more than 25.
		/// </summary>
		private const double ClipThreshold = 0.92;
		private const double NameDiceThreshold = 0.50;
		private const double MinForegroundRatio = 0.01;
		private const int MaxModels = 20;
		private const int QueryTimeoutMs = 30 * 1000;
		private static readonly TimeSpan QueryCooldown = TimeSpan.FromMinutes(5);
		private static readonly Size ThumbnailSize = new Size(512, 512);
		/// <summary>
		/// Static, so one timeout suppresses AssetAI queries for every caller until the cooldown
		/// passes.
		/// </summary>
		private static DateTime _queryDisabledUntil = DateTime.MinValue;

		internal static int CountMergedGroups(IDictionary<string, string> groupKeyByFile, Func<bool> isCancelled, Action<string> log)
		{
			var keys = groupKeyByFile.Values.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
			// Union-find forest over the distinct keys, each starting as its own root; the number
			// of distinct roots at the end is the result.
			var parent = keys.ToDictionary(key => key, key => key, StringComparer.OrdinalIgnoreCase);
			var nativeFiles = groupKeyByFile.Keys
				.Where(file => file.EndsWith(".max", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".maxc", StringComparison.OrdinalIgnoreCase))
				.ToList();
			// Outside 2 to 20 native files the unmerged key count is returned as is; at 20 files
			// the pair loop below compares up to 190 pairs.
			if (nativeFiles.Count < 2 || nativeFiles.Count > MaxModels) return keys.Count;
			if (DateTime.UtcNow < _queryDisabledUntil)
			{
				log("[FreeImages] embedded preview merge skipped: AssetAI did not answer recently");
				return keys.Count;
			}
			if (!AssetAIQuery.IsServiceRunning())
			{
				log("[FreeImages] embedded preview merge skipped: AssetAI is not running");
				return keys.Count;
			}

            var tempFolder = Path.Combine(Path.GetTempPath(), "Prinotix", "assign-preview", Guid.NewGuid().ToString("N"));
			// Finds a key's root, pointing each visited node at its grandparent (path halving) so
			// later lookups take fewer steps.
			string Root(string key)
			{
				while (!parent[key].Equals(key, StringComparison.OrdinalIgnoreCase))
				{
					parent[key] = parent[parent[key]];
					key = parent[key];
				}
				return key;
			}

			try
			{
				Directory.CreateDirectory(tempFolder);
                var candidates = new List<(string File, string Key, string Path)>();
				foreach (var file in nativeFiles)
				{
					if (isCancelled()) return keys.Count;
					using (var bitmap = Thumbnail.GetMaxImage(file, ThumbnailSize))
					{
						if (bitmap == null)
						{
							log("[FreeImages] " + Path.GetFileName(file) + ": no embedded preview");
							continue;
						}
						if (IsEmptyScene(bitmap))
						{
							log("[FreeImages] " + Path.GetFileName(file) + ": embedded preview is an empty scene");
							continue;
						}
						// Named by candidate index, which keeps names unique inside this call's
						// own GUID-named folder.
						var path = Path.Combine(tempFolder, candidates.Count + ".png");
						bitmap.Save(path, ImageFormat.Png);
						candidates.Add((file, groupKeyByFile[file], path));
					}
				}
				// Merging only joins different keys, so if the usable previews span fewer than two
				// keys the count cannot change.
				if (candidates.Select(item => item.Key).Distinct(StringComparer.OrdinalIgnoreCase).Count() < 2) return keys.Count;
				// Keep this parallel to candidates after failed/skipped rows were filtered out.
				var embeddings = new float[candidates.Count][];
				// Queries in batches of five; embeddings[i + j] keeps each result aligned with
				// candidates[i + j].
				for (int i = 0; i < candidates.Count; i += 5)
				{
					if (isCancelled()) return keys.Count;
					var after = candidates.Skip(i).Take(5).Select(item => item.Path).ToList();
					var results = QueryWithTimeout(after, isCancelled, log);
					// A missing or mis-sized answer aborts the whole merge, because results are
					// matched to paths by position.
					if (results == null || results.Length != after.Count)
					{
						log("[FreeImages] embedded preview merge skipped: AssetAI did not answer");
						return keys.Count;
					}
					for (int j = 0; j < results.Length; j++)
					{
						// A failure for one image only nulls that embedding, and the pair loop
						// skips any pair containing it.
						embeddings[i + j] = results[j] != null && results[j].Success ? results[j].Embedding : null;
					}
				}
				for (int i = 0; i < candidates.Count; i++)
				{
					for (int j = i + 1; j < candidates.Count; j++)
					{
						if (embeddings[i] == null || embeddings[j] == null) continue;
						// Keys already joined, directly or through other pairs, are not compared
						// again.
						if (Root(candidates[i].Key).Equals(Root(candidates[j].Key), StringComparison.OrdinalIgnoreCase)) continue;
						var clip = Dot(embeddings[i], embeddings[j]);
						// An empty key counts as a full name match, leaving the decision to the
						// image score alone.
						var similarity = candidates[i].Key.Length == 0 || candidates[j].Key.Length == 0 ? 1 : DiceCoefficient.GetCoefficient(candidates[i].Key, candidates[j].Key);
						log($"[FreeImages] {Path.GetFileName(candidates[i].File)} ~ {Path.GetFileName(candidates[j].File)}: clip={clip:F3} name={similarity:F2}");
						if (clip < ClipThreshold || similarity < NameDiceThreshold) continue;
						// Hangs j's root under i's root, joining both whole groups.
						parent[Root(candidates[j].Key)] = Root(candidates[i].Key);
					}
				}
				// Counts distinct roots over every file's key, not only the native candidates, so
				// groups without native files still count once each.
				return groupKeyByFile.Values.Select(Root).Distinct(StringComparer.OrdinalIgnoreCase).Count();
			}
			catch (Exception ex)
			{
				log("[FreeImages] embedded preview merge failed: " + ex.Message);
				return keys.Count;
			}
			finally
			{
				// Best-effort cleanup; a failed delete neither replaces the returned count nor
				// throws.
				try { Directory.Delete(tempFolder, true); } catch (Exception) { }
			}
		}

		/// <summary>
		/// Runs the AssetAI request on the thread pool and polls it, pumping the Windows message
		/// loop every 30 ms so a UI-thread caller stays responsive; returns null on cancellation,
		/// timeout or failure.
		/// </summary>
		internal static Shared.AssetAIQuery.ExternalImageAnalysis[] QueryWithTimeout(IList<string> paths, Func<bool> isCancelled, Action<string> log)
		{
			var task = Task.Run(() => AssetAIQuery.QueryAnalyzeImages(paths, 1000));
			var started = DateTime.UtcNow;
			while (!task.IsCompleted)
			{
				Application.DoEvents();
                System.Threading.Thread.Sleep(30);
				// On cancel or timeout only the wait stops; the background task is left running.
				if (isCancelled()) return null;
				if ((DateTime.UtcNow - started).TotalMilliseconds > QueryTimeoutMs)
				{
					log(string.Format("[FreeImages] AssetAI did not answer within {0} s", QueryTimeoutMs / 1000));
					// Starts the five-minute cooldown that CountMergedGroups checks before doing
					// any work.
					_queryDisabledUntil = DateTime.UtcNow + QueryCooldown;
					return null;
				}
			}
			if (task.IsFaulted || task.IsCanceled)
			{
				// GetBaseException unwraps the task's AggregateException to the underlying error
				// message.
				log("[FreeImages] AssetAI request failed: " + task.Exception?.GetBaseException().Message);
				return null;
			}
            return task.Result;
        }

        private static double Dot(float[] a, float[] b)
        {
            // Sums over the shorter vector; the raw sum is compared with ClipThreshold, with no
            // normalization here.
            var count = Math.Min(a.Length, b.Length);
            double sum = 0;
            for (int i = 0; i < count; i++) sum += a[i] * b[i];
            return sum;
        }

        private static bool IsEmptyScene(Bitmap bitmap)
        {
            var width = bitmap.Width;
            var height = bitmap.Height;
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var stride = data.Stride;
                var bytes = new byte[Math.Abs(stride) * height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                // Samples a central window: for a 512 by 512 bitmap, columns 25 to 485 and rows 76
                // to 459, 461 × 384 = 177,024 pixels, so 1,770 or fewer foreground pixels means
                // empty.
                var left = (int)(width * 0.05);
                var right = (int)(width * 0.95);
                var top = (int)(height * 0.15);
                var bottom = (int)(height * 0.90);
                int[] mainColors = new int[256];
                int count = 0;
                for (var y = top; y < bottom; y++)
                    for (var x = left; x < right; x++)
                    {
                        var i = y * stride + x * 4;
                        // Format32bppArgb pixels lie in memory as blue, green, red, alpha, so this
                        // applies BT.601 luma weights and stays within 0 to 255.
                        var luminance = (int)(0.114 * bytes[i] + 0.587 * bytes[i + 1] + 0.299 * bytes[i + 2]);
                        mainColors[luminance]++;
                        count++;
                    }
                if (count == 0) return true;
                var peak = 0;
                var cumulative = 0;
                // Walks the histogram to the median luminance, treated as the background level;
                // the index stops at 255 at most.
                for (; peak < 255; peak++)
                    if ((cumulative += mainColors[peak]) >= count / 2) break;
                int foreground = 0;
                // Pixels more than 25 levels away from that median count as foreground.
                for (int v = 0; v < 256; v++) if (Math.Abs(v - peak) > 25) foreground += mainColors[v];
                return (double)foreground / count < MinForegroundRatio;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
