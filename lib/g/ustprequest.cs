/*
 * A parameter set preceded on the wire by a method name and a target. New checks the method (1 to
 * 255 characters) and the target (at most 65535) and clears old parameters. Read and Write put
 * Method and Target before the base pairs, in the same order on both ends.
 */
using System;
using System.IO;

namespace g
{
	public class ustprequest : ustpparams
	{
		public string Method { get; protected set; }
		public string Target { get; set; }

		public void New(string method)
		{
			New(method, string.Empty);
		}

		public virtual void New(string method, string target)
		{
			if (method == null) throw new ArgumentNullException("method");
			if (method.Length <= 0 || method.Length > 255) throw new ArgumentOutOfRangeException("method");

			if (target == null) throw new ArgumentNullException("target");
			if (target.Length > 65535) throw new ArgumentOutOfRangeException("target");

			Method = method;
			Target = target;
			this.Clear();
		}

		public override void Read(Stream s)
		{
			Method = xapi.read_string_x1(s);
			Target = xapi.read_string_x4(s);
			base.Read(s);
		}

		public override void Write(Stream s)
		{
			xapi.write_string_x1(s, this.Method);
			xapi.write_string_x4(s, this.Target);
			base.Write(s);
		}
	}
}
