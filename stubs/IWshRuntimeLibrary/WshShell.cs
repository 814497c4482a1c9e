// Stand-in for Windows Script Host (IWshRuntimeLibrary: WshShell.CreateShortcut, IWshShortcut).
// Save writes the shortcut's fields as a small INI text file at the .lnk path, for a try to read.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
	public interface IWshShortcut
	{
		string TargetPath { get; set; }
		string WorkingDirectory { get; set; }
		int WindowStyle { get; set; }
		string Description { get; set; }
		string IconLocation { get; set; }
		string Arguments { get; set; }
		void Save();
	}

	public class WshShell
	{
		/// <summary>
		/// Always a blank WshShortcut here, unlike Windows Script Host, which loads an existing
		/// shortcut's settings and gives a URL shortcut for .url paths.
		/// </summary>
		public object CreateShortcut(string PathLink)
		{
			return new WshShortcut(PathLink);
		}
	}

	internal class WshShortcut : IWshShortcut
	{
		private readonly string is_path;
		public string TargetPath { get; set; }
		public string WorkingDirectory { get; set; }
		public int WindowStyle { get; set; }
		public string Description { get; set; }
		public string IconLocation { get; set; }
		public string Arguments { get; set; }

		public WshShortcut(string as_path)
		{
			is_path = as_path.Replace('\\', Path.DirectorySeparatorChar);
		}

		public void Save()
		{
			string ls_dir = Path.GetDirectoryName(is_path);
			if (ls_dir != string.Empty && !Directory.Exists(ls_dir)) Directory.CreateDirectory(ls_dir);
			File.WriteAllText(is_path, "[Shortcut]\r\nTargetPath=" + TargetPath + "\r\nWorkingDirectory=" + WorkingDirectory
				+ "\r\nWindowStyle=" + WindowStyle + "\r\nDescription=" + Description + "\r\nIconLocation=" + IconLocation
				+ "\r\nArguments=" + Arguments + "\r\n", Encoding.UTF8);
		}
	}
}
