// Stand-in for the Forest app server, the peer of Jalmevik.Forest.HttpConnection (ports 7295/7299).
// Written from HttpConnection's requests, not from any published server: it runs their SQL on MariaDB.
//
// Start: mono ForestServer.exe PORT [DEFAULT_DATABASE] [MARIADB_CONNECTION_STRING]
//   the connection string defaults to root over the local socket.
//
// Protocol: POST http://host:PORT/ACTION with a UTF-8 JSON body
//   {"key": application key (taken as given), "database": name, or "" for DEFAULT_DATABASE,
//    "sql": text, "transaction": true|false, "func": name, "parm": value}
//   ACTION  connect: opens the database;  query: runs sql and answers its first result set;
//           execute: runs sql, in one transaction when "transaction" is true;  invoke: runs func.
// Answer: {"error": "" or the message, "database": name, "columns": [names], "rows": [[values]],
//          "rowsaffected": n}. Dates come as "yyyy-MM-dd HH:mm:ss" ("yyyy-MM-dd" for DATE), NULL as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using MySqlConnector;

namespace ForestServer
{
    public static class Program
    {
        static string DefaultDatabase = string.Empty;
        static string ConnectionString = string.Empty;

        public static void Main(string[] args)
        {
            DefaultDatabase = args.Length > 1 ? args[1] : string.Empty;
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(args.Length > 2 ? args[2] : "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root");
            builder.TreatTinyAsBoolean = false;
            builder.ConvertZeroDateTime = true;
            ConnectionString = builder.ConnectionString;

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Forest stand-in on port " + args[0] + ", default database '" + DefaultDatabase + "'");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(obj => Serve(context));
            }
        }

        static void Serve(HttpListenerContext context)
        {
            JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            Dictionary<string, object> answer = new Dictionary<string, object>();
            answer["error"] = string.Empty;
            try
            {
                string ls_body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Dictionary<string, object> request = json.Deserialize<Dictionary<string, object>>(ls_body);
                string ls_database = Item(request, "database");
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                    if (ls_database == string.Empty) ls_database = DefaultDatabase;
                    if (ls_database != string.Empty) conn.ChangeDatabase(ls_database);
                    answer["database"] = conn.Database;
                    switch (context.Request.Url.AbsolutePath.Trim('/'))
                    {
                        case "connect":
                            break;
                        case "query":
                            Query(conn, Item(request, "sql"), answer);
                            break;
                        case "execute":
                            answer["rowsaffected"] = Execute(conn, Item(request, "sql"), Item(request, "transaction") == "True");
                            break;
                        case "invoke":
                            throw new InvalidOperationException("unknown function: " + Item(request, "func"));
                        default:
                            throw new InvalidOperationException("unknown request: " + context.Request.Url.AbsolutePath);
                    }
                }
            }
            catch (Exception e)
            {
                answer["error"] = e.Message;
            }
            byte[] data = Encoding.UTF8.GetBytes(json.Serialize(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        static string Item(Dictionary<string, object> request, string name)
        {
            object value;
            return request.TryGetValue(name, out value) && value != null ? value.ToString() : string.Empty;
        }

        static void Query(MySqlConnection conn, string sql, Dictionary<string, object> answer)
        {
            List<string> columns = new List<string>();
            List<object[]> rows = new List<object[]>();
            using (MySqlCommand command = new MySqlCommand(sql, conn))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++) columns.Add(reader.GetName(i));
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++) row[i] = Value(reader, i);
                    rows.Add(row);
                }
            }
            answer["columns"] = columns;
            answer["rows"] = rows;
        }

        static object Value(MySqlDataReader reader, int i)
        {
            if (reader.IsDBNull(i)) return null;
            object value = reader.GetValue(i);
            if (value is DateTime)
                return ((DateTime)value).ToString(reader.GetDataTypeName(i) == "DATE" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss");
            if (value is byte[])
                return Encoding.UTF8.GetString((byte[])value);
            if (value is ValueType && !(value is TimeSpan))
                return value;
            return value.ToString();
        }

        static int Execute(MySqlConnection conn, string sql, bool ab_transaction)
        {
            MySqlTransaction transaction = ab_transaction ? conn.BeginTransaction() : null;
            try
            {
                int rows = new MySqlCommand(sql, conn, transaction).ExecuteNonQuery();
                if (transaction != null) transaction.Commit();
                return rows;
            }
            catch
            {
                if (transaction != null) transaction.Rollback();
                throw;
            }
        }
    }
}
