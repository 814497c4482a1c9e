namespace Gob.Config
{
    using System;
    using System.IO;
    using System.Linq;
    using Json;

    /// <summary>
    /// json配置文件
    /// </summary>
    public class JsonConfig
    {
        readonly g.xdic _dic_cfg;

        /// <summary>
        /// 获取一个配置项值
        /// </summary>
        /// <param name="key">配置项路径</param>
        /// <returns>配置项值</returns>
        public object this[string key]
        {
            // A missing key yields null instead of throwing.
            get { return _dic_cfg.ContainsKey(key) ? _dic_cfg[key] : null; }
        }


        /// <summary>
        /// 构造方法，使用默认的json配置文件
        /// </summary>
        public JsonConfig() : this(string.Concat(AppDomain.CurrentDomain.FriendlyName, ".config.json"), false) { }

        /// <summary>
        /// 构造方法，指定配置文件路径
        /// </summary>
        /// <param name="filename"></param>
        public JsonConfig(string filename) : this(filename, true) { }

        /// <summary>
        /// 构造方法，指定配置文件路径
        /// </summary>
        /// <param name="filename"></param>
        JsonConfig(string filename, bool mustexist)
        {
            // 文件一定要存在
            if (mustexist)
            {
                // An explicitly named file must exist.
                if (!File.Exists(filename)) throw new FileNotFoundException("配置文件不存在", filename);
            }
            // 文件也许不存在
            else
            {
                // The default file is optional; without it every lookup returns null.
                if (!File.Exists(filename))
                {
                    _dic_cfg = new g.xdic();
                    return;
                }
            }

            // 加载
            string jsoncfg = System.IO.File.ReadAllText(filename);
            // A parse error propagates; for Default it surfaces as a TypeInitializationException.
            _dic_cfg = Json.JsonParser.ParseDictionary(jsoncfg);
        }

        /// <summary>
        /// 根据指定条件获取子节点字典
        /// </summary>
        /// <param name="path">配置项路径</param>
        /// <param name="predicate">过滤条件</param>
        /// <returns>指定配置项下的一条配置项记录</returns>
        public g.xdic Find(string path, Func<g.xdic, bool> predicate)
        {
            // If the path does not resolve to a List<object>, ret is null and Cast throws
            // ArgumentNullException.
            var ret = Json.DictionaryExtensions.query(_dic_cfg, path) as System.Collections.Generic.List<object>;
            // A list item that is not an xdic throws InvalidCastException only when it
            // is reached.
            var data = ret.Cast<g.xdic>();

            // The first match wins; null when nothing matches.
            var dic = data.FirstOrDefault(predicate);
            return dic;
        }

        /// <summary>
        /// 获取指定配置项的字符串值
        /// </summary>
        /// <param name="path">配置项路径</param>
        /// <returns>配置项值</returns>
        public string GetString(string path) { return Json.DictionaryExtensions.query(_dic_cfg, path) as string; }

        /// <summary>
        /// 默认json配置文件
        /// </summary>
        public static JsonConfig Default { get; } = new JsonConfig();
    }
}
