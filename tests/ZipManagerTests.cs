/*
 * Verifies that ZipManager.UnZipFiles replaces an existing file with the archived one and keeps or
 * deletes the zip according to the flag, running once for each value.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Update.Core;
using Xunit;

namespace ChromedrvUpdate.Tests
{
    public class ZipManagerTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UnZipFiles_ExtractsOverExistingFile_AndDeletesZipOnlyWhenAsked(bool bDeleteZip)
        {
            string strDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string strOut = Path.Combine(strDir, "out");
            Directory.CreateDirectory(strOut);
            string strZip = Path.Combine(strDir, "chromedriver_win32.zip");
            // Seeds the output folder with "old", so an overwrite can be seen.
            File.WriteAllText(Path.Combine(strOut, "chromedriver.exe"), "old");
            File.WriteAllText(Path.Combine(strDir, "chromedriver.exe"), "new driver");
            // Non-recursive with a name filter, so the archive holds only the top-level "new
            // driver" file, protected with the same password that is passed to UnZipFiles.
            new FastZip { Password = "pw" }.CreateZip(strZip, strDir, false, "chromedriver\\.exe$");

            ZipManager.UnZipFiles(strZip, strOut, "pw", bDeleteZip);

            Assert.Equal("new driver", File.ReadAllText(Path.Combine(strOut, "chromedriver.exe")));
            Assert.Equal(!bDeleteZip, File.Exists(strZip));
            Directory.Delete(strDir, true);
        }
    }
}
