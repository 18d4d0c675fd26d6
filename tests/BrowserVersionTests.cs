/*
 * Checks Form1.GetInstalledBrowserVersionWin against App Paths entries for chrome.exe, adding a
 * machine entry and then a user entry inside it, and removing each entry afterwards.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ChromedrvUpdate.Tests
{
    public class BrowserVersionTests
    {
        const string APP_PATH = @"Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";

        [Fact]
        public void GetInstalledBrowserVersionWin_ReadsUserFirst_ThenMachine_ElseZero()
        {
            string strChrome = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "chrome.exe");   // 120.0.6099.109
            string strProgram = typeof(Form1).Assembly.Location;                                    // 1.0.0.0

            // With no entry in either hive the result is 0.
            Assert.Equal(0, Form1.GetInstalledBrowserVersionWin("chrome.exe"));
            WithAppPath(Registry.LocalMachine, strChrome, () =>
            {
                Assert.Equal(120, Form1.GetInstalledBrowserVersionWin("chrome.exe"));
                WithAppPath(Registry.CurrentUser, strProgram, () =>
                    Assert.Equal(1, Form1.GetInstalledBrowserVersionWin("chrome.exe")));
            });
        }

        // App Paths\chrome.exe 를 잠시 등록하고, 이 테스트가 만든 키는 모두 지운다
        static void WithAppPath(RegistryKey hive, string strExePath, Action action)
        {
            // The key must be absent at the start, or the cleanup would delete an entry this test
            // did not create.
            Assert.Null(hive.OpenSubKey(APP_PATH));
            string[] parts = APP_PATH.Split('\\');
            // Counts the leading path segments that already exist with content; for example, if
            // App Paths exists, the loop stops at 6 and only chrome.exe is deleted later, and the
            // assertion above keeps the count at no more than 6.
            int nExisting = 1;
            RegistryKey existing;
            // Mono 는 빈 Software 키를 저절로 만들므로, 빈 키는 없는 것으로 본다
            while ((existing = hive.OpenSubKey(string.Join(@"\", parts, 0, nExisting))) != null && existing.SubKeyCount + existing.ValueCount > 0)
            {
                nExisting++;
            }
            using (RegistryKey key = hive.CreateSubKey(APP_PATH))
            {
                key.SetValue(string.Empty, strExePath);
            }
            try
            {
                action();
            }
            finally
            {
                // Runs even when an assertion inside action fails, and removes the shallowest key
                // this test added together with everything under it.
                hive.DeleteSubKeyTree(string.Join(@"\", parts, 0, nExisting));
            }
        }
    }
}
