/*
 * Splits command-line arguments into options and positionals: an argument starting with '-' takes
 * the following argument as its value and consumes it, while all others keep their order in a
 * list.
 */
using System.Collections.Generic;
namespace Json
{
    public class xargs
    {
        xdicstring __dict = new xdicstring();
        List<string> __list = new List<string>();
        public xargs(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string item = args[i];
                if (item.Length > 0 && item[0] == '-')
                {
                    // A final "-x" maps to empty; "-a -b" makes "-b" the value of a.
                    __dict[item.Substring(1)] = i + 1 < args.Length ? args[i + 1] : string.Empty;
                    i++;
                }
                else
                {
                    __list.Add(item);
                }
            }
        }

        public string this[string name]
        {
            get
            {
                return __dict[name].empty();
            }
        }
        public string this[int index]
        {
            get
            {
                // A negative index passes this check and makes the list throw.
                return index < __list.Count ? __list[index] : null;
            }
        }
    }
}
