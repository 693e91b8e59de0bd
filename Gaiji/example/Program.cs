using System;
using System.Collections.Generic;

namespace ReadIni
{
    // Loads Gaiji\cc_DRCS.ini from beside the library and prints what it holds.
    class Program
    {
        static int Main()
        {
            Console.WriteLine(new IniFile().ReadIni());
            foreach (KeyValuePair<string, string> entry in GaijiCharMap.dicHash_Char)
            {
                Console.WriteLine(String.Format("{0}={1}", entry.Key, entry.Value));
            }
            return 0;
        }
    }
}
