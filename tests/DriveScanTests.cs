/*
 * Tests DriveScan against a fresh temporary folder that plays the drive, made in the constructor
 * and deleted with its contents in Dispose. Hidden entries are made by a leading-dot name. The
 * scan test adds the table's columns itself and scans twice, to show a rescan replaces its results
 * rather than adding to them.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace USBProtector2.Tests
{
    //Under Mono a name starting with "." is hidden
    public class DriveScanTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each test instance gets its own
        /// folder.
        /// </summary>
        private readonly string drive = Path.Combine(Path.GetTempPath(), "drive-" + Guid.NewGuid().ToString("N"));
        private readonly drvsc.DriveScan scanner = new drvsc.DriveScan();

        public DriveScanTests()
        {
            Directory.CreateDirectory(drive);
        }

        public void Dispose()
        {
            Directory.Delete(drive, true);
        }

        private string Make(string relative, bool folder = false)
        {
            string path = Path.Combine(drive, relative);
            if (folder)
                Directory.CreateDirectory(path);
            else
                File.WriteAllText(path, "x");
            return path;
        }

        //As MainWindow's scandrive does it
        private void Scan()
        {
            scanner.FileTable.Clear();
            scanner.ProcessDirectory(drive);
        }

        [Fact]
        public void ScanListsJustHiddenEntriesAndStaysInStep()
        {
            Make("plain.txt");
            string hiddenFile = Make(".virus.exe");
            Make("docs", true);
            Make(Path.Combine("docs", "note.txt"));
            string nested = Make(Path.Combine("docs", ".nested"));
            string hiddenFolder = Make(".folder", true);
            Make(Path.Combine(".folder", ".inside"));
            // AddFound adds rows of two values, so both columns must exist before the scan or
            // Rows.Add throws.
            scanner.FileTable.Columns.Add("File", typeof(string));
            scanner.FileTable.Columns.Add("Path", typeof(string));

            Scan();
            // FileTable.Clear drops rows but keeps columns, and ProcessDirectory clears FileList,
            // so after two scans each holds one set.
            Scan();

            // Expected three: .virus.exe at the top, .folder listed but not entered (so .inside is
            // absent), and .nested found inside the visible docs; sorted because directory listing
            // order is not fixed.
            Assert.Equal(new[] { hiddenFile, hiddenFolder, nested }.OrderBy(p => p), scanner.FileList.OrderBy(p => p));
            Assert.Equal(scanner.FileList, scanner.FileTable.Rows.Cast<DataRow>().Select(r => (string)r["Path"]));
            // The File column holds only the name that Path.GetFileName takes from the full path.
            Assert.Equal(".virus.exe", scanner.FileTable.Rows[scanner.FileList.IndexOf(hiddenFile)]["File"]);
        }

        [Fact]
        public void AutorunFinderGivesThePathOrNoAutorun()
        {
            Assert.Equal("[no autorun]", scanner.AutorunFinder(drive));
            string autorun = Make("autorun.inf");
            Assert.Equal(autorun, scanner.AutorunFinder(drive));
        }

        [Fact]
        public void KillRemovesHiddenFileAndFolderWithContents()
        {
            string file = Make(".autorun.inf");
            string folder = Make(".folder", true);
            string inside = Make(Path.Combine(".folder", "locked.txt"));
            // A read-only entry inside the folder checks that Kill resets attributes to Normal
            // before deleting.
            File.SetAttributes(inside, FileAttributes.ReadOnly);

            Assert.Equal("[removed]", scanner.Kill(file));
            Assert.Equal("[removed]", scanner.Kill(folder));
            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(folder));
            // The file is already gone, so SetAttributes throws; Kill catches it and appends the
            // exception message, hence StartsWith.
            Assert.StartsWith("[remove failed]", scanner.Kill(file));
        }

        [Fact]
        public void FATcheckIsFalseOnThisMachinesDrive()
        {
            // Depends on the temp folder's volume not being FAT or FAT32.
            Assert.False(scanner.FATcheck(Make("autorun.inf")));
        }
    }
}
