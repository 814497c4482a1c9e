/*
 * Maps request URLs to page objects and caches one page per URL in this server instance. URLs
 * ending in .zop or / become type names in the entry assembly: slashes become dots, hyphens become
 * underscores, and matching ignores case. Any other URL is served as a static file from a folder
 * named after that assembly, next to its executable. Missing pages and files raise
 * http_not_found_ex, which tcphttps turns into a 404.
 */
using System;
using System.Collections.Generic;

using System.Reflection;
using System.IO;

namespace g
{
	public class viahttps : tcphttps
	{
		protected override void OnRequest()
		{
			httppage p;

			if (_cache.ContainsKey(Request.Url))
			{
				p = _cache[Request.Url];
			}
			else
			{
				p = GetHandler(Request, Response);
				if (p == null) throw new http_not_found_ex();
				_cache[Request.Url] = p;
			}

			p.HandleRequest(Request, Response);
		}

		protected virtual httppage GetHandler(http_request req, http_response res)
		{
			string s = req.Url;
			if (s[0] != '/') return null;

			Assembly asm = Assembly.GetEntryAssembly();
			string nsn = asm.GetName().Name; // command line program namespace

			bool ext = s.EndsWith(".zop");
			bool dir = s.EndsWith("/");

			if (ext | dir)
			{
				if (ext) s = s.Substring(0, s.Length - 4);
				// For example, "/admin/user-list.zop" becomes "admin.user_list" and "/shop/"
				// becomes "shop.index", each followed by the assembly name.
				if (dir) s = s + "index";
				s = s.Substring(1);
				string tn = s.Replace('/', '.').Replace('-', '_') + "," + nsn;
				Type t = Type.GetType(tn, false, true);
				if (t == null) return null;
				return Activator.CreateInstance(t) as httppage;
			}
			else
			{
				return new default_http_page();
			}
		}

		private Dictionary<string, httppage> _cache = new Dictionary<string, httppage>();
	}

	public class http_ex : Exception
	{
		public int Code { get; set; }
		public http_ex(int code)
		{
			this.Code = code;
		}
	}

	public class http_not_found_ex : http_ex
	{
		public http_not_found_ex()
			: base(404)
		{
		}
	}

	internal class default_http_page : httppage
	{
		public override void HandleRequest(http_request Request, http_response Response)
		{
			Assembly asm = Assembly.GetEntryAssembly();
			string wwwroot = Path.Combine(Path.GetDirectoryName(asm.Location), asm.GetName().Name);
			string localpath = wwwroot + Request.Url.Replace('/', Path.DirectorySeparatorChar);
			if (!File.Exists(localpath)) throw new http_not_found_ex();
			FileInfo fi = new FileInfo(localpath);
			// The file's directory must lie under wwwroot; the added separator stops a sibling
			// folder whose name starts with wwwroot's name from matching.
			if (!(fi.DirectoryName + Path.DirectorySeparatorChar).StartsWith(wwwroot + Path.DirectorySeparatorChar)) throw new http_not_found_ex();
			int i = localpath.LastIndexOf('.');
			string ext = localpath.Substring(i + 1);
			if (ext == "jpg") Response.Headers["Content-Type"] = "image/jpeg";
			else if (ext == "css") Response.Headers["Content-Type"] = "text/css";
			Response.Write(File.ReadAllBytes(fi.FullName));
		}
	}
}
