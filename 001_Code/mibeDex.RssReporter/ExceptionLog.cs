/*
 * Appends timestamped error lines to App_Data/Errors.log under the web root. Also defines the
 * exception type used for reporter errors and a lookup of the assembly version.
 */
using System;
using System.IO;

namespace mibeDex.RssReporter
    {
    public class ExceptionLog
        {
        #region Methods
        public void WriteLine(String message)
            {
            String folder = Path.Combine(InternalSettings.WebRootFolder, "App_Data");
            // CreateDirectory does nothing when the folder exists, and creates it before the first
            // write on a new install.
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "Errors.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }

        public void WriteLine(Exception ex)
            {
            // Exception.ToString includes the type, message and stack trace, not only the message.
            WriteLine(ex.ToString());
            }
        #endregion
        }

    public class ReporterException : Exception
        {
        public ReporterException(String message) : base(message)
            {
            }
        }

    public class AssemblyInfo
        {
        public String Version
            {
            get { return typeof(AssemblyInfo).Assembly.GetName().Version.ToString(); }
            }
        }
    }
