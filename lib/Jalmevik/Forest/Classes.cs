/*
 * Defines zgFile, a plain record of file metadata whose fields start as empty strings, "0" or the
 * current time, and u_infobox, which shows or removes a native message box through MessageBox.dll.
 * An empty message removes the box; any other text opens it with an AVI path, which defaults to
 * is_avifile.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalmevik.Forest
{
	public class zgFile{
		public string Type = string.Empty;
		public string Fullname=string.Empty;
		public string path=string.Empty;
		public string FileName=string.Empty;
		public string  Name=string.Empty;
		public string  extension=string.Empty;
		public string WithoutExtension=string.Empty;
		public string Version="0";
		public DateTime moditime=DateTime.Now;
		public DateTime CreateTime=DateTime.Now;
	}


	public class u_infobox
	{
		public static string is_avifile = "res\\setup.avi";

		[DllImport("MessageBox.dll")]
		public static extern int OpenBox(string file,string msg);
		
		[DllImport("MessageBox.dll")]
		public static extern int DelBox();

		public static int setinfo(string as_info)
		{
			return setinfo(is_avifile,as_info);
		}

		public static int setinfo(string as_file,string as_info)
		{
			// The comparison is by value, so only an exact empty string removes the box; a null
			// message goes on to OpenBox.
			if (as_info == string.Empty)
			{
				return DelBox();
			}
			else
			{
				return OpenBox(as_file,as_info);
			}
		}



	}
}
