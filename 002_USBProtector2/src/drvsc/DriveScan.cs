using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace drvsc
{
    public class DriveScan
    {
        private const string NoAutorun = "[no autorun]";

        //Rows (File, Path) that the window shows, and their paths in the same order
        public DataTable FileTable = new DataTable();
        public List<string> FileList = new List<string>();

        //Lists the hidden files and folders on the drive; the window clears FileTable before each scan
        public void ProcessDirectory(string drive)
        {
            FileList.Clear();
            ScanFolder(drive);
        }

        private void ScanFolder(string folder)
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                if ((File.GetAttributes(file) & FileAttributes.Hidden) != 0)
                    AddFound(file);
            }
            foreach (string dir in Directory.GetDirectories(folder))
            {
                //A hidden folder is listed, not entered
                if ((File.GetAttributes(dir) & FileAttributes.Hidden) != 0)
                    AddFound(dir);
                else
                    ScanFolder(dir);
            }
        }

        private void AddFound(string path)
        {
            FileTable.Rows.Add(Path.GetFileName(path), path);
            FileList.Add(path);
        }

        public string AutorunFinder(string drive)
        {
            string autorun = Path.Combine(drive, "autorun.inf");
            return File.Exists(autorun) ? autorun : NoAutorun;
        }

        public bool FATcheck(string path)
        {
            string format = new DriveInfo(Path.GetPathRoot(path)).DriveFormat;
            return format == "FAT" || format == "FAT32";
        }

        //Deletes the file, or the folder with its contents, whatever its attributes
        public string Kill(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories))
                        File.SetAttributes(entry, FileAttributes.Normal);
                    File.SetAttributes(path, FileAttributes.Normal);
                    Directory.Delete(path, true);
                }
                else
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return "[removed]";
            }
            catch (Exception ex)
            {
                return "[remove failed]" + Environment.NewLine + ex.Message;
            }
        }
    }
}
