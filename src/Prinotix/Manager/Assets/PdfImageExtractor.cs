/*
 * Extracts product images from PDF catalogs with PdfPig and System.Drawing in four modes: placed
 * images paired with nearby model-number captions, one full-page image per page cropped to its
 * content area, tiles cut from a large sheet image, and images inside annotation appearance
 * streams cropped to a white frame. Each entry point rejects oversized files and documents over
 * 300 pages, polls the cancel callback once per page, and turns exceptions raised while reading
 * into a log line and an empty list. In caption mode, ExtractPage filters and un-mirrors images,
 * pairs captions, spreads them across rows and the page, and sorts by reading order.
 */
#region 引用

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Graphics.Operations.SpecialGraphicsState;

using UglyToad.PdfPig.Tokens;

#endregion

namespace Prinotix.Manager.Assets
{
    /// <summary>
    /// 从 PDF 目录中按版面顺序抽取产品图像
    /// </summary>
    internal static class PdfImageExtractor
    {
        /// <summary>
        /// 背景铺满整页的图像不作为产品图像
        /// </summary>
        private const double BackgroundAreaRatio = 0.8;

        /// <summary>
        /// 装饰性小图忽略阈值
        /// </summary>
        private const double MinImageSide = 50;

        /// <summary>
        /// 页眉条高度
        /// </summary>
        private const double HeaderHeight = 100;

        /// <summary>
        /// 解析的最大页数，超过即跳过
        /// </summary>
        private const int MaxPages = 300;

        /// <summary>
        /// 超过该大小的 PDF 不解析，避免异常文件拖垮进程
        /// </summary>
        private const long MaxFileSize = 300 * 1024 * 1024;

        /// <summary>
        /// 标注位于图像内侧（底边以上）的判定范围
        /// </summary>
        private const double CaptionInside = 60;

        /// <summary>
        /// 标注位于图像下方的判定范围
        /// </summary>
        private const double CaptionBelow = 80;

        /// <summary>
        /// 标注与图像横向可超出的最大距离
        /// </summary>
        private const double CaptionSideTolerance = 15;

        /// <summary>
        /// 编号与带前缀名称之间允许的最大距离
        /// </summary>
        private const double NumberToNameDistance = 200;

        /// <summary>
        /// 编号与分隔下划线的垂直容差（编号与名称不完全等高时）
        /// </summary>
        private const double UnderscoreVerticalTolerance = 10;



        /// <summary>
        /// 整页模式：版面分析的取样宽度
        /// </summary>
        private const int PageProbeWidth = 256;

        /// <summary>
        /// 整页模式：页边背景色的容差
        /// </summary>
        private const int PageBackgroundTolerance = 24;

        /// <summary>
        /// 整页模式：相邻像素视为不同内容的阈值
        /// </summary>
        private const int PageEdgeStep = 30;

        /// <summary>
        /// 整页模式：页眉/页脚分界须在该比例的页面上一致出现
        /// </summary>
        private const double PageCutQuorum = 0.6;

        /// <summary>
        /// 解码后像素数据的上限
        /// </summary>
        private const long MaxDecodedImageBytes = 256 * 1024 * 1024;

        /// <summary>
        /// 框线判定：三个通道均不低于该值即视为白色
        /// </summary>
        private const int FrameWhiteLevel = 225;

        /// <summary>
        /// 判定为框线所需的覆盖比例（框线可能含弧形端头，不会到顶到底）
        /// </summary>
        private const double FrameLineFraction = 0.6;

        /// <summary>
        /// 框线内侧的留边，避免把线本身裁进图像
        /// </summary>
        private const int FrameInset = 3;

        /// <summary>
        /// 编号与紧随的名称之间最大间距
        /// </summary>
        private const double LeadingNumberGap = 150;


        /// <summary>
        /// 判断 PDF 是否过大：true 表示不解析（异常文件会吃光内存）
        /// </summary>
        private static bool IsTooLarge(string pdfFile, Action<string> log)
        {
            // FileInfo.Length throws when the file is missing or unreadable, so the size check is
            // guarded on its own.
            try
            {
                // MaxFileSize is 300 × 1024 × 1024 = 314,572,800 bytes, and a file of exactly that
                // size still passes.
                if (new FileInfo(pdfFile).Length <= MaxFileSize) return false;
            }
            catch (Exception)
            {
                // An unreadable size counts as "not too large", so the caller goes on to
                // PdfDocument.Open. That call sits inside the caller's try and reports the real
                // error there.
                return false;
            }

            // Only the oversize case is logged here, so callers do not log the skip again.
            log($"[PdfCatalog] {pdfFile}: file too large, skipped");
            return true;
        }


        /// <summary>
        /// 抽取 PDF 中摆放在页面上的产品图像，按页码和阅读顺序排列，并配对型号标注
        /// </summary>
        internal static List<PdfCatalogImage> Extract(string pdfFile,
                                                      Func<bool> isCancelled,
                                                      Action<string> log)
        {
            // Returned as-is, and empty, when the file is skipped before any page is read.
            var images = new List<PdfCatalogImage>();

            try
            {
                if (IsTooLarge(pdfFile, log)) return images;

                // The cast picks the Open overload that takes ParsingOptions rather than another
                // overload that would also accept a null literal.
                using var document = PdfDocument.Open(pdfFile, (ParsingOptions)null);

                // Unlike the other modes, this one logs the page-count skip.
                if (document.NumberOfPages > MaxPages)
                {
                    log($"[PdfCatalog] {pdfFile}: {document.NumberOfPages} pages, skipped");

                    return images;
                }

                // Order runs across the whole file rather than per page, so it gives one global
                // sequence in page-then-reading order.
                var order = 0;

                foreach (var page in document.GetPages())
                {
                    // Cancelling discards everything collected so far rather than returning a
                    // partial result.
                    if (isCancelled()) return new List<PdfCatalogImage>();

                    // ExtractPage already returns each page's images in reading order with
                    // captions attached, so the running counter keeps that order.
                    foreach (var image in ExtractPage(page, log))
                    {
                        // Images without a caption get null ModelNumber, Prefix, Label and
                        // Variant, and IsWire false. InheritCaptionsFromPreviousPage later relies
                        // on the null ModelNumber.
                        images.Add(new PdfCatalogImage
                        {
                            Page = image.Page,
                            Order = order++,
                            ModelNumber = image.Caption?.Number,
                            Prefix = image.Caption?.Prefix,
                            Label = image.Caption?.Label,
                            Variant = image.Caption?.Variant,
                            IsWire = image.Caption?.IsWire ?? false,
                            Data = image.Data,
                            Extension = image.Extension
                        });
                    }
                }

                // Runs only after all pages are collected, because it compares whole pages with
                // their predecessors.
                InheritCaptionsFromPreviousPage(images);
            }
            catch (Exception e)
            {
                // An exception on any page discards the results of every page, not just the
                // failing one.
                log($"[PdfCatalog] {pdfFile}: {e.Message}");

                return new List<PdfCatalogImage>();
            }

            return images;
        }


        /// <summary>
        /// 有标注页与无标注页交替出现时，无标注页的图像沿用上一页的标注
        /// </summary>
        private static void InheritCaptionsFromPreviousPage(List<PdfCatalogImage> images)
        {
            // Groups keep the list's internal order, which is reading order, and are sorted by
            // page number. Pages with no extracted images do not appear at all.
            var pages = images.GroupBy(i => i.Page).OrderBy(g => g.Key).ToList();

            // A page counts as unlabeled only when none of its images has a model number.
            var unlabeled = pages.Where(g => g.All(i => i.ModelNumber == null)).ToList();

            // Nothing to inherit when every page is labeled or when no page is labeled.
            if (unlabeled.Count == 0 || unlabeled.Count == pages.Count) return;

            // Pages whose images are all labeled; pages with a mix fall into neither list.
            var labeled = pages.Where(g => g.All(i => i.ModelNumber != null)).ToList();

            // Requires every page to be either fully labeled or fully unlabeled, with the two
            // counts differing by at most one. Example: pages 1 to 5 with 1, 3 and 5 labeled give
            // 3 + 2 = 5 and a difference of 1, so the check passes.
            if (labeled.Count + unlabeled.Count != pages.Count || Math.Abs(labeled.Count - unlabeled.Count) > 1)
            {
                return; //编号体系不连贯，无法判断
            }

            var byPage = pages.ToDictionary(g => g.Key);

            // Every unlabeled page must have a page numbered exactly one lower among the
            // image-bearing pages, and that page must be fully labeled. A single miss, such as
            // page 2 unlabeled with page 1 holding no images, cancels inheritance for the whole
            // file.
            if (unlabeled.Any(g => !byPage.TryGetValue(g.Key - 1, out var prev) ||
                                   !prev.All(i => i.ModelNumber != null)))
            {
                return;
            }

            foreach (var group in unlabeled)
            {
                // Takes the caption of the previous page's first image in reading order; its
                // ModelNumber is non-null by the check above.
                var caption = byPage[group.Key - 1].First();

                foreach (var image in group)
                {
                    // Only ModelNumber, Prefix and Label are copied; Variant and IsWire of the
                    // receiving images stay as they were.
                    image.ModelNumber = caption.ModelNumber;
                    image.Prefix = caption.Prefix;
                    image.Label = caption.Label;
                }
            }
        }


