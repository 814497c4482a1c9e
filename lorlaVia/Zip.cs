/*
 * Extracts every entry of a zip archive with Ionic.Zip into the target directory, which is created
 * first if it is missing. The two-argument overload extracts without a password.
 */
using System;
using System.IO;
using System.Text;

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
			// 文件名按系统默认编码读取,与生成安装包(LabSQL_DoubleClick)时一致
			using(Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(as_zipfile, new Ionic.Zip.ReadOptions{ Encoding = Encoding.Default })){
				// A null or empty password leaves the archive opened without one, so encrypted
				// entries would then fail to extract.
				if(!string.IsNullOrEmpty(as_password)) zipFile.Password = as_password;
				zipFile.ExtractAll(as_targetdir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
			}
		}
	}
}
