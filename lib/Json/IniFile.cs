/*
 * Reads an INI-style file into sections of lowercased key/value pairs and answers lookups by
 * section and key. The whole file is parsed once in the constructor; any line that is neither a
 * section header nor a key=value pair throws, as does a pair before the first header. Lookups
 * lowercase both names and return the default when either is missing, and GetInt32 and IsTrue
 * convert that string result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Json
{
    public class IniFile
    {
        static IniFile __default;
        public static IniFile Default 
        { 
            get
            {
                if (__default == null)
                {
                    __default = new IniFile();
                }
                return __default;
            }
        }

        public IniFile() : this(Path.ChangeExtension(Helper.executable_path, ".ini"))
        { }
        
        Dictionary<string, xdicstring> __dic_sections = new Dictionary<string, xdicstring>();

        /// <summary>
        /// Section names may contain only letters and digits and keys only letters, with no spaces
        /// around '=': "Port = 80" does not match and is rejected as invalid.
        /// </summary>
        Regex __regex_section = new Regex(@"^\[([A-Za-z0-9]+)\]$", RegexOptions.Compiled);
        Regex __regex_kvp = new Regex(@"^([A-Za-z]+)=(.+)$", RegexOptions.Compiled);
        
        public IniFile(string filename)
        {
            load(filename);
        }

        public string GetValue(string sectionname, string key, string defval = "")
        {
            // The section dictionary uses the default case-sensitive comparer, so this lowercasing
            // must match the lowercasing done in load.
            sectionname = sectionname.ToLower();
            key = key.ToLower();
            if (!__dic_sections.ContainsKey(sectionname)) return defval;
            var dicsecitons = __dic_sections[sectionname];

            if (!dicsecitons.ContainsKey(key)) return defval;

            return dicsecitons[key];
        }

        public int GetInt32(string sectionname, string key, int defval = 0)
        {
            int val;
            return int.TryParse(this.GetValue(sectionname, key, ""), out val) ? val : defval;
        }

        public bool IsTrue(string sectionname, string key)
        {
            string val = this.GetValue(sectionname, key, "").ToLower();
            // Besides 1, true and on, this also accepts yes, unlike ConfigFile.GetBoolean.
            return val == "1" || val == "true" || val == "yes" || val == "on";
        }

        void load(string filename)
        {
            // File.ReadAllLines throws when the file does not exist, so Default fails unless a
            // .ini file sits beside the executable.
            string[] lines = File.ReadAllLines(filename);

            xdicstring curr = null;

            foreach (var row in lines)
            {
                // Trimming first lets indented lines match the anchored patterns; a comment line
                // such as ";x" still throws.
                string line = row.Trim();
                if (line.Length == 0) { continue; }

                Match m = __regex_section.Match(line);
                if (m.Success)
                {
                    string name = m.Groups[1].Value.ToLower();
                    curr = new xdicstring();
                    // A repeated section name makes Add throw.
                    __dic_sections.Add(name, curr);
                    continue;
                }

                m = __regex_kvp.Match(line);
                if (m.Success)
                {
                    if (curr == null) throw new Exception("开头有效第一行必须为节定义");
                    string name = m.Groups[1].Value.ToLower();
                    string value = m.Groups[2].Value.Trim();
                    curr.Add(name, value);
                    continue;
                }

                throw new Exception("无效配置: "+ line);
            }
        }
    }
}
