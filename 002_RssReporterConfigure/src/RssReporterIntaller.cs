/*
 * Runs as an installer action. Install reads the target site, virtual directory and install
 * directory from the installer parameters, requires the first two, and strips a leading "/LM/"
 * from the site. It then registers ASP.NET for the virtual directory through aspnet_regiis and
 * rewrites a redirect page. Both steps swallow their own failures, so Install still completes when
 * either one fails.
 */
using System.IO;
using System.Diagnostics;
using System.Configuration.Install;
using System.ComponentModel;
using System;
using System.Collections;


namespace RssReporter.Configure
{
    [RunInstaller(true)]
    public class RssReporterIntaller : System.Configuration.Install.Installer
    {
        const string OS_32_ASPNET_REGIIS = @"Microsoft.NET\Framework\v2.0.50727\aspnet_regiis.exe";
        const string OS_64_ASPNET_REGIIS = @"Microsoft.NET\Framework64\v2.0.50727\aspnet_regiis.exe";

        private void ConfigureVDir(string site, string vDir)
        {
            string aspnetRegisPath;
            string winDir;

            winDir = Environment.GetEnvironmentVariable("SystemRoot");
            aspnetRegisPath = Path.Combine(winDir, OS_32_ASPNET_REGIIS);

            // For site "W3SVC/1" and vDir "RssReporter" this gives "W3SVC/1/ROOT/RssReporter". Any
            // quotes are stripped before the path is quoted in the -s argument.
            string metabasePath = string.Format("{0}/ROOT/{1}", site, vDir).Replace("\"", string.Empty);

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = aspnetRegisPath;
            startInfo.Arguments = string.Format("-s \"{0}\"", metabasePath);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;

            try
            {
                // The tool is launched without waiting for it to exit, and launch errors are
                // ignored.
                Process.Start(startInfo);
            }
            catch
            {
            }
        }

        private void ConfigureRedirectFile(string site, string vDir, string installationDir)
        {
            string defaultPage;
            FileStream rssReportPage = null;
            StreamWriter sw = null;

            try
            {
                defaultPage = "http://localhost/" + vDir + "/Admin/";

                string rssReportPagePath = Path.Combine(installationDir, "RSSReporter.htm");

                // Only an existing page is rewritten; Truncate empties it first. If the file is
                // absent, nothing is created.
                if (File.Exists(rssReportPagePath))
                {
                    rssReportPage = new FileStream(rssReportPagePath, FileMode.Truncate, FileAccess.Write);
                    sw = new StreamWriter(rssReportPage);
                    sw.WriteLine("<html>");
                    sw.WriteLine("<head>");
                    // A zero-second refresh sends the browser straight to the Admin folder of the
                    // virtual directory on localhost.
                    sw.WriteLine("<meta http-equiv=\"refresh\" content=\"0; url=" + defaultPage + "\">");
                    sw.WriteLine("</head>");
                    sw.WriteLine("</html>");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The writer is closed first so its buffered HTML is flushed to the stream.
                if (sw != null)
                    sw.Close();

                if (rssReportPage != null)
                    rssReportPage.Close();
            }
        }


       public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            string targetSite;
            string targetVDir;
            string targetDir;

            targetSite = Context.Parameters["TARGETSITE"];
            targetVDir = Context.Parameters["TARGETVDIR"];
            targetDir = Context.Parameters["TARGETDIR"];

            if (string.IsNullOrEmpty(targetSite))
            {
                throw new InstallException("IIS site name has not been specified");
            }

            if (string.IsNullOrEmpty(targetVDir))
            {
                throw new InstallException("RSS Reporter virtual directory has not been specified");
            }

            // For example, "/LM/W3SVC/1" becomes "W3SVC/1".
            if (targetSite.StartsWith("/LM/"))
            {
                targetSite = targetSite.Substring(4);
            }

            ConfigureVDir(targetSite, targetVDir);
            ConfigureRedirectFile(targetSite, targetVDir, targetDir);
        }
    }
}