        /// <summary>
        /// 当作一页就是一个产品：页面背景图便是产品图像
        /// </summary>
        internal static List<PdfCatalogImage> ExtractFullPages(string pdfFile,
                                                               Func<bool> isCancelled,
                                                               Action<string> log)
        {
            // Returned empty when the file is rejected before opening.
            var images = new List<PdfCatalogImage>();

            // IsTooLarge sits outside the try here, but it catches its own file errors.
            if (IsTooLarge(pdfFile, log)) return images;

            // Page numbers paired with the image bytes. layouts is filled in step with it, so
            // index i in both lists describes the same page.
            var pages = new List<KeyValuePair<int, byte[]>>();
            var layouts = new List<PageLayout>();

            try
            {
                using var document = PdfDocument.Open(pdfFile, (ParsingOptions)null);

                // This mode returns empty for too many pages without logging.
                if (document.NumberOfPages > MaxPages) return images;

                foreach (var page in document.GetPages())
                {
                    // Cancelling discards every page gathered so far.
                    if (isCancelled()) return new List<PdfCatalogImage>();

                    // Page area in PDF user-space units, which is the same space as the image
                    // bounds it is compared with.
                    var pageArea = page.Width * page.Height;

                    //面积达到页面的 90% 即判定为整页图像，取面积最大的那一个
                    var image = page.GetImages()
                                    .Select(i => new
                                    {
                                        Image = i,
                                        Area = (i.Bounds.Right - i.Bounds.Left) * (i.Bounds.Top - i.Bounds.Bottom)
                                    })
                                    .Where(i => i.Area >= pageArea * 0.9)
                                    .OrderByDescending(i => i.Area)
                                    .Select(i => i.Image)
                                    .FirstOrDefault();

                    // The mode is all-or-nothing: a single page without an image covering 90% of
                    // the page makes the whole file unsuitable, and nothing is returned.
                    if (image == null) return new List<PdfCatalogImage>();

                    // The extension is not needed here, because CropPage later re-encodes every
                    // page as JPEG.
                    var (bytes, extension) = GetBytes(image);

                    // A page image that cannot be turned into bytes also aborts the whole file.
                    if (bytes == null) return new List<PdfCatalogImage>();

                    // The page's content stream is scanned to find how this image was placed, so
                    // that mirrored placements can be undone.
                    var placement = FindPlacement(ReadPlacements(page), image);

                    if (placement != null && (placement.FlipX || placement.FlipY))
                    {
                        // If flipping fails, the unflipped bytes are kept rather than dropping the
                        // page.
                        bytes = Flip(bytes, placement.FlipX, placement.FlipY) ?? bytes;
                    }

                    PageLayout layout;

                    // The bitmap is decoded from the possibly flipped bytes, so the layout
                    // coordinates match the pixels that CropPage will later cut.
                    using (var stream = new MemoryStream(bytes))
                    using (var source = new Bitmap(stream))
                    {
                        // Only the layout is kept; the bitmap is disposed at once, and CropPage
                        // decodes the bytes again later.
                        layout = FindPageLayout(source);
                    }

                    // The key is PdfPig's 1-based page number, which is carried into
                    // PdfCatalogImage.Page.
                    pages.Add(new KeyValuePair<int, byte[]>(page.Number, bytes));
                    layouts.Add(layout);
                }

                //每一页都是同一张整页背景就不是产品图像
                if (pages.Count >= 2 && pages.All(page => page.Value.SequenceEqual(pages[0].Value)))
                {
                    // Byte-identical images on every page (at least two pages) mean a repeated
                    // page background, so the file yields nothing.
                    log($"[PdfCatalog] {pdfFile}: the same full-page image on all {pages.Count} pages (page background), not used");

                    return new List<PdfCatalogImage>();
                }

                // A second pass is needed because ResolvePageFrame must compare each page's layout
                // against all the other pages' layouts.
                for (var index = 0; index < pages.Count; index++)
                {
                    if (isCancelled()) return new List<PdfCatalogImage>();

                    // The frame is in source pixels and keeps only header and footer cuts that
                    // recur on most pages.
                    var frame = ResolvePageFrame(layouts[index], layouts);

                    // Order equals the current count, so it runs 0, 1, 2 and so on without gaps.
                    // The data is always re-encoded JPEG.
                    images.Add(new PdfCatalogImage
                    {
                        Page = pages[index].Key,
                        Order = images.Count,
                        Data = CropPage(pages[index].Value, frame),
                        Extension = ".jpg"
                    });
                }
            }
            catch (Exception e)
            {
                log($"[PdfCatalog] {pdfFile}: {e.Message}");

                return new List<PdfCatalogImage>();
            }

            return images;
        }


        /// <summary>
        /// 图层条模式：一张底图上按位置排开的多块图层画格，每块是一个产品
        /// </summary>
        internal static List<PdfCatalogImage> ExtractSheetTiles(string pdfFile,
                                                                Func<bool> isCancelled,
                                                                Action<string> log)
        {
            // Returned empty when the file is rejected or has too many pages.
            var result = new List<PdfCatalogImage>();

            if (IsTooLarge(pdfFile, log)) return result;

            // Starts at -1 so that the first tile row found becomes group 0. Rows keep counting
            // across pages, so group numbers are unique within the file.
            var group = -1; //画格行的组号，整个文件内递增

            try
            {
                using var document = PdfDocument.Open(pdfFile, (ParsingOptions)null);

                // Returns empty for too many pages without logging.
                if (document.NumberOfPages > MaxPages) return result;

                foreach (var page in document.GetPages())
                {
                    if (isCancelled()) return new List<PdfCatalogImage>();

                    //底图是最大的那张铺底图像（至少占页面 30%）；更小的图像忽略
                    var pageArea = page.Width * page.Height;

                    // Only the single largest image covering at least 30% of the page is cut into
                    // tiles; everything else on the page is ignored.
                    var background = page.GetImages()
                                         .Select(i => new
                                         {
                                             Image = i,
                                             Area = (i.Bounds.Right - i.Bounds.Left) * (i.Bounds.Top - i.Bounds.Bottom)
                                         })
                                         .Where(i => i.Area >= pageArea * 0.3)
                                         .OrderByDescending(i => i.Area)
                                         .Select(i => i.Image)
                                         .FirstOrDefault();

                    // Pages without such an image are skipped, which differs from full-page mode,
                    // where one such page aborts the file.
                    if (background == null) continue;

                    var (bytes, extension) = GetBytes(background);

                    // Undecodable sheet images skip the page only.
                    if (bytes == null) continue;

                    // Both the stream and the bitmap are disposed at the end of each page
                    // iteration. All tiles are cloned and encoded before then.
                    using var stream = new MemoryStream(bytes);
                    using var source = new Bitmap(stream);

                    //底图以镜像矩阵摆放时先翻转像素
                    var placement = FindPlacement(ReadPlacements(page), background);

                    // The bitmap is flipped in place before tile detection, so tile rectangles
                    // refer to the corrected orientation.
                    if (placement != null && (placement.FlipX || placement.FlipY))
                    {
                        source.RotateFlip(placement.FlipX && placement.FlipY ? RotateFlipType.RotateNoneFlipXY
                                : placement.FlipX ? RotateFlipType.RotateNoneFlipX
                                : RotateFlipType.RotateNoneFlipY);
                    }

                    //同一行的画格归为一组
                    var previousRow = -1;

                    // FindTiles returns the tiles of one horizontal band before moving to the
                    // next, and every tile in a band shares Y = band start. A change in Y
                    // therefore marks a new row.
                    foreach (var tile in FindTiles(source))
                    {
                        // previousRow is reset to -1 for each page, and tile Y is never negative,
                        // so each page's first tile always opens a new group.
                        if (tile.Y != previousRow)
                        {
                            previousRow = tile.Y;
                            group++;
                        }

                        // Cloning keeps the source pixel format; the copy is encoded immediately
                        // and disposed at the end of the iteration.
                        using var cropped = source.Clone(tile, source.PixelFormat);

                        // Order counts tiles across the whole file.
                        result.Add(new PdfCatalogImage { Page = page.Number, Order = result.Count, Group = group, Data = SaveJpeg(cropped), Extension = ".jpg" });
                    }
                }
            }
            catch (Exception e)
            {
                // An exception on any page discards every tile from the file.
                log($"[PdfCatalog] {pdfFile}: {e.Message}");

                return new List<PdfCatalogImage>();
            }

            //所有画格都是同一张图片，是整页装饰，不是产品图像
            if (result.Count >= 2 && result.All(tile => tile.Data.SequenceEqual(result[0].Data)))
            {
                // The comparison is done on the encoded JPEG bytes, so only tiles whose pixels
                // encode identically count as the same image.
                log($"[PdfCatalog] {pdfFile}: all {result.Count} sheet tiles are the same image (page background), not used");

                return new List<PdfCatalogImage>();
            }

            return result;
        }


        /// <summary>
        /// 底图上的画格：先按行的深色像素比例找出横条，再在每个横条内按列的深色像素比例找出画格
        /// </summary>
        private static List<Rectangle> FindTiles(Bitmap source)
        {
            // Tiles are found by scanning dark-pixel density first along rows, then along columns
            // inside each row band.
            var width = source.Width;
            var height = source.Height;
            var boxes = new List<Rectangle>();

            //先绘制到 24 位位图再逐像素分析
            using (var probe = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                // Drawing onto a 24bpp bitmap gives exactly three bytes per pixel in B, G, R
                // order, whatever the source format (indexed, 32bpp and so on).
                using (var canvas = Graphics.FromImage(probe))
                {
                    canvas.DrawImage(source, new Rectangle(0, 0, width, height));
                }

                // The pixels are copied out once so that the density loops can read a plain byte
                // array.
                var bitmapData = probe.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                // The buffer size uses the absolute stride and includes row padding; offsets below
                // are computed with the same stride.
                var bytes = new byte[Math.Abs(bitmapData.Stride) * height];

                try
                {
                    Marshal.Copy(bitmapData.Scan0, bytes, 0, bytes.Length);
                }
                finally
                {
                    probe.UnlockBits(bitmapData);
                }

                var stride = Math.Abs(bitmapData.Stride);

                // Brightness is an integer luma with weights 0.114 for B, 0.587 for G and 0.299
                // for R. Example: grey 200,200,200 gives (22800 + 117400 + 59800) / 1000 = 200,
                // which is under 215 and so dark; pure white gives 255 and is not dark.
                Func<int, int, bool> isDark = (x, y) =>
                {
                    var offset = y * stride + x * 3;

                    return (bytes[offset] * 114 + bytes[offset + 1] * 587 + bytes[offset + 2] * 299) / 1000 < 215;
                };

                // Each entry is the fraction of dark pixels in that row, from 0 to 1.
                var rowDensity = new double[height];

                for (var y = 0; y < height; y++)
                {
                    var darkPixels = 0;

                    for (var x = 0; x < width; x++) { if (isDark(x, y)) darkPixels++; }

                    rowDensity[y] = (double)darkPixels / width;
                }

                // Row bands need at least 12% dark pixels per row, gaps of up to 2 lighter rows
                // are bridged, and bands shorter than 5% of the height are dropped. For a
                // 1000-pixel-high sheet the minimum band is 50 rows.
                foreach (var row in Runs(rowDensity, 0.12, (int)(height * 0.05), 2))
                {
                    var columnDensity = new double[width];

                    for (var x = 0; x < width; x++)
                    {
                        var darkPixels = 0;

                        // Column density is measured only within the band's rows, so content in
                        // other bands does not affect the column split.
                        for (var y = row.Start; y <= row.End; y++)
                        {
                            if (isDark(x, y)) darkPixels++;
                        }

                        // The band length is inclusive of both ends, so a band with Start 10 and
                        // End 59 has 50 rows.
                        columnDensity[x] = (double)darkPixels / (row.End - row.Start + 1);
                    }

                    // Within a band, columns must be at least 50% dark, gaps of up to 3 columns
                    // are bridged, and runs narrower than 10% of the width are discarded.
                    foreach (var column in Runs(columnDensity, 0.5, (int)(width * 0.1), 3))
                    {
                        // Runs use inclusive ends, so width and height add one. Every tile in a
                        // band gets the band's full top and height.
                        boxes.Add(new Rectangle(column.Start, row.Start, column.End - column.Start + 1, row.End - row.Start + 1));
                    }
                }
            }

            return boxes;
        }


