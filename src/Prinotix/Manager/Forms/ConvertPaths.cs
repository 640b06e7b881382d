/*
 * Builds output file paths for image conversion from the user's settings. GetOutFileName joins the
 * input's base name, an optional prefix and suffix, the output folder from GetOutFilePath and a
 * lowercase extension. The <Size> and <Format> tokens in the prefix, suffix and folder setting are
 * filled from GetOutSize and GetOutExtension. PredictOutputKey runs the same calculation and
 * returns an upper-cased full path, which ConvertBatch compares to group files that share an
 * output. An illegal folder or file name throws, and PredictOutputKey turns any failure into a key
 * starting with "?".
 */
using System;
using System.Text.RegularExpressions;

namespace Prinotix.Manager.Forms
{
    internal static class ConvertPaths
    {
        /// <summary>
        /// 프리뷰 초기 회색 처리용 출력 파일 키 예측.
        /// 변환 실행과 같은 경로 계산(GetOutFileName)을 순수 계산만 수행하여 재사용한다.
        /// 계산 실패 시 입력 파일 기반의 고유 센티널 키를 반환한다.
        /// </summary>
        internal static string PredictOutputKey(string file)
        {
            try
            {
                ConvertImagesForm.ConvertEnums.OutputImageFormat outFormat = ConvertImagesForm.ConvertEnums.OutputImageFormat.Same;
                if (Convert_Images.Properties.Settings.Default.AllowConvert)
                {
                    // If OutFormat does not parse, TryParse sets outFormat to the enum's zero
                    // value, which need not be Same.
                    Enum.TryParse(Convert_Images.Properties.Settings.Default.OutFormat, true, out outFormat);
                }
                if (outFormat == ConvertImagesForm.ConvertEnums.OutputImageFormat.Same)
                {
                    // For Same, the input extension is parsed as a format name, e.g. "photo.PNG"
                    // parses "png".
                    Enum.TryParse(Prinotix.IO.AssetPath.GetExtension(file).ToLowerInvariant().TrimStart(new[] { '.' }),
                                  true, out outFormat);
                }
                // Upper-casing lets ordinal comparison match keys regardless of case, in the same
                // way ConvertBatch upper-cases the source paths it compares against.
                return System.IO.Path.GetFullPath(GetOutFileName(file, outFormat)).ToUpperInvariant();
            }
            catch (System.Exception) { return "?" + file; }           // 고유 센티널 — 다른 파일의 출력키와 묶이지 않음
        }

        internal static string GetOutFileName(string file, ConvertImagesForm.ConvertEnums.OutputImageFormat outFormat)
        {
            string outFilename = System.IO.Path.GetFileNameWithoutExtension(file);

            string outSize = GetOutSize();
            string outExtension = GetOutExtension(file, outFormat);

            // The prefix goes on first, so the suffix's validity check sees the name with the
            // prefix already attached.
            outFilename = AddFilePrefix(outFilename, outSize, outExtension);
            outFilename = AddFileSuffix(outFilename, outSize, outExtension);

            string outFilePath = GetOutFilePath(file, Convert_Images.Properties.Settings.Default.OutputPathSelected, outSize, outExtension);
            // The extension is lowercased at the end, e.g. input "C:\img\b.PNG" with format Same
            // and no folder setting gives "C:\img\b.png".
            string outFile = System.IO.Path.Combine(outFilePath, outFilename) + "." + outExtension.ToLowerInvariant();

            return outFile;
        }

        internal static string GetOutFilePath(string inputFile, string outFilePath, string outSize, string outExtension)
        {
            string inputFilePath = Prinotix.IO.AssetPath.GetDirectoryName(inputFile);

            // A blank setting puts the output beside the input, with no legality check.
            if (string.IsNullOrWhiteSpace(outFilePath))
            {
                return inputFilePath;
            }

            // Tokens match case-insensitively, e.g. "<filepath>\<size>" with input folder "C:\img"
            // and size "800" becomes "C:\img\800".
            outFilePath = Regex.Replace(outFilePath, Regex.Escape("<FilePath>"), inputFilePath, RegexOptions.IgnoreCase);
            outFilePath = Regex.Replace(outFilePath, Regex.Escape("<Size>"), outSize, RegexOptions.IgnoreCase);
            outFilePath = Regex.Replace(outFilePath, Regex.Escape("<Format>"), outExtension, RegexOptions.IgnoreCase);

            outFilePath = Prinotix.IO.AssetPath.GetFullPath(outFilePath);
            // The throw leads PredictOutputKey to return its "?" key instead of a path.
            if (!Prinotix.IO.AssetPath.IsLegalPath(outFilePath))
            {
                throw new Exception("File path is not valid: " + outFilePath);
            }

            return outFilePath;
        }

