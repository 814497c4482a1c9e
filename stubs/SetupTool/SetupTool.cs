// Stand-in for the installers and tools lorlaVia runs: the MariaDB ODBC driver msi, HeidiSQL_Setup.exe,
// sysdiag-all-*.exe, Tiger.exe, Puma.exe and notepad.exe. A copy of this program is put in place under each
// of those names; when run it appends the time, its own name and its arguments to "<its file>.log" beside
// it, so a try can read what was run and with what.
using System;
using System.IO;
using System.Reflection;

namespace SetupTool
{
    static class Program
    {
        static int Main(string[] args)
        {
            string ls_self = Assembly.GetEntryAssembly().Location;
            File.AppendAllText(ls_self + ".log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Path.GetFileName(ls_self) + " " + string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
    }
}
