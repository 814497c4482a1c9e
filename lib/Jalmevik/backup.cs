using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Diagnostics;

namespace Jalmevik
{
    namespace Forest
    {

        public static class backup
        {
            /// <summary>
            /// This dumps each selected table of each selected schema to its own .sql file through
            /// a separate mysqldump process.
            /// </summary>
            public static void Mysqldump(SQLDbConnection sqlra)
            {
                string sSQL = string.Empty;
                string sDatabaseName = string.Empty;

                // Before 06:00 the exclusion list is just '', so operator_log is dumped too. From
                // 06:00 on it is left out.
                string s汇总表名称 = "'operator_log'";

                try
                {
                    sSQL = "select schema_name as name from information_schema.SCHEMATA where schema_name not in ('information_schema','mysql','performance_schema','test','temp','puma') and schema_name='db500936';";
                    List<g.xdic> listSchame = sqlra.GetSQLJSon(sSQL) as List<g.xdic>;
                    foreach (g.xdic dic in listSchame)
                    {
                        sDatabaseName = dic.GetString("name");
                        // The schema name is quoted-escaped before it goes into the table query.
                        sSQL = string.Format("select table_name as name from information_schema.TABLES sysobjects where table_schema='{0}' and table_name not in ({1}) and table_name='account' order by table_name", (sDatabaseName ?? string.Empty).Replace("'", "''"), 
                                                                                                                                                                                                   (DateTime.Now.Hour < 6 ? "''" :s汇总表名称));
                        List<g.xdic> listTable = sqlra.GetSQLJSon(sSQL) as List<g.xdic>;
                        foreach (g.xdic dicTable in listTable)
                        {
                            // Create a new process
                            using (Process p1 = new Process())
                            {
                                p1.StartInfo.FileName = @"D:\MariaDB\bin\mysqldump.exe";
                                // Process.Start does not go through a shell, so the arguments are
                                // separate words and mysqldump writes the file itself.
                                p1.StartInfo.Arguments = string.Format(@"-h{0} -P{1} -uroot -pYOUR_DB_PASSWORD {2} {3} --result-file=c:\{3}.sql",
                                                                           sqlra.ServerName, sqlra.ServerPort, dic.GetString("name"), dicTable.GetString("name"));
                                
                                // Start the process
                                p1.Start();                                
                                // Wait for the process for one hour
                                bool b = p1.WaitForExit(3600000);
                                // True means the dump ended within the hour. False means it was
                                // still running, and the loop moves on without stopping it.
                                Console.WriteLine(b);
                            }                         
                        }
                    }
                }

                catch (Exception)
                {
                    // A failed query, a missing result or a dump that cannot start reaches the
                    // caller, which would otherwise take the backup as done.
                    throw;
                }
            }
        }






    }
}
