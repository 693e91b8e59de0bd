/*
 * Trims an SRT subtitle file to match a cut list (.cpf). The scene ranges kept in the cut list are
 * read as frame numbers and converted to milliseconds. Each subtitle cue that lies wholly inside
 * one kept range is then written to a new file, renumbered and shifted earlier by the total time
 * removed before that range. When no .srt sits beside the cut list, Main first runs
 * Caption2Ass.exe from the program's folder on the matching .ts file through do_Caption2Ass,
 * passing along the optional PMT_PID argument. Exit code 0 follows a finished output file, and 1
 * follows each early stop reported on the console.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;



namespace srtcutter
{
    class Program
    {
        /// <summary>
        /// Appended to the cut list's base name to form the output file name.
        /// </summary>
        const string SUFFIX_NAME = "_cut.srt";
        const string EXENAME = "Caption2Ass.exe";

        /// <summary>
        /// The program's base directory, joined to EXENAME by plain string concatenation rather
        /// than Path.Combine, so it needs a trailing separator.
        /// </summary>
        static string HOME;
        /// <summary>
        /// Holds the Caption2Ass process only while do_Caption2Ass waits for it, and is null
        /// otherwise.
        /// </summary>
        static Process mi_Process = null;
        static string PMT_PID = null;
        /// <summary>
        /// Kept scene ranges in milliseconds. Only the first range_cnt entries are filled, and the
        /// array doubles in the parsing loop when full.
        /// </summary>
        static select_Range[] Ranges = new select_Range[256];

        static int Main(string[] args)
        {
            StreamReader r;
            FileStream w = null;
            string str;

            int range_cnt = 0;

            if (args.Length == 0)
            {
                Console.WriteLine("usage: srtcutter.exe *.cpf [PMT_PID]");
                Console.ReadKey();
                return 1;
            }

            // A second argument becomes the PMT PID handed to Caption2Ass, and the program then
            // waits for a key press before going on.
            if (args.Length == 2)
            {
                PMT_PID = args[1];
                Console.WriteLine(String.Format("PMT_PID = {0}", PMT_PID));
                Console.ReadKey();
            }
            

            HOME = AppDomain.CurrentDomain.BaseDirectory;

            if (!File.Exists(args[0]))
            {
                Console.WriteLine(String.Format("{0} not found",args[0]));
                Thread.Sleep(3000);
                return 1;
            }

            // The comparison is exact and case-sensitive, so a name ending in ".CPF" is rejected.
            if (!String.Equals(Path.GetExtension(args[0]), ".cpf"))
            {
                Console.WriteLine(String.Format("{0} is not cpf", args[0]));
                Thread.Sleep(3000);
                return 1;
            }


            // The result is "<name>_cut.srt" next to the cut list; a cut list given by its bare
            // name leaves it in the current folder.
            string s_name = Path.Combine(Path.GetDirectoryName(args[0]), String.Format("{0}{1}", Path.GetFileNameWithoutExtension(args[0]), SUFFIX_NAME));
            // A previous output is removed up front. If it can't be deleted, for example while it
            // is open elsewhere, the program stops with code 1.
            if (File.Exists(s_name))
            {
                try
                {
                    File.Delete(s_name);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.ReadKey();
                    return 1;
                }
            }

            // The source subtitles must be "<name>.srt" beside the cut list. Caption2Ass runs only
            // when that file is missing, and its only reported failure is a missing .ts file.
            if (!File.Exists(Path.ChangeExtension(args[0], "srt")))
            {
                if (File.Exists(String.Format("{0}{1}",HOME, EXENAME)))
                {
                    if (!do_Caption2Ass(args[0]))
                    {
                        Console.WriteLine(String.Format("Can't find {0}", Path.ChangeExtension(args[0], "ts")));
                        Thread.Sleep(3000);
                        return 1;
                    }
                }
                else
                {
                    Console.WriteLine("You need Caption2Ass.exe to make *.srt");
                    Console.ReadKey();
                    return 1;
                }
            }

            // The first four lines of the cut list are header lines, read and discarded.
            r = File.OpenText(args[0]);
            str = r.ReadLine();     //file name   
            str = r.ReadLine();     //dir name   
            str = r.ReadLine();     //total length   
            str = r.ReadLine();     //cut ave

            while(true)
            {
                str = r.ReadLine();   //<Scene>

                // Scene lines are read up to the StateData section or end of file; Ranges doubles
                // whenever it is full.
                if((str==null) || (str.Contains("StateData")))
                {
                    break;
                }

                // The line is split on double quotes, so indexes 3 and 5 are the first two quoted
                // values: the start and end frame numbers. Each is divided by 29.970029 frames per
                // second to get milliseconds, truncated toward zero; frame 30 gives 30000 /
                // 29.970029 ≈ 1001.00003, so 1001 ms.
                if (str.Contains("StartPosition"))
                {
                    if (range_cnt == Ranges.Length) Array.Resize(ref Ranges, range_cnt * 2);
                    string[] line = str.Split('"');
                    Ranges[range_cnt].start = int.Parse(line[3]);
                    Ranges[range_cnt].end = int.Parse(line[5]);
                    double pos = Ranges[range_cnt].start;
                    Ranges[range_cnt].start = (long)((pos * 1000) / 29.970029);
                    pos = Ranges[range_cnt].end;
                    Ranges[range_cnt].end = (long)((pos * 1000) / 29.970029);
                    range_cnt++;
                }
            }

            r.Close();

            // Each range's cutlength is the total time dropped before it: the lead-in before the
            // first range plus every gap between consecutive ranges. For example, ranges 1000–5000
            // and 8000–12000 ms give 1000, then 1000 + (8000 − 5000) = 4000, so a cue at 9000 ms
            // moves to 5000. The sums assume ranges come in ascending order.
            long a_length = 0;
            for (int f = 0; f < range_cnt; f++)
            {
                if (f == 0)
                {
                    // When the first range starts at 0, nothing is dropped before it and a_length
                    // stays 0.
                    if (Ranges[0].start > 0)
                    {
                        a_length = Ranges[0].cutlength = Ranges[0].start;
                    }
                    else
                    {
                        Ranges[0].cutlength = 0;
                    }

                }
                else
                {
                    a_length += Ranges[f].start - Ranges[f - 1].end;
                }
                Ranges[f].cutlength = a_length;
                Console.WriteLine(String.Format("{0}--{1}({2})", Ranges[f].start, Ranges[f].end, Ranges[f].cutlength));
            }

            try
            {
                // File.OpenWrite does not truncate an existing file, which is why any old output
                // was deleted earlier.
                w = File.OpenWrite(s_name);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.ReadKey();
                return 1;
            }
            // The output begins with a UTF-8 byte order mark. All text written below is UTF-8 with
            // CRLF line ends.
            byte[] bom = new byte[] { 0xEF, 0xBB, 0xBF };
            w.Write(bom, 0, bom.Length); 

            r = File.OpenText(Path.ChangeExtension(args[0], "srt"));
            
            //write new srt file
            Int64 count=1;
            // count numbers the kept cues from 1, and flag stays true while the current cue lies
            // outside every range.
            bool flag = true;
            while(true)
            {
                str = r.ReadLine();
                if (str == null)
                {
                    break;
                }
                
                //count skip
                try
                {
                    // Any line that parses as an integer is taken as a cue number and skipped,
                    // since new numbers come from count. Text lines of dropped cues also pass
                    // through this loop and are ignored unless they contain a timing arrow.
                    int.Parse(str);
                    continue;
                }
                catch (Exception){}
                
                //check time line
                if (str.Contains(" --> "))
                {
                    // Splitting "00:01:02,345 --> 00:01:03,000" on these separators gives 00, 01,
                    // 02, 345, -->, 00, 01, 03, 000, so the start parts are at indexes 0–3 and the
                    // end parts at 5–8.
                    char[] sep = { ':', ',', ' ', '\r', '\n'};

                    string[] line = str.Split(sep);
                    int t1_h = int.Parse(line[0]);
                    int t1_m = int.Parse(line[1]);
                    int t1_s = int.Parse(line[2]);
                    int t1_ms = int.Parse(line[3]);

                    int t2_h = int.Parse(line[5]);
                    int t2_m = int.Parse(line[6]);
                    int t2_s = int.Parse(line[7]);
                    int t2_ms = int.Parse(line[8]);

                    // Both times become milliseconds from the start of the subtitle file, the same
                    // scale as the ranges.
                    long t1_l = t1_h * 3600 * 1000;
                    t1_l += t1_m * 60 * 1000;
                    t1_l += t1_s*1000;
                    t1_l += t1_ms;


                    long t2_l = t2_h * 3600 * 1000;
                    t2_l += t2_m * 60 * 1000;
                    t2_l += t2_s * 1000;
                    t2_l += t2_ms;

                    flag = true;

                    int i;
                    // A cue is kept only if it lies wholly inside one range, so a cue crossing a
                    // cut edge is dropped. The first matching range wins, and i keeps its index
                    // for the shift below.
                    for (i = 0; i < range_cnt; i++)
                    {
                        if ((t1_l>=Ranges[i].start) && (t2_l<=Ranges[i].end))
                        {
                            flag = false;
                            break;
                        }
                    }

                    if (flag == false)
                    {
                        // Shifting by that range's cutlength and splitting back into hours,
                        // minutes, seconds and milliseconds rebuilds the SRT timestamp.
                        t1_l -= Ranges[i].cutlength;
                        t2_l -= Ranges[i].cutlength;
                        t1_h = (int)(t1_l / (3600 * 1000));
                        t1_m = (int)((t1_l / (60 * 1000)) % 60);
                        t1_s = (int)((t1_l / 1000) % 60);
                        t1_ms = (int)(t1_l % 1000);

                        t2_h = (int)(t2_l / (3600 * 1000));
                        t2_m = (int)((t2_l / (60 * 1000)) % 60);
                        t2_s = (int)((t2_l / 1000) % 60);
                        t2_ms = (int)(t2_l % 1000);

                        //write data
                        byte[] wbyte = Encoding.UTF8.GetBytes(String.Format("{0}\r\n",count));
                        w.Write(wbyte,0,wbyte.Length);

                        wbyte = Encoding.UTF8.GetBytes(String.Format("{0:00}:{1:00}:{2:00},{3:000} --> ", t1_h, t1_m,t1_s, t1_ms));
                        w.Write(wbyte,0,wbyte.Length);

                        wbyte = Encoding.UTF8.GetBytes(String.Format("{0:00}:{1:00}:{2:00},{3:000}\r\n", t2_h, t2_m, t2_s, t2_ms));
                        w.Write(wbyte, 0, wbyte.Length);

                        //show
                        Console.WriteLine(String.Format("{0}", count));
                        Console.Write(String.Format("{0:00}:{1:00}:{2:00},{3:000} --> ", t1_h, t1_m, t1_s, t1_ms));
                        Console.WriteLine(String.Format("{0:00}:{1:00}:{2:00},{3:000}", t2_h, t2_m, t2_s, t2_ms));

                        // The cue's text lines are copied unchanged up to and including the first
                        // blank line, which ends the cue, or to end of file.
                        while (true)
                        {
                            str = r.ReadLine();
                            if (str == null)
                            {
                                break;
                            }
                            Console.WriteLine(str);
                            wbyte = Encoding.UTF8.GetBytes(str);
                            w.Write(wbyte, 0, wbyte.Length);
                            wbyte = Encoding.UTF8.GetBytes("\r\n");
                            w.Write(wbyte, 0, wbyte.Length);
                            if (str.Equals(""))
                            {
                                break;
                            }

                        }
                        count++;
                    }
                }
            }

            r.Close();
            w.Close();

            // Keeps the console output visible for two seconds before the program exits.
            Thread.Sleep(2000);

            return 0;
        }

        /// <summary>
        /// Runs Caption2Ass.exe on the .ts file that shares the cut list's base name and blocks
        /// until it exits. It returns false only when that .ts file is missing, and true once the
        /// tool has exited, whatever its result.
        /// </summary>
        static bool do_Caption2Ass(string arg)
        {
            string s = Path.ChangeExtension(arg, "ts");
            if (!File.Exists(s))
            {
                return false;
            }

            ProcessStartInfo startInfo;
            if (PMT_PID == null)
            {
                startInfo = new ProcessStartInfo(String.Format("{0}{1}", HOME, EXENAME),
                    String.Format(" -format srt \"{0}\"", s));
            }
            else
            {
                // Double quotes are removed from the PID so its value stays inside its quoted
                // argument.
                startInfo = new ProcessStartInfo(String.Format("{0}{1}", HOME, EXENAME),
                    String.Format(" -PMT_PID \"{0}\" -format srt \"{1}\"", PMT_PID.Replace("\"", ""), s));

            }
            mi_Process = Process.Start(startInfo);
            mi_Process.WaitForExit();
            mi_Process = null;
            return true;
        }
    }
        
}

/// <summary>
/// One kept scene: start and end in milliseconds, plus cutlength, the time removed from the source
/// before start.
/// </summary>
struct select_Range
{
    public long start;
    public long end;
    public long cutlength;
}
