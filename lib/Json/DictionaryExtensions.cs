/*
 * Adds helper methods to the g.xdic weakly typed dictionary: a dotted-path lookup through nested
 * dictionaries and lists, chaining helpers for adding and clearing, key renaming, boolean
 * extraction and copying entries into another xdic. Methods that return a dictionary hand back the
 * same instance, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using g;

namespace Json
{
    /// <summary>
    /// 弱类型字典的扩展方法集合
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// 取 row 中 col 的 double 值，与 xdic.GetDouble 相同
        /// </summary>
        public static double GetDouble(this xdic row, string col)
        {
            // Resolves to xdic's own GetDouble instance method, because instance methods take
            // precedence over extension methods, so this does not call itself.
            return row.GetDouble(col);
        }

        /// <summary>
        /// 根据指定的路径检索弱类型字典树的值。支持“.”分隔符。
        /// 如果指定的路径不存在，则返回 null。
        /// </summary>
        public static object query(this xdic dic, string path)
        {
            // A path such as "a.b[2].c" splits into "a", "b[2]" and "c"; each segment steps one
            // level down from the current node.
            string[] keys = path.Split('.');

            object tree = dic;

            foreach (string key in keys)
            {
                // 可能存在数组索引，如键 aaa[3]，则要取 dic["aaa"][3] 的值
                int left = key.IndexOf('[');
                if (left == -1)
                {
                    xdic subdic = tree as xdic;
                    // A node that is not an xdic, or a missing key, ends the walk with null rather
                    // than an exception.
                    if (subdic == null || !subdic.ContainsKey(key)) return null;
                    tree = subdic[key];
                }
                else
                {
                    string newkey = key.Substring(0, left);
                    // Takes the text between '[' and the last character, assuming the segment ends
                    // in ']': for "b[2]" left is 1 and the length is 4 - 3 = 1, giving "2";
                    // non-numeric text makes int.Parse throw.
                    int index = int.Parse(key.Substring(left + 1, key.Length - (left + 1 + 1)));
                    xdic subdic = tree as xdic;
                    if (subdic == null || !subdic.ContainsKey(newkey)) return null;
                    tree = subdic[newkey];

                    if (tree == null) return null;

                    // Plain arrays and IList<object> are both accepted; an index outside the list
                    // throws instead of returning null, and other collection types such as
                    // List<string> give null.
                    object[] list1 = tree as object[];
                    if (list1 != null)
                    {
                        tree = list1[index];
                    }
                    else
                    {
                        IList<object> list2 = tree as IList<object>;
                        if (list2 != null)
                        {
                            tree = list2[index];
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return tree;
        }

        /// <summary>
        /// 条件添加键值对
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="conditional">是否添加</param>
        /// <returns></returns>
        public static xdic AddConditional(this xdic dic, string key, object value, bool conditional = true)
        {
            if (conditional)
            {
                // Dictionary.Add throws when the key already exists, unlike assignment through the
                // indexer.
                dic.Add(key, value);
            }
            return dic;
        }

        /// <summary>
        /// 重命名指定的键
        /// </summary>
        /// <param name="oldkey"></param>
        /// <param name="newkey"></param>
        /// <returns>如果指定的原有键不存在，则返回 false</returns>
        public static bool RenameKey(this xdic dic, string oldkey, string newkey)
        {
            if (!dic.ContainsKey(oldkey)) return false;
            object val = dic[oldkey];
            // Removing before setting lets a rename that differs only in case work under xdic's
            // default case-insensitive comparer; an existing newkey is overwritten.
            dic.Remove(oldkey);
            dic[newkey] = val;
            return true;
        }


        /// <summary>
        /// 清空此字典并返回
        /// </summary>
        public static xdic empty(this xdic dic)
        {
            dic.Clear();
            return dic;
        }

        /// <summary>
        /// 提取指定键的值并转换为布尔值
        /// </summary>
        public static bool booln(this xdic dic, string name, bool defval = false) => dic[name].sbool(defval);

        /// <summary>
        /// 复制此字典到指定字典
        /// </summary>
        /// <param name="dicsrc"></param>
        /// <param name="dicdst"></param>
        public static void copyTo(this xdic dicsrc, xdic dicdst)
        {
            foreach (var kvp in dicsrc)
            {
                // Assigns through the indexer, so keys already in dicdst are overwritten and keys
                // only in dicdst remain; values are assigned as they are, so reference-type values
                // end up shared by both dictionaries.
                dicdst[kvp.Key] = kvp.Value;
            }
        }

    }
}
