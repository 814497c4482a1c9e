/*
 * Keeps an INI file in memory as case-insensitive sections of case-insensitive key/value pairs.
 * The constructor parses the file once, and GetString, GetInt32 and SetString work only on that
 * in-memory copy. Nothing reaches disk until Save rewrites the whole file from it. A file that
 * does not exist yet simply starts empty, and Save later creates it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Jalmevik.Forest
{
    /// <summary>
    /// INI 配置文件: 节与键均忽略大小写，文件不存在时视为空，Save 写回文件。
    /// </summary>
    public class OptionCarry
    {
        /// <summary>
        /// Kept only for Save; the constructor reads the file once and never again.
        /// </summary>
        private readonly string is_file;
        private readonly Dictionary<string, Dictionary<string, string>> idic_sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public OptionCarry(string as_file)
        {
            is_file = as_file;
            if (!File.Exists(as_file)) return;
            Dictionary<string, string> ldic_section = null;
            // Read with the system default encoding, the same one the plain Save writes with.
            foreach (string ls_line in File.ReadAllLines(as_file, Encoding.Default))
            {
                string ls_text = ls_line.Trim();
                if (ls_text.StartsWith("[") && ls_text.EndsWith("]"))
                {
                    // Section returns the existing entry when a name repeats, so two [Db] blocks
                    // merge and a later value for the same key replaces the earlier one.
                    ldic_section = Section(ls_text.Substring(1, ls_text.Length - 2).Trim());
                    continue;
                }
                int li_pos = ls_text.IndexOf('=');
                // Skips lines before the first section, lines with no '=' or starting with it, and
                // lines starting with ';'; blank lines have no '=' and are skipped too. Comments
                // dropped here never appear in anything Save writes.
                if (ldic_section == null || li_pos <= 0 || ls_text.StartsWith(";")) continue;
                // Key and value are trimmed around the first '=', so "Port = 8080" stores Port as
                // "8080" and "a=b=c" stores a as "b=c".
                ldic_section[ls_text.Substring(0, li_pos).Trim()] = ls_text.Substring(li_pos + 1).Trim();
            }
        }

        /// <summary>
        /// Creates the section on demand; the GetString overloads do not use it, so reading never
        /// adds empty sections.
        /// </summary>
        private Dictionary<string, string> Section(string as_section)
        {
            Dictionary<string, string> ldic_section;
            if (!idic_sections.TryGetValue(as_section, out ldic_section))
            {
                ldic_section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                idic_sections[as_section] = ldic_section;
            }
            return ldic_section;
        }

        public string GetString(string as_section, string as_key)
        {
            return GetString(as_section, as_key, string.Empty);
        }

        public string GetString(string as_section, string as_key, string as_default)
        {
            Dictionary<string, string> ldic_section;
            string ls_value;
            if (idic_sections.TryGetValue(as_section, out ldic_section) && ldic_section.TryGetValue(as_key, out ls_value)) return ls_value;
            return as_default;
        }

        public int GetInt32(string as_section, string as_key)
        {
            return GetInt32(as_section, as_key, 0);
        }

        public int GetInt32(string as_section, string as_key, int ai_default)
        {
            int li_value;
            // A missing key and a value such as "abc" both give ai_default.
            return int.TryParse(GetString(as_section, as_key), out li_value) ? li_value : ai_default;
        }

        public void SetString(string as_section, string as_key, string as_value)
        {
            Section(as_section)[as_key] = as_value;
        }

        /// <summary>
        /// 以指定编码写回文件，ab_bom 为 false 时不写字节顺序标记
        /// </summary>
        public void Save(Encoding aenc, bool ab_bom)
        {
            byte[] lb_text = aenc.GetBytes(Text());
            // The preamble is the encoding's byte order mark, which is empty for encodings that
            // have none.
            File.WriteAllBytes(is_file, ab_bom ? aenc.GetPreamble().Concat(lb_text).ToArray() : lb_text);
        }

        public void Save()
        {
            File.WriteAllText(is_file, Text(), Encoding.Default);
        }

        private string Text()
        {
            StringBuilder sb = new StringBuilder();
            // Each section is written as a header, then its key=value lines, then a blank line;
            // values set with SetString are written exactly as given.
            foreach (var section in idic_sections)
            {
                sb.AppendLine("[" + section.Key + "]");
                foreach (var item in section.Value) sb.AppendLine(item.Key + "=" + item.Value);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