        private static string GetOutExtension(string inputFile, ConvertImagesForm.ConvertEnums.OutputImageFormat outFormat)
        {
            string outExtension;
            if (outFormat == ConvertImagesForm.ConvertEnums.OutputImageFormat.Same)
            {
                // Same keeps the input extension without its dot and upper-cased; any other format
                // uses the enum name unchanged.
                outExtension = Prinotix.IO.AssetPath.GetExtension(inputFile).TrimStart(new[] { '.' }).ToUpperInvariant();
            }
            else
            {
                outExtension = outFormat.ToString();
            }

            return outExtension;
        }

        private static string GetOutSize()
        {
            string outSize = string.Empty;

            if (!Enum.TryParse(Convert_Images.Properties.Settings.Default.ModePrevSettings, true, out ConvertImagesForm.ConvertEnums.ResizeMode resizeMode))
            {
                // An unparsable saved mode is treated as Width.
                resizeMode = ConvertImagesForm.ConvertEnums.ResizeMode.Width;
            }

            switch (resizeMode)
            {
                case ConvertImagesForm.ConvertEnums.ResizeMode.Pixels:
                    // Pixels gives "WidthxHeight", e.g. "800x600"; the other modes give one
                    // number, and a mode not listed leaves the empty string.
                    outSize = Convert_Images.Properties.Settings.Default.ModeSizeWidth.ToString() + "x" + Convert_Images.Properties.Settings.Default.ModeSizeHeight.ToString();
                    break;
                case ConvertImagesForm.ConvertEnums.ResizeMode.Percent:
                    outSize = Convert_Images.Properties.Settings.Default.ModePercent.ToString();
                    break;
                case ConvertImagesForm.ConvertEnums.ResizeMode.Longest:
                    outSize = Convert_Images.Properties.Settings.Default.ModeLongest.ToString();
                    break;
                case ConvertImagesForm.ConvertEnums.ResizeMode.Shortest:
                    outSize = Convert_Images.Properties.Settings.Default.ModeShortest.ToString();
                    break;
                case ConvertImagesForm.ConvertEnums.ResizeMode.Width:
                    outSize = Convert_Images.Properties.Settings.Default.ModeWidth.ToString();
                    break;
                case ConvertImagesForm.ConvertEnums.ResizeMode.Height:
                    outSize = Convert_Images.Properties.Settings.Default.ModeHeight.ToString();
                    break;
            }

            return outSize;
        }

        private static string AddFilePrefix(string outFilename, string outSize, string outExtension)
        {
            if (Convert_Images.Properties.Settings.Default.AllowPrefix && !string.IsNullOrWhiteSpace(Convert_Images.Properties.Settings.Default.Prefix))
            {
                // <Size> is replaced before <Format>, e.g. prefix "<Size>_" with size "800" turns
                // "photo" into "800_photo".
                string prefix = Regex.Replace(
                    Regex.Replace(Convert_Images.Properties.Settings.Default.Prefix, Regex.Escape("<Size>"), outSize, RegexOptions.IgnoreCase),
                    Regex.Escape("<Format>"), outExtension, RegexOptions.IgnoreCase);
                outFilename = prefix + outFilename;

                // The check runs on the combined name, so a prefix holding illegal characters
                // makes the whole name throw.
                if (!Prinotix.IO.AssetPath.IsValidFilename(outFilename))
                {
                    throw new Exception("File name is not valid: " + outFilename);
                }
            }

            return outFilename;
        }

        private static string AddFileSuffix(string outFilename, string outSize, string outExtension)
        {
            if (Convert_Images.Properties.Settings.Default.AllowSuffix && !string.IsNullOrWhiteSpace(Convert_Images.Properties.Settings.Default.Suffix))
            {
                // The suffix is built the same way as the prefix, e.g. "_<Format>" with extension
                // "PNG" turns "photo" into "photo_PNG".
                string suffix = Regex.Replace(Convert_Images.Properties.Settings.Default.Suffix, Regex.Escape("<Size>"), outSize, RegexOptions.IgnoreCase);
                suffix = Regex.Replace(suffix, Regex.Escape("<Format>"), outExtension, RegexOptions.IgnoreCase);
                outFilename = outFilename + suffix;

                if (!Prinotix.IO.AssetPath.IsValidFilename(outFilename))
                {
                    throw new Exception("File name is not valid: " + outFilename);
                }
            }

            return outFilename;
        }
    }
}
