// Stand-in for Open.Python.dll, the python engine that g.xpython (lib/g/xpython.cs) loads from the
// working folder: g.cxpython runs the scripts on IronPython. Each instance is one engine with one
// scope, so a variable set by addvar is there for the scripts that follow; what a script prints
// goes to the stream (UTF-8) or writer it is given (IronPython prints to a stream, so a writer gets
// the text once the script ends).
using System;
using System.IO;
using System.Text;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;

namespace g
{
    public class cxpython : ixpython
    {
        private readonly ScriptEngine __engine = Python.CreateEngine();
        private readonly ScriptScope __scope;

        public cxpython()
        {
            __scope = __engine.CreateScope();
        }

        public void exec(String code, Stream stream)
        {
            __engine.Runtime.IO.SetOutput(stream, Encoding.UTF8);
            __engine.Execute(code, __scope);
        }

        public void exec(String code, TextWriter writer)
        {
            using (var stream = new MemoryStream())
            {
                try { exec(code, stream); }
                finally { writer.Write(stream.text()); }
            }
        }

        public void execfile(String path, Stream stream)
        {
            __engine.Runtime.IO.SetOutput(stream, Encoding.UTF8);
            __engine.ExecuteFile(path, __scope);
        }

        public void execfile(String path, TextWriter writer)
        {
            using (var stream = new MemoryStream())
            {
                try { execfile(path, stream); }
                finally { writer.Write(stream.text()); }
            }
        }

        public void addvar(String name, object obj)
        {
            __scope.SetVariable(name, obj);
        }
    }
}
