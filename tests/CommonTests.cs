/*
 * Tests common.common's two registry checks and the HideTool program against the current user's
 * real registry. Field initializers snapshot Explorer's Hidden value and the run value before a
 * test writes anything, and Dispose writes both back. Each test sets a known value with Write,
 * then asserts the string the checker returns. The HideTool test starts the built executable from
 * the test output folder, so HideTool.exe has to be there.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace USBProtector2.Tests
{
    //Each test puts back the registry values it changed
    public class CommonTests : IDisposable
    {
        private const string AdvancedKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        private const string RunKeyPath = "[run key path]";
        private const string RunValueName = "[run value name]";
        private readonly common.common tools = new common.common();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test snapshots the values as they
        /// stand just before it runs.
        /// </summary>
        private readonly object hidden = Read(AdvancedKeyPath, "Hidden");
        private readonly object run = Read(RunKeyPath, RunValueName);

        private static object Read(string keyPath, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                return key == null ? null : key.GetValue(name);
        }

        private static void Write(string keyPath, string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                // A null value deletes the entry, which lets Dispose restore a value that did not
                // exist before; passing false stops DeleteValue from throwing when it is already
                // gone.
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value, kind);
            }
        }

        public void Dispose()
        {
            Write(AdvancedKeyPath, "Hidden", hidden, RegistryValueKind.DWord);
            Write(RunKeyPath, RunValueName, run, RegistryValueKind.String);
        }

        [Fact]
        public void CheckStartupSeesTheRunValue()
        {
            //As MainWindow's ch() and unch() write it
            Write(RunKeyPath, RunValueName, "[run value]", RegistryValueKind.String);
            Assert.Equal("[enabled]", tools.CheckStartup());
            Write(RunKeyPath, RunValueName, null, RegistryValueKind.String);
            Assert.Equal("[disabled]", tools.CheckStartup());
        }

        [Fact]
        public void CheckRegistryReadsExplorersHiddenSetting()
        {
            Write(AdvancedKeyPath, "Hidden", 2, RegistryValueKind.DWord);
            Assert.Equal("[enabled]", tools.CheckRegistry());
            Write(AdvancedKeyPath, "Hidden", 1, RegistryValueKind.DWord);
            Assert.Equal("[disabled]", tools.CheckRegistry());
            // With Hidden deleted, CheckRegistry matches neither 2 nor 1 and falls through, so the
            // test only requires an answer unlike both others.
            Write(AdvancedKeyPath, "Hidden", null, RegistryValueKind.DWord);
            string unknown = tools.CheckRegistry();
            Assert.NotEqual("[enabled]", unknown);
            Assert.NotEqual("[disabled]", unknown);
        }

        private static void RunHideTool()
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HideTool.exe"));
            // The exe is started directly rather than through the shell, so its exit code can be
            // read here.
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                // Zero means HideTool's Main ended without an unhandled exception.
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void HideToolFlipsTheHiddenSetting()
        {
            // Trace: from 2, the first run writes 1 (disabled); the second sees 1, not 2, and
            // writes 2 (enabled).
            Write(AdvancedKeyPath, "Hidden", 2, RegistryValueKind.DWord);
            RunHideTool();
            Assert.Equal("[disabled]", tools.CheckRegistry());
            RunHideTool();
            Assert.Equal("[enabled]", tools.CheckRegistry());
        }
    }
}
