/*
 * Name-value store for HTTP headers; NameValueCollection's default keying ignores case.
 */
using System.Collections.Specialized;

namespace g
{
	public class http_header : NameValueCollection
	{
		public http_header()
			: base()
		{ }
	}
}
