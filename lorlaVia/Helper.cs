/*
 * Returns a fixed set of server settings as an xdic: directories, port 3306, GBK character set and
 * collation, and a few limits. Nothing is read from disk.
 */
using System;
using g;

namespace lorlaVia
{
	public static class Helper
	{
		/// <summary>
		/// my.ini 中 [mysqld] 的取值
		/// </summary>
		public static xdic myini()
		{
			xdic dic = new xdic();
			dic["basedir"] = "D:/MariaDB";
			dic["datadir"] = "D:/MariaDB/data";
			dic["port"] = 3306;
			dic["character-set-server"] = "gbk";
			dic["collation-server"] = "gbk_chinese_ci";
			dic["lower_case_table_names"] = 1;
			dic["max_connections"] = 500;
			dic["innodb_buffer_pool_size"] = "256M";
			return dic;
		}
	}
}
