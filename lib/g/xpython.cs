/*
 * Loads a Python engine by reflection from an assembly file in the working directory and hands it
 * out through the ixpython interface. The static helpers run code or a script file and return the
 * output written to an in-memory stream. create checks that the file exists, loads the assembly
 * and resolves the engine type once under a lock, then builds a new engine for each call.
 */
using System;
using System.IO;
using System.Reflection;

namespace g
{
    public interface ixpython
    {
        void exec(String code, Stream stream);
        void exec(String code, TextWriter writer);
        void execfile(String path, Stream stream);
        void execfile(String path, TextWriter writer);
        void addvar(String name, object obj);
    }

    /// <summary>
    /// <see cref="g.xpython"/>
    /// </summary>
    public class xpython
    {
        private static readonly String __file_name = "Open.Python.dll";
        private static Assembly __assembly;
        private static Type __type;

        /// <summary>
        /// <c>true</c> if has the python engine; otherwise, <c>false</c>.
        /// </summary>
        public static bool has
        {
            get
            {
                // The relative name is resolved against the current working directory.
                return File.Exists(__file_name);
            }
        }

        /// <summary>
        /// Creates the python.
        /// </summary>
        /// <returns></returns>
        public static ixpython create()
        {
            // Returns null when the engine file is absent.
            if (false == has) return null;

            // The outer check skips the lock once the type is cached; the inner checks stop a
            // second thread from loading it again.
            if (__type == null)
            {
                lock (__file_name)
                {
                    if (__assembly == null)
                    {
                        // Assembly.LoadFile requires an absolute path, hence the combine with the
                        // current directory.
                        __assembly = Assembly.LoadFile(Path.Combine(Environment.CurrentDirectory, __file_name));
                    }

                    if (__type == null)
                    {
                        __type = __assembly.GetType("g.cxpython");
                    }
                }
            }

            // The as cast yields null if the loaded type does not implement ixpython.
            return Activator.CreateInstance(__type) as ixpython;
        }

        /// <summary>
        /// Execs the specified code.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public static String exec(String code)
        {
            using (var stream = new MemoryStream())
            {
                create().exec(code, stream);

                // The output is read before the using block disposes the stream.
                return stream.text();
            }
        }

        /// <summary>
        /// Execfile the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static String execfile(String path)
        {
            using (var stream = new MemoryStream())
            {
                create().execfile(path, stream);

                return stream.text();
            }
        }
    }
}
