/*
 * Provides a MariaDB/MySQL connection on top of TalderexDbConnection by returning MySQL client
 * objects. It keeps the connection settings as separate properties and builds the connection
 * string from them on demand. Each setter clears the cached string, so the next read of
 * ConnectionString rebuilds it from the current values. Query results can be written to a
 * comma-separated file in the form LOAD DATA INFILE reads, and BulkLoadDataInFile loads such a
 * file into a table using the field list the writer returned.
 */
using System;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Data;
using System.Globalization;
using Gob.Opens;
using System.IO;
using System.Web;
using Jalmevik.Data;

namespace Jalmevik
{
    namespace Data
    {
        public class MariaDB : TalderexDbConnection
        {
            protected override DbConnection GetConnection()
            {
                return new MySqlConnection();
            }

            protected override DbDataAdapter GetDataAdapter(DbCommand command)
            {
                // The as cast hands the adapter null when the command is not a MySqlCommand.
                return new MySqlDataAdapter(command as MySqlCommand);
            }

         
            private string __server = "localhost";
            public String Server
            {
                get { return __server; }
                set
                {
                    if (value == null)
                        throw new ArgumentNullException();

                    // A host:port value splits at the first colon. "db1:3307" sets Server to db1
                    // and Port to 3307, while "db1:" or "db1:x" fails the parse and throws before
                    // either field changes.
                    int i = value.IndexOf(':');
                    if (i != -1)
                    {
                        string s = value.Substring(0, i);
                        string ts = value.Substring(i + 1);

                        int p;
                        if (!int.TryParse(ts, out p) || p < 0 || p > 65535)
                            throw new ArgumentOutOfRangeException();

                        __server = s;
                        __port = p;
                    }
                    else
                        __server = value;

                    // remove built connectionstring.
                    base.ConnectionString = null;
                }
            }

            private int __port = 3306;
            public int Port
            {
                get { return __port; }
                set
                {
                    if (value < 0 || value > 65535) throw new ArgumentOutOfRangeException();
                    __port = value;

                    // remove built connectionstring.
                    base.ConnectionString = null;
                }
            }

            private string __username = null;
            public string Username
            {
                get { return __username; }
                set
                {
                    __username = value;

                    // remove built connectionstring.
                    base.ConnectionString = null;
                }
            }

            private string __password = null;
            public string Password
            {
                get { return __password; }
                set
                {
                    __password = value;

                    // remove built connectionstring.
                    base.ConnectionString = null;
                }
            }

            private string __database = null;
            public string Database
            {
                get { return __database; }
                set
                {
                    __database = value;

                    // remove built connectionstring.
                    base.ConnectionString = null;
                }
            }

            private string __option = null;
            public string Option
            {
                get { return __option; }
                set
                {
                    __option = value;

                    // remove built connectionstring.
                    base.ConnectionString = null;
                }
            }

            public override string ConnectionString
            {
                get
                {
                    // A null cache means a setter ran since the last build. With only the defaults
                    // the result is "Data Source=localhost;Port=3306;", and a null Username,
                    // Password or Database is left out.
                    if (base.ConnectionString == null)
                    {
                        string cs = "Data Source=" + Server + ";";
                        cs += "Port=" + Port.ToString() + ";";

                        if (Username != null)
                            cs += "User ID=" + Username + ";";
                        if (Password != null)
                            cs += "Password=" + Password + ";";
                        if (Database != null)
                            cs += "Database=" + Database + ";";

                        base.ConnectionString = cs;
                    }

                    return base.ConnectionString;
                }

                set
                {
                    // A string set here is returned as it is until one of the property setters
                    // clears it.
                    base.ConnectionString = value;
                }
            }

            // 把查询结果保存到文件中。
            public void BulkSelectIntoOutFile(string sql, ref string datafilename, out string fields)
            {
                // The reader is closed only after the static overload has written the whole
                // result.
                IDataReader reader = GetReader(sql);

                BulkSelectIntoOutFile(reader, ref datafilename, out fields);

                reader.Close();
            }

