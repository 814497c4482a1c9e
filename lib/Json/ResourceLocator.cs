/*
 * Finds manifest resources of one assembly by a loose name and serves them as a stream, as text,
 * or copied to a file. The constructor reads the resource names once, and every lookup walks that
 * cached list. Default is one shared instance over the entry assembly, built on first access.
 */
using System;
using System.IO;
using System.Reflection;
using Json;

namespace Json
{
    /// <summary>
    /// 尝试将资源(文件)解释为文本、流或者写入文件
    /// </summary>
    public sealed class ResourceLocator
    {
        private static ResourceLocator __default;
        public static ResourceLocator Default
        {
            get
            {
                if (__default == null)
                {
                    __default = new ResourceLocator();
                }
                return __default;
            }
        }

        public ResourceLocator() : this(Assembly.GetEntryAssembly()) { }

        private Assembly __asm = null;
        private string[] __resnames = null;
        public ResourceLocator(Assembly asm)
        {
            __asm = asm;
            __resnames = __asm.GetManifestResourceNames();
        }

        public Stream stream(string resname)
        {
            // The first name in manifest order that matches wins: by full name, by file-name part,
            // or by suffix. So "a.txt" matches a resource named "Demo.a.txt" through EndsWith, and
            // would equally match "Xa.txt".
            foreach (var name in __resnames)
            {
                if (name == resname ||
                    Path.GetFileName(name) == resname ||
                    name.EndsWith(resname))
                    return __asm.GetManifestResourceStream(name);
            }
            return null;
        }

        public string ReadText(string resname)
        {
            // Returns null, and does not throw, when no resource matches. StreamReader decodes as
            // UTF-8 unless a byte order mark says otherwise.
            using (var input = stream(resname))
            {
                if (input == null)
                    return null;

                using (var reader = new StreamReader(input))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public string str(string resname) => ReadText(resname);

        public bool ExtractToFile(string resname, string filepath)
        {
            // When filepath names an existing directory, the file is written inside it under
            // resname: "out" with "a.txt" gives out/a.txt.
            if (Directory.Exists(filepath))
            {
                filepath = Path.Combine(filepath, resname);
            }

            // The resource is looked up before File.Create, so a missing resource returns false
            // without creating or truncating the target.
            using (var input = stream(resname))
            {
                if (input == null)
                    return false;

                // File.Create replaces an existing file. Bytes are then copied in 4096-byte chunks
                // until Read returns 0.
                using (var output = File.Create(filepath))
                {
                    var buf = new byte[4096];
                    int c;
                    while ((c = input.Read(buf, 0, buf.Length)) != 0)
                    {
                        output.Write(buf, 0, c);
                    }
                }
            }

            return true;
        }
    }
}
