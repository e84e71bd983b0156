using Microsoft.Win32;

namespace common
{
    public class common
    {
        //The same texts as USB_Protector_2.MainWindow's, so that the two meet
        private const string Enabled = "[enabled]";
        private const string Disabled = "[disabled]";
        private const string Unknown = "[unknown]";
        private const string RunKeyPath = "[run key path]";
        private const string RunValueName = "[run value name]";
        private const string AdvancedKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";

        //Enabled when the run-at-startup value that MainWindow.ch() writes is there
        public string CheckStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath))
            {
                if (key != null && key.GetValue(RunValueName) != null)
                    return Enabled;
            }
            return Disabled;
        }

        //Explorer's hidden-files setting: 2 hides them (Enabled), 1 shows them (Disabled)
        public string CheckRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AdvancedKeyPath))
            {
                object hidden = key == null ? null : key.GetValue("Hidden");
                if (hidden is int && (int)hidden == 2)
                    return Enabled;
                if (hidden is int && (int)hidden == 1)
                    return Disabled;
            }
            return Unknown;
        }
    }
}
