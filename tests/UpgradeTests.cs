using System;
using System.Collections.Generic;
using System.IO;
using PelraVex.Upgrade;
using Xunit;

public class UpgradeTests
{
    private static ParamModel Param(string version, LocalServer server)
    {
        // The trailing slash checks that GetHtml trims it before adding the query path.
        return new ParamModel { Version = version, Domains = new List<string> { server.Url + "/" } };
    }

    [Fact]
    public void GetHtmlReadsANewerVersionAndNullWhenThereIsNone()
    {
        using (LocalServer server = new LocalServer())
        {
            server.Answer("/upgrade?version=1.0.0.0", 200, "<upgrade><Version>1.0.1.0</Version><Url>u</Url><Md5>m</Md5></upgrade>");
            Upgrade upgrade = Utility.GetHtml(Param("1.0.0.0", server));
            Assert.Equal(("1.0.1.0", "u", "m"), (upgrade.Version, upgrade.Url, upgrade.Md5));
            Assert.Null(Utility.GetHtml(Param("1.0.1.0", server)));
        }
    }

    [Fact]
    public void DecompressionMakesSubfoldersPutsTheUpgraderAsideUnderThePendingNameAndRefusesEscapes()
    {
        string dir = Temp.NewDir();
        // Name and text pairs, where "sub/" is a folder entry. The upgrader entry lands under its
        // pending name only because the test output folder holds an upgrader.
        Utility.Decompression(Temp.Zip("a.txt", "A", "sub/", "", "sub/b/c.txt", "C", "PelraVex.Upgrade.exe", "U"), dir);
        Assert.Equal("A", File.ReadAllText(Path.Combine(dir, "a.txt")));
        Assert.Equal("C", File.ReadAllText(Path.Combine(dir, "sub", "b", "c.txt")));
        Assert.Equal("U", File.ReadAllText(string.Format(PelraVex.AppStrings.Vs, dir)));
        Assert.False(File.Exists(Path.Combine(dir, "PelraVex.Upgrade.exe")));
        // "../evil.txt" resolves outside dir, so extraction must throw before writing it.
        Assert.Throws<IOException>(() => Utility.Decompression(Temp.Zip("../evil.txt", "E"), dir));
        Assert.False(File.Exists(Path.Combine(dir, "..", "evil.txt")));
    }

    [Fact]
    public void DownloadFileReportsProgressAndFailureAndFileMd5HashesTheFile()
    {
        using (LocalServer server = new LocalServer())
        {
            server.Answer("/p.zip", 200, "abc");
            string file = Path.Combine(Temp.NewDir(), "p.zip");
            int last = 0;
            Assert.True(Utility.DownloadFile(server.Url + "/p.zip", file, p => last = p));
            // The last report covers 3 of 3 bytes, which is 100.
            Assert.Equal(100, last);
            // The 404 makes GetResponse throw, so the result is false.
            Assert.False(Utility.DownloadFile(server.Url + "/none.zip", Path.GetTempFileName(), null));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utility.FileMd5(file));
            Assert.Null(Utility.FileMd5(file + ".missing"));
        }
    }

    [Fact]
    public void RunUnpacksOverTheProgramFolderOnlyWhenTheMd5Matches()
    {
        // A random name avoids clashing with the program's own files. The file is deleted at the
        // end.
        string name = Guid.NewGuid().ToString("N") + ".txt";
        string zip = Temp.Zip(name, "x");
        using (LocalServer server = new LocalServer())
        {
            server.Answer("/p.zip", 200, File.ReadAllBytes(zip));
            // A wrong Md5 of "00" must return Mm and leave the program folder untouched.
            server.Answer("/upgrade?version=1.0", 200, "<upgrade><Url>" + server.Url + "/p.zip</Url><Md5>00</Md5></upgrade>");
            Assert.Equal(Sts.Mm, Program.Run(Param("1.0", server), null));
            Assert.False(File.Exists(Path.Combine(Config.Root, name)));
            server.Answer("/upgrade?version=1.0", 200, "<upgrade><Url>" + server.Url + "/p.zip</Url><Md5>" + Utility.FileMd5(zip) + "</Md5></upgrade>");
            Assert.Null(Program.Run(Param("1.0", server), null));
            Assert.Equal("x", File.ReadAllText(Path.Combine(Config.Root, name)));
            // Nothing is registered for 2.0, which must be reported as Nu.
            Assert.Equal(Sts.Nu, Program.Run(Param("2.0", server), null));
        }
        File.Delete(Path.Combine(Config.Root, name));
    }
}
