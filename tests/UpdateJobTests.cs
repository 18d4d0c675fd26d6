/*
 * Runs the built program under Mono against a local HTTP server, and checks two things: that it
 * ends a running chromedriver process, and that it downloads the driver for the registered
 * browser's major version into its own folder. chrome.exe runs first in an isolated registry, and
 * the test then polls for the downloaded file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ChromedrvUpdate.Tests
{
    public class UpdateJobTests
    {
        [Fact]
        public void Start_ClosesChromedriver_AndDownloadsDriverForInstalledChromeMajor()
        {
            string strDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(strDir);
            string strBin = AppDomain.CurrentDomain.BaseDirectory;

            // 업데이트 서버: 요청받은 경로를 담은 바이트를 내려준다
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            // Binding to port 0 lets the OS pick a free port, which is released and then reused as
            // the HttpListener prefix.
            string strUrl = "http://127.0.0.1:" + ((IPEndPoint)portFinder.LocalEndpoint).Port + "/";
            portFinder.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(strUrl);
            server.Start();
            // Only one request is served; a body such as "driver
            // /chromedriver_120/chromedriver.exe" shows which URL was fetched.
            server.BeginGetContext(ar =>
            {
                HttpListenerContext context = server.EndGetContext(ar);
                byte[] body = Encoding.ASCII.GetBytes("driver " + context.Request.Url.AbsolutePath);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);

            string strProgram = Path.Combine(strBin, "ChromedrvUpdate.exe");
            string strConfig = strProgram + ".config";
            // Points every single-line value element in the program's config at the local server;
            // the rewritten config stays in the build folder.
            File.WriteAllText(strConfig, Regex.Replace(File.ReadAllText(strConfig), "<value>.*</value>", "<value>" + strUrl + "</value>"));

            string strSleep = Path.Combine(strDir, "chromedriver");
            File.Copy("/bin/sleep", strSleep);
            // Starts a process named chromedriver that would otherwise run for 600 seconds; the
            // final assertion requires the program to end it within 5 seconds.
            Process chromedriver = Process.Start(strSleep, "600");
            StartMono(Path.Combine(strBin, "chrome.exe"), strDir).WaitForExit();
            // 작업 폴더(strDir)가 아닌 프로그램 폴더에 받아야 한다
            string strDriver = Path.Combine(strBin, "chromedriver.exe");
            Process program = StartMono(strProgram, strDir);
            try
            {
                string strExpected = "driver /chromedriver_120/chromedriver.exe";
                string strContent = null;
                // Polls up to 600 times at 100 ms intervals, about one minute; IOException covers
                // a file that is still absent or still being written.
                for (int i = 0; i < 600 && strContent != strExpected; i++)
                {
                    Thread.Sleep(100);
                    try
                    {
                        strContent = File.ReadAllText(strDriver);
                    }
                    catch (IOException)
                    {
                    }
                }
                Assert.Equal(strExpected, strContent);
                Assert.True(chromedriver.WaitForExit(5000));
            }
            finally
            {
                // The program is a windowed app that does not exit on its own, so it is always
                // killed here.
                program.Kill();
                if (!chromedriver.HasExited)
                {
                    chromedriver.Kill();
                }
                server.Stop();
                File.Delete(strDriver);
                Directory.Delete(strDir, true);
            }
        }

        // HOME 과 MONO_REGISTRY_PATH 를 임시 폴더로 두어 기계의 레지스트리를 건드리지 않는다
        static Process StartMono(string strExe, string strDir)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + strExe + "\"");
            info.UseShellExecute = false;
            info.WorkingDirectory = strDir;
            info.EnvironmentVariables["HOME"] = strDir;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(strDir, "machine");
            // MONO_IOMAP=all lets Windows-style paths and differently cased names resolve on the
            // Unix file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }
    }
}
