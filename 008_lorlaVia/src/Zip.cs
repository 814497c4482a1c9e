using System;
using System.IO;

namespace lorlaVia
{
	/// <summary>
	/// 解压缩: 把 zip 包解到目标目录,已有文件覆盖
	/// </summary>
	public static class Zip
	{
		public static void Decompress(string as_zipfile, string as_targetdir)
		{
			Decompress(as_zipfile, as_targetdir, null);
		}

		public static void Decompress(string as_zipfile, string as_targetdir, string as_password)
		{
			if(!Directory.Exists(as_targetdir)) Directory.CreateDirectory(as_targetdir);
			using(Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(as_zipfile)){
				if(!string.IsNullOrEmpty(as_password)) zipFile.Password = as_password;
				zipFile.ExtractAll(as_targetdir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
			}
		}
	}
}
