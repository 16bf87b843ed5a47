/*
 * Downloads a list of files named in Downloads.xml into a Download folder on the desktop, then
 * offers to open them. Main reads the file count, then for each index n reads Files/Downloadn/URL
 * and NAME into the shared static fields stURL and stNAME, which ProgChanged and the log lines
 * also read. Each download finishes before the next starts. Every step is appended to Debug.log
 * through WriteDebug, and any exception ends in the catch block.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;

namespace Install
{
    internal static class mMain
    {
        internal static string stTempString;
        internal static string stMessageToDebug;
        internal static int intNumberOfFilesToDownload;
        internal static int intCurrentNumberOfDownload;
        internal static XmlDocument XDocumentLocation = new XmlDocument();
        internal static WebClient wcMain = new WebClient();
        internal static string stURL;
        internal static string stNAME;
        internal static string stDownloadPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [STAThread]
        public static void Main()
        {
            try
            {
                stMessageToDebug = Conversions.ToString(DateAndTime.Now) + " DEBUG: [APP \"Install.exe\" wurde gestartet]";
                WriteDebug();
                // The relative path resolves against the current working directory, not the
                // executable's folder.
                XDocumentLocation.Load("Downloads.xml");
                // A missing node makes SelectSingleNode return null and a non-numeric value makes
                // ToInteger throw; both land in the catch block.
                intNumberOfFilesToDownload = Conversions.ToInteger(XDocumentLocation.SelectSingleNode(@"Files/NumberOfFilesToDownload").InnerText);
                Directory.CreateDirectory(Path.Combine(stDownloadPath, "Download"));
                // Opens the target folder before any download starts, so the user can watch files
                // appear.
                StartPath(Path.Combine(stDownloadPath, "Download"));
                // With a count of 2 the loop reads Files/Download1 and then Files/Download2; with
                // 0 it is skipped.
                while (intCurrentNumberOfDownload != intNumberOfFilesToDownload)
                {
                    Thread.Sleep(1000);
                    intCurrentNumberOfDownload += 1;
                    stURL = XDocumentLocation.SelectSingleNode(@"Files/Download" + Conversions.ToString(intCurrentNumberOfDownload) + @"/URL").InnerText;
                    stNAME = XDocumentLocation.SelectSingleNode(@"Files/Download" + Conversions.ToString(intCurrentNumberOfDownload) + @"/NAME").InnerText;
                    Interaction.MsgBox(@"Files/Download" + Conversions.ToString(intCurrentNumberOfDownload));
                    // The WebClient is shared across iterations, so removing the handler before
                    // adding it keeps exactly one subscription and prints progress once per event.
                    wcMain.DownloadProgressChanged -= ProgChanged;
                    wcMain.DownloadProgressChanged += ProgChanged;
                    var taskDownload = wcMain.DownloadFileTaskAsync(new Uri(stURL), Path.Combine(stDownloadPath, "Download", stNAME));
                    stMessageToDebug = Conversions.ToString(DateAndTime.Now) + " DEBUG: [Die Datei " + stNAME + " wird von " + stURL + " heruntergeladen]";
                    WriteDebug();
                    // Warten, bis Datei herruntergeladen ist
                    while (wcMain.IsBusy)
                    {
                    }

                    // Rethrows a failed download's exception, so one bad URL stops the remaining
                    // downloads and is logged as FATAL.
                    taskDownload.GetAwaiter().GetResult();
                    stMessageToDebug = Conversions.ToString(DateAndTime.Now) + " INFO: [Die Datei " + stNAME + " wurde heruntergeladen]";
                    WriteDebug();
                }

                Thread.Sleep(1000);
                Console.Write("\r\nSollen die Dateien ausgeführt werden? [y] [n]>:");
                stTempString = Console.ReadLine();
                // Passing false makes this a case-sensitive compare, so only a lowercase "y" opens
                // the files.
                if (Operators.CompareString(stTempString, "y", false) == 0)
                {
                    // Resetting the counter rereads the same Download1..N entries to rebuild each
                    // file path.
                    intCurrentNumberOfDownload = 0;
                    while (intCurrentNumberOfDownload != intNumberOfFilesToDownload)
                    {
                        intCurrentNumberOfDownload += 1;
                        stURL = XDocumentLocation.SelectSingleNode(@"Files/Download" + Conversions.ToString(intCurrentNumberOfDownload) + @"/URL").InnerText;
                        stNAME = XDocumentLocation.SelectSingleNode(@"Files/Download" + Conversions.ToString(intCurrentNumberOfDownload) + @"/NAME").InnerText;
                        StartPath(Path.Combine(stDownloadPath, "Download", stNAME));
                    }

                    Console.WriteLine("Die Anwendungen wuden gestartet");
                }

                Console.Write("Drücken sie eine beliebige Taste um die Anwendung zu beenden...");
                Console.ReadLine();
                ProjectData.EndApp();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Logs the full exception text, then waits for Enter and returns from Main without
                // calling EndApp.
                stMessageToDebug = Conversions.ToString(DateAndTime.Now) + " FATAL: [ " + ex.ToString() + " ]";
                WriteDebug();
                Console.Write("\r\n" + ex.ToString() + "\r\n Drücken sie eine beliebige Taste um die Anwendung zu beenden...");
                Console.ReadLine();
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Opens Debug.log in append mode and closes it on every call, so each message is on disk
        /// before the next step runs.
        /// </summary>
        private static void WriteDebug()
        {
            var swDebug = new StreamWriter("Debug.log", true);
            swDebug.WriteLine(stMessageToDebug);
            swDebug.Close();
        }

        /// <summary>
        /// On Unix the path is quoted and handed to xdg-open; elsewhere it goes straight to
        /// Process.Start.
        /// </summary>
        private static void StartPath(string stPath)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process.Start("xdg-open", "\"" + stPath + "\"");
            }
            else
            {
                Process.Start(stPath);
            }
        }

        /// <summary>
        /// Converts bytes as /1024/1024/1000 and rounds to three places: 1,572,864,000 bytes gives
        /// 1,536,000, then 1500, then 1.5.
        /// </summary>
        private static void ProgChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Console.Write("{0}Lädt " + stNAME + " herunter: {1} GB's|{2} GB's [{3}%]", new object[]
            {
            "\r\n",
            Math.Round(decimal.Divide(decimal.Divide(decimal.Divide(e.BytesReceived, 1024), 1024), 1000), 3).ToString(),
            Math.Round(decimal.Divide(decimal.Divide(decimal.Divide(e.TotalBytesToReceive, 1024), 1024), 1000), 3).ToString(),
            e.ProgressPercentage
            });
        }
    }
}
