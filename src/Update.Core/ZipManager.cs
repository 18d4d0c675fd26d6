/*
 * Extracts a zip archive into a folder with SharpZipLib's FastZip, using a password when one is
 * given, and can then delete the archive.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Update.Core
{
    public static class ZipManager
    {
        // zip 파일의 모든 항목을 폴더에 풀고(덮어쓰기), bDeleteZip 이면 zip 파일을 지운다
        public static void UnZipFiles(string strZipFile, string strOutputFolder, string strPassword, bool bDeleteZip)
        {
            FastZip fastZip = new FastZip();
            if (!string.IsNullOrEmpty(strPassword))
            {
                fastZip.Password = strPassword;
            }
            // Existing files are always overwritten, no name filters apply, and stored timestamps
            // are restored; if extraction throws, the deletion below never runs.
            fastZip.ExtractZip(strZipFile, strOutputFolder, FastZip.Overwrite.Always, null, null, null, true);

            if (bDeleteZip)
            {
                File.Delete(strZipFile);
            }
        }
    }
}
