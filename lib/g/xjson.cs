/*
 * Writes .NET objects as compact JSON text and reads JSON text back into xdic, object arrays,
 * strings, booleans, null and decimals. stringify walks a value recursively through to_string,
 * which picks a form by runtime type. The readers share one StringReader and one scratch
 * StringBuilder passed down every call, and _white skips whitespace before each value or
 * punctuation mark. pretty reindents stringified text by scanning characters, and encode_string
 * and decode_string convert the escapes used inside quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using g;

namespace g
{
    public static class xjson
    {
        public static string stringify(object obj)
        {
            // Only collections are accepted at the top level; scalars throw.
            if (!(obj is System.Collections.IEnumerable)) throw new ArgumentException();
            StringBuilder sb = new StringBuilder();
            to_string(sb, obj);
            return sb.ToString();
        }

        public static string to_string(object obj) => stringify(obj);

        public static void to_string(StringBuilder sb, object obj)
        {
            // The order of checks matters. string comes before the IEnumerable case because a
            // string is also a sequence of chars. bool, DateTime and enums come before ValueType,
            // and IDictionary comes before IEnumerable so that maps are written as objects.
            if (obj is string)
            {
                sb.Append('"').Append(encode_string(obj as string)).Append('"');
            }
            else if (obj is DateTime)
            {
                // DateTime and enum values are quoted using their current-culture ToString text.
                sb.Append('"').Append(obj).Append('"');
            }
            else if (obj is bool)
            {
                // Written as the JSON literals, not as bool.ToString's "True" and "False".
                sb.Append((bool)obj ? "true" : "false");
            }
            else if (obj is Enum)
            {
                sb.Append('"').Append(obj).Append('"');
            }
            else if (obj is ValueType)
            {
                // Other value types append their ToString in the invariant culture, so a number
                // keeps its decimal point.
                sb.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
            }
            else if (obj == null || obj is DBNull)
            {
                sb.Append("null");
            }
            else if (obj is System.Collections.IDictionary)
            {
                _to_string(sb, obj as System.Collections.IDictionary);
            }
            else if (obj is System.Collections.IEnumerable)
            {
                _to_string(sb, obj as System.Collections.IEnumerable);
            }
            else
            {
                // Any other object that is not a collection, such as an instance of a plain class,
                // throws with its type name.
                throw new NotImplementedException(obj.GetType().ToString());
            }
        }

        public static object to_object(this string text)
        {
            StringBuilder sbhelper = new StringBuilder();
            using (StringReader reader = new StringReader(text))
            {
                // The first value in the text is returned; anything after it is left unread.
                return _read_object(reader, sbhelper);
            }
        }

        public static xdic dictify(string text)
        {
            // A fresh dictionary, so only keys from the text appear in the result.
            xdic dic = new xdic();
            to_dic(dic, text);
            return dic;
        }

        public static xdic to_dic(string text) => dictify(text);

        /// <summary>
        /// Entries already in dic stay unless the text has the same key. The first character is
        /// consumed as the opening brace without a check, so the text must begin with '{' itself,
        /// with no leading whitespace.
        /// </summary>
        public static void to_dic(xdic dic, string text)
        {
            StringBuilder sbhelper = new StringBuilder();
            using (StringReader reader = new StringReader(text))
            {
                _read_dic(dic, reader, sbhelper);
            }
        }

        public static object[] to_list(string text)
        {
            StringBuilder sbhelper = new StringBuilder();
            using (StringReader reader = new StringReader(text))
            {
                // The top level must be an array, and as with objects its first character is
                // consumed unchecked.
                return _read_list(reader, sbhelper);
            }
        }

        /// <summary>
        /// 转义文本为 json 的可接受字符串
        /// 不含有双引号
        /// </summary>
        public static string encode_string(string text)
        {
            StringBuilder sb = new StringBuilder(text);
            // Backslashes are doubled first, so the backslashes added next for quotes and line
            // breaks are not doubled again. Only these five characters are escaped; all others are
            // copied as they are.
            sb.Replace("\\", "\\\\");
            sb.Replace("\"", "\\\"");
            sb.Replace("\n", "\\n");
            sb.Replace("\r", "\\r");
            sb.Replace("\t", "\\t");
            return sb.ToString();
        }

        /// <summary>
        /// 反转移文本为 json 的可接受字符串
        /// 输入为无双引号的字符串
        /// </summary>
        public static string decode_string(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            // One pass from the left: the character after a backslash is never read again, so an
            // escaped backslash followed by n stays a backslash and an n.
            for (int i = 0; i < text.Length; i++)
            {
                // k indexes into "trn\"\\": for a backslash followed by t, k is 0, so a tab is
                // appended and the t is skipped. A backslash at the very end has no follower and
                // is kept.
                int k = text[i] == '\\' && i + 1 < text.Length ? "trn\"\\".IndexOf(text[i + 1]) : -1;
                if (k == -1) { sb.Append(text[i]); }
                else { sb.Append("\t\r\n\"\\"[k]); i++; }
            }
            return sb.ToString();
        }

        private static object _read_object(StringReader reader, StringBuilder sbhelper)
        {
            // Whitespace (space, tab, CR, LF) is skipped before a value.
            int ch = _white(reader).Peek();

            if (ch == '"')
            {
                // Each branch is chosen by the first character alone. The word branches below fall
                // through to the final throw when the word is not exactly true, false or null, for
                // example "tru".
                return _read_string(reader, sbhelper);
            }
            else if (ch == '{')
            {
                return _read_dic(reader, sbhelper);
            }
            else if (ch == '[')
            {
                return _read_list(reader, sbhelper);
            }
            else if (ch == 't')
            {
                if (_read_token(reader, sbhelper) == "true") return true;
            }
            else if (ch == 'f')
            {
                if (_read_token(reader, sbhelper) == "false") return false;
            }
            else if (ch == 'n')
            {
                if (_read_token(reader, sbhelper) == "null") return null;
            }
            else if (ch != -1)
            {
                // Any other character starts a number, so "-1.5e2" parses as -150. A stray ']' or
                // ':' gives an empty token, which fails to parse and throws.
                string str = _read_token(reader, sbhelper);
                decimal num;
                // Numbers become decimal, read the same in every culture.
                if (decimal.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out num)) return num;
            }

            // Also reached at end of input, where Peek gives -1.
            throw new ArgumentException();
        }

        private static string _read_string(StringReader reader, StringBuilder sbhelper)
        {
            int ch = reader.Read();
            // Only spaces are skipped here; callers arriving through _white have already skipped
            // tabs and line breaks as well.
            while (ch == 32)
            {
                ch = reader.Read();
            }
            if (ch == -1 || ch != '"') throw new ArgumentException();

            // This clears the shared scratch builder; the key or value read before it was already
            // copied out with ToString.
            sbhelper.Clear();

            while (true)
            {
                ch = reader.Read();
                if (ch == -1) throw new ArgumentException();
                if (ch == '"') break;
                if (ch != '\\')
                {
                    sbhelper.Append((char)ch);
                }
                else
                {
                    int nextchar = reader.Read();
                    if (nextchar == -1) throw new ArgumentException();
                    // There is no escape for \b or \f; those, like any other unlisted character
                    // after a backslash, throw.
                    if (nextchar == '"') { sbhelper.Append('"'); }
                    else if (nextchar == '\\') { sbhelper.Append('\\'); }
                    else if (nextchar == '/') { sbhelper.Append('/'); }
                    else if (nextchar == 't') { sbhelper.Append('\t'); }
                    else if (nextchar == 'r') { sbhelper.Append('\r'); }
                    else if (nextchar == 'n') { sbhelper.Append('\n'); }
                    else if (nextchar == 'u')
                    {
                        // 读取 \uXXXX
                        int digit4 = reader.Read();
                        int digit3 = reader.Read();
                        // Combines four hex digits into one UTF-16 unit, for example "0041" gives
                        // 0x0041.
                        int digit21 = (hex(digit4) << 4) + hex(digit3);
                        digit21 <<= 8;
                        digit4 = reader.Read();
                        digit3 = reader.Read();
                        digit21 += (hex(digit4) << 4) + hex(digit3);
                        sbhelper.Append((char)digit21);
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
            }

            return sbhelper.ToString();
        }

        static int hex(int i)
        {
            if (i >= '0' && i <= '9') return i - '0';
            if (i >= 'A' && i <= 'F') return i - 'A' + 10;
            if (i >= 'a' && i <= 'f') return i - 'a' + 10;
            throw new ArgumentOutOfRangeException("i");
        }

        private static string _read_token(StringReader reader, StringBuilder sbhelper)
        {
            sbhelper.Clear();
            while (true)
            {
                int ch = reader.Peek();
                // A '-' is allowed only as the first character of a token or of an exponent.
                if (ch == '-' && sbhelper.Length > 0 && char.ToLower(sbhelper[sbhelper.Length - 1]) != 'e') throw new ArgumentException();
                // Only lowercase letters and uppercase 'E' belong to a token. So "1E5" reads
                // whole, while "TRUE" stops at once and gives an empty token.
                if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '.' || ch == '-' || ch == 'E' || ch == '+')
                {
                    reader.Read();
                    sbhelper.Append((char)ch);
                }
                else
                {
                    break;
                }
            }
            return sbhelper.ToString();
        }

        private static xdic _read_dic(StringReader reader, StringBuilder sbhelper)
        {
            xdic dic = new xdic();
            _read_dic(dic, reader, sbhelper);
            return dic;
        }

        private static void _read_dic(xdic dic, StringReader reader, StringBuilder sbhelper)
        {
            // Consumes the opening '{' without checking it.
            reader.Read();
            while (true)
            {
                // For {} this stops on the first pass. Each item must start with a quoted name,
                // because _read_string throws on anything else.
                if (!_read_dic_item(dic, reader, sbhelper)) { break; }
                // After an item only ',' continues the loop; anything else must be the closing
                // brace checked below.
                if (_white(reader).Peek() != ',') break;
                reader.Read();
            }
            // Trailing commas are accepted only before a closing '}' when the next item is empty.
            if (_white(reader).Read() != '}') throw new ArgumentException();
        }

        private static bool _read_dic_item(xdic dic, StringReader reader, StringBuilder sbhelper)
        {
            if (_white(reader).Peek() == '}') return false;
            string name = _read_string(reader, sbhelper);
            // The colon may have whitespace before it, and _read_object skips any whitespace
            // before the value.
            if (_white(reader).Read() != ':') throw new ArgumentException();
            object value = _read_object(reader, sbhelper);
            dic[name] = value;
            return true;
        }

        private static object[] _read_list(StringReader reader, StringBuilder sbhelper)
        {
            // The '[' is consumed unchecked. A trailing comma as in [1,] is rejected because the
            // next _read_object sees ']' and reads an empty token.
            reader.Read();
            List<object> list = new List<object>();
            if (_white(reader).Peek() == ']')
            {
                reader.Read();
            }
            else
            {
                while (true)
                {
                    object item = _read_object(reader, sbhelper);
                    list.Add(item);
                    if (_white(reader).Peek() != ',') break;
                    reader.Read();
                }
                if (_white(reader).Read() != ']') throw new ArgumentException();
            }
            // Arrays come back as object[], not as List<object>.
            return list.ToArray();
        }

        /// <summary>
        /// Skips whitespace (space, tab, CR, LF) before a value or punctuation and returns the reader.
        /// </summary>
        private static StringReader _white(StringReader reader)
        {
            while (" \t\r\n".IndexOf((char)reader.Peek()) != -1) reader.Read();
            // At end of input Peek returns -1, which cast to char is U+FFFF. That character is not
            // in the whitespace set, so the loop stops there too.
            return reader;
        }

        /// <summary>
        /// IEnumerator as IDictionary
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="dic"></param>
        private static void _to_string(StringBuilder sb, System.Collections.IDictionary dic)
        {
            sb.Append('{');
            bool first = true;
            foreach (var obj in dic)
            {
                // Commas go between entries only, never after the last.
                if (first) first = false; else sb.Append(',');
                object key = null, val = null;
                // Enumerating a non-generic IDictionary normally yields DictionaryEntry items. Any
                // other item is treated as a key, and its value is looked up through the indexer.
                if (obj is System.Collections.DictionaryEntry)
                {
                    var kvp = (System.Collections.DictionaryEntry)obj;
                    key = kvp.Key;
                    val = kvp.Value;
                }
                else
                {
                    key = obj;
                    val = dic[obj];
                }
                // Keys are written with ToString, escaped as strings are.
                sb.Append('"').Append(encode_string(key.ToString())).Append("\":");
                // Values recurse through to_string, so nested maps and sequences are written
                // inline.
                to_string(sb, val);
            }
            sb.Append('}');
        }

        private static void _to_string(StringBuilder sb, System.Collections.IEnumerable e)
        { 
            // Any sequence that is not a dictionary, such as an array, list or set, becomes a JSON
            // array with each element written through to_string.
            sb.Append('[');
            bool first = true;
            foreach (var obj in e)
            {
                if (first) first = false; else sb.Append(',');
                to_string(sb, obj);
            }
            sb.Append(']');
        }

        public static string pretty(object obj)
        {
            return pretty(obj, "  ");
        }

        /// <summary>
        /// Reindents stringified JSON by scanning characters, ignoring everything inside quotes.
        /// </summary>
        public static string pretty(object obj, string indent = "  ")
        {
            string buffer;
            if (obj is System.Collections.IDictionary || obj is System.Collections.IEnumerable)
            {
                // Collections are stringified first; any other object is taken to be JSON text
                // already and is read through ToString.
                buffer = stringify(obj);
            }
            else
            {
                buffer = obj.ToString();
            }

            StringBuilder sb = new StringBuilder(buffer.Length + 256);

            bool _in_string = false;
            bool _escaped = false;
            string _indent = string.Empty;

            foreach (var ch in buffer)
            {
                if (_in_string)
                {
                    sb.Append(ch);
                    // The character after a backslash is escaped, so only an unescaped quote ends
                    // the string.
                    if (_escaped)
                    {
                        _escaped = false;
                    }
                    else if (ch == '\\')
                    {
                        _escaped = true;
                    }
                    else if (ch == '"')
                    {
                        _in_string = false;
                    }
                    continue;
                }

                if (ch == '"')
                {
                    sb.Append(ch);
                    _in_string = true;
                }
                else if (ch == '{' || ch == '[')
                {
                    _indent += indent;
                    // Each opening bracket deepens the indent by one unit and starts a new line.
                    // With "  ", {"a":1} becomes "{", a new line, two spaces and "a": 1, then a
                    // new line and "}".
                    sb.Append(ch).Append("\r\n").Append(_indent);
                }
                else if (ch == '}' || ch == ']')
                {
                    // Assumes balanced brackets; an extra closer makes Substring throw.
                    _indent = _indent.Substring(0, _indent.Length - indent.Length);
                    sb.Append("\r\n").Append(_indent).Append(ch);
                }
                else if (ch == ':')
                {
                    // A space follows each colon outside strings; colons inside quoted text were
                    // copied unchanged by the string branch above.
                    sb.Append(ch).Append(' ');
                }
                else if (ch == ',')
                {
                    // Each comma ends the line, and the next entry starts at the current depth.
                    sb.Append(ch).Append("\r\n").Append(_indent);
                }
                else
                {
                    // Everything else, including digits, letters and any whitespace already in the
                    // text, is copied unchanged.
                    sb.Append(ch);
                }

            }

            return sb.ToString();
        }
    }
}
