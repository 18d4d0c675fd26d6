// 설치된 크롬의 대역(stand-in): 실제 크롬이 아니다.
// 실행하면 크롬 설치 프로그램처럼 자기 경로를 App Paths\chrome.exe 의 기본값으로 등록한다.
using System.Reflection;
using Microsoft.Win32;

namespace Chrome
{
    static class Program
    {
        static void Main()
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe", string.Empty, Assembly.GetExecutingAssembly().Location);
        }
    }
}
