/*
 * Extension methods that build and run SQL on a DbCommand. Callers chain addParam to attach
 * values. For insert and update, CommandText holds only the table name; those methods then rewrite
 * it into a full statement with one positional '?' per parameter, in parameter order, and execute
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;

namespace Json
{
    public static class cmd_ext
    {
        /// <summary>
        /// A false condition skips the value entirely and still returns cmd, so optional columns
        /// can be chained without branching. A null name leaves the parameter unnamed, which suits
        /// positional placeholders.
        /// </summary>
        public static DbCommand addParam(this DbCommand cmd, string name, object value, bool condition = true)
        {
            if (condition)
            {
                var param = cmd.CreateParameter();
                cmd.Parameters.Add(param);
                if (name != null)
                {
                    param.ParameterName = name;
                }
                param.Value = value;
            }
            return cmd;
        }

        /// <summary>
        /// Adds one parameter per entry, named by Key.ToString(), in the dictionary's enumeration
        /// order.
        /// </summary>
        public static DbCommand addParam(this DbCommand cmd, IDictionary dic)
        {
            foreach (System.Collections.DictionaryEntry item in dic)
            {
                addParam(cmd, item.Key.ToString(), item.Value);
            }
            return cmd;
        }

        public static DbDataReader get_reader(this DbCommand cmd)
        {
            return cmd.ExecuteReader();
        }

        public static int Execute(this DbCommand cmd)
        {
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// An id of 0 means a new row and runs insert; any other id updates the row whose id column
        /// equals it.
        /// </summary>
        public static int ExecuteUpsert(this DbCommand cmd, int id)
        {
            if (id == 0)
            {
                return insert(cmd);
            }
            else
            {
                return update(cmd, "id", id);
            }
        }

        /// <summary>
        /// Parameter names are used as column names. With CommandText "users" and parameters name
        /// and age, this runs "INSERT INTO users(name,age) VALUES(?,?)".
        /// </summary>
        public static int insert(this DbCommand cmd)
        {
            var table = cmd.CommandText;
            var sql = new StringBuilder();
            sql.Append("INSERT INTO ").Append(table).Append('(');
            var vals = new StringBuilder();
            var first = true;
            foreach (DbParameter param in cmd.Parameters)
            {
                if (first)
                    first = false;
                else
                {
                    sql.Append(',');
                    vals.Append(',');
                }

                sql.Append(param.ParameterName);
                vals.Append('?');
            }
            sql.Append(") VALUES(");
            sql.Append(vals);
            sql.Append(")");

            cmd.CommandText = sql.ToString();
            cmd.CommandType = System.Data.CommandType.Text;
            return cmd.Execute();
        }

        public static int update(this DbCommand cmd, int id)
        {
            return update(cmd, "id", id);
        }

        /// <summary>
        /// With CommandText "users", parameters name and age, and key "id", this runs "UPDATE users
        /// SET name=?,age=? WHERE id=?". The key parameter is appended last so it lines up with the
        /// final placeholder.
        /// </summary>
        public static int update(this DbCommand cmd, string key, object value)
        {
            var table = cmd.CommandText;
            var sql = new StringBuilder();
            sql.Append("UPDATE " + table + " SET ");
            var first = true;
            foreach (DbParameter param in cmd.Parameters)
            {
                if (first)
                    first = false;
                else
                    sql.Append(',');

                sql.Append(param.ParameterName).Append("=?");
            }
            sql.Append(" WHERE");
            sql.Append(' ').Append(key).Append("=?");

            var param_id = cmd.CreateParameter();
            param_id.ParameterName = key;
            param_id.Value = value;
            cmd.Parameters.Add(param_id);

            cmd.CommandText = sql.ToString();
            cmd.CommandType = CommandType.Text;
            return cmd.Execute();
        }
    }
}
