/*
 * Runs the IIS installer with SystemRoot pointed at the folder tree under stubs/windows and with a
 * temporary target folder. One test installs with a site, a virtual directory and a target folder.
 * It then checks that the start page was rewritten into a redirect to the new directory's Admin
 * path and that the directory was recorded as registered. The other test checks the error message
 * when no site is given.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Threading;
using RssReporter.Configure;
using Xunit;

public class InstallerTests
{
    static RssReporterIntaller Installer(params string[] keyValues)
    {
        var context = new InstallContext();
        // Arguments come as key, value pairs, so the array needs an even length.
        for (int i = 0; i < keyValues.Length; i += 2) context.Parameters[keyValues[i]] = keyValues[i + 1];
        return new RssReporterIntaller { Context = context };
    }

    [Fact]
    public void InstallRegistersFolderAndRewritesPage()
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "windows"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
        string windows = Path.Combine(root, "stubs", "windows");
        // SystemRoot now points at that folder, and the registration record is later read from
        // under it.
        Environment.SetEnvironmentVariable("SystemRoot", windows);
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string page = Path.Combine(dir, "RSSReporter.htm");
        File.WriteAllText(page, new string('x', 1000));
        // A unique directory name keeps this run from matching lines that earlier runs left in the
        // shared record.
        string vdir = "Rss" + Guid.NewGuid().ToString("N");

        Installer("TARGETSITE", "/LM/W3SVC/1", "TARGETVDIR", vdir, "TARGETDIR", dir).Install(new Hashtable());

        string nl = Environment.NewLine;
        Assert.Equal("<html>" + nl + "<head>" + nl + "<meta http-equiv=\"refresh\" content=\"0; url=http://localhost/"
            + vdir + "/Admin/\">" + nl + "</head>" + nl + "</html>" + nl, File.ReadAllText(page));
        string record = Path.Combine(windows, "Microsoft.NET", "Framework", "v2.0.50727", "registered.txt");
        // Waits up to 50 times 100 ms, about five seconds, for the line to appear before the final
        // assertion.
        for (int i = 0; i < 50 && !(File.Exists(record) && File.ReadAllLines(record).Contains("W3SVC/1/ROOT/" + vdir)); i++)
            Thread.Sleep(100);
        Assert.Contains("W3SVC/1/ROOT/" + vdir, File.ReadAllLines(record));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void InstallWithoutSiteThrows()
    {
        var e = Assert.Throws<InstallException>(() => Installer("TARGETVDIR", "RSS", "TARGETDIR", Path.GetTempPath()).Install(new Hashtable()));
        // The missing TARGETSITE parameter is reported through InstallException with this exact
        // message.
        Assert.Equal("IIS site name has not been specified", e.Message);
    }
}