        /// <summary>
        /// 一维深色分布中超过阈值的连续区间：短小的空隙会被连接，短小的区间丢弃
        /// </summary>
        private static List<Run> Runs(double[] values, double threshold, int minLength, int maxGap)
        {
            // Runs are returned in ascending index order, and no two runs overlap.
            var runs = new List<Run>();

            // The run currently open, or null when none is open.
            Run current = null;

            // Counts the consecutive values below the threshold since the last qualifying value.
            var gap = 0;

            for (var i = 0; i < values.Length; i++)
            {
                if (values[i] >= threshold)
                {
                    // A run opens at the first value that reaches the threshold.
                    current ??= new Run { Start = i };

                    // End only advances on qualifying values. Bridged gaps therefore end up inside
                    // a run, but a trailing gap never extends one.
                    current.End = i;
                    // Any qualifying value resets the gap, so only consecutive low values can
                    // close a run.
                    gap = 0;
                }
                else if (current != null && ++gap > maxGap)
                {
                    // A run closes once the gap exceeds maxGap. With maxGap 2, the pattern high,
                    // low, low, high stays one run, while three lows in a row close it. The run is
                    // kept only if Start..End, counted inclusively, reaches minLength.
                    if (current.End - current.Start + 1 >= minLength) runs.Add(current);

                    current = null;
                    gap = 0;
                }
            }

            // A run still open at the end of the array is kept on the same length rule; any
            // trailing low values are not part of it.
            if (current != null && current.End - current.Start + 1 >= minLength) runs.Add(current);

            return runs;
        }


        /// <summary>
        /// 标注形式的产品图像：页面标注外观流中引用的图像，裁去外框后即产品图像
        /// </summary>
        internal static List<PdfCatalogImage> ExtractAnnotationPosters(string pdfFile,
                                                                       Func<bool> isCancelled,
                                                                       Action<string> log)
        {
            // Returned empty when the file is rejected.
            var images = new List<PdfCatalogImage>();

            if (IsTooLarge(pdfFile, log)) return images;

            try
            {
                using var document = PdfDocument.Open(pdfFile, (ParsingOptions)null);

                // Returns empty for too many pages without logging.
                if (document.NumberOfPages > MaxPages) return images;

                foreach (var page in document.GetPages())
                {
                    if (isCancelled()) return new List<PdfCatalogImage>();

                    // The decoded poster bitmap is owned here and disposed after it has been
                    // cropped and encoded.
                    using var poster = ReadAnnotationPoster(document, page);

                    // Pages without a decodable annotation image contribute nothing.
                    if (poster == null) continue;

                    // At most one image per page comes from this mode.
                    images.Add(new PdfCatalogImage { Page = page.Number, Order = images.Count, Data = CropRenderFrame(poster), Extension = ".jpg" });
                }
            }
            catch (Exception e)
            {
                log($"[PdfCatalog] {pdfFile}: {e.Message}");

                return new List<PdfCatalogImage>();
            }

            return images;
        }


        /// <summary>
        /// 页面标注的外观流（AP/N）资源中引用的第一张可解码图像
        /// </summary>
        private static Bitmap ReadAnnotationPoster(PdfDocument document, Page page)
        {
            // Annotations are read through PdfPig's experimental access, and each is tried in
            // order until one yields an image.
            foreach (var annotation in page.ExperimentalAccess.GetAnnotations())
            {
                // The path followed is AP, then N, then Resources, then XObject, then each entry.
                // Each step resolves indirect references, and a missing or mistyped step moves on
                // to the next annotation.
                if (!annotation.AnnotationDictionary.Data.TryGetValue("AP", out var appearance)) continue;

                if (ResolveToken(document, appearance) is not DictionaryToken appearanceDictionary) continue;
                if (!appearanceDictionary.Data.TryGetValue("N", out var normal)) continue;

                // Only a normal appearance that is itself a stream is used; an N entry holding a
                // dictionary of appearance states is not a StreamToken and is skipped.
                if (ResolveToken(document, normal) is not StreamToken stream) continue;
                if (!stream.StreamDictionary.Data.TryGetValue("Resources", out var resources)) continue;

                if (ResolveToken(document, resources) is not DictionaryToken resourceDictionary) continue;
                if (!resourceDictionary.Data.TryGetValue("XObject", out var xObjects)) continue;

                if (ResolveToken(document, xObjects) is not DictionaryToken xObjectDictionary) continue;

                // Entries are tried in the dictionary's order, and the first one that decodes wins
                // even if a larger image follows.
                foreach (var entry in xObjectDictionary.Data.Values)
                {
                    if (ResolveToken(document, entry) is not StreamToken image) continue;

                    var bitmap = DecodeStreamImage(document, image);

                    // The caller takes ownership of the returned bitmap and must dispose it.
                    if (bitmap != null) return bitmap;
                }
            }

            return null;
        }


        /// <summary>
        /// Follows chains of indirect references to the object they point at. After 10 hops it
        /// stops and returns whatever token it has reached, so a reference cycle cannot loop
        /// forever. Tokens that are not references come back unchanged.
        /// </summary>
        private static IToken ResolveToken(PdfDocument document, IToken token)
        {
            for (var i = 0; i < 10 && token is IndirectReferenceToken reference; i++)
            {
                // The looked-up object's Data is its token, which may itself be another reference.
                token = document.Structure.GetObject(reference.Data).Data;
            }

            return token;
        }


        /// <summary>
        /// PDF 图像流解码：JPEG（DCTDecode）直接作图片；RGB/灰度 + FlateDecode 按原始像素建位图
        ///  不处理 SMask 透明通道与其它编码，产品大图通常是 JPEG
        /// </summary>
        private static Bitmap DecodeStreamImage(PdfDocument document, StreamToken image)
        {
            var dictionary = image.StreamDictionary.Data;

            // Only streams declared as /Subtype /Image are decoded; form XObjects and other
            // streams give null.
            if (!dictionary.TryGetValue("Subtype", out var subtype) ||
                subtype is not NameToken { Data: "Image" })
            {
                return null;
            }

            // The filter must be a single name. A filter array, as used for chained encodings,
            // does not resolve to a NameToken and is rejected.
            if (!dictionary.TryGetValue("Filter", out var filter) ||
                ResolveToken(document, filter) is not NameToken filterName)
            {
                return null;
            }

            // These are the stream bytes still in their encoded form, which is why they are
            // decoded below.
            var bytes = image.Data.ToArray();

            // DCTDecode data is a JPEG file, so GDI+ can decode it directly.
            if (filterName.Data == "DCTDecode")
            {
                using var stream = new MemoryStream(bytes);
                using var decoded = new Bitmap(stream);

                return new Bitmap(decoded); //脱离流：解码器的内存流随方法结束释放
            }

            // Flate data is only handled when it has no predictor parameters and no soft mask.
            if (filterName.Data != "FlateDecode" || dictionary.ContainsKey("DecodeParms") || dictionary.ContainsKey("SMask"))
            {
                return null;
            }

            // Width, Height and BitsPerComponent must be direct numeric tokens, because they are
            // not passed through ResolveToken. Only 8 bits per component is accepted. The colour
            // space must resolve to a name, so array colour spaces such as ICCBased or Indexed are
            // rejected here.
            if (!dictionary.TryGetValue("Width", out var widthToken) || widthToken is not NumericToken widthNumber ||
                !dictionary.TryGetValue("Height", out var heightToken) || heightToken is not NumericToken heightNumber ||
                !dictionary.TryGetValue("BitsPerComponent", out var bitsToken) || bitsToken is not NumericToken bitsNumber ||
                bitsNumber.Int != 8 ||
                !dictionary.TryGetValue("ColorSpace", out var colorSpace) ||
                ResolveToken(document, colorSpace) is not NameToken colorSpaceName)
            {
                return null;
            }

            var channels = colorSpaceName.Data == "DeviceRGB" ? 3
                         : colorSpaceName.Data == "DeviceGray" ? 1
                         : 0;

            // Any other named space, such as DeviceCMYK, is rejected.
            if (channels == 0) return null;

            var width = widthNumber.Int;
            var height = heightNumber.Int;

            // The size product is computed as long to avoid int overflow. Example: 10000 × 10000 ×
            // 3 = 300,000,000 bytes exceeds the 268,435,456-byte cap and gives null. At least
            // three bytes are required so that something follows the 2-byte zlib header.
            if (width <= 0 || height <= 0 || bytes.Length < 3 || (long)width * height * channels > MaxDecodedImageBytes)
            {
                return null;
            }

            // The int product is safe here because the check above keeps it under the cap, which
            // is below int.MaxValue.
            var pixels = width * height * channels;
            var data = new byte[pixels];

            //zlib 流：跳过 2 字节头后按 deflate 解压，读满 pixels 个字节
            using (var zlib = new MemoryStream(bytes, 2, bytes.Length - 2))
            using (var inflater = new DeflateStream(zlib, CompressionMode.Decompress))
            {
                var done = 0;

                // DeflateStream.Read may return fewer bytes than asked for, so the loop keeps
                // reading until the buffer is full. Any bytes beyond the declared size are never
                // read.
                while (done < pixels)
                {
                    var read = inflater.Read(data, done, pixels - done);

                    if (read <= 0) return null; //流报告的尺寸与实际数据不符

                    done += read;
                }
            }

            // Both RGB and grey sources become 24bpp bitmaps.
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            var lockedBits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            try
            {
                // One reusable buffer of a full stride. Its padding bytes past width × 3 are never
                // written, so they stay zero.
                var row = new byte[lockedBits.Stride];

                for (var y = 0; y < height; y++)
                {
                    // The decoded PDF samples are packed without row padding, so row y starts at y
                    // × width × channels.
                    var source = y * width * channels;

                    for (var x = 0; x < width; x++)
                    {
                        if (channels == 3)
                        {
                            // PDF stores samples as R, G, B, while a 24bpp GDI+ row is laid out B,
                            // G, R in memory, so the first and third channels are swapped.
                            row[x * 3] = data[source + x * 3 + 2];
                            row[x * 3 + 1] = data[source + x * 3 + 1];
                            row[x * 3 + 2] = data[source + x * 3];
                        }
                        else
                        {
                            // A grey sample is copied into all three channels.
                            row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = data[source + x];
                        }
                    }

                    // Each row is written at its own stride offset in the locked bits, including
                    // the padding.
                    Marshal.Copy(row, 0, IntPtr.Add(lockedBits.Scan0, y * lockedBits.Stride), lockedBits.Stride);
                }
            }
            finally
            {
                // UnlockBits runs even if a copy throws, so the bitmap is never left locked.
                bitmap.UnlockBits(lockedBits);
            }

            return bitmap;
        }


