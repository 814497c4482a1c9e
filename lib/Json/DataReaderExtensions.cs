/*
 * Reads columns of the current row by name: each accessor looks up the ordinal and calls the
 * reader's typed getter. The Null variants map DBNull to 0 or to an empty string, and the Text and
 * Converted variants pass the raw value through Helper. ToDictionary and FillDictionary copy a
 * whole row into an xdic. Like every accessor here, they need a prior successful Read.
 */
using System;
using System.Text;
using System.Data;

namespace Json
{
    public static class DataReaderExtensions
    {
        public static string GetText(this IDataReader dr, string name) => Helper.cstr(dr[name]);
        public static int GetConvertedInt32(this IDataReader dr, string name) => Helper.convert<int>(dr[name]);
        public static decimal GetConvertedDecimal(this IDataReader dr, string name) => Helper.convert<decimal>(dr[name]);

        /// <summary>
        /// The strict getters do not check for DBNull, so the reader's own typed getter decides
        /// what happens on a null column.
        /// </summary>
        public static int GetInt32(this IDataReader dr, string name)
        {
            return dr.GetInt32(dr.GetOrdinal(name));
        }
        public static int GetInt32Null(this IDataReader dr, string name)
        {
            var pos = dr.GetOrdinal(name);
            // IsDBNull is asked first, so a null column yields 0 and never reaches GetInt32.
            return dr.IsDBNull(pos) ? 0 : dr.GetInt32(pos);
        }
        public static long GetInt64(this IDataReader dr, string name)
        {
            return dr.GetInt64(dr.GetOrdinal(name));
        }
        public static float GetSingle(this IDataReader dr, string name)
        {
            return dr.GetFloat(dr.GetOrdinal(name));
        }
        public static double GetDouble(this IDataReader dr, string name)
        {
            return dr.GetDouble(dr.GetOrdinal(name));
        }
        public static decimal GetDecimal(this IDataReader dr, string name)
        {
            return dr.GetDecimal(dr.GetOrdinal(name));
        }
        public static string GetString(this IDataReader dr, string name)
        {
            return dr.GetString(dr.GetOrdinal(name));
        }
        public static string GetStringNull(this IDataReader dr, string name)
        {
            var pos = dr.GetOrdinal(name);
            return dr.IsDBNull(pos) ? string.Empty : dr.GetString(pos);
        }
        public static DateTime GetDateTime(this IDataReader dr, string name)
        {
            return dr.GetDateTime(dr.GetOrdinal(name));
        }

        public static g.xdic ToDictionary(this IDataReader dr)
        {
            // A fresh dictionary holds only the current row.
            var o = new g.xdic();
            dr.FillDictionary(o);
            return o;
        }
        public static void FillDictionary(this IDataReader dr, g.xdic dic)
        {
            // Columns are written by name. With duplicate column names the later column overwrites
            // the earlier one, and keys already in dic are replaced while other keys stay.
            for (var i = 0; i < dr.FieldCount; i++)
            {
                // DBNull becomes a plain null entry; every other value goes in boxed, as the
                // reader returns it.
                if (dr.IsDBNull(i))
                    dic[dr.GetName(i)] = null;
                else
                    dic[dr.GetName(i)] = dr[i];
            }
        }
    }
}
