using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// Runs the built srtcutter.exe as a user does, from its folder: mono, MONO_IOMAP=all, standard input closed.
public class SrtcutterTests
{
    const string CutList = "show.ts\r\nC:\\rec\r\n36000\r\n0\r\n"
        + "<Scene Index=\"0\" StartPosition=\"300\" EndPosition=\"600\" />\r\n"
        + "<Scene Index=\"1\" StartPosition=\"900\" EndPosition=\"1200\" />\r\n<StateData>\r\n";
    const string Captions = "1\r\n00:00:12,000 --> 00:00:14,500\r\nfirst\r\n\r\n"
        + "2\r\n00:00:25,000 --> 00:00:26,000\r\nin the gap\r\n\r\n"
        + "3\r\n00:00:35,000 --> 00:00:37,000\r\n三番目\r\nline two\r\n\r\n";
    /// <summary>
    /// Caption 1 moves from 12000 to 12000−10010 = 1990 ms. Caption 2, at 25000, falls between the
    /// two scenes and is dropped. Caption 3 moves from 35000 to 35000−30030+10010 = 14980 ms.
    /// </summary>
    const string Cut = "1\r\n00:00:01,990 --> 00:00:04,490\r\nfirst\r\n\r\n"
        + "2\r\n00:00:14,980 --> 00:00:16,980\r\n三番目\r\nline two\r\n\r\n";

    // A new temp folder holding srtcutter.exe with its config, and the stand-in when asked for.
    static string NewFolder(bool withCaption2Ass)
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string built = AppDomain.CurrentDomain.BaseDirectory;
        // Take(2) leaves out Caption2Ass.exe, so srtcutter finds no extractor in its folder.
        foreach (string file in new[] { "srtcutter.exe", "srtcutter.exe.config", "Caption2Ass.exe" }
            .Take(withCaption2Ass ? 3 : 2))
        {
            File.Copy(Path.Combine(built, file), Path.Combine(dir, file));
        }
        return dir;
    }

    static int Run(string dir, out string output, params string[] args)
    {
        // Each argument is wrapped in quotes so that temp paths containing spaces reach srtcutter
        // as single arguments.
        var info = new ProcessStartInfo("mono", String.Join(" ",
            new[] { Path.Combine(dir, "srtcutter.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false,
            WorkingDirectory = dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // Lets mono resolve the Windows-style paths and mismatched letter case that srtcutter
        // uses.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process p = Process.Start(info))
        {
            // Closing standard input means any read of the console by srtcutter sees end of input
            // instead of waiting forever.
            p.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full pipe cannot block the child
            // while the test waits for it.
            output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    static void AssertCut(string dir)
    {
        byte[] bom = { 0xEF, 0xBB, 0xBF };
        // The comparison is byte for byte, so the UTF-8 byte order mark, the CRLF line ends and
        // the renumbering must all match.
        Assert.Equal(bom.Concat(Encoding.UTF8.GetBytes(Cut)).ToArray(),
            File.ReadAllBytes(Path.Combine(dir, "show_cut.srt")));
    }

    [Fact]
    public void CutsCaptionsOntoTheEditedTimeline()
    {
        string dir = NewFolder(false);
        File.WriteAllText(Path.Combine(dir, "show.cpf"), CutList);
        File.WriteAllText(Path.Combine(dir, "show.srt"), Captions);
        // A longer show_cut.srt already exists, so the test passes only if srtcutter overwrites
        // the file rather than appending to it.
        File.WriteAllText(Path.Combine(dir, "show_cut.srt"), Captions + Captions);

        string output;
        Assert.Equal(0, Run(dir, out output, Path.Combine(dir, "show.cpf")));
        // The bracketed numbers are running totals of kept time: 10010 after the first scene,
        // 20020 after the second.
        Assert.Contains("10010--20020(10010)", output);
        Assert.Contains("30030--40040(20020)", output);
        AssertCut(dir);

        // A cut list given by its bare name in the current folder.
        File.Delete(Path.Combine(dir, "show_cut.srt"));
        Assert.Equal(0, Run(dir, out output, "show.cpf"));
        AssertCut(dir);
    }

    [Fact]
    public void WrongArgumentsExitWithAMessage()
    {
        string dir = NewFolder(false);
        string output;
        Assert.Equal(1, Run(dir, out output));
        Assert.Contains("usage: srtcutter.exe *.cpf [PMT_PID]", output);

        string missing = Path.Combine(dir, "none.cpf");
        Assert.Equal(1, Run(dir, out output, missing));
        Assert.Contains(missing + " not found", output);

        string notCpf = Path.Combine(dir, "show.txt");
        File.WriteAllText(notCpf, CutList);
        Assert.Equal(1, Run(dir, out output, notCpf));
        Assert.Contains(notCpf + " is not cpf", output);
    }

    [Fact]
    public void ExtractsTheMissingSrtWithCaption2AssThenCuts()
    {
        string dir = NewFolder(true);
        File.WriteAllText(Path.Combine(dir, "show.cpf"), CutList);
        string ts = Path.Combine(dir, "show.ts");
        File.WriteAllText(ts, Captions);

        string output;
        Assert.Equal(0, Run(dir, out output, Path.Combine(dir, "show.cpf"), "1234"));
        Assert.Contains("Caption2Ass -PMT_PID 1234 -format srt " + ts, output);
        Assert.True(File.Exists(Path.Combine(dir, "show.srt")));
        AssertCut(dir);
    }

    [Fact]
    public void MissingSrtWithoutCaption2AssOrTsExitsWithAMessage()
    {
        string dir = NewFolder(false);
        string cpf = Path.Combine(dir, "show.cpf");
        File.WriteAllText(cpf, CutList);
        string output;
        Assert.Equal(1, Run(dir, out output, cpf));
        Assert.Contains("You need Caption2Ass.exe to make *.srt", output);

        // This folder has Caption2Ass.exe but no show.ts, so srtcutter fails at the next check.
        dir = NewFolder(true);
        cpf = Path.Combine(dir, "show.cpf");
        File.WriteAllText(cpf, CutList);
        Assert.Equal(1, Run(dir, out output, cpf));
        Assert.Contains("Can't find " + Path.Combine(dir, "show.ts"), output);
    }
}
