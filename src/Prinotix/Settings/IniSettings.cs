/*
 * Reads and rewrites INI files along two paths. Readers such as GetIniSetting and GetIniSections
 * scan the raw lines on every call and stop at the next bracketed header. Writers load the whole
 * file into a list of IniSection values with GetSettings, edit their shared ValueLines lists, and
 * rewrite the file with WriteIniSettings. Every write replaces the file in UTF-16LE, and sections
 * loaded from disk keep only their headers and lines containing '=', so comments, bare lines and
 * text before the first header are dropped. Section and key names are compared case-insensitively
 * wherever they are looked up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Prinotix.Settings
{
    /// <summary>
    /// Ini文件设置
    /// </summary>
    public static class IniSettings
    {
        #region Method

        #region Public

        /// <summary>检查该Section的Setting是否为空，如果为空返回false</summary>
        /// <param name="iniFile">ini配置档</param>
        /// <param name="section">section名称</param>
        public static bool HasIniSetting(string iniFile, string section)
        {
            // Counts the keys that GetIniSetting(iniFile, section) collects, so a section that
            // exists but has no key lines reports false; bare lines without '=' count as keys
            // here, e.g. "[S]" followed by "foo" gives true.
            var test = GetIniSetting(iniFile, section);
            return test.Length != 0 && true;
        }

        /// <summary>
        /// 检查是否存在指定节下的键及其值
        /// </summary>
        /// <param name="iniFile">INI文件路径</param>
        /// <param name="section">节名称</param>
        /// <param name="keyValue">键名</param>
        /// <returns>如果存在该节键及对应的值则返回true，否则返回false</returns>
        public static bool HasIniSetting(string iniFile, string section, string keyValue)
        {
            // Asks for the value with an empty default; because GetIniSetting returns the default
            // for a blank value, "Key=" and a missing key both give false.
            var test = GetIniSetting(iniFile, section, keyValue, "");
            return !string.IsNullOrWhiteSpace(test);
        }

        /// <summary>
        /// 获取ini文件的section
        /// </summary>
        /// <param name="iniFile">ini档路径，存在才进行搜寻</param>
        /// <returns>如果iniFile为空或不存在则返回空数组;反之则返回所有section</returns>
        public static string[] GetIniSetting(string iniFile)
        {
            if (string.IsNullOrWhiteSpace(iniFile) || !File.Exists(iniFile))
            {
                return Array.Empty<string>();
            }

            // Encoding.Default is only the fallback, because ReadAllLines honors a byte order mark
            // such as the one written with IniEncoding.
            var iniLines = File.ReadAllLines(path: iniFile, encoding: Encoding.Default);
            var list = new List<string>();

            foreach (var iniLine in iniLines)
            {
                var trimIni = iniLine.Trim();
                // Any trimmed line that starts with '[' and ends with ']' counts, so names come
                // back in file order with duplicates kept.
                if (IsValidLine(trimIni) && RegexAnysection.IsMatch(trimIni))
                {
                    // Strips one '[' and one ']' but not the spaces inside them: "[ Main ]" yields
                    // " Main ".
                    var find = SectionTrimRegex.Replace(trimIni, string.Empty);
                    list.Add(find);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 获取ini档的section和key
        /// </summary>
        /// <param name="iniFile">ini档路径，存在才进行搜寻</param>
        /// <returns>
        /// section:section名称
        /// List:key
        /// </returns>
        public static Dictionary<string, List<string>> GetIniSections(string iniFile)
        {
            // The comparer makes "Main" and "MAIN" the same section; an empty dictionary comes
            // back for a blank or missing path.
            var sections = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(iniFile) || !File.Exists(iniFile))
                return sections;

            // Holds the key list of the section being read; null means key lines are ignored, as
            // happens before the first header, under an empty header or under a repeated header.
            List<string>? current = null;

            foreach (var raw in File.ReadAllLines(iniFile, Encoding.Default))
            {
                var line = raw.Trim();

                if (!IsValidLine(line))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Unlike SectionTrimRegex, this trims inside the brackets, so "[ Main ]"
                    // becomes "Main".
                    var name = line.Substring(1, line.Length - 2).Trim();

                    if (name.Length == 0)
                    {
                        current = null;
                        continue;
                    }

                    // Only the first occurrence of a section name keeps its keys; a later block
                    // with the same name is skipped entirely.
                    if (sections.ContainsKey(name))
                    {
                        current = null;
                        continue;
                    }

                    current = new List<string>();
                    sections[name] = current;
                    continue;
                }

                if (current is not null)
                {
                    var eq = line.IndexOf('=');

                    // The key is the trimmed text before the first '=', or the whole line when
                    // there is none: "Width = 800" gives "Width", and "flag" gives "flag".
                    var key = (eq >= 0 ? line.Substring(0, eq) : line).Trim();
                    if (key.Length > 0)
                        current.Add(key);
                }
            }

            return sections;
        }

        /// <summary>
        /// 读取ini属性section里面的key
        /// </summary>
        /// <param name="iniFile">ini档路径，存在才进行搜寻</param>
        /// <param name="section">section</param>
        /// <param name="isPath">是否serach path</param>
        /// <returns>返回ini档指定的ini属性section里面的key</returns>
        public static string[] GetIniSetting(string iniFile, string section, bool isPath = false)
        {
            if (string.IsNullOrWhiteSpace(iniFile) || !File.Exists(iniFile))
                return Array.Empty<string>();

            // 逐行读ini档
            var iniLines = File.ReadAllLines(path: iniFile, encoding: Encoding.Default);
            // 设定一个matchRegex来匹配ini档的section.为了避免匹配到类似section [ AAA ]的东西.不然可以直接使用string.Contains就行
            // 因为某些情况下.section会有可能在前后有空白行.故用正则匹对部分来避免匹配到[\tAAA]
            var matchRegex = new Regex(Regex.Escape("[" + section + "]") + "$", RegexOptions.IgnoreCase);
            var list = new List<string>();

            // 读ini档的每一行
            for (var i = 0; i < iniLines.Length; i++)
            {
                // The section regex is anchored only at the end and ignores case, so a trimmed
                // line matches when it ends with "[section]".
                var lineTrim = iniLines[i].Trim();
                if (IsValidLine(lineTrim) && matchRegex.IsMatch(lineTrim))// 匹对成功后
                {
                    // Collects key names from the lines after the header until the next header,
                    // which returns at once, so a later block with the same name is never read.
                    for (var j = i + 1; j < iniLines.Length; j++) // 继续往下读ini档的每一行
                    {
                        lineTrim = iniLines[j].Trim();
                        if (IsValidLine(lineTrim))
                        {
                            // The trimmed line is tested here, so a header with leading or
                            // trailing whitespace is still seen as the next section.
                            if (!RegexAnysection.IsMatch(lineTrim))// 如果下一个section还没有读到则继续往下读
                            {
                                if (string.IsNullOrWhiteSpace(lineTrim))// 过滤空白行          
                                {
                                    continue;
                                }
                                else
                                {
                                    if (lineTrim.Contains('='))
                                    {
                                        if (isPath)
                                        {
                                            // isPath keeps everything before the last '=', so a
                                            // key that itself contains '=' survives: "a=b=c" gives
                                            // "a=b" here but "a" in the other branch.
                                            var spl = lineTrim.Remove(lineTrim.LastIndexOf('='));// 结果如键名=键值
                                            list.Add(spl);
                                        }
                                        else
                                        {
                                            // Keys are not trimmed: "Width = 800" yields "Width "
                                            // with a trailing space.
                                            var spl = lineTrim.Split('=')[0];// 结果如键名=键值,ini规定的格式
                                            list.Add(spl);
                                        }
                                    }
                                    else
                                    {
                                        // A line without '=' is kept whole as a key name.
                                        var spl = lineTrim.Split('=')[0];// 避免ini中有["AAA"]而又没有key的情况
                                        list.Add(spl);
                                    }
                                }
                            }
                            else// 如果下一个section有了则返回已经读到的key
                            {
                                // Drops blank names, such as the empty key from a "=value" line,
                                // before returning.
                                list.RemoveAll(key => string.IsNullOrWhiteSpace(key));
                                return list.ToArray();
                            }
                        }
                    }
                }
            }
            list.RemoveAll(key => string.IsNullOrWhiteSpace(key));
            return list.ToArray();// 如果该section之后没有section了.就返回已经读到的key
        }

        /// <summary>
        /// 取得单一ini档设定
        /// 文件不存在返回默认值
        /// </summary>
        /// <returns>ini档的设定值.string类型</returns>
        /// <param name="iniFile">ini档路径及名称</param>
        /// <param name="section">ini档的读取section名称</param>
        /// <param name="key">ini档的section里面的键名称</param>
        /// <param name="defaultValue">当ini档的section里面的键找不到要读取的键的时候的默认返回值.如果找到继续读取.如果没找到返回这个attribut设定的值</param>
        public static string GetIniSetting(string iniFile, string section, string key, string defaultValue = "")
        {
            if (string.IsNullOrWhiteSpace(iniFile) || !File.Exists(iniFile))
                return defaultValue;

            // 逐行读ini档
            var iniLines = File.ReadAllLines(path: iniFile, encoding: Encoding.Default);
            // ini档section的Regex匹对
            var matchRegexSection = new Regex(Regex.Escape("[" + section + "]") + "$", RegexOptions.IgnoreCase);
            // ini档key的Regex匹对
            var matchRegexKey = new Regex("^" + Regex.Escape(key + "="), RegexOptions.IgnoreCase);
            // The key regex needs "key=" at the very start of the trimmed line with no space
            // before '=', ignoring case: key "Width" matches "width=800" but not "Width = 800".
            var result = defaultValue;// 默认读到的key的值

            // 读ini档的每一行
            for (var i = 0; i < iniLines.Length; i++)
            {
                if (IsValidLine(iniLines[i]))
                {
                    var lineTrim = iniLines[i].Trim();
                    // Every block whose header ends with "[section]" is searched in turn, and the
                    // first line matching the key in any of them wins.
                    if (matchRegexSection.IsMatch(lineTrim))
                    {
                        // 继续往下读ini档的每一行
                        for (var j = i + 1; j < iniLines.Length; j++)
                        {
                            lineTrim = iniLines[j].Trim();
                            // 读到下一个section则停止
                            if (RegexAnysection.IsMatch(lineTrim))
                            {
                                break;
                            }
                            // 如果注解或者行里面没有指定的键名称跳过
                            if (!(lineTrim.StartsWith(";") || !matchRegexKey.IsMatch(lineTrim)))
                            {
                                // Only the leading "key=" is removed, so the rest of the line is
                                // the value: with key "Path", "Path=C:\a=b" returns "C:\a=b".
                                result = matchRegexKey.Replace(lineTrim, string.Empty);
                                // 如果指定的ini键的值为空值，返回默认值
                                if (string.IsNullOrWhiteSpace(result))
                                {
                                    return defaultValue;
                                }
                                return result;
                            }
                        }
                    }
                }
            }
            // Reached when the section or the key is absent; result still holds defaultValue here.
            return result;
        }

        /// <summary>
        /// 这是与GetIniSetting的区别是返回一个类型
        /// 如果类型和类型的默认值都为null.那么返回空字符串
        /// </summary>
        /// <typeparam name="T">返回类型</typeparam>
        /// <param name="iniFile">ini档路径及名称</param>
        /// <param name="section">节名称</param>
        /// <param name="key">键名称</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>T类型</returns>
        public static T GetIniSettingType<T>(string iniFile, string section, string key, T defaultValue = default)
        {
            // Reads with an empty default so that an absent or blank value can be recognized and
            // replaced by defaultValue below, or by "" for a string with a null default.
            var valueStr = GetIniSetting(iniFile, section, key, "");
            if (string.IsNullOrWhiteSpace(valueStr))
            {
                if (typeof(T) == typeof(string) && defaultValue == null)
                {
                    return (T)(object)string.Empty;
                }
                return defaultValue;
            }

            object? value = null;
            var type = typeof(T);

            if (type == typeof(string))
            {
                return (T)(object)valueStr;
            }
            else if (type == typeof(int))
            {
                // For a non-nullable T such as int, defaultValue == null is never true, so
                // unparsable text like "abc" gives defaultValue; int? is not typeof(int) and falls
                // through to the last branch.
                if (int.TryParse(valueStr, out var intOut) || defaultValue == null)
                {
                    value = intOut;
                }
                else
                {
                    value = defaultValue;
                }
            }
            else if (type == typeof(bool))
            {
                // bool.TryParse accepts "true" and "false" in any case, which matches the
                // lowercase text GetValueString writes.
                if (bool.TryParse(valueStr, out var boolOut) || defaultValue == null)
                {
                    value = boolOut;
                }
                else
                {
                    value = defaultValue;
                }
            }
            else if (type == typeof(decimal))
            {
                var culture = CultureInfo.CurrentCulture; // for "1,234.56"

                // Parses with the current culture: under en-US, "1,234.56" gives 1234.56 with ','
                // as the thousands separator, while a culture that uses ',' as its decimal
                // separator reads the same text differently; unlike float and double, no exponent
                // is allowed.
                if (decimal.TryParse(valueStr, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, culture, out var decimalOut)
                    || defaultValue == null)
                {
                    value = decimalOut;
                }
                else
                {
                    value = defaultValue;
                }
            }
            else if (type == typeof(float))
            {
                var culture = CultureInfo.CurrentCulture; // for "1,234.56"

                // AllowExponent lets text such as "1.5e3" parse as 1500.
                if (float.TryParse(valueStr, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, culture, out var singleOut) || defaultValue == null)
                {
                    value = singleOut;
                }
                else
                {
                    value = defaultValue;
                }
            }
            else if (type == typeof(double))
            {
                var culture = CultureInfo.CurrentCulture; // for "1,234.56"

                if (double.TryParse(valueStr, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, culture, out var doubleOut) || defaultValue == null)
                {
                    value = doubleOut;
                }
                else
                {
                    value = defaultValue;
                }
            }
            else if (type == typeof(Point))
            {
                // Splits on ',', '[' and ']' and drops empty parts, so "[10,20]" (the form
                // GetValueString writes) and "10,20" both give {"10","20"}; any other number of
                // parts leaves value null, and defaultValue is returned.
                var pointXY = valueStr.Split(",[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (pointXY.Length == 2)
                {
                    try
                    {
                        value = new Point(int.Parse(pointXY[0]), int.Parse(pointXY[1]));
                    }
                    catch
                    {
                        if (defaultValue == null)
                        {
                            value = new Point(500, 170);
                        }
                        else
                        {
                            value = defaultValue;
                        }
                    }
                }
            }
            else if (type == typeof(Size))
            {
                // Parsed the same way as Point: "[800,600]" becomes Size(800, 600).
                var sizeWH = valueStr.Split(",[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (sizeWH.Length == 2)
                {
                    try
                    {
                        value = new Size(int.Parse(sizeWH[0]), int.Parse(sizeWH[1]));
                    }
                    catch
                    {
                        if (defaultValue == null)
                        {
                            value = new Size(628, 755);
                        }
                        else
                        {
                            value = defaultValue;
                        }
                    }
                }
            }
            else
            {
                // Any other T works only when a string can be cast to it, such as object;
                // otherwise the cast throws and defaultValue is returned.
                value = valueStr;
                try
                {
                    return (T)value;
                }
                catch
                {
                    return defaultValue;
                }
            }

            // Null here means a Point or Size value did not split into exactly two parts.
            if (value == null)
            {
                return defaultValue;
            }
            return (T)value;
        }

        /// <summary>
        /// 检查ini文件的section是否存在，存在返回该section的所有ini内容，否则返回{}
        /// </summary>
        /// <param name="iniFile">iniFile</param>
        /// <param name="section">section</param>
        /// <returns>IniSection</returns>
        public static IniSection GetSection(string iniFile, string section)
        {
            // When the section is absent this returns default(IniSection), whose Name and
            // ValueLines are both null, so test Name before using ValueLines.
            return GetSection(GetSettings(iniFile), section);
        }

        /// <summary>
        /// 将值写入ini档.传入的newValue是值类型
        /// 如果档案不存在,返回false; 
        /// key 不存在会生成
        /// </summary>
        /// <typeparam name="T">泛型struct</typeparam>
        /// <param name="iniFile">ini档</param>
        /// <param name="section">section</param>
        /// <param name="key">key</param>
        /// <param name="newValue">值</param>
        /// <param name="checkHidden">checkHidden</param>
        /// <returns>true是成功,false是失败</returns>
        public static bool SetIniSetting<T>(string iniFile, string section, string key, T newValue, bool checkHidden = false) where T : struct
        {
            // Formats the struct with GetValueString so that GetIniSettingType can read it back.
            var value = GetValueString(newValue);
            return SetIniSetting(iniFile, section, key, value, checkHidden);
        }

        /// <summary>
        /// Values other than bool, Point and Size use ToString(), which follows the current
        /// culture, the same culture GetIniSettingType parses with; for example, 1.5 becomes "1.5"
        /// under en-US.
        /// </summary>
        private static string GetValueString(object newValue)
        {
            var value = newValue.ToString();
            if (newValue is bool)
            {
                // Writes lowercase "true" and "false" instead of "True" and "False".
                value = newValue.ToString().ToLower();
            }
            else if (newValue is Point)
            {
                var point = (Point)newValue;
                // Point(10,20) is written as "[10,20]", which GetIniSettingType<Point> splits
                // back.
                value = string.Format("[{0},{1}]", point.X, point.Y);
            }
            else if (newValue is Size)
            {
                var size = (Size)newValue;
                value = string.Format("[{0},{1}]", size.Width, size.Height);
            }

            return value;
        }

        /// <summary>
        /// 将值批量写入ini档.传入的newValue是值类型
        /// 如果档案不存在,返回false;key 不存在会生成
        /// </summary>
        /// <typeparam name="T">结构类型</typeparam>
        /// <param name="iniFile">ini档</param>
        /// <param name="section">section</param>
        /// <param name="keys">key</param>
        /// <param name="newValue">值</param>
        /// <param name="checkHidden">checkHidden</param>
        /// <returns>true是成功,false是失败</returns>
        public static bool SetIniSettings<T>(string iniFile, string section, IEnumerable<string> keys, T newValue, bool checkHidden = false) where T : struct
        {
            // Loads every section once, so all keys are applied in memory and the file is written
            // a single time; a missing file gives an empty list and is then created.
            var sections = GetSettings(iniFile);//获取全部section 

            var value = GetValueString(newValue);
            foreach (var key in keys)
            {
                // The first key creates the section when it is absent, and later keys find it
                // again through GetSection; each existing key line is replaced and moves to the
                // end of the section.
                UpdateIniSetting(sections, section, key, value); // 更新section下的key
            }

            return WriteIniSettings(iniFile, sections);
        }

        /// <summary>
        /// Rewrites the whole file in IniEncoding, because a StreamWriter opened with append set to
        /// false truncates it. Each section becomes its "[Name]" header followed by its ValueLines,
        /// with no blank lines between sections. Any exception, such as one from a locked or
        /// read-only file, returns false.
        /// </summary>
        private static bool WriteIniSettings(string iniFile, List<IniSection> sections)
        {
            try
            {
                // Kept the content empty, when there is no content under that section.
                using (var streamWriter = new StreamWriter(iniFile, false, IniEncoding))
                {
                    foreach (var u in sections)
                    {
                        streamWriter.WriteLine("[" + u.Name + "]");
                        foreach (var v in u.ValueLines)
                        {
                            streamWriter.WriteLine(v);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        // 將值寫入ini檔
        // 如果檔案不存在自動生成
        // key 不存在會生成
        // 返回true是成功,false是失敗
        public static bool SetIniSetting(string iniFile, string section, string key, string newValue, bool checkHidden = false)
        {
            if (string.IsNullOrWhiteSpace(iniFile))
                return false;

            // Setting Normal also clears other attributes such as ReadOnly; any failure here is
            // swallowed, and the write is still attempted.
            try
            {
                if (checkHidden && File.Exists(iniFile))//检查文件存在,配置目录隐藏化的话,文件必为隐藏状态,不能读取.只能把文件设成常规,不然无法读取
                    File.SetAttributes(iniFile, FileAttributes.Normal);
            }
            catch
            {
            }
            // Goes through the private overload, which loads, edits and rewrites the whole file; a
            // missing file is created with just this section and key.
            return UpdateIniSetting(iniFile, section: section, key: key, newValue: newValue);
        }

        /// <summary>
        /// 将值写入ini档，
        /// 当section或key不存在的时候会添加section和key
        /// 传入的是IniSection
        /// </summary>
        /// <param name="iniFile">iniFile</param>
        /// <param name="section">section</param>
        /// <returns>true是成功,false是失败</returns>
        public static bool UpdateIniSetting(string iniFile, IniSection section)
        {
            // Replaces the named section as a whole: the first section matching case-insensitively
            // is removed and the given one is appended, so the section moves to the end of the
            // file.
            var sections = GetSettings(iniFile);

            var oldSection = GetSection(sections, section.Name);
            // List.Remove finds the element because the copy from GetSection holds the same Name
            // and ValueLines references and so compares equal; when no section matched, the
            // default value matches no section loaded from disk.
            sections.Remove(oldSection); // 移除相同section

            sections.Add(section); // 新section加入List
            return WriteIniSettings(iniFile, sections);
        }

        /// <summary>
        /// 批量更新指定节中的键；写入时缺失的节会新建，
        /// 删除时仅处理已存在的节。
        /// </summary>
        /// <param name="iniFile">INI文件路径</param>
        /// <param name="sectionNames">要处理的节名集合</param>
        /// <param name="key">要更新或删除的键</param>
        /// <param name="newValue">新值；deleteKey为true时忽略</param>
        /// <param name="deleteKey">true=删除键，false=写入</param>
        /// <returns>false 表示参数无效或写入失败；否则返回true</returns>
        public static bool UpdateIniKeyInSections(string iniFile, IEnumerable<string> sectionNames, string key, string newValue, bool deleteKey)
        {
            if (string.IsNullOrWhiteSpace(iniFile) || sectionNames == null || string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            var sections = GetSettings(iniFile);

            // Maps each name to its first section, ignoring case; IniSection is a struct, so these
            // are copies, but they share their ValueLines list with the elements in sections, so
            // edits made through them reach the list that is written later.
            var byName = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);
            foreach (var sec in sections)
            {
                if (sec.Name != null && !byName.ContainsKey(sec.Name))
                    byName[sec.Name] = sec;
            }

            var emptied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var changed = false;

            foreach (var sectionName in sectionNames)
            {
                if (string.IsNullOrWhiteSpace(sectionName))
                    continue;

                var hadSection = byName.TryGetValue(sectionName, out var section);

                if (deleteKey)
                {
                    if (!hadSection)
                        continue;

                    var removedAny = false;
                    // IniSection.Remove drops one matching line per call, so looping removes every
                    // duplicate of the key.
                    while (section.Remove(key))
                        removedAny = true;

                    if (!removedAny)
                        continue;

                    changed = true;

                    // A section left with no lines is marked so that it is removed entirely rather
                    // than written as a bare header.
                    if (section.ValueLines.Count == 0)
                        emptied.Add(section.Name!);
                }
                else
                {
                    if (!hadSection)
                    {
                        // A new section is appended at the end and registered, so a name repeated
                        // in sectionNames reuses it.
                        section = new IniSection(sectionName);
                        sections.Add(section);
                        byName[section.Name!] = section;
                    }

                    // Add replaces the first existing line for the key and appends the new one at
                    // the end; a null newValue is stored as an empty value, giving "Key=".
                    section.Add(key, newValue ?? string.Empty);
                    emptied.Remove(section.Name!);
                    changed = true;
                }
            }

            // Nothing matched, so the file is left untouched and the call still counts as a
            // success.
            if (!changed)
                return true;

            if (emptied.Count > 0)
            {
                // Removes every section whose name was emptied, including later duplicates of that
                // name that byName never held.
                sections.RemoveAll(sec => sec.Name != null && emptied.Contains(sec.Name));
            }

            return WriteIniSettings(iniFile, sections);
        }

        // 移除ini档里面的section里面的物件
        // 返回true是成功,false是失败
        public static bool DelIniSetting(string iniFile, string section, string key)
        {
            // Only the first matching key line is removed; the file is rewritten even when the
            // section or key is absent, and it is created empty if it did not exist.
            return UpdateIniSetting(iniFile, section, key, "", deleteKey: true);
        }

        /// <summary>
        /// 删除ini档里面的section
        /// 返回true是成功,false是失败
        /// </summary>
        public static bool DelIniSetting(string iniFile, string section)
        {
            // Removes only the first section matching the name case-insensitively; later
            // duplicates stay.
            return UpdateIniSetting(iniFile, section, "", "", deleteSection: true);
        }

        /// <summary>
        /// 批量删除多个section
        /// 如果section不存在，跳过
        /// 如果ini不存在，返回false
        /// </summary>
        /// <param name="iniFile">INI文件全路径</param>
        /// <param name="sectionNames">要删除的section名称集合</param>
        /// <returns>true=成功；false=失败</returns>
        public static bool DelIniSections(string iniFile, IEnumerable<string> sectionNames)
        {
            if (string.IsNullOrWhiteSpace(iniFile) || sectionNames == null)
            {
                return false;
            }

            // Unlike the single-section delete, a missing file is reported as a failure and is not
            // created.
            if (!File.Exists(iniFile))
            {
                return false;
            }

            // Blank names are dropped; when none are left there is nothing to do, and the call
            // succeeds without touching the file.
            var names = new HashSet<string>(sectionNames.Where(n => !string.IsNullOrWhiteSpace(n)), StringComparer.OrdinalIgnoreCase);
            if (names.Count == 0)
            {
                return true;
            }

            var sections = GetSettings(iniFile);

            // Names are compared exactly apart from case, and every matching section, duplicates
            // included, is removed.
            var removed = sections.RemoveAll(sec => sec.Name != null && names.Contains(sec.Name));
            if (removed == 0)
            {
                return true;
            }

            return WriteIniSettings(iniFile, sections);
        }

        #endregion Public

        #region Private

        /// <summary>
        /// All writes use UTF-16LE; StreamWriter writes its byte order mark at the start of the
        /// file, which lets the Encoding.Default reads detect the encoding.
        /// </summary>
        private static readonly Encoding IniEncoding = Encoding.GetEncoding("UTF-16LE");

        /// <summary>
        /// Regular Expression : Ini Section Any character,[ XXXXX ].
        /// </summary>
        private static readonly Regex RegexAnysection = new(@"^\[.*\]$");

        /// <summary>
        /// Regular Expression : Ini Section Trim,[ XXXXX ],pre white space or [ and back ] and back white space.
        /// </summary>
        private static readonly Regex SectionTrimRegex = new(@"^\s*\[{1}|\]{1}\s*$");

        /// <summary>
        /// 更新ini档
        /// </summary>
        /// <param name="iniFile">完整路經 c:\test.ini</param>
        /// <param name="section">小節Section[XXX]</param>
        /// <param name="key">鍵Key</param>
        /// <param name="newValue">新的更新內容</param>
        /// <param name="deleteSection">是否要刪除section</param>
        /// <param name="deleteKey">是否要刪除key</param>
        /// <returns>true for success</returns>
        private static bool UpdateIniSetting(string iniFile, string section, string key = "", string newValue = "", bool deleteSection = false, bool deleteKey = false)
        {
            // Each single change loads the whole file, edits the list and rewrites it, so even an
            // unchanged file is written back in the normalized form WriteIniSettings produces.
            var sections = GetSettings(iniFile);// 获取全部Section 
            UpdateIniSetting(sections, section, key, newValue, deleteSection, deleteKey);
            return WriteIniSettings(iniFile, sections);
        }

        /// <summary>相关内容查看 <seealso cref="UpdateIniSetting(string,string, string, string, bool, bool)"/> </summary>
        private static bool UpdateIniSetting(List<IniSection> sections, string section, string key = "", string newValue = "", bool deleteSection = false, bool deleteKey = false)
        {
            // ini文件中根据section名称查找对应位置索引
            var oldSection = GetSection(sections, section);

            // Parsed as (deleteSection | deleteKey) && missing: deleting from a section that does
            // not exist is a success with no change.
            if (deleteSection | deleteKey && oldSection.Name == null)
            {
                return true;  //欲删除小节、鍵﹝物件﹞不存在，直截了当返回成功
            }

            if (deleteSection)
            {
                // Removes the first matching section; the copy compares equal because it shares
                // Name and ValueLines with the list element.
                sections.Remove(oldSection);
                return true;
            }

            if (oldSection.Name == null) // Section不存在，需要创建新的section
            {
                // A missing section is created with the key as its only line; the constructor
                // keeps a bare name as given.
                oldSection = new IniSection(section);
                oldSection.Add(key, newValue);
                sections.Add(oldSection); // 新小节加入List
            }
            else if (deleteKey)
            {
                // Removes only the first line whose text starts with "key=", ignoring case.
                oldSection.Remove(key);
            }
            else
            {
                // Add removes the old line and appends the new one, so an updated key moves to the
                // end of its section: with "A=1","B=2", updating A to 3 gives "B=2","A=3".
                oldSection.Add(key, newValue);
            }

            return true;
        }

        /// <summary>
        /// Returns the first section whose name equals section, ignoring case, or
        /// default(IniSection) when none matches.
        /// </summary>
        private static IniSection GetSection(List<IniSection> sections, string section)
        {
            if (string.IsNullOrWhiteSpace(section))
            {
                // A blank name can only match a section whose Name is that same blank string, such
                // as one from a "[]" header.
                return sections.FirstOrDefault(sec => Equals(section, sec.Name));
            }

            // Escaping plus the ^...$ anchors turns the regex into an exact, case-insensitive name
            // comparison: "main" matches "Main" but not "Main2".
            var regexSection = new Regex("^" + Regex.Escape(section) + "$", RegexOptions.IgnoreCase);
            return sections.FirstOrDefault(sec => sec.Name != null && regexSection.IsMatch(sec.Name));
        }

        /// <summary>
        /// 获取Ini档中所有Section组成的列表
        /// 如果配置档不存在，会返回一个项目数0的List
        /// </summary>
        private static List<IniSection> GetSettings(string iniFile)
        {
            // Builds one IniSection per header in file order, keeping duplicates as separate
            // entries; a missing file yields an empty list.
            var sections = new List<IniSection>();

            if (File.Exists(iniFile)) // INI文件存在才会进行读档
            {
                var hasSection = false;
                var section = default(IniSection);

                foreach (var line in File.ReadAllLines(iniFile, Encoding.Default))
                {
                    if (IsValidLine(line))
                    {
                        var trimLine = line.Trim();

                        if (RegexAnysection.IsMatch(trimLine))// 匹配Regex[AAAAA]
                        {
                            // The bracketed line is passed whole, and the constructor strips one
                            // '[' and one ']'.
                            section = new IniSection(trimLine);
                            sections.Add(section);
                            hasSection = true;// 标记已检测到section
                            continue;
                        }

                        // The buffer found a section.
                        if (hasSection)
                        {
                            // Only trimmed lines containing '=' are kept, so bare keys, comments
                            // and any lines before the first header are not carried into a
                            // rewrite.
                            if (trimLine.Contains('='))//section里面有=号
                                section.ValueLines.Add(trimLine);
                        }
                    }
                }
            }

            return sections;
        }

        /// <summary>
        /// Checks if the specified ini line is neither empty nor a comment.
        /// </summary>
        private static bool IsValidLine(string line)
        {
            // Only ';' marks a comment; a line starting with '#' is treated as content.
            if (string.IsNullOrWhiteSpace(line))
                return false;

            // Exclude ';'(Comment)
            return !line.TrimStart().StartsWith(";");
        }

        #endregion Private

        #endregion Method

        #region ClassDefinition
        /// <summary>
        /// Holds a section name and its raw "key=value" lines. Copies share the same ValueLines
        /// list, so Add and Remove on any copy change the lines every copy sees, while Name stays
        /// fixed. default(IniSection) has a null Name and null ValueLines and stands for a missing
        /// section.
        /// </summary>
        public struct IniSection
        {
            // Name
            public readonly string? Name;

            // Values
            public readonly List<string> ValueLines;

            //转Dictionary,主要方便检查key是否存在
            private Dictionary<string, string>? _section;

            /// <summary>
            /// A name fully wrapped in brackets, as GetSettings passes it, loses one '[' and one
            /// ']'; any other name is kept as given.
            /// </summary>
            internal IniSection(string? name)
            {
                if (RegexAnysection.IsMatch(name))
                {
                    Name = SectionTrimRegex.Replace(name, string.Empty);
                }
                else
                {
                    Name = name;
                }

                ValueLines = new List<string>(); // 矩阵
                _section = null;
            }

            /// <summary>
            /// Built once from ValueLines on its first read and reused afterwards; a section with
            /// no ValueLines list yields an empty dictionary.
            /// </summary>
            public Dictionary<string, string> Section
            {
                get
                {
                    if (_section == null)
                    {
                        if (ValueLines == null)
                        {
                            _section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            return _section;
                        }
                        _section = new Dictionary<string, string>(ValueLines.Count, StringComparer.OrdinalIgnoreCase);
                        // RightToLeft with a count of 2 splits at the last '=', so "path=C:\a=b"
                        // maps key "path=C:\a" to value "b", whereas GetIniSections takes the text
                        // before the first '='.
                        var regex = new Regex("=", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
                        foreach (var valueLine in ValueLines)
                        {
                            // 通过=找到键key和值Value
                            var spl = regex.Split(valueLine, 2);
                            // When a key repeats, the value from its first line is kept.
                            if (!_section.ContainsKey(spl[0]))
                            {
                                _section[spl[0]] = spl[1];  // 将键Key 放在Dictionary[]的key里、键值Value 放在Dictionary[]的 value里
                            }
                        }
                    }
                    return _section;
                }
            }

            /// <summary>
            /// Matches lines that start with key + "=", ignoring case, so "Key = 1" with a space is
            /// not matched; returning right after the removal keeps the list from changing while
            /// foreach is still enumerating it.
            /// </summary>
            public bool Remove(string key)  // 若相关的键存在，移除相关的key及值
            {
                foreach (var valueLine in ValueLines)
                {
                    if (valueLine.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                    {
                        return ValueLines.Remove(valueLine);
                    }
                }
                return false;
            }

            public void Add(string key, string value)
            {
                // 有重复的key，先移除
                Remove(key);
                ValueLines.Add(key + "=" + value);// 加入新的key
            }

            public override string ToString()
            {
                // Null for default(IniSection).
                return Name;
            }
        }
        #endregion ClassDefinition
    }
}
