// Stand-in for Caption2Ass.exe, the outside Windows program that extracts the ARIB captions of an
// MPEG-TS recording into subtitle files; srtcutter runs it when <name>.srt is missing. It decodes
// nothing: the .ts it is given holds the caption text as SRT, and that text becomes <name>.srt.
using System;
using System.IO;

namespace Caption2Ass
{
    class Program
    {
        // Arguments as srtcutter passes them: [-PMT_PID <pid>] -format srt <file>.ts
        static int Main(string[] args)
        {
            Console.WriteLine(String.Format("Caption2Ass {0}", String.Join(" ", args)));
            string ts = args[args.Length - 1];
            File.Copy(ts, Path.ChangeExtension(ts, "srt"), true);
            return 0;
        }
    }
}
