using Microsoft.Win32;

namespace HideTool
{
    class Program
    {
        //Flips Explorer's hidden-files setting: 2 (not shown) to 1 (shown), anything else to 2
        static void Main()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced");
            object hidden = key.GetValue("Hidden");
            key.SetValue("Hidden", (hidden is int && (int)hidden == 2) ? 1 : 2, RegistryValueKind.DWord);
            key.Close();
        }
    }
}
