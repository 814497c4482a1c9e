/*
 * A string-to-string parameter set that serializes as name/value pairs ended by an empty name.
 * Read clears the set, then takes pairs until it meets that empty name. Write emits each pair and
 * then the empty terminator, so names must be non-empty to round-trip. Subclasses write their own
 * fields before these pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace g
{
	/// <summary>
	/// 为 ustp 协议设置一组返回参数
	/// </summary>
	public class ustpparams
	{
		#region 公共方法

		public virtual void Clear()
		{
			_dic.Clear();
		}

		public virtual string Get(string name)
		{
			// Missing names yield an empty string, so GetInt32 on a missing name throws from
			// int.Parse.
			if (name.Length > 255) throw new ArgumentOutOfRangeException("name");

			if (_dic.ContainsKey(name))
				return _dic[name];

			return string.Empty;
		}

		public virtual int GetInt32(string name)
		{
			return int.Parse(this.Get(name));
		}

		public virtual void Set(string name, string value)
		{
			if (name == null) throw new ArgumentNullException("name");
			if (name.Length > 255) throw new ArgumentOutOfRangeException("name");
			if (value == null) throw new ArgumentNullException("value");

			if (_dic.ContainsKey(name))
				_dic[name] = value;
			else
				_dic.Add(name, value);
		}

		public virtual void Set(string name, int value)
		{
			this.Set(name, value.ToString());
		}

		public virtual void Read(Stream s)
		{
			Clear();
			while (true)
			{
				string name = xapi.read_string_x1(s);
				if (name.Length == 0) return;
				string value = xapi.read_string_x4(s);
				Set(name, value);
			}
		}

		public virtual void Write(Stream s)
		{
			foreach (var kv in _dic)
			{
				xapi.write_string_x1(s, kv.Key);
				xapi.write_string_x4(s, kv.Value);
			}
			xapi.write_string_x1(s, string.Empty);
		}

		IDictionary<string, string> _dic = new Dictionary<string, string>();

		#endregion
	}
}
