/*
 * Window logic for a removable-drive guard. At construction it checks every removable drive for an
 * autorun entry, then starts a WMI event watcher whose callback re-runs that check on the UI
 * thread. A scanner object fills a table and a parallel path list that drive the list view, where
 * selected entries can be deleted or have their attributes reset. A separate panel encrypts a
 * chosen file with a password. Several buttons act as state machines keyed on their current
 * Content string, so the text constants must stay in step with what the handlers set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Win32;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

namespace USB_Protector_2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sentinel strings compared by exact value against the helper results and the button
        /// captions; changing one means changing every place that compares or assigns it.
        /// </summary>
        private const string Enabled = "[enabled]";
        private const string Disabled = "[disabled]";
        private const string BrowseText = "[browse]";
        private const string DecryptText = "[decrypt]";
        private const string EncryptText = "[encrypt]";
        private const string CancelText = "[cancel]";
        private const string StartText = "[start]";
        private const string StopText = "[stop]";
        private const string RunKeyPath = "[run key path]";
        private const string RunValueName = "[run value name]";
        private const string RunValue = "[run value]";
        private const string NoAutorun = "[no autorun]";
        private const string DeviceIdKey = "[device id key]";

        /// <summary>
        /// Removable drive roots filled by getdrives and bound as the combo box's items;
        /// showscanner and fileOpenClick read its count.
        /// </summary>
        public List<string> drives = new List<string>();
        /// <summary>
        /// Stays null until startwatcher builds it; shutdown and stopstartclick call Start and Stop
        /// inside try blocks.
        /// </summary>
        private ManagementEventWatcher watcher = null;
        /// <summary>
        /// Holds FileTable (the rows shown in the list view) and FileList (their paths), which
        /// permanent and hardarmer index with the same selected index.
        /// </summary>
        private drvsc.DriveScan scanner = new drvsc.DriveScan();
        private common.common tools = new common.common();
        private Decryptor.MainWindow decryptor = new Decryptor.MainWindow();

        public MainWindow()
        {
            // The two columns must exist before any scan fills FileTable.
            InitializeComponent();
            scanner.FileTable.Columns.Add("File", typeof(string));
            scanner.FileTable.Columns.Add("Path", typeof(string));
            if (tools.CheckStartup() == Enabled)
                runonst.IsChecked = true;
            // The drive list must be filled before the loop, because checkautorun is applied to
            // each entry found at startup.
            getdrives();
            for (int i = 0; i < drives.Count; i++)
            {
                checkautorun(drives[i]);
            }
            // Starting the watcher last means the protected UI state is shown only once the
            // startup checks have finished.
            startwatcher();
        }

        private void dragmove2(object sender, MouseButtonEventArgs e)
        {
            mainwindow1.DragMove();
        }

        private void shutdown(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("[exit question]" + Environment.NewLine + "[exit note]", "[exit title]", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    // If the watcher was never created or fails to stop, the inner catch still
                    // closes the window, and the finally always ends the application.
                    try
                    {
                        watcher.Stop();
                        mainwindow1.Close();
                    }
                    catch
                    {
                        Close();
                    }
                }
                finally
                {
                    Application.Current.Shutdown();
                }
            }
        }

        private void normalwindow(object sender, RoutedEventArgs e)
        {
            // Minimizes but keeps a taskbar button, unlike minimize, which also removes the
            // button.
            mainwindow1.ShowInTaskbar = true;
            mainwindow1.WindowState = WindowState.Minimized;
        }

        private void minimize(object sender, RoutedEventArgs e)
        {
            mainwindow1.ShowInTaskbar = false;
            mainwindow1.WindowState = WindowState.Minimized;
        }

        private void dragmove(object sender, MouseButtonEventArgs e)
        {
        }

        public void protecton()
        {
            // Switches the image, labels and details text to the monitoring-on look;
            // stopstartclick and startwatcher call it only after watcher.Start succeeds.
            imgstat.Source = new BitmapImage(new Uri("pack://application:,,,/images/protected.png"));
            lblstat.Content = "[protected]";
            lblstat.Foreground = Brushes.LimeGreen;
            lblusbstat.Content = "[drives protected]";
            lblusbstat.Foreground = Brushes.LimeGreen;
            lblstatus.Content = "[monitoring on]";
            lblstatus.Foreground = Brushes.LimeGreen;
            txtstartup.Text = "[monitoring on details]";
        }

        public void protectoff()
        {
            // Reverse of protecton; called only after the watcher stops or fails to start.
            imgstat.Source = new BitmapImage(new Uri("pack://application:,,,/images/unprotected.png"));
            lblstat.Content = "[not protected]";
            lblstat.Foreground = Brushes.Red;
            lblusbstat.Content = "[drives not protected]";
            lblusbstat.Foreground = Brushes.Red;
            lblstatus.Content = "[monitoring off]";
            lblstatus.Foreground = Brushes.Red;
            txtstartup.Text = "[monitoring off details]";
        }

        /// <summary>
        /// Maps the three-way registry result to the labels; any result other than Enabled or
        /// Disabled changes only the button caption.
        /// </summary>
        private void refreshstartup()
        {
            if (tools.CheckRegistry() == Enabled)
            {
                hide.Content = "[hidden state button]";
                lblautostat.Content = "[hidden state]";
                lblautostat.Foreground = Brushes.LimeGreen;
                txtaature.Text = "[hidden state details]";
            }
            else if (tools.CheckRegistry() == Disabled)
            {
                hide.Content = "[shown state button]";
                lblautostat.Content = "[shown state]";
                lblautostat.Foreground = Brushes.LimeGreen;
                txtaature.Text = "[shown state details]";
            }
            else
            {
                hide.Content = "[unknown state button]";
            }
        }

        private void ondact(object sender, EventArgs e)
        {
            // Blurs the window while it is inactive; onact removes the blur and re-reads the
            // registry state so the labels match any outside change.
            blur(mainwindow1);
        }

        private void onact(object sender, EventArgs e)
        {
            unblur(mainwindow1);
            refreshstartup();
        }

        private void blur(Window window)
        {
            BlurEffect effect = new BlurEffect();
            // A 4-pixel radius keeps the controls recognisable under the blur.
            effect.Radius = 4d;
            window.Effect = effect;
        }

        public void unblur(Window window)
        {
            window.Effect = null;
        }

        private void fileOpenClick(object sender, RoutedEventArgs e)
        {
            // The drive list is refreshed before use, so the selected item refers to a drive that
            // is currently present.
            getdrives();
            if (drives.Count != 0)
            {
                scandrive(selectusb.SelectedItem.ToString());
            }
            else
            {
                // With no drives, the delete and unhide buttons are hidden so they cannot act on
                // stale rows.
                hardarm.Visibility = Visibility.Hidden;
                permarm.Visibility = Visibility.Hidden;
                getdrives();
            }
        }

        private void dostuff(object sender, RoutedEventArgs e)
        {
            getdrives();
            if (drives.Count == 0)
                MessageBox.Show("[no drive found]", "[not protected]");
            // showscanner runs even when no drive was found and then shows the empty-state
            // controls instead of the list.
            showscanner();
        }

        private void permanent(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the indexing below throws and the
            // catch shows the failure message.
            int index = lstview.SelectedIndex;
            try
            {
                string path = scanner.FileList[index];
                // Any result other than the success sentinel is turned into an exception so it
                // ends in the same catch as an I/O error.
                if (scanner.Kill(path) != "[removed]")
                    throw new IOException();
                // The row is deleted before the path is removed so that both collections stay
                // aligned index for index.
                scanner.FileTable.Rows[index].Delete();
                scanner.FileList.RemoveAt(index);
                lstview.Items.Refresh();
            }
            catch
            {
                MessageBox.Show("[delete failed]");
            }
        }

        private void hardarmer(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = lstview.SelectedIndex;
                string path = scanner.FileList[index];
                DirectoryInfo dir = new DirectoryInfo(path);
                // Walks from the selected path up to the root, resetting attributes at each level;
                // for E:\a\b it touches E:\a\b, E:\a and E:\, then Parent returns null and the
                // loop stops.
                while (dir != null && dir.ToString() != string.Empty)
                {
                    dir.Attributes = FileAttributes.Normal;
                    dir = dir.Parent;
                }
                // Rows are removed only if every attribute change succeeded; otherwise the catch
                // leaves the list unchanged.
                scanner.FileTable.Rows[index].Delete();
                scanner.FileList.RemoveAt(index);
                lstview.Items.Refresh();
            }
            catch
            {
                MessageBox.Show("[unhide failed]");
            }
        }

        private void refreshlist(object sender, RoutedEventArgs e)
        {
            // Uses the drive list from the last getdrives call without scanning again.
            showscanner();
        }

        private void showscanner()
        {
            // The list view and the placeholder controls are shown in turn, so only one set is
            // visible at a time.
            if (drives.Count == 0)
            {
                openin.Visibility = Visibility.Hidden;
                selectusb.Visibility = Visibility.Hidden;
                lstview.Visibility = Visibility.Hidden;
                scan.Visibility = Visibility.Visible;
                lblscaned.Visibility = Visibility.Visible;
            }
            else
            {
                openin.Visibility = Visibility.Visible;
                selectusb.Visibility = Visibility.Visible;
                lstview.Visibility = Visibility.Visible;
                scan.Visibility = Visibility.Hidden;
                lblscaned.Visibility = Visibility.Hidden;
            }
        }

        private void gethidstuff(object sender, RoutedEventArgs e)
        {
            resetencrypt();
        }

        private void resetencrypt()
        {
            // Returns the file panel to its first state; unlike the Cancel path in encryptdecrypt,
            // it leaves the password boxes and path text as they are.
            browse.Content = BrowseText;
            modcanbut.Content = DecryptText;
            location.Visibility = Visibility.Hidden;
            lblpassnotm.Visibility = Visibility.Hidden;
            lblcred.Visibility = Visibility.Hidden;
            pass2.Visibility = Visibility.Hidden;
            pass1.Visibility = Visibility.Hidden;
            lblstatus2.Visibility = Visibility.Hidden;
            browse.IsEnabled = true;
        }

        private void hidestart(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("HideTool.exe");
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("[hide tool missing]");
            }
        }

        private void browsefiles(object sender, RoutedEventArgs e)
        {
            // The browse button has two modes taken from its caption: BrowseText picks a file, and
            // EncryptText checks the passwords and encrypts.
            if ((browse.Content as string) == BrowseText)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.DefaultExt = ".*";
                dialog.Filter = "All files (*.*)|*.*";
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    location.Text = dialog.FileName;
                    browse.Content = EncryptText;
                    modcanbut.Content = CancelText;
                    location.Visibility = Visibility.Visible;
                    pass2.Visibility = Visibility.Visible;
                    pass1.Visibility = Visibility.Visible;
                    lblpassnotm.Visibility = Visibility.Visible;
                    lblcred.Visibility = Visibility.Visible;
                }
            }
            else if ((browse.Content as string) == EncryptText)
            {
                // Both boxes must match; on a mismatch or a password over 32 characters both are
                // cleared and the panel stays in encrypt mode.
                if (pass2.Password == pass1.Password)
                {
                    string password = pass2.Password;
                    if (password.Length <= 32)
                    {
                        lblpassnotm.Visibility = Visibility.Hidden;
                        lblstatus2.Content = "[encrypting]";
                        lblstatus2.Visibility = Visibility.Visible;
                        location.Visibility = Visibility.Hidden;
                        lblcred.Visibility = Visibility.Hidden;
                        pass2.Visibility = Visibility.Hidden;
                        pass1.Visibility = Visibility.Hidden;
                        // Disabling the button stops a second encryption from starting while the
                        // status shows encrypting.
                        browse.IsEnabled = false;
                        string fileName = Path.GetFileName(location.Text);
                        // The folder is the full path minus the file name, so C:\docs\a.txt gives
                        // C:\docs\ and an output of C:\docs\encrypted_a.txt.
                        string folder = location.Text.Substring(0, location.Text.Length - fileName.Length);
                        fileName = "encrypted_" + fileName;
                        string output = folder + fileName;
                        encryptfile(location.Text, output, password);
                    }
                    else
                    {
                        MessageBox.Show("[password too long]");
                        pass2.Clear();
                        pass1.Clear();
                    }
                }
                else
                {
                    MessageBox.Show("[passwords do not match]");
                    pass2.Clear();
                    pass1.Clear();
                }
            }
        }

        private void encryptdecrypt(object sender, RoutedEventArgs e)
        {
            // The second button has two modes: in CancelText mode it clears the form back to
            // browse mode, and in DecryptText mode it launches the external tool.
            if ((modcanbut.Content as string) == CancelText)
            {
                browse.Content = BrowseText;
                modcanbut.Content = DecryptText;
                location.Text = string.Empty;
                pass2.Clear();
                pass1.Clear();
                lblstatus2.Visibility = Visibility.Hidden;
                location.Visibility = Visibility.Hidden;
                lblpassnotm.Visibility = Visibility.Hidden;
                lblcred.Visibility = Visibility.Hidden;
                pass2.Visibility = Visibility.Hidden;
                pass1.Visibility = Visibility.Hidden;
                browse.IsEnabled = true;
            }
            else if ((modcanbut.Content as string) == DecryptText)
            {
                System.Diagnostics.Process.Start("DecryptTool.exe");
            }
        }

        private void ch(object sender, RoutedEventArgs e)
        {
            // Run by the startup checkbox: checking writes the value under the current user's key,
            // and unch removes it.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true);
            key.SetValue(RunValueName, RunValue, RegistryValueKind.String);
            key.Close();
        }

        private void unch(object sender, RoutedEventArgs e)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true);
            key.DeleteValue(RunValueName);
            key.Close();
        }

        private void stopstartclick(object sender, RoutedEventArgs e)
        {
            // The caption decides the action, and it changes only after Start or Stop succeeds, so
            // the caption and the watcher stay in the same state.
            if ((stopstart.Content as string) == StartText)
            {
                try
                {
                    watcher.Start();
                    stopstart.Content = StopText;
                    protecton();
                }
                catch
                {
                    MessageBox.Show("[start failed]");
                }
            }
            else if ((stopstart.Content as string) == StopText)
            {
                try
                {
                    watcher.Stop();
                    stopstart.Content = StartText;
                    protectoff();
                }
                catch
                {
                    MessageBox.Show("[stop failed]");
                }
            }
        }

        public void getdrives()
        {
            // Rebuilt from scratch on each call, keeping only drives reported as Removable; Name
            // gives roots such as E:\.
            drives.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable)
                {
                    drives.Add(drive.Name);
                }
                // Runs inside the loop, so the binding and the first-item selection are reapplied
                // on each drive visited.
                selectusb.ItemsSource = drives;
                selectusb.SelectedIndex = 0;
            }
        }

        private void scandrive(string drive)
        {
            // Clears the previous results before scanning so rows from another drive do not mix
            // in; the table is rebound to its default view afterwards.
            scanner.FileTable.Clear();
            lstview.Items.Refresh();
            scanner.ProcessDirectory(drive);
            lstview.ItemsSource = scanner.FileTable.DefaultView;
            // The delete and unhide buttons appear only when the scan produced rows.
            if (lstview.Items.Count != 0)
            {
                permarm.Visibility = Visibility.Visible;
                hardarm.Visibility = Visibility.Visible;
            }
            else
            {
                MessageBox.Show("[no files found]");
                permarm.Visibility = Visibility.Hidden;
                hardarm.Visibility = Visibility.Hidden;
            }
        }

        private void startwatcher()
        {
            WqlEventQuery query;
            ManagementScope scope = new ManagementScope("[management scope]");
            // Privileges are enabled on the scope before the watcher uses it.
            scope.Options.EnablePrivileges = true;
            try
            {
                query = new WqlEventQuery();
                query.EventClassName = "[event class]";
                // Sets the query's polling interval for the event class to 3 seconds.
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = "[event condition]";
                watcher = new ManagementEventWatcher(scope, query);
                // usbinserted is attached before Start so that no event arrives without a handler.
                watcher.EventArrived += new EventArrivedEventHandler(usbinserted);
                watcher.Start();
                stopstart.Content = StopText;
                protecton();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The watcher is set back to off only if it was constructed; a failure before that
                // leaves only the error message.
                if (watcher != null)
                {
                    protectoff();
                    watcher.Stop();
                }
            }
        }

        public void usbinserted(object sender, EventArrivedEventArgs e)
        {
            // Chains three WMI searches, drive to partition to logical disk, using each result's
            // device ID in the next query; every drive the first query returns is checked, not
            // only the one that raised the event.
            foreach (ManagementObject drive in new ManagementObjectSearcher("[drive query]").Get())
            {
                foreach (ManagementObject partition in new ManagementObjectSearcher(string.Concat("[partition query start]", drive[DeviceIdKey], "[partition query end]")).Get())
                {
                    foreach (ManagementObject disk in new ManagementObjectSearcher(string.Concat("[disk query start]", partition[DeviceIdKey], "[disk query end]")).Get())
                    {
                        string driveRoot = string.Concat(disk["[disk name key]"], "[root suffix]");
                        // Event callbacks arrive off the UI thread, so checkautorun, which shows
                        // message boxes and uses the scanner, is marshalled through the
                        // Dispatcher.
                        Dispatcher.Invoke(() => checkautorun(driveRoot));
                    }
                }
            }
        }

        public void checkautorun(string drive)
        {
            // AutorunFinder returns either the NoAutorun sentinel or a path; the path is removed
            // only if FATcheck accepts it, and Kill's result text is shown.
            string autorun = scanner.AutorunFinder(drive);
            if (autorun == NoAutorun)
            {
                MessageBox.Show("[drive clean]", "[scan result]");
            }
            else if (scanner.FATcheck(autorun))
            {
                MessageBox.Show("[threat found]");
                string result = scanner.Kill(autorun);
                MessageBox.Show(result);
            }
            else
            {
                System.Windows.MessageBox.Show("[unsupported file system]");
            }
        }

        private void encryptfile(string inputFile, string outputFile, string password)
        {
            // Key and IV come from the same derived byte sequence: the first 32 bytes give a
            // 256-bit key, and the next 16 match Rijndael's default 128-bit block.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D });
            Rijndael alg = Rijndael.Create();
            alg.Key = pdb.GetBytes(32);
            alg.IV = pdb.GetBytes(16);
            FileStream fsIn = null;
            FileStream fsOut = null;
            try
            {
                // The input is opened before the output, so a missing input file raises
                // FileNotFoundException before any output file exists.
                fsIn = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
                fsOut = new FileStream(outputFile, FileMode.Create, FileAccess.Write);
                CryptoStream cs = new CryptoStream(fsOut, alg.CreateEncryptor(), CryptoStreamMode.Write);
                int bufferLen = 4096;
                byte[] buffer = new byte[bufferLen];
                int bytesRead;
                // Copies in 4096-byte chunks; the final Read returns 0, writes nothing and ends
                // the loop. A 10000-byte file reads 4096, 4096, 1808 and then 0.
                do
                {
                    bytesRead = fsIn.Read(buffer, 0, bufferLen);
                    cs.Write(buffer, 0, bytesRead);
                } while (bytesRead != 0);
                // Closing the CryptoStream writes the padded final block and closes fsOut; with
                // default PKCS7 padding, 10000 bytes (an exact multiple of 16) become 10016.
                cs.Close();
                fsIn.Close();
                lblstatus2.Content = "[encrypted]";
                MessageBox.Show("[encryption done]");
                resetencrypt();
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("[file not found]", "[error]");
                resetencrypt();
            }
            catch
            {
                // On any other failure both streams are closed and the partial output is deleted
                // before the panel is reset.
                if (fsIn != null)
                    fsIn.Close();
                if (fsOut != null)
                {
                    fsOut.Close();
                    File.Delete(outputFile);
                }
                MessageBox.Show("[encryption failed]", "[error]");
                resetencrypt();
            }
        }

        private void RequestNavigateHandler(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's address through the shell and marks the event handled so the window
            // does not try to navigate itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
