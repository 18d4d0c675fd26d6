/*
 * Replaces the chromedriver.exe beside the running program with one whose major version matches
 * the installed Chrome, then exits. Loading the form waits a second and starts a worker thread.
 * That thread kills running chromedriver processes and asks WebDriverManager for a matching
 * driver, which it copies next to the executable. If that fails, the thread reads Chrome's major
 * version from the registry and downloads a per-version driver from the configured update server;
 * that download's completion handler reports the result and exits. The fields nChrome_MajorVer and
 * bLocal버전 carry the detected version and the chosen route between these methods and the download
 * callbacks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Update.Core;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using WebDriverManager;
using WebDriverManager.DriverConfigs.Impl;
using WebDriverManager.Helpers;
using Architecture = WebDriverManager.Helpers.Architecture;

namespace ChromedrvUpdate
{
    public partial class Form1 : Form
    {
        private String strArgcApp = string.Empty;
        WebClient wc;
        WebClient wc_local;
        String strCurRunPath = string.Empty;
        /// <summary>
        /// Read only by GetRelease크롬버전, which appends LATEST_RELEASE to it.
        /// </summary>
        const string REL_SERVER_URL = "https://chromedriver.storage.googleapis.com/";
        const string SERVER_URL = "https://update.example/cs/update/chromedriver/";

        /// <summary>
        /// Holds the last detected Chrome major version, written before each call to
        /// ChromDriveUpdate; 0 means no version was found.
        /// </summary>
        int nChrome_MajorVer = 0;
        /// <summary>
        /// When true, FileDownloadCompleted skips unpacking the zip archive; it is set before each
        /// fallback download.
        /// </summary>
        bool bLocal버전 = false;

        public Form1()
        {
            InitializeComponent();

            strCurRunPath = Application.StartupPath;
            Console.WriteLine("현재폴더:{0}", strCurRunPath);
            // This client's completion handler is FileDownloadCompleted, while the per-version
            // downloads started by ChromDriveUpdate use their own client and
            // FileDownloadCompleted_Local.
            wc = new WebClient();
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(FileDownloadCompleted);
        }
        /// <summary>
        /// Reads the open command of the ChromeHTML handler and returns the major part of that
        /// executable's file version, or 0 when the registry value is absent.
        /// </summary>
        private int GetChromeVer()
        {
            int nChrome_현재버전 = 0;
            var Chrome_path = Microsoft.Win32.Registry.GetValue(@"HKEY_CLASSES_ROOT\ChromeHTML\shell\open\command", null, null) as string;
            if (Chrome_path != null)
            {
                //"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe" -- "%1"
                String[] split_path = Chrome_path.Split('\"');
                // For a command like the one above, splitting on quotes gives an empty string, the
                // path, then the arguments, so index 1 is the text between the first pair of
                // quotes.
                Chrome_path = split_path.Length >= 2 ? split_path[1] : null;
                nChrome_현재버전 = FileVersionInfo.GetVersionInfo(Chrome_path.ToString()).FileMajorPart;
                Console.WriteLine("Chrome: " + FileVersionInfo.GetVersionInfo(Chrome_path.ToString()).FileVersion);
            }
            return nChrome_현재버전;
        }
        /// <summary>
        /// Works like GetChromeVer but reads the ApplicationIcon value, which holds a path and an
        /// icon index separated by a comma.
        /// </summary>
        private int GetChromeVerEx()
        {
            int nChrome_현재버전 = 0;
            var Chrome_path_Ex = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Classes\ChromeHTML\Application", "ApplicationIcon", null) as string;
            if (Chrome_path_Ex != null)
            {
                // For a value such as "...\chrome.exe,0", element 0 is the executable path.
                String[] split_path = Chrome_path_Ex.Split(',');
                Chrome_path_Ex = split_path.Length >= 2 ? split_path[0] : null;
                nChrome_현재버전 = FileVersionInfo.GetVersionInfo(Chrome_path_Ex.ToString()).FileMajorPart;
                Console.WriteLine("Chrome: " + FileVersionInfo.GetVersionInfo(Chrome_path_Ex.ToString()).FileVersion);
            }
            return nChrome_현재버전;
        }
        private void ChromedriveCheck()
        {
            int nChrome_버전 = GetChromeVer();
            int nChrome_버전Ex = GetChromeVerEx();

            // Keeps the larger reading, so one missing key (0) does not hide the other; for
            // example, 0 and 120 give 120.
            nChrome_MajorVer = (nChrome_버전 > nChrome_버전Ex ? nChrome_버전 : nChrome_버전Ex);

            // Versions below 77, including 0 when neither key exists, end the program with a
            // message instead of downloading.
            if (nChrome_MajorVer < 77)
            {
                MessageBox.Show("크롬 브라우져 버전이 너무 낮습니다. 브라우져 업데이를 해주세요");
                Application.Exit();
                return;
            }

            ChromDriveUpdate(nChrome_MajorVer.ToString());
        }

        private void ChromDriveUpdate(String strVer)
        { 
            // A new client is created on each call, so every retry has its own client and handler.
            wc_local = new WebClient();
            wc_local.DownloadFileCompleted += new AsyncCompletedEventHandler(FileDownloadCompleted_Local);

            // For major version 120 the setting is followed by chromedriver_120/chromedriver.exe,
            // so the setting must end with a slash for the parts to join.
            String urlRemoteFilePath = Properties.Settings.Default.UpdateServerUrl + "chromedriver_" + strVer + "/chromedriver.exe";
            String localSaveFilePath = Path.Combine(strCurRunPath, "chromedriver.exe");
            System.Threading.Thread.Sleep(500);
            // Returns at once and writes into the startup folder; FileDownloadCompleted_Local runs
            // when the transfer ends.
            wc_local.DownloadFileAsync(new Uri(urlRemoteFilePath), localSaveFilePath);
        }

        /// <summary>
        /// On success it may unpack the archive, then tells the user and ends the process. On
        /// failure it shows the error, re-reads the Chrome version and falls back to the
        /// per-version download.
        /// </summary>
        private void FileDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (!bLocal버전)
                {
                    // This path is resolved against the current working directory, which need not
                    // equal strCurRunPath.
                    String strUpdateZip = "./chromedriver_win32.zip";
                    String ExactPath = strCurRunPath + @"\";
                    ZipManager.UnZipFiles(strUpdateZip, ExactPath, "", true);
                }
                Console.WriteLine("크롬드라이버 업데이트 완료");

                if (string.IsNullOrEmpty(strCurRunPath))
                {
                    MessageBox.Show("크롬 드라이브 업데이트 완료!");
                }
                else
                {
                    MessageBox.Show("크롬 드라이브 업데이트 완료! 프로그램을 다시 실행해 주세요!");
                    try
                    {
                        Application.Exit();
                        // Environment.Exit ends the process immediately, so the statements after
                        // this try block run only if exiting throws.
                        Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
                System.Threading.Thread.Sleep(300);
                Application.Exit();
            }
            else
            {
                MessageBox.Show("오류:" + e.Error.Message.ToString());

                int nChrome_버전 = GetChromeVer();
                int nChrome_버전Ex = GetChromeVerEx();

                nChrome_MajorVer = (nChrome_버전 > nChrome_버전Ex ? nChrome_버전 : nChrome_버전Ex);

                if (nChrome_MajorVer < 77)
                {
                    MessageBox.Show("크롬 브라우져 버전이 너무 낮습니다. 브라우져 업데이를 해주세요");
                    Application.Exit();
                    return;
                }

                // The retry through ChromDriveUpdate completes in FileDownloadCompleted_Local, not
                // in this handler.
                bLocal버전 = true;
                ChromDriveUpdate(nChrome_MajorVer.ToString());
            }
        }

        /// <summary>
        /// Ends the program whatever the outcome, after showing either the success message or the
        /// error text.
        /// </summary>
        private void FileDownloadCompleted_Local(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                Console.WriteLine("크롬드라이버 업데이트 완료");

                MessageBox.Show("크롬 드라이드 업데이트 완료! 프로그램을 다시 실행 주세요!");
            }
            else
            {
                MessageBox.Show("오류:" + e.Error.Message.ToString());
            }
            Application.Exit();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // This sleep runs inside the Load handler, so the UI thread is blocked for one second
            // before the work starts.
            System.Threading.Thread.Sleep(1000);
            // The update work runs on its own thread, so registry reads, process kills and driver
            // resolution do not block the form.
            System.Threading.Thread thread_run = new System.Threading.Thread(ChromedriveUpdate_Thread);
            thread_run.Start();
        }

        /// <summary>
        /// Returns the trimmed contents of LATEST_RELEASE, or an empty string when the request
        /// throws.
        /// </summary>
        public String GetRelease크롬버전()
        {
            var LatestReleaseValue = string.Empty;
            try
            {
                LatestReleaseValue = new WebClient().DownloadString($"{REL_SERVER_URL}LATEST_RELEASE").Trim();
                Console.WriteLine("Last Release 크롬버전: " + LatestReleaseValue);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return LatestReleaseValue;
        }

        /// <summary>
        /// Kills every process named chromedriver and ignores failures. Windows does not allow the
        /// file of a running executable to be overwritten, so killing these processes lets
        /// chromedriver.exe be replaced.
        /// </summary>
        private void Web_driverClear()
        {
            try
            {
                Process[] chromedriver = Process.GetProcessesByName("chromedriver"); // Returns an array of processes w/ the same name.
                foreach (Process curProcess in chromedriver) // For each process in the chromedriver
                {
                    try
                    {
                        curProcess.Kill(); // close the process
                        System.Threading.Thread.Sleep(100);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Looks up the App Paths entry for the given file name, first under the current user and
        /// then under the local machine, and returns the major file version of that executable, or
        /// 0 if neither entry exists.
        /// </summary>
        public static int GetInstalledBrowserVersionWin(string executableFileName)
        {
            // The placeholder is replaced by the argument, so "chrome.exe" selects ...\App
            // Paths\chrome.exe. The empty value name reads the key's default value, which holds
            // the full path.
            object browserPath = Microsoft.Win32.Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\App Paths\<executableFileName>".Replace("<executableFileName>", executableFileName),
                string.Empty,
                null);
            if (browserPath != null)
            {
                return FileVersionInfo.GetVersionInfo(browserPath.ToString()).FileMajorPart;
            }
            else
            {
                object browserPath_Ex = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\<executableFileName>".Replace("<executableFileName>", executableFileName),
                string.Empty,
                null);
                if (browserPath_Ex != null)
                    return FileVersionInfo.GetVersionInfo(browserPath_Ex.ToString()).FileMajorPart;
            }
            return 0;
        }
        
        /// <summary>
        /// Tries the WebDriverManager route first, and only when it returns false does the registry
        /// version drive a direct download. Any exception is shown to the user and ends the
        /// program.
        /// </summary>
        private void ChromedriveUpdate_Thread()
        {
            try
            {
                Web_driverClear();
                if (SetChromeDriverUpdateAuto())
                {
                    MessageBox.Show("크롬 드라이브 업데이트 완료! 프로그램을 다시 실행해 주세요!");
                    System.Windows.Forms.Application.Exit();
                }
                else
                {
                    // The version here comes from App Paths, not from the ChromeHTML keys that
                    // GetChromeVer and GetChromeVerEx read.
                    nChrome_MajorVer = GetInstalledBrowserVersionWin("chrome.exe");

                    if (nChrome_MajorVer < 77)
                    {
                        MessageBox.Show("크롬 브라우져 버전이 너무 낮습니다. 브라우져 업데이를 해주세요");
                        System.Windows.Forms.Application.Exit();
                        return;
                    }

                    bLocal버전 = true;
                    ChromDriveUpdate(nChrome_MajorVer.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Returns true only after a driver resolved by WebDriverManager has been copied next to
        /// the executable; any exception is written to the console and yields false.
        /// </summary>
        private bool SetChromeDriverUpdateAuto()
        {
            bool bResult = false;
            try
            {

                // Resolves a 32-bit chromedriver matching the installed browser, stored under the
                // startup folder, and returns the path of the driver file.
                var driverPath = new DriverManager(Application.StartupPath)
                        .SetUpDriver(new ChromeConfig(), VersionResolveStrategy.MatchingBrowser, Architecture.X32);

                Console.WriteLine(driverPath);
                //버전정보가 없으면 실행되지 않음
                if (!driverPath.Contains("chromedriver.exe"))
                {
                    Console.WriteLine("chromedriver정보가 없음..");
                    return false;
                }

                Console.WriteLine("chromedriver 복사..");
                // The target is chromedriver.exe in the executable's directory; the copy may
                // overwrite, so an existing driver there is replaced.
                String filepath = new System.IO.FileInfo(Application.ExecutablePath).DirectoryName + @"\" + "chromedriver.exe";
                Console.WriteLine(filepath);
                File.Copy(driverPath,filepath, true);
                Console.WriteLine("chromedriver 복사..완료");

                bResult = true;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            
            return bResult;
        }
    }
}