            /// <summary>
            /// Fills fields with backtick-quoted column names, such as `id`,`name`, for the column
            /// list of LOAD DATA. datafilename returns the file written, which is a new temporary
            /// file when the given name is null or empty.
            /// </summary>
            public static void BulkSelectIntoOutFile(IDataReader dr, ref string datafilename, out string fields)
            {
                StringBuilder sb = new StringBuilder(1024);

                // Get field names
                for (int i = 0; i < dr.FieldCount; ++i)
                {
                    if (i != 0)
                        sb.Append(',');
                    sb.Append('`');
                    sb.Append( dr.GetName(i));
                    sb.Append('`');
                }
                fields = sb.ToString();

                // Write data values to file.
                string filename =string.IsNullOrEmpty(datafilename)? Path.GetTempFileName():datafilename;
                
                // The file is overwritten, not appended to, and is written through a 10 MB (10 ×
                // 1024 × 1024 byte) buffer.
                StreamWriter sw = new StreamWriter(filename, false,  Talderex.DefaultEncoding, 10485760);
                while (dr.Read())
                {
                    for (int i = 0; i < dr.FieldCount; ++i)
                    {
                        if (i != 0)
                            sw.Write(',');

                        if (dr.IsDBNull(i))
                        {
                            // \N is written without quotes so that LOAD DATA reads it as SQL NULL
                            // rather than as text.
                            sw.Write("\\N");
                        }
                        else if (dr.GetDataTypeName(i) == "BIT")
                        {
                            // http://stackoverflow.com/questions/5338638/loading-mariadb-flags-which-are-defined-as-bit2-using-mysqls-load-data-infile
                            // MySQL 语法复杂，具体百度。总之这里不用 True False，必须用01表示。       
                            sw.Write('\'');
                            // The value written is the character with code 1 or 0, not the digit,
                            // enclosed in quotes.
                            sw.Write(dr.GetBoolean(i)? (char)1 : (char)0);                            
                            sw.Write('\'');                    
                        }
                        else
                        {
                            // 字符串前后加 ' 防止有不能直接导入的字符。
                            sw.Write('\'');

                            // Dates are written as ISO text and other values in the invariant
                            // culture, which LOAD DATA reads whatever this machine's culture is.
                            object v = dr[i];
                            // Dates carry six fractional digits, so microseconds are kept.
                            string s = v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);

                            // MySQL 转义符是 \
                            s = s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\\n");
 
                            // Backslashes are doubled before quotes and newlines are escaped,
                            // because the backslashes added for those must not be doubled again.
                            // For example, O'Brien is written as O\'Brien and a\b as a\\b.
                            sw.Write(s);
                            sw.Write('\'');
                        }


                    }

                    // Each row ends in a single \n, matching LINES TERMINATED BY '\n' in
                    // BulkLoadDataInFile.
                    sw.Write('\n');
                }
                sw.Close();

                datafilename = filename;
            }

            /// <summary>
            /// Without LOCAL, LOAD DATA INFILE reads the file on the database server's host, so the
            /// path must exist there. REPLACE makes a row with an existing unique key overwrite the
            /// old one. Path backslashes become slashes and quotes are doubled, and backticks in
            /// the table name are doubled. fields goes in unchanged and maps the file's columns in
            /// order, as BulkSelectIntoOutFile returned it.
            /// </summary>
            public void BulkLoadDataInFile(string tablename, string fields, string datafilename)
            {
                Execute(@"
LOAD DATA INFILE '{0}'
REPLACE INTO TABLE `{1}`
CHARACTER SET gbk
FIELDS TERMINATED BY ',' ENCLOSED BY '''' ESCAPED BY '\\'
LINES TERMINATED BY '\n'
({2})
", datafilename.Replace('\\', '/').Replace("'", "''"), tablename.Replace("`", "``"), fields);
            }

        }   //END OF CLASS MARIADB


    }   // END OF NAMESPACE



 }
