/*
 * Redirects the log4net rolling file appender's log file into the user's roaming application data
 * folder, below a company folder and an application folder read from the application settings. The
 * getter returns the base value, which is the combined full path.
 */
using System;
using System.IO;

namespace Draleria.TVSPro.Main
{
    /// <summary>
    /// Opens log file in Appdata folder and sets the fileName
    /// </summary>
    public class DraleriaLog4NetRollingFileAppender : log4net.Appender.RollingFileAppender
    {
        public override string File
        {
            get { return base.File; }
            set
            {
                // For a value of "log.txt" this becomes
                // ApplicationData\company\application\log.txt. If value is already rooted,
                // Path.Combine keeps only value.
                base.File = Path.Combine(
                                 System.Environment.GetFolderPath(
                                                     System.Environment.SpecialFolder.ApplicationData),
                                                     Path.Combine(
                                                        Draleria.TVSPro.Main.Properties.Settings.Default.ApplicationFolderCompanyName,
                                                        Path.Combine(
                                                            Draleria.TVSPro.Main.Properties.Settings.Default.ApplicationFolderName,
                                                            value)));
            }
        }
    }
}
