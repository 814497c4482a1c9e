/*
 * Reads JSON from one string by recursive descent. readvalue peeks at the next character and hands
 * off to readdict, readlist, readstring or readtoken. Each reader consumes the whitespace around
 * its own text, so its caller can peek straight at the next punctuation. Objects become xdic,
 * arrays List<object>, and bare tokens true, false, null or a number. All readers share the
 * position _pos and one reused StringBuilder. Syntax errors surface as IndexOutOfRangeException
 * carrying the current position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using g;

namespace Json
{
    public class JsonParser
    {
        /// <summary>
        /// Valid JSON whose top level is not an object, such as [1], makes the as-cast return null.
        /// </summary>
        public static xdic ParseDictionary(string s)
        {
            // Each call parses with its own parser, so calls on several threads keep apart.
            return new JsonParser(s).readvalue() as xdic;
        }

        /// <summary>
        /// If the top level is not an array, the as-cast gives null and Cast throws
        /// ArgumentNullException at once. Elements that are not T fail only when the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<T> ParseList<T>(string s) => (new JsonParser(s).readvalue() as List<object>).Cast<T>();


        private string _s;
        private int _len;
        private int _pos;
        private JsonParser(string s)
        {
            _s = s;
            _len = _s.Length;
            _pos = 0;
        }

        private void throweof()
        {
            // This is raised for every syntax error, not only for running out of input; the
            // message gives the offset where reading stopped.
            throw new IndexOutOfRangeException(string.Format("position {0}", _pos));
        }
        /// <summary>
        /// readstring reuses this builder. That works because each string is copied out with
        /// ToString before any nested value is read.
        /// </summary>
        private System.Text.StringBuilder _sb = new System.Text.StringBuilder();


        /// <summary>
        /// -1 marks the end of input. No char can equal it, since chars widen to 0 through 65535.
        /// </summary>
        private int peek() => _pos == _len ? -1 : _s[_pos];
        private int read() => _pos == _len ? -1 : _s[_pos++];


        private object readvalue()
        {
            skipwhitespace();
            var c = peek();
            if (c == -1) throweof();

            object val;
            if (c == '{')
            {
                val = readdict();
            }
            else if (c == '[')
            {
                val = readlist();
            }
            else if (c == '"')
            {
                val = readstring();
            }
            else
            {
                // Anything else is read as a bare run of letters, digits, '.', '-' and '+'. A
                // stray character such as '}' yields an empty token, which reaches the number
                // branch and fails there.
                var s = readtoken();
                if (s == "true")
                {
                    val = true;
                }
                else if (s == "false")
                {
                    val = false;
                }
                else if (s == "null")
                {
                    val = null;
                }
                else
                {
                    // JSON numbers are read the same in every culture.
                    if (s.IndexOfAny(new[] { '.', 'e', 'E' }) == -1)
                    {
                        int i32;
                        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i32))
                        {
                            val = i32;
                        }
                        else
                        {
                            // Integers outside the int range land here, so 3000000000 becomes a
                            // long. An empty or non-numeric token such as xyz makes long.Parse
                            // throw FormatException, and a value beyond the long range throws
                            // OverflowException.
                            val = long.Parse(s, CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        // Any '.', 'e' or 'E' makes the token a decimal: "1.50" keeps its scale
                        // and "1e3" gives 1000. An exponent beyond decimal's range throws
                        // OverflowException.
                        val = decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                }
            }
            // Skipping here lets readdict and readlist peek directly at ',' or at the closing
            // bracket.
            skipwhitespace();
            return val;
        }
        private xdic readdict()
        {
            skipwhitespace();
            var c = read();
            if (c == -1 || c != '{') throweof();

            var dic = new xdic();
            skipwhitespace();
            // An empty object such as { } returns at once; otherwise the loop needs at least one
            // key.
            if (peek() == '}')
            {
                read();
                skipwhitespace();
                return dic;
            }
            while (true)
            {
                // After a comma, readstring skips whitespace and fails on anything but a quote, so
                // a trailing comma as in {"a":1,} is rejected.
                var key = readstring();
                c = read();
                if (c == -1 || c != ':') throweof();

                var val = readvalue();
                dic[key] = val;

                c = peek();
                if (c == '}') break;
                // Any character after a value other than ',' or '}', end of input included, is an
                // error.
                if (c != ',') throweof();
                read();
            }

            c = read();
            if (c != '}') throweof();
            skipwhitespace();
            return dic;
        }
        private List<object> readlist()
        {
            skipwhitespace();
            var c = read();
            if (c == -1 || c != '[') throweof();

            var arr = new List<object>();
            skipwhitespace();
            if (peek() == ']')
            {
                read();
                skipwhitespace();
                return arr;
            }
            while (true)
            {
                // In [1,] the value after the comma starts at ']', which reads as an empty token
                // and fails in the number branch.
                var val = readvalue();
                arr.Add(val);

                c = peek();
                if (c == ']') break;
                if (c != ',') throweof();
                read();
            }

            c = read();
            if (c != ']') throweof();
            skipwhitespace();
            return arr;
        }
        private string readstring()
        {
            skipwhitespace();
            var c = read();
            if (c == -1 || c != '"') throweof();

            // This clears the shared builder; its earlier contents were already copied out.
            _sb.Length = 0;
            while ((c = read()) != '"')
            {
                if (c == -1) throweof();
                if (c == '\\')
                {
                    var escch = read();
                    if (escch == -1) throweof();
                    else if (escch == '"')
                    {
                        _sb.Append('"');
                    }
                    else if (escch == '\\')
                    {
                        _sb.Append('\\');
                    }
                    else if (escch == '/')
                    {
                        _sb.Append('/');
                    }
                    else if (escch == 'b')
                    {
                        _sb.Append('\b');
                    }
                    else if (escch == 'f')
                    {
                        _sb.Append('\f');
                    }
                    else if (escch == 'n')
                    {
                        _sb.Append('\n');
                    }
                    else if (escch == 'r')
                    {
                        _sb.Append('\r');
                    }
                    else if (escch == 't')
                    {
                        _sb.Append('\t');
                    }
                    else if (escch == 'u')
                    {
                        _sb.Append(readunicode());
                    }
                    else throw new ArgumentOutOfRangeException(string.Format("position {0}", _pos));
                }
                else
                {
                    // Any other character, raw control characters and non-ASCII text included, is
                    // kept as it is.
                    _sb.Append((char)c);
                }
            }

            skipwhitespace();
            return _sb.ToString();
        }
        private string readtoken()
        {
            skipwhitespace();
            // The scan stops at the first non-token character. If that is the current character,
            // the result is the empty string and only whitespace has been consumed.
            var s = _pos;
            while (_pos < _len && istoken(_s[_pos])) ++_pos;
            var e = _pos;
            skipwhitespace();
            return _s.Substring(s, e - s);
        }

        private bool iswhitespace(char c) => c == ' ' || c == '\n' || c == '\r' || c == '\t';

        private void skipwhitespace()
        {
            while (_pos < _len && iswhitespace(_s[_pos])) ++_pos;
        }

        private bool istoken(char c) => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '.' || c == '-' || c == '+';


        private char readunicode()
        {
            int hi = read();
            if (hi == -1) throweof();


            int lo = read();
            if (lo == -1) throweof();
            var res = (hex(hi) << 4) + hex(lo);
            res <<= 8;

            hi = read();
            if (hi == -1) throweof();


            lo = read();
            if (lo == -1) throweof();
            res += (hex(hi) << 4) + hex(lo);


            return (char)res;
        }

        private static int hex(int i)
        {
            if (i >= '0' && i <= '9') return i - '0';
            if (i >= 'A' && i <= 'F') return i - 'A' + 10;
            if (i >= 'a' && i <= 'f') return i - 'a' + 10;
            return -1;
        }
    }
}
