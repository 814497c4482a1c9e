/*
 * Keeps name/value settings parsed from text lines of the form name = value, taken from a file,
 * from a string, or from the file beside the executable with a .cfg extension. Both loading paths
 * end in load_from_lines, which clears the dictionary and then fills it, so a later load replaces
 * earlier settings instead of merging with them. Lookups go through GetString, which folds missing
 * and empty values into the caller's default; GetInt32 and GetBoolean build on it. The static
 * Default instance is created on first access and then shared.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Json
{
    /// <summary>
    /// 提供 / 管理配置信息。
    /// 
    /// 默认配置管理器检测与本程序同名的 cfg 文件（xapp.exe→xapp.cfg）。
    /// 如果存在，则自动载入配置信息，并通过方法或索引器释出。
    /// 该类型也可以实例化一个新配置管理器。
    /// 
    /// 配置存储格式为：
    ///     {配置项} = {值}
    /// {配置项}区分大小写。
    /// 自动忽略第一个出现的 '=' 符号左右两侧的空白符
    /// 如：val = 123，那么将会存储 val=123（{配置项}=val，值=123）。
    /// 忽略{配置项}或{值}为空的无效行。
    /// </summary>
    public class ConfigFile
    {
        const string _default_file_ext_name = ".cfg";

        #region indexer

        /// <summary>
        /// 释出指定配置项
        /// </summary>
        public string this[string name]
        {
            get
            {
                return this.GetString(name);
            }
        }
        #endregion

        /// <summary>
        /// 默认配置管理器
        /// 检测程序同名的 .cfg 并自动载入
        /// </summary>
        public static ConfigFile Default
        {
            get
            {
                if(_default_cfg==null)
                {
                    // ChangeExtension swaps the extension of Helper.executable_path for .cfg, so a
                    // path ending in xapp.exe becomes one ending in xapp.cfg; when that file does
                    // not exist, load_from_file returns early and Default stays empty.
                    string filename = Path.ChangeExtension(Helper.executable_path, _default_file_ext_name);
                    _default_cfg = new ConfigFile(filename);
                }
                return _default_cfg;
            }
        }
        static ConfigFile _default_cfg;

        /// <summary>
        /// 实例化新的独立的配置管理器
        /// </summary>
        public ConfigFile()
        {
            _dic = new Dictionary<string, string>();
        }

        /// <summary>
        /// Uses the default string comparer, so names match case-sensitively: "Port" and "port" are
        /// different settings.
        /// </summary>
        Dictionary<string, string> _dic = null;

        /// <summary>
        /// 实例化新的独立的配置管理器，并自动载入给定的配置文件
        /// </summary>
        /// <param name="cfgfilename"></param>
        public ConfigFile(string cfgfilename) : this()
        {
            load_from_file(cfgfilename);
        }

        /// <summary>
        /// 载入指定文件并返回新的配置管理器
        /// </summary>
        public static ConfigFile LoadFile(string filename)
        {
            ConfigFile ret = new ConfigFile(filename);
            return ret;
        }

        /// <summary>
        /// 载入指定的字符串（载入后按行分发）作为新的配置管理器的初始化数据
        /// </summary>
        public static ConfigFile LoadString(string text)
        {
            ConfigFile ret = new ConfigFile();
            ret.load_from_string(text);
            return ret;
        }

        /// <summary>
        /// 根据指定的配置项名称提取对应的值
        /// 配置项名称不清空大小写
        /// 如果在此管理器中没有指定的配置项，或对应的值为空或不存在，则返回默认值
        /// </summary>
        public string GetString(string name, string defval = "")
        {
            string ret = null;
            if (_dic.ContainsKey(name))
            {
                ret = _dic[name];
            }
            // A missing name leaves ret null and returns defval; GetInt32 and GetBoolean pass null
            // as defval so they can tell absence apart from a real value.
            if (ret == null || ret.Length == 0) return defval;
            return ret;
        }

        /// <summary>
        /// 根据指定的配置项名称提取对应的值
        /// 配置项名称不清空大小写
        /// 如果在此管理器中没有指定的配置项，或对应的值为空或不存在，则返回默认值
        /// </summary>
        public int GetInt32(string name, int defval = 0)
        {
            string txt = GetString(name, null);
            if (txt == null) return defval;
            int val;
            // A present but unparsable value, such as "12abc" or a number beyond int range, also
            // yields defval.
            if (!int.TryParse(txt, out val)) return defval;
            return val;
        }

        /// <summary>
        /// 根据指定的配置项名称提取对应的值
        /// 配置项名称不清空大小写
        /// 如果在此管理器中没有指定的配置项，或对应的值为空或不存在，则返回默认值
        /// </summary>
        public bool GetBoolean(string name, bool defval = false)
        {
            string txt = this.GetString(name, null);
            if (txt == null) return defval;
            txt = txt.ToLower();
            // Only 1, on and true, in any case, count as true; any other present value such as
            // "yes" gives false, and defval is returned only when the name is absent.
            return txt == "1" || txt == "on" || txt == "true";
        }

        void load_from_file(string cfgfilename)
        {
            // A missing file is not an error: the instance keeps whatever it already held, which
            // is nothing right after construction.
            if (!File.Exists(cfgfilename)) return;
            var lines = Helper.read_all_lines(cfgfilename, Encoding.Default);
            load_from_lines(lines);
        }

        void load_from_string(string text)
        {
            // Removing every '\r' turns CRLF endings into LF before the split; because empty
            // entries are dropped, error line numbers later count only non-empty lines.
            text = text.Replace("\r", "");
            var lines = text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            load_from_lines(lines);
        }

        void load_from_lines(string[] lines)
        {
            // Clearing first makes each load a full replacement of the previous settings.
            _dic.Clear();

            StringBuilder error = new StringBuilder();
            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];
                if (line.Length == 0) continue;

                int find = line.IndexOf('=');
                if (find == -1)
                {
                    // A whitespace-only line has no '=' and is reported here too; the number is
                    // the 1-based position in lines.
                    error.AppendFormat("第 {0} 行: {1}\r\n", i + 1, line);
                    continue;
                }

                // Splitting at the first '=' keeps later ones in the value: "a = b = c" gives name
                // "a" and value "b = c".
                string name = line.Substring(0, find).Trim();
                string value = line.Substring(find + 1).Trim();

                if (name.Length > 0 && value.Length > 0)
                {
                    // Lines with an empty side, such as "x =", are dropped silently;
                    // Dictionary.Add throws ArgumentException when a name repeats.
                    _dic.Add(name, value);
                }
            }

            if (error.Length > 0)
            {
                string text = string.Format("发现无效配置项:\r\n{0}", error.ToString());
                // Invalid lines are only reported to standard error; the load itself still
                // completes with the valid lines.
                Console.Error.WriteLine(text);
            }
        }

    }
}
