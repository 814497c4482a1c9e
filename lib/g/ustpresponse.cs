/*
 * A parameter set preceded on the wire by a Result string, which starts empty.
 */
using System.IO;

namespace g
{
	public class ustpresponse : ustpparams
	{
		public string Result { get; set; }

		/// <summary>
		/// 初始化 ustpresponse 类型的新实例
		/// </summary>
		public ustpresponse()
		{
			Result = string.Empty;
		}

		public override void Read(Stream s)
		{
			Result = xapi.read_string_x4(s);
			base.Read(s);
		}

		public override void Write(Stream s)
		{
			xapi.write_string_x4(s, Result);
			base.Write(s);
		}
	}
}