        /// <summary>
        /// 裁去产品大图外围的白色框线
        /// </summary>
        private static byte[] CropRenderFrame(Bitmap poster)
        {
            // When no frame is found, FindRenderFrame returns the whole image, and the poster is
            // encoded unchanged.
            var frame = FindRenderFrame(poster);

            // Both branches produce a separate bitmap, which is disposed once it has been encoded,
            // while the caller's poster stays intact.
            using var cropped = frame.Width == poster.Width && frame.Height == poster.Height
                              ? (Bitmap)poster.Clone()
                              : poster.Clone(frame, poster.PixelFormat);

            return SaveJpeg(cropped);
        }


        /// <summary>
        /// 白色框线围出的产品框：先找白色像素达宽度比例的行，再在这些行之间找白色像素达高度比例的列，向内留边
        ///  找不到足够大的框时返回整图
        /// </summary>
        private static Rectangle FindRenderFrame(Bitmap bitmap)
        {
            var whole = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var width = bitmap.Width;
            var height = bitmap.Height;

            // Requesting Format24bppRgb gives three B, G, R bytes per pixel whatever the bitmap's
            // own format, which is what IsWhite's offsets assume.
            var bitmapData = bitmap.LockBits(whole, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            int stride;
            byte[] pixels;

            try
            {
                stride = bitmapData.Stride;
                // The absolute stride sizes the buffer, while the offsets in IsWhite use the
                // stride as reported.
                pixels = new byte[Math.Abs(stride) * height];

                Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }

            // A pixel is white only when all three channels are at least 225.
            bool IsWhite(int x, int y)
            {
                var offset = y * stride + x * 3;

                return pixels[offset] >= FrameWhiteLevel &&
                       pixels[offset + 1] >= FrameWhiteLevel &&
                       pixels[offset + 2] >= FrameWhiteLevel;
            }

            // A row counts as a horizontal frame line when at least 60% of it is white. For a
            // 1000-pixel-wide image that means 600 white pixels.
            var rowThreshold = (int)(width * FrameLineFraction);
            var top = -1;
            var bottom = -1;

            for (var y = 0; y < height; y++)
            {
                var white = 0;

                for (var x = 0; x < width; x++) { if (IsWhite(x, y)) white++; }

                if (white < rowThreshold) continue;

                // Only the first and last qualifying rows are kept; qualifying rows between them
                // are ignored, so the outermost lines define the frame.
                if (top < 0) top = y;
                bottom = y;
            }

            // The horizontal lines must be at least 30% of the image height apart, otherwise the
            // whole image is used.
            if (top < 0 || bottom - top < height * 0.3) return whole;

            // The column threshold is 60% of the span between the two lines, not of the full
            // height, because vertical frame lines only run between them.
            var columnThreshold = (int)((bottom - top) * FrameLineFraction);
            var left = -1;
            var right = -1;

            for (var x = 0; x < width; x++)
            {
                var white = 0;

                // Only the rows between the two horizontal lines are counted for each column.
                for (var y = top; y <= bottom; y++) { if (IsWhite(x, y)) white++; }

                if (white < columnThreshold) continue;

                if (left < 0) left = x;
                right = x;
            }

            // The vertical lines must be at least half the width apart.
            if (left < 0 || right - left < width * 0.5) return whole;

            // The rectangle is moved 3 pixels inside each line. FromLTRB treats right and bottom
            // as exclusive, hence the +1. Example: lines at left 10, right 990, top 20 and bottom
            // 780 give x from 13 with width 975 and y from 23 with height 755.
            var frame = Rectangle.FromLTRB(left + FrameInset, top + FrameInset, right - FrameInset + 1, bottom - FrameInset + 1);

            // A frame collapsed by the inset falls back to the whole image.
            return frame.Width <= 0 || frame.Height <= 0 ? whole : frame;
        }


        /// <summary>
        /// 按产品框裁切整页图像；产品框即整图时原样转存
        /// </summary>
        private static byte[] CropPage(byte[] data, Rectangle frame)
        {
            using var stream = new MemoryStream(data);
            using var bitmap = new Bitmap(stream);

            // The frame is clamped to the bitmap; if it does not overlap the bitmap at all,
            // Intersect leaves an empty rectangle.
            frame.Intersect(new Rectangle(0, 0, bitmap.Width, bitmap.Height));

            // An empty or whole-image frame just re-encodes the full page as JPEG.
            if (frame.Width <= 0 || frame.Height <= 0 || frame.Width == bitmap.Width && frame.Height == bitmap.Height)
            {
                return SaveJpeg(bitmap);
            }

            // Cloning copies only the frame region, in the source pixel format.
            using var cropped = bitmap.Clone(frame, bitmap.PixelFormat);

            return SaveJpeg(cropped);
        }


        /// <summary>
        /// 给定页面的产品框矩形，在源图像素坐标中返回：只采用多数页面上都出现的页眉/页脚分界
        /// </summary>
        private static Rectangle ResolvePageFrame(PageLayout layout, IList<PageLayout> all)
        {
            // The quorum is at least 2 pages and at least 60% of all pages, rounded up; the page
            // itself counts among them. Example: 7 pages need ceil(4.2) = 5 matches, while 2 pages
            // need both.
            var required = Math.Max(2, (int)Math.Ceiling(all.Count * PageCutQuorum));

            //是否足够多的页面都有一条分界在近似同一高度
            bool IsConsistent(int cut, Func<PageLayout, List<int>> cuts)
            {
                // Cuts are compared as fractions of probe height, so pages with different aspect
                // ratios still line up.
                var position = (double)cut / layout.ProbeHeight;
                var matched = 0;

                foreach (var other in all)
                {
                    // The tolerance is 1.5 rows of the shorter probe. Example: heights 362 and 331
                    // give 1.5 / 331, about 0.0045 of the page height.
                    var tolerance = 1.5 / Math.Min(layout.ProbeHeight, other.ProbeHeight);

                    if (cuts(other).Any(c => Math.Abs((double)c / other.ProbeHeight - position) <= tolerance))
                    {
                        matched++;
                    }
                }

                return matched >= required;
            }

            // The search starts from the trimmed background rectangle.
            var top = layout.Top;
            var bottom = layout.Bottom;

            // Header cuts are stored top to bottom, and each accepted cut must lie below the
            // current top. The top therefore ends at the lowest consistent header cut.
            foreach (var cut in layout.HeaderCuts)
            {
                if (cut > top && IsConsistent(cut, l => l.HeaderCuts)) top = cut;
            }

            // Footer cuts are also stored top to bottom, and each must lie above the current
            // bottom. The first consistent one is therefore taken, which trims as much as
            // possible.
            foreach (var cut in layout.FooterCuts)
            {
                if (cut < bottom && IsConsistent(cut, l => l.FooterCuts)) bottom = cut;
            }

            //裁切后剩余不足四成高度时不采用
            if (bottom - top < layout.ProbeHeight * 0.4)
            {
                // Trimming that would leave less than 40% of the probe height is undone, and the
                // frame goes back to the background rectangle.
                top = layout.Top;
                bottom = layout.Bottom;
            }

            // The scale maps probe pixels back to source pixels. Example: a 2480-pixel-wide source
            // on a 256-pixel probe gives scaleX = 9.6875.
            var scaleX = (double)layout.SourceWidth / layout.ProbeWidth;
            var scaleY = (double)layout.SourceHeight / layout.ProbeHeight;

            // Left and top are truncated, while right and bottom are rounded and clamped to the
            // source size, so the frame stays inside the image.
            return Rectangle.FromLTRB((int)(layout.Left * scaleX),
                                      (int)(top * scaleY),
                                      Math.Min(layout.SourceWidth, (int)Math.Round(layout.Right * scaleX)),
                                      Math.Min(layout.SourceHeight, (int)Math.Round(bottom * scaleY)));
        }


        /// <summary>
        /// 一张整页图像的版面：背景矩形及横贯整宽的页眉/页脚分界
        /// </summary>
        private sealed class PageLayout
        {
            /// <summary>
            /// Size of the source image in pixels, used to scale probe coordinates back.
            /// </summary>
            public int SourceWidth;
            public int SourceHeight;
            /// <summary>
            /// Size of the downscaled probe in pixels; all other coordinates in the layout refer to
            /// it.
            /// </summary>
            public int ProbeWidth;
            public int ProbeHeight;

            //背景矩形（探针尺寸）
            public int Left;
            /// <summary>
            /// Background rectangle edges in probe pixels; Right and Bottom are exclusive.
            /// </summary>
            public int Top;
            public int Right;
            public int Bottom;

            //横贯整宽的颜色突变行（页眉区/页脚区）
            public readonly List<int> HeaderCuts = new List<int>();
            /// <summary>
            /// Each cut is the first row below a full-width colour change, stored in ascending
            /// order.
            /// </summary>
            public readonly List<int> FooterCuts = new List<int>();
        }


        /// <summary>
        /// 分析整页图像的版面：缩小取样后按左上角背景色去掉四周的纯色边，
        ///  再找出横贯整宽、与下一行颜色突变的行作为页眉/页脚分界
        /// </summary>
        private static PageLayout FindPageLayout(Bitmap source)
        {
            // Probing a fixed 256-pixel-wide copy keeps the cost independent of the source
            // resolution.
            const int probeWidth = PageProbeWidth;
            // The probe height keeps the aspect ratio. Example: a 2480 × 3508 source gives
            // round(362.1) = 362 rows; it is never below 1.
            var probeHeight = Math.Max(1, (int)Math.Round(source.Height * (double)probeWidth / source.Width));

            using (var probe = new Bitmap(probeWidth, probeHeight, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(probe))
                using (var attributes = new ImageAttributes())
                {
                    // Mirroring the source at its edges during sampling keeps border rows and
                    // columns from blending with pixels outside the image.
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    graphics.DrawImage(source, new Rectangle(0, 0, probeWidth, probeHeight), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }

                // The pixels are copied out once so that the scans below read a plain array.
                var bitmapData = probe.LockBits(new Rectangle(0, 0, probeWidth, probeHeight), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var stride = Math.Abs(bitmapData.Stride);
                var bytes = new byte[stride * probeHeight];

                try
                {
                    Marshal.Copy(bitmapData.Scan0, bytes, 0, bytes.Length);
                }
                finally
                {
                    probe.UnlockBits(bitmapData);
                }

                // The top-left probe pixel, in B, G, R order, is taken as the page's background
                // colour.
                var cornerB = bytes[0];
                var cornerG = bytes[1];
                var cornerR = bytes[2];

                // A pixel counts as background when every channel differs from the corner colour
                // by less than 24.
                Func<int, int, bool> isBackground = (x, y) =>
                {
                    var offset = y * stride + x * 3;

                    return Math.Abs(bytes[offset] - cornerB) < PageBackgroundTolerance &&
                           Math.Abs(bytes[offset + 1] - cornerG) < PageBackgroundTolerance &&
                           Math.Abs(bytes[offset + 2] - cornerR) < PageBackgroundTolerance;
                };

                // Background counts per row and per column, both gathered in a single pass.
                var rowBackground = new int[probeHeight];
                var columnBackground = new int[probeWidth];

                for (var y = 0; y < probeHeight; y++)
                {
                    for (var x = 0; x < probeWidth; x++)
                    {
                        if (!isBackground(x, y)) continue;

                        rowBackground[y]++;
                        columnBackground[x]++;
                    }
                }

                // Edges are peeled from each side while a row or column is at least 98%
                // background; bottom and right end up exclusive.
                var top = 0;
                var bottom = probeHeight;
                var left = 0;
                var right = probeWidth;

                while (top < probeHeight && rowBackground[top] >= probeWidth * 0.98) top++;
                while (bottom > top && rowBackground[bottom - 1] >= probeWidth * 0.98) bottom--;
                while (left < probeWidth && columnBackground[left] >= probeHeight * 0.98) left++;
                while (right > left && columnBackground[right - 1] >= probeHeight * 0.98) right--;

                // By default the layout covers the whole probe with no cuts.
                var layout = new PageLayout
                {
                    SourceWidth = source.Width, SourceHeight = source.Height,
                    ProbeWidth = probeWidth, ProbeHeight = probeHeight,
                    Left = 0, Top = 0, Right = probeWidth, Bottom = probeHeight
                };

                // If trimming leaves fewer than 2 rows or columns, for example on a single-colour
                // page, the whole probe is kept.
                if (bottom - top < 2 || right - left < 2) return layout;

                layout.Left = left;
                layout.Top = top;
                layout.Right = right;
                layout.Bottom = bottom;

                //背景矩形横向铺满时，逐行查找与下一行颜色突变达 99% 宽度的分界
                if (left <= probeWidth * 0.01 && right >= probeWidth * 0.99)
                {
                    // Cuts are only searched when the content rectangle spans within 1% of both
                    // page sides.
                    var height = bottom - top;

                    // Row y is compared with row y + 1; the loop stops before the last row, so row
                    // y + 1 always exists.
                    for (var y = top; y < bottom - 1; y++)
                    {
                        // position is the index of the lower row within the rectangle. The pairs
                        // at the very top and bottom edge are skipped.
                        var position = y + 1 - top;
                        if (position <= 1 || position >= height - 1) continue;

                        var changed = 0;
                        for (var x = left; x < right; x++)
                        {
                            var offset = y * stride + x * 3;
                            var below = offset + stride;

                            // A pixel changes when any channel differs from the pixel below by
                            // more than 30.
                            if (Math.Abs(bytes[offset] - bytes[below]) > PageEdgeStep ||
                                Math.Abs(bytes[offset + 1] - bytes[below + 1]) > PageEdgeStep ||
                                Math.Abs(bytes[offset + 2] - bytes[below + 2]) > PageEdgeStep)
                            {
                                changed++;
                            }
                        }

                        // At least 99% of the rectangle width must change, so only edges that run
                        // the full width count.
                        if (changed < (right - left) * 0.99) continue;

                        // Cuts in the top 30% are header cuts, those below 60% are footer cuts,
                        // and the middle band is ignored. Example: with a height of 300, position
                        // 50 is a header cut, 200 a footer cut, and 150 neither.
                        if (position < height * 0.3) layout.HeaderCuts.Add(y + 1);
                        else if (position > height * 0.6) layout.FooterCuts.Add(y + 1);
                    }
                }

                return layout;
            }
        }


        /// <summary>
        /// 扫描页面内容流，取出每个位图对象的摆放矩形（按当前变换矩阵）
        /// </summary>
        private static List<Placement> ReadPlacements(Page page)
        {
            // Placements come out in content-stream order, one for each XObject drawn.
            var placements = new List<Placement>();

            // An exception while reading operations ends the scan, and the placements found up to
            // then are returned.
            try
            {
                // Matrices saved by the q operator and restored by Q.
                var stack = new Stack<double[]>();

                //当前变换矩阵 [a b c d e f]
                var matrix = new[] { 1.0, 0, 0, 1.0, 0, 0 };

                // Only q, Q, cm and Do are tracked; other operators leave the matrix unchanged.
                foreach (var op in page.Operations)
                {
                    if (op is Push)
                    {
                        // A copy is saved so that later cm operators cannot change the saved
                        // state.
                        stack.Push((double[])matrix.Clone());

                        continue;
                    }

                    if (op is Pop)
                    {
                        // An unmatched Q is ignored, and the current matrix is kept.
                        if (stack.Count > 0) matrix = stack.Pop();

                        continue;
                    }

                    if (op is ModifyCurrentTransformationMatrix concatenated)
                    {
                        // The operands are converted to double, whatever numeric type the operand
                        // array holds.
                        var op6 = concatenated.Value.Cast<object>().Select(Convert.ToDouble).ToArray();

                        if (op6.Length == 6)
                        {
                            // This is PDF concatenation: new CTM = operand matrix × current CTM,
                            // with the 2×2 part multiplied out and the translation carried through
                            // the current matrix.
                            matrix = new[]
                            {
                                op6[0] * matrix[0] + op6[1] * matrix[2],
                                op6[0] * matrix[1] + op6[1] * matrix[3],
                                op6[2] * matrix[0] + op6[3] * matrix[2],
                                op6[2] * matrix[1] + op6[3] * matrix[3],
                                op6[4] * matrix[0] + op6[5] * matrix[2] + matrix[4],
                                op6[4] * matrix[1] + op6[5] * matrix[3] + matrix[5]
                            };
                        }

                        continue;
                    }

                    // Every Do counts, form XObjects included. The placement is the unit square
                    // mapped by the current matrix.
                    if (op is InvokeNamedXObject)
                    {
                        // This is the image of corner (1,1). Example: a = -200, d = 300, e = 400,
                        // f = 100 gives corners (400,100) and (200,400), so Left 200, Right 400,
                        // Bottom 100, Top 400, and FlipX is set.
                        var xLeft = matrix[4] + matrix[0] + matrix[2];
                        var yTop = matrix[5] + matrix[1] + matrix[3];

                        placements.Add(new Placement
                        {
                            Left = Math.Min(matrix[4], xLeft), Right = Math.Max(matrix[4], xLeft),
                            Bottom = Math.Min(matrix[5], yTop), Top = Math.Max(matrix[5], yTop),
                            FlipX = matrix[0] < 0,
                            FlipY = matrix[3] < 0
                        });
                    }
                }
            }
            catch (Exception)
            {
                //内容流异常不影响抽取
            }

            return placements;
        }



        private static Placement FindPlacement(List<Placement> placements, IPdfImage image)
        {
            // Returns the first placement whose four edges are all within 1.5 units of PdfPig's
            // image bounds, or null. If two images share the same rectangle, the first one drawn
            // matches both.
            return placements.FirstOrDefault(p => Math.Abs(p.Left - image.Bounds.Left) < 1.5 &&
                                                  Math.Abs(p.Right - image.Bounds.Right) < 1.5 &&
                                                  Math.Abs(p.Bottom - image.Bounds.Bottom) < 1.5 &&
                                                  Math.Abs(p.Top - image.Bounds.Top) < 1.5);
        }


        /// <summary>
        /// Decodes the image, flips it in place and re-encodes it as JPEG. Any failure gives null,
        /// so callers can keep the original bytes.
        /// </summary>
        private static byte[] Flip(byte[] data, bool flipX, bool flipY)
        {
            try
            {
                using var stream = new MemoryStream(data);
                using var bitmap = new Bitmap(stream);

                // Both flags select FlipXY. Callers pass at least one true flag, since with both
                // false this would still apply FlipY.
                bitmap.RotateFlip(flipX && flipY ? RotateFlipType.RotateNoneFlipXY :
                                      flipX ? RotateFlipType.RotateNoneFlipX :
                                              RotateFlipType.RotateNoneFlipY);

                return SaveJpeg(bitmap);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Every re-encoded output in this class goes through here.
        /// </summary>
        private static byte[] SaveJpeg(Image image)
        {
            // Looks up the JPEG codec GDI+ has installed. Without one, the image is saved with
            // GDI+'s default JPEG settings.
            var encoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid);

            using var stream = new MemoryStream();

            if (encoder == null)
            {
                image.Save(stream, ImageFormat.Jpeg);
            }
            else
            {
                //统一 92 画质
                using var parameters = new EncoderParameters(1);

                parameters.Param[0] = new EncoderParameter(Encoder.Quality, 92L);

                image.Save(stream, encoder, parameters);
            }

            // ToArray copies the written bytes out, so the stream can be disposed.
            return stream.ToArray();
        }

        /// <summary>
        /// 扫描一页，取出所有产品图像（已标注型号编号）
        /// </summary>
        private static List<Raw> ExtractPage(Page page, Action<string> log)
        {
            // Page height is used to turn PDF's bottom-up y into the top-down coordinates stored
            // in Raw.
            var height = page.Height;
            var pageArea = page.Width * height;
            var result = new List<Raw>();

            // Read once per page and shared by every image on it.
            var placements = ReadPlacements(page);

            foreach (var image in page.GetImages())
            {
                // Bounds are in PDF points, bottom-up.
                var width = image.Bounds.Right - image.Bounds.Left;
                var high = image.Bounds.Top - image.Bounds.Bottom;

                //装饰性小图
                if (width < MinImageSide || high < MinImageSide) continue;

                //铺满整页的背景图
                if (width * high > pageArea * BackgroundAreaRatio) continue;

                //页眉条
                if (height - image.Bounds.Bottom < HeaderHeight) continue;

                // Images already skipped above: those narrower or shorter than 50, those larger
                // than 80% of the page area, and those whose bottom edge lies within 100 of the
                // page top. Example: on an 842-high page, an image whose bottom is at 760 leaves
                // 82, so it counts as a header strip.
                var (bytes, extension) = GetBytes(image);

                if (bytes == null)
                {
                    // Unsupported formats are logged and skipped, and the rest of the page is
                    // still processed.
                    log($"[PdfCatalog] page {page.Number}: image format not supported, skipped");

                    continue;
                }

                //图像以翻转矩阵摆放时对像素同步翻转
                var placement = FindPlacement(placements, image);

                if (placement != null && (placement.FlipX || placement.FlipY))
                {
                    var flipped = Flip(bytes, placement.FlipX, placement.FlipY);

                    if (flipped != null)
                    {
                        bytes = flipped;
                        // Flipped output is always JPEG, so the extension must follow it.
                        extension = ".jpg";
                    }
                }

                // Example: on an 842-high page, bounds from 500 to 700 become Top 142 and Bottom
                // 342, so Top is less than Bottom.
                result.Add(new Raw
                {
                    Page = page.Number,
                    Left = image.Bounds.Left,
                    Right = image.Bounds.Right,
                    Top = height - image.Bounds.Top,
                    Bottom = height - image.Bounds.Bottom,
                    Data = bytes,
                    Extension = extension
                });
            }

            if (result.Count == 0) return result;

            // Order matters: direct pairing comes first, then row sharing, then page-wide sharing,
            // and only then sorting. The propagation steps need the captions from the earlier
            // steps.
            AssignCaptions(page, result);
            PropagateRowCaption(result);
            PropagatePageCaption(result);

            return SortReadingOrder(result);
        }


        /// <summary>
        /// PDF 图像对象转码：JPEG(DCTDecode) 直接取用；其余的转 PNG
        ///  bytes 为 null 表示无法获取
        /// </summary>
        private static (byte[] Bytes, string Extension) GetBytes(IPdfImage image)
        {
            // Raw stream bytes before filters; the checks below recognise JPEG data in them
            // directly.
            var raw = image.RawBytes.ToArray();

            //JPEG 文件头 FF D8 FF
            if (raw.Length > 3 && raw[0] == 0xFF && raw[1] == 0xD8 && raw[2] == 0xFF)
            {
                return (raw, ".jpg");
            }

            //ASCII85 编码的 JPEG
            var decoded = TryDecodeAscii85(raw);

            // Handles streams whose data is ASCII85 text wrapping a JPEG. Binary data usually
            // fails decoding because its bytes fall outside the ASCII85 range.
            if (decoded != null && decoded.Length > 3 && decoded[0] == 0xFF && decoded[1] == 0xD8 && decoded[2] == 0xFF)
            {
                return (decoded, ".jpg");
            }

            // Otherwise PdfPig is asked to convert the image to PNG.
            if (image.TryGetPng(out var png) && png != null && png.Length > 0)
            {
                var jpeg = ToJpeg(png);

                // The PNG is re-encoded as JPEG on a white background, and the PNG is kept if that
                // conversion fails.
                return jpeg == null ? (png, ".png") : (jpeg, ".jpg");
            }

            return (null, null);
        }


        /// <summary>
        /// PNG 转 JPEG，失败返回 null
        /// </summary>
        private static byte[] ToJpeg(byte[] png)
        {
            try
            {
                using var stream = new MemoryStream(png);
                using var bitmap = new Bitmap(stream);

                // Drawing onto an opaque 24bpp bitmap removes the alpha channel, which JPEG cannot
                // store.
                using var flat = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb);

                using (var graphics = Graphics.FromImage(flat))
                {
                    graphics.Clear(Color.White); //透明底铺白
                    graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                }

                return SaveJpeg(flat);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// 解 ASCII85(a85Decode)：只处理整段编码的数据，失败返回 null
        /// </summary>
        private static byte[] TryDecodeAscii85(byte[] data)
        {
            // Inputs under 5 bytes give null, even if they would decode to a short result.
            if (data == null || data.Length < 5) return null;

            // Capacity estimate: every 5 characters decode to 4 bytes.
            var output = new List<byte>(data.Length * 4 / 5);
            var accumulator = 0L;
            var count = 0;

            for (var i = 0; i < data.Length; i++)
            {
                var c = data[i];

                // Whitespace and NUL bytes are skipped anywhere in the data.
                if (c == ' ' || c == '\n' || c == '\r' || c == '\t' || c == '\f' || c == 0) continue;

                // Any '~' ends decoding, so everything after the terminator is ignored.
                if (c == (byte)'~') break; //~> 结束符

                // The '<~' opening marker is only recognised at the very start of the data.
                if (c == (byte)'<' && i == 0 && data.Length > 1 && data[1] == (byte)'~')
                {
                    i++; //<~ 开始符
                    continue;
                }

                // 'z' is only accepted between groups. Inside a group its code 122 fails the range
                // check, and decoding returns null.
                if (c == (byte)'z' && count == 0) //z 代表 4 个零字节
                {
                    output.AddRange(new byte[4]);
                    continue;
                }

                // Valid digit characters run from '!' (33) to 'u' (117); anything else means the
                // data is not ASCII85.
                if (c < 33 || c > 117) return null;

                // Five base-85 digits reach at most 85^5 − 1 = 4,437,053,124, which fits in a
                // long; only the low 32 bits are written out.
                accumulator = accumulator * 85 + (c - 33);

                if (++count == 5)
                {
                    // The four bytes of each group are written most significant first.
                    output.Add((byte)(accumulator >> 24));
                    output.Add((byte)(accumulator >> 16));
                    output.Add((byte)(accumulator >> 8));
                    output.Add((byte)accumulator);

                    accumulator = 0;
                    count = 0;
                }
            }

            // A single leftover character cannot encode any byte.
            if (count == 1) return null;

            if (count > 1)
            {
                //末尾不足 5 字节的组，补 'u' 凑位（ASCII85 定义）：count 个（2—4）字符得 count-1 个字节
                for (var i = count; i < 5; i++) accumulator = accumulator * 85 + 84;

                for (var i = 0; i < count - 1; i++)
                {
                    // Shift binds more loosely than subtraction, so the shift is 24 − 8i: 24, 16,
                    // 8. Example: 3 leftover characters are padded with two 'u' values and yield 2
                    // bytes.
                    output.Add((byte)(accumulator >> 24 - 8 * i));
                }
            }

            return output.ToArray();
        }


        /// <summary>
        /// 编号右侧紧贴着一个单独的下划线词
        /// </summary>
        private static bool FollowedByUnderscore(List<Word> words, Word number)
        {
            // A word that is exactly "_", whose top is within 10 of the number's top, and whose
            // left edge lies from 1 before to 12 after the number's right edge.
            return words.Any(w => w.Text == "_" &&
                                  Math.Abs(w.BoundingBox.Top - number.BoundingBox.Top) <= UnderscoreVerticalTolerance &&
                                  w.BoundingBox.Left >= number.BoundingBox.Right - 1 &&
                                  w.BoundingBox.Left <= number.BoundingBox.Right + 12);
        }


        /// <summary>
        /// 名称左侧同行、间距不超过 <see cref="LeadingNumberGap"/> 且中间没有其它纯数字的编号
        /// </summary>
        private static Word LeadingNumberOf(List<Word> words, Word name)
        {
            // Picks the first number of 1 to 3 digits in word order that ends before the name, is
            // at most 150 away on the same line (tops within 3), and has no other 1 to 4 digit
            // word between them. Example: in "12 7 ABC3", 12 is blocked by 7, so 7 is returned.
            return words.FirstOrDefault(n => WeakNumber.IsMatch(n.Text) &&
                                             n.BoundingBox.Right <= name.BoundingBox.Left + 1 &&
                                             name.BoundingBox.Left - n.BoundingBox.Right <= LeadingNumberGap &&
                                             Math.Abs(n.BoundingBox.Top - name.BoundingBox.Top) <= 3 &&
                                             !words.Any(w =>
                                             {
                                                 if (ReferenceEquals(w, n) || ReferenceEquals(w, name)) return false;

                                                 return w.BoundingBox.Left >= n.BoundingBox.Right - 1 &&
                                                        w.BoundingBox.Right <= name.BoundingBox.Left + 1 &&
                                                        Math.Abs(w.BoundingBox.Top - name.BoundingBox.Top) <= 3 &&
                                                        NumberOnly.IsMatch(w.Text);
                                             }));
        }


        /// <summary>
        /// 该编号是否为某个含数字名称的前导编号
        /// </summary>
        private static bool IsLeadingNumberOfNumberedName(List<Word> words, Word number)
        {
            // True when some name with digits has this exact word as its leading number.
            return words.Any(name => IsNameWithDigits(name.Text) && LeadingNumberOf(words, name) == number);
        }


        /// <summary>
        /// 含数字但不是编号格式的名称
        /// </summary>
        private static bool IsNameWithDigits(string text)
        {
            // Example: "ABC3" qualifies. "12" (a bare number), "12_Chair" (numbered name) and
            // "AB_3_4" (volume caption) do not.
            return !NumberOnly.IsMatch(text) &&
                   text.Any(char.IsDigit) &&
                   !NumberedName.IsMatch(text) &&
                   !VolumeCaption.IsMatch(text);
        }


        /// <summary>
        /// 在图像内或其下方寻找最近的型号编号
        /// </summary>
        private static void AssignCaptions(Page page, List<Raw> images)
        {
            var pageHeight = page.Height;
            // PdfPig's word grouping, still in bottom-up PDF coordinates.
            var words = page.GetWords().ToList();

            var captions = new List<Caption>();

            // Each word is checked against the rules below in order, and the first rule that
            // matches decides; a word adds at most one caption.
            foreach (var word in words)
            {
                var text = word.Text;

                //含数字的名称前已有独立编号时，名称本身不作标注
                if (IsNameWithDigits(text) && LeadingNumberOf(words, word) != null) continue;

                var top = pageHeight - word.BoundingBox.Top; //转换到抽取器的坐标系
                // Only y is flipped; x already grows left to right in both systems.
                var centerX = (word.BoundingBox.Left + word.BoundingBox.Right) / 2;

                //带下划线分隔、或作为含数字名称前导的编号
                if (WeakNumber.IsMatch(text) && (FollowedByUnderscore(words, word) || IsLeadingNumberOfNumberedName(words, word)))
                {
                    // Example: "12" with a "_" word right after it becomes a strong caption
                    // numbered 12.
                    captions.Add(new Caption { Number = int.Parse(text, CultureInfo.InvariantCulture), CenterX = centerX, Top = top });
                    continue;
                }

                //带前缀的名称左侧已有“编号_”时，由编号作标注
                if (PrefixedNumber.IsMatch(text) &&
                    words.Any(w => WeakNumber.IsMatch(w.Text) &&
                                   w.BoundingBox.Right <= word.BoundingBox.Left &&
                                   word.BoundingBox.Left - w.BoundingBox.Right <= NumberToNameDistance &&
                                   Math.Abs(w.BoundingBox.Top - word.BoundingBox.Top) <= 3 &&
                                   FollowedByUnderscore(words, w)))
                {
                    // Example: in "12 _ ABC-7", the name "ABC-7" is skipped, so 12 is the caption
                    // rather than 7.
                    continue;
                }

                //“编号_名称”
                var match = NumberedName.Match(text);

                // Example: "12_Chair" gives number 12 (1 to 4 digits, then an underscore and a
                // non-space character).
                if (match.Success)
                {
                    captions.Add(new Caption { Number = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), CenterX = centerX, Top = top });
                    continue;
                }

                //“前缀编号_编号_后缀”：后缀全是单个字母时不计入款式
                var volume = VolumeCaption.Match(text);

                if (volume.Success)
                {
                    // Example: "Vol_3_15_RED" gives number 15 and variant "red". With suffix
                    // "_A_B" or no suffix, the variant is an empty string rather than null.
                    captions.Add(new Caption { Number = int.Parse(volume.Groups[1].Value, CultureInfo.InvariantCulture), Variant = volume.Groups[2].Value.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries).All(part => part.Length == 1) ? string.Empty : volume.Groups[2].Value.Replace("_", string.Empty).ToLowerInvariant(), CenterX = centerX, Top = top });

                    continue;
                }

                //多段标签：取其中独立的数字作编号
                if (LabelWord.IsMatch(text) && !EndsWithNumber.IsMatch(text))
                {
                    // Reached by words that start with a letter, have at least three parts joined
                    // by '_' or '-', and do not end in a digit. Example: "AB-12-Red" gives number
                    // 12 and keeps the whole text as Label.
                    var containedNumber = Regex.Match(text, @"(?<![0-9])(\d{1,4})(?![0-9])");

                    // Without a standalone run of 1 to 4 digits, the word falls through to the
                    // later rules.
                    if (containedNumber.Success)
                    {
                        captions.Add(new Caption { Number = int.Parse(containedNumber.Value, CultureInfo.InvariantCulture), Label = text, CenterX = centerX, Top = top });
                        continue;
                    }
                }

                var prefixed = PrefixedNumber.Match(text);

                if (prefixed.Success)
                {
                    // Example: "Model_A-12" gives prefix "modela" and number 12, with the full
                    // text as Label.
                    captions.Add(new Caption { Number = int.Parse(prefixed.Groups[2].Value, CultureInfo.InvariantCulture), Prefix = CompactPrefix(prefixed.Groups[1].Value), Label = text, CenterX = centerX, Top = top });
                    continue;
                }

                //裸数字：弱标注
                if (WeakNumber.IsMatch(text))
                {
                    // Bare numbers of 1 to 3 digits are weak. A bare 4-digit number matches none
                    // of the rules and adds nothing.
                    captions.Add(new Caption { Number = int.Parse(text, CultureInfo.InvariantCulture), IsWeak = true, CenterX = centerX, Top = top });
                    continue;
                }

                //“Model” 右下方的数字
                if (text.Equals("model", StringComparison.OrdinalIgnoreCase))
                {
                    // Looks for a 1 to 4 digit word whose left edge lies from 30 before the
                    // "model" word to 60 past its right edge, and whose top is between 3 above and
                    // 20 below it. The closest one by horizontal offset plus drop wins.
                    var number = words.Where(w => NumberOnly.IsMatch(w.Text) &&
                                                  w.BoundingBox.Left >= word.BoundingBox.Left - 30 &&
                                                  w.BoundingBox.Left <= word.BoundingBox.Right + CaptionInside)
                                      .Select(w => new { Word = w, Dy = pageHeight - w.BoundingBox.Top - top })
                                      .Where(w => w.Dy >= -3 && w.Dy <= 20)
                                      .OrderBy(w => Math.Abs(w.Word.BoundingBox.Left - word.BoundingBox.Left) + w.Dy)
                                      .FirstOrDefault();

                    if (number != null) captions.Add(new Caption { Number = int.Parse(number.Word.Text, CultureInfo.InvariantCulture), CenterX = centerX, Top = top });
                }

                //“scene”/“house” 右侧同行的数字；同行有 wire 字样时标为连线图
                else if (text.Equals("scene", StringComparison.OrdinalIgnoreCase) ||
                         text.Equals("house", StringComparison.OrdinalIgnoreCase))
                {
                    // Words on the same line (tops within 3) that start at or right of the keyword
                    // and no more than 160 past its right edge, ordered left to right.
                    var nearby = words.Where(w => Math.Abs(pageHeight - w.BoundingBox.Top - top) <= 3 &&
                                                  w.BoundingBox.Left >= word.BoundingBox.Right - 1 &&
                                                  w.BoundingBox.Left <= word.BoundingBox.Right + 160)
                                      .OrderBy(w => w.BoundingBox.Left)
                                      .ToList();

                    var number = nearby.FirstOrDefault(w => NumberOnly.IsMatch(w.Text));

                    if (number != null)
                    {
                        // Any word in that span starting with "wire", in any case, marks the
                        // caption as a wire image.
                        var wire = nearby.Any(w => w.Text.StartsWith("wire", StringComparison.OrdinalIgnoreCase));

                        captions.Add(new Caption { Number = int.Parse(number.Text, CultureInfo.InvariantCulture), IsWire = wire, CenterX = centerX, Top = top });
                    }
                }
            }

            // Captions built from letter rows are added after the word captions, so they rank
            // after them within the same strength.
            AddPageNumberCaptions(page, captions);
            AddCitySetCaptions(page, words, images, captions);

            //强标注先配对，其次页码，最后是裸数字
            foreach (var caption in captions.OrderBy(c => c.IsWeak ? (c.IsPageNumber ? 1 : 2) : 0))
            {
                // Captions are taken strong first, then page numbers, then bare numbers; OrderBy
                // is stable, so word order holds within a rank. A caption fits an image when its
                // centre is within 15 of the image's sides and its top lies from 60 above to 80
                // below the image bottom. The smallest horizontal gap wins, then the smallest
                // vertical offset.
                var nearest = images.Where(i => caption.CenterX >= i.Left - CaptionSideTolerance &&
                                                caption.CenterX <= i.Right + CaptionSideTolerance &&
                                                caption.Top - i.Bottom >= -CaptionInside && caption.Top - i.Bottom <= CaptionBelow)
                                    .Select(i => new { Image = i, Dy = caption.Top - i.Bottom })
                                    .Select(i => new { i.Image, i.Dy, Horizontal = HorizontalGap(caption.CenterX, i.Image) })
                                    .OrderBy(i => i.Horizontal)
                                    .ThenBy(i => Math.Abs(i.Dy))
                                    .FirstOrDefault();

                // The first caption to reach an image keeps it. A later caption whose nearest
                // image is already taken is dropped, not moved to another image.
                if (nearest != null && nearest.Image.Caption == null) nearest.Image.Caption = caption;

                //附近没有图像时，放宽到标注位于尚未配对的图像内部（至多图像高度的四分之一）
                if (nearest == null)
                {
                    // The fallback only runs when no image at all, taken or not, was in the
                    // window. It allows the caption deeper inside the image, up to the larger of
                    // 60 or a quarter of the height; a 400-high image allows 100.
                    var inside = images.Where(i => i.Caption == null && caption.CenterX >= i.Left - CaptionSideTolerance &&
                                                   caption.CenterX <= i.Right + CaptionSideTolerance &&
                                                   caption.Top - i.Bottom >= -Math.Max(CaptionInside, (i.Bottom - i.Top) * 0.25) && caption.Top - i.Bottom <= CaptionBelow)
                                       .Select(i => new { Image = i, Dy = caption.Top - i.Bottom, Horizontal = HorizontalGap(caption.CenterX, i) })
                                       .OrderBy(i => i.Horizontal)
                                       .ThenBy(i => Math.Abs(i.Dy))
                                       .FirstOrDefault();

                    if (inside != null) inside.Image.Caption = caption;
                }
            }

            //没有任何图像配对成功时：页面上唯一的强编号（或页面下方的页码）归整页所有
            if (images.All(i => i.Caption == null))
            {
                // && binds tighter than ||, so this keeps page numbers in the bottom 20% of the
                // page, or any strong caption without a prefix. On an 842-high page, a page number
                // must have its top below 673.6.
                var spots = captions.Where(c => c.IsPageNumber && c.Top > pageHeight * BackgroundAreaRatio || !c.IsWeak && c.Prefix == null)
                                    .Select(c => c.Number)
                                    .Distinct()
                                    .ToList();

                if (spots.Count == 1)
                {
                    // Each image gets a new caption carrying only the number.
                    foreach (var image in images) image.Caption = new Caption { Number = spots[0] };
                }
            }
        }


        /// <summary>
        /// 标注中心与图像左右边的水平距离，落在图像内为 0
        /// </summary>
        private static double HorizontalGap(double centerX, Raw image)
        {
            // Distance from the caption centre to the nearer image side, or 0 when the centre lies
            // between the sides.
            if (centerX < image.Left) return image.Left - centerX;

            return centerX > image.Right ? centerX - image.Right : 0;
        }


        /// <summary>
        /// 含 city 字样的页面：图像下方、页面右侧边栏的两个两位数组合成型号（含 set 字样时计入第二个数）
        /// </summary>
        private static void AddCitySetCaptions(Page page, List<Word> words, List<Raw> images, List<Caption> captions)
        {
            // The word must be exactly "city", in any case.
            var hasCityDomain = words.Any(w => w.Text.Equals("city", StringComparison.OrdinalIgnoreCase));

            if (!hasCityDomain) return;

            // The presence of the word "set" decides whether the second number is counted into the
            // model number.
            var prefixBase = words.Any(w => w.Text.Equals("set", StringComparison.OrdinalIgnoreCase)) ? 100 : 0;
            var pageHeight = page.Height;

            var numbers = words.Where(w => TwoDigitNumber.IsMatch(w.Text) && w.BoundingBox.Left > page.Width * BackgroundAreaRatio)
                               .Select(w => new { Word = w, Top = pageHeight - w.BoundingBox.Top })
                               .OrderBy(w => w.Top)
                               .ToList();

            // Candidates are exactly two-digit words whose left edge lies in the rightmost 20% of
            // the page, sorted top-down.
            foreach (var image in images)
            {
                // Takes numbers from 60 above to 20 below the image bottom. Take(3) is enough to
                // tell exactly two from more than two.
                var pair = numbers.Where(n => n.Top >= image.Bottom - CaptionInside && n.Top <= image.Bottom + 20).Take(3).ToList();

                if (pair.Count == 2)
                {
                    var module = int.Parse(pair[0].Word.Text, CultureInfo.InvariantCulture);
                    var scenario = int.Parse(pair[1].Word.Text, CultureInfo.InvariantCulture);

                    // Example: 12 then 05 gives 1205 when "set" is present, otherwise 1200. The
                    // caption is placed at the image centre and the second number's top, which
                    // keeps it inside the pairing window.
                    captions.Add(new Caption { Number = module * 100 + (prefixBase != 0 ? scenario : 0), CenterX = (image.Left + image.Right) / 2, Top = pair[1].Top });
                }
            }
        }


        /// <summary>
        /// 按基线把字母拼成行：“model N” 行作标注；“-N-” 形式的页码作弱标注
        /// </summary>
        private static void AddPageNumberCaptions(Page page, List<Caption> captions)
        {
            var height = page.Height;

            //同一基线的字母归为一行，同一位置重复绘制的字母只保留最后一个
            var rows = new List<List<(Letter Letter, int Order)>>();
            // Content-stream position of each letter, counted from 1, blank letters included; a
            // higher value means drawn later.
            var order = 0;

            foreach (var letter in page.Letters)
            {
                order++;

                // Blank letters are not placed in rows, so the joined text has no spaces.
                if (string.IsNullOrWhiteSpace(letter.Value)) continue;

                var y = letter.StartBaseLine.Y;
                var x = letter.StartBaseLine.X;

                // A letter joins the first row whose first letter's baseline is within 1.5.
                var row = rows.FirstOrDefault(l => Math.Abs(l[0].Letter.StartBaseLine.Y - y) < 1.5);

                if (row == null)
                {
                    rows.Add(new List<(Letter, int)> { (letter, order) });
                }
                else
                {
                    // A letter at nearly the same x, within 1.5, replaces the earlier one, so an
                    // overdrawn glyph counts once.
                    var index = row.FindIndex(l => Math.Abs(l.Letter.StartBaseLine.X - x) < 1.5);

                    if (index >= 0) row[index] = (letter, order);
                    else row.Add((letter, order));
                }
            }

            var candidates = new List<(Caption Caption, int Order)>();

            foreach (var row in rows)
            {
                // Rows with more than 16 letters are treated as body text and skipped.
                if (row.Count > 16) continue;

                var sorted = row.Where(l => l.Letter.Value.Length == 1).OrderBy(l => l.Letter.StartBaseLine.X).ToList();
                // Example: the letters of "Model 12" join into "Model12", which ModelLine matches.
                var text = string.Concat(sorted.Select(l => l.Letter.Value));

                var model = ModelLine.Match(text);

                if (model.Success)
                {
                    // Centre x is the average baseline start of the row's letters; Top is the
                    // first letter's glyph top, converted to top-down.
                    captions.Add(new Caption { Number = int.Parse(model.Groups[1].Value, CultureInfo.InvariantCulture), CenterX = sorted.Average(l => l.Letter.StartBaseLine.X), Top = height - sorted[0].Letter.GlyphRectangle.Top });
                    continue;
                }

                foreach (Match pageNumber in PageNumberLine.Matches(text))
                {
                    // Each letter contributes one character to the text, so match indexes in the
                    // text are also indexes in sorted.
                    var digits = sorted.Skip(pageNumber.Groups[1].Index).Take(pageNumber.Groups[1].Length).ToList();
                    var span = sorted.Skip(pageNumber.Index).Take(pageNumber.Length).ToList();

                    // The candidate's draw order is the highest content position among its digits.
                    candidates.Add((new Caption { Number = int.Parse(pageNumber.Groups[1].Value, CultureInfo.InvariantCulture), IsWeak = true, IsPageNumber = true, CenterX = span.Average(l => l.Letter.StartBaseLine.X), Top = height - span[0].Letter.GlyphRectangle.Top }, digits.Max(l => l.Order)));
                }
            }

            //页码候选不超过 3 种编号时，只取内容流中最后绘制的那一个
            if (candidates.Select(c => c.Caption.Number).Distinct().Count() <= 3)
            {
                // With at most 3 distinct numbers, only the last-drawn candidate is kept; with
                // more, all of them are kept.
                candidates = candidates.OrderByDescending(c => c.Order).Take(1).ToList();
            }

            captions.AddRange(candidates.Select(c => c.Caption));
        }


        /// <summary>
        /// 同一行（上下边相差不超过 5）的图像共用该行唯一的标注
        /// </summary>
        private static void PropagateRowCaption(List<Raw> images)
        {
            // The loop runs over images captioned at the start, but each row check sees captions
            // filled in during the loop.
            foreach (var captioned in images.Where(i => i.Caption != null).ToList())
            {
                // Images count as one row when both their tops and their bottoms are within 5.
                var same = images.Where(i => Math.Abs(i.Top - captioned.Top) <= 5 && Math.Abs(i.Bottom - captioned.Bottom) <= 5).ToList();
                var known = same.Where(i => i.Caption != null).Select(i => i.Caption).ToList();

                // Any disagreement in number, prefix, label or variant among the row's captioned
                // images leaves that row alone.
                if (known.Any(c => c.Number != known[0].Number || c.Prefix != known[0].Prefix || c.Label != known[0].Label || c.Variant != known[0].Variant)) continue;

                foreach (var image in same.Where(i => i.Caption == null))
                {
                    // Each filled image gets its own copy, without position or wire flag.
                    image.Caption = new Caption { Number = known[0].Number, Prefix = known[0].Prefix, Label = known[0].Label, Variant = known[0].Variant };
                }
            }
        }


        /// <summary>
        /// 页面上已配对的标注都相同时，未配对的图像沿用该标注
        /// </summary>
        private static void PropagatePageCaption(List<Raw> images)
        {
            var captioned = images.Where(i => i.Caption != null).ToList();

            // Nothing to do when no image is captioned or every image already is.
            if (captioned.Count == 0 || captioned.Count == images.Count) return;

            var sample = captioned[0].Caption;

            // Label is not compared here, unlike the row step, but the first image's Label is
            // still copied.
            if (captioned.Any(i => i.Caption.Number != sample.Number ||
                                   i.Caption.Prefix != sample.Prefix || i.Caption.Variant != sample.Variant)) return;

            foreach (var image in images.Where(i => i.Caption == null))
            {
                image.Caption = new Caption { Number = sample.Number, Prefix = sample.Prefix, Label = sample.Label, Variant = sample.Variant };
            }
        }


        /// <summary>
        /// 同一编号体系的字母前缀归一（Model_A 与 Model_A- 同属）
        /// </summary>
        internal static string CompactPrefix(string prefix)
        {
            // Keeps only letters, lowercased. Example: "Model_A" and "Model_A-" both become
            // "modela".
            return new string(prefix.Where(char.IsLetter).ToArray()).ToLowerInvariant();
        }


        /// <summary>
        /// 版面阅读顺序：自上而下按行，行内自左向右
        /// </summary>
        private static List<Raw> SortReadingOrder(List<Raw> images)
        {
            // Images are sorted by top edge, top-down, before rows are formed.
            var byTop = images.OrderBy(i => i.Top).ToList();

            //与所在行首个图像的顶边差在 120pt 以内视为同行
            var rows = new List<List<Raw>>();

            foreach (var image in byTop)
            {
                // Rows are measured against the row's first (topmost) image. Example: tops 100,
                // 180 and 230 give rows {100, 180} and {230}, because 230 − 100 = 130 is more than
                // 120.
                if (rows.Count > 0 && image.Top - rows[rows.Count - 1][0].Top <= 120)
                {
                    rows[rows.Count - 1].Add(image);
                }
                else
                {
                    rows.Add(new List<Raw> { image });
                }
            }

            // Images within a row are ordered by left edge.
            return rows.SelectMany(row => row.OrderBy(i => i.Left)).ToList();
        }


        /// <summary>
        /// Letters, an optional underscore, digits, an underscore, a captured 1 to 4 digit number,
        /// then any number of "_letters" suffixes captured together.
        /// </summary>
        private static readonly Regex VolumeCaption = new Regex(@"^[A-Za-z]+_?\d+_(\d{1,4})((?:_[A-Za-z]+)*)$", RegexOptions.Compiled);

        private static readonly Regex NumberedName = new Regex(@"^(\d{1,4})_\S", RegexOptions.Compiled);

        private static readonly Regex NumberOnly = new Regex(@"^\d{1,4}$", RegexOptions.Compiled);

        /// <summary>
        /// The lookahead leaves the closing dash unconsumed, so "-1-2-" yields both 1 and 2.
        /// Hyphen, en dash and em dash are all accepted.
        /// </summary>
        private static readonly Regex PageNumberLine = new Regex(@"[\u2013\u2014\-]{1,3}(\d{1,4})(?=[\u2013\u2014\-])", RegexOptions.Compiled);

        /// <summary>
        /// One to three digits, one fewer than NumberOnly allows.
        /// </summary>
        private static readonly Regex WeakNumber = new Regex(@"^\d{1,3}$", RegexOptions.Compiled);

        private static readonly Regex EndsWithNumber = new Regex(@"\d$", RegexOptions.Compiled);

        /// <summary>
        /// Must match the whole joined row, in any case.
        /// </summary>
        private static readonly Regex ModelLine = new Regex(@"^model(\d{1,4})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Letters or underscores, then one separator (underscore, hyphen, en dash or em dash),
        /// then 1 to 4 digits. The lazy group lets the last separator before the digits be the
        /// split point.
        /// </summary>
        private static readonly Regex PrefixedNumber = new Regex(@"^([A-Za-z][A-Za-z_]*?)[_\-–—](\d{1,4})$", RegexOptions.Compiled);

        private static readonly Regex TwoDigitNumber = new Regex(@"^\d{2}$", RegexOptions.Compiled);

        /// <summary>
        /// A letter, then at least two more parts, each led by '_' or '-'.
        /// </summary>
        private static readonly Regex LabelWord = new Regex(@"^[A-Za-z][A-Za-z0-9]*(?:[_\-][A-Za-z0-9]+){2,}$", RegexOptions.Compiled);


        /// <summary>
        /// 型号标注
        /// </summary>
        private sealed class Caption
        {
            /// <summary>
            /// The model number to report.
            /// </summary>
            public int Number;
            /// <summary>
            /// Compact prefix from CompactPrefix, or null.
            /// </summary>
            public string Prefix;
            /// <summary>
            /// The caption word's full text, for prefixed and multi-part labels.
            /// </summary>
            public string Label;
            /// <summary>
            /// Null unless the caption came from a volume caption.
            /// </summary>
            public string Variant;
            public bool IsWire;
            /// <summary>
            /// Weak captions are paired after strong ones.
            /// </summary>
            public bool IsWeak;
            /// <summary>
            /// Page-number captions are also weak, but rank between strong captions and bare
            /// numbers.
            /// </summary>
            public bool IsPageNumber;
            /// <summary>
            /// Horizontal centre in PDF x units.
            /// </summary>
            public double CenterX;
            /// <summary>
            /// Top edge in top-down page units, comparable with Raw.Bottom.
            /// </summary>
            public double Top;
        }


        /// <summary>
        /// 页面上的一张图像（自上而下的坐标）
        /// </summary>
        private sealed class Raw
        {
            /// <summary>
            /// Left and right in PDF x units.
            /// </summary>
            public double Left;
            public double Right;
            /// <summary>
            /// Top-down coordinates, so Top is less than Bottom.
            /// </summary>
            public double Top;
            public double Bottom;
            /// <summary>
            /// Encoded image bytes that match Extension.
            /// </summary>
            public byte[] Data;
            public string Extension;
            public int Page;
            /// <summary>
            /// Set by pairing or propagation; null when no caption applies.
            /// </summary>
            public Caption Caption;
            public bool FlipX;
            public bool FlipY;
        }


        /// <summary>
        /// 连续区间
        /// </summary>
        private sealed class Run
        {
            /// <summary>
            /// Both indexes are inclusive.
            /// </summary>
            public int Start;
            public int End;
        }


        /// <summary>
        /// 位图对象在页面上的摆放矩形
        /// </summary>
        private sealed class Placement
        {
            /// <summary>
            /// Edges in PDF user space, bottom-up, from the unit square mapped by the current
            /// matrix.
            /// </summary>
            public double Left;
            public double Bottom;
            public double Right;
            public double Top;
            /// <summary>
            /// Set when the matrix's a or d component is negative, meaning the image is mirrored on
            /// that axis.
            /// </summary>
            public bool FlipX;
            public bool FlipY;
        }
    }
}
