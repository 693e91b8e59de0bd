using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

public class IniFileTests
{
    // ReadIni finds the file on its first call in a process only, so this is the one call.
    [Fact]
    public void ReadIniTakesTheHashesOfTheSubstituteSectionOnly()
    {
        string dir = Path.Combine(GaijiCharMap.asmPath, "Gaiji");
        Directory.CreateDirectory(dir);
        string before = new string('0', 32), first = "0123456789ABCDEF0123456789ABCDEF",
            second = "FEDCBA9876543210FEDCBA9876543210", after = new string('F', 32);
        File.WriteAllText(Path.Combine(dir, "cc_DRCS.ini"), string.Join("\r\n",
            "[外字一覧]", before + "=×", "[外字代用字]", first + "=①", second + "=㈱",
            "short=△", "[外字出力]", after + "=▽", ""), Encoding.Default);

        Assert.Equal(1, new IniFile().ReadIni());
        Assert.Equal(new Dictionary<string, string> { { first, "①" }, { second, "㈱" } },
            GaijiCharMap.dicHash_Char);
    }
}
