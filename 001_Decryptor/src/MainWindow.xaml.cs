/*
 * Lets the user pick a ".psdec" file, enter a password and write an AES-decrypted copy beside it.
 * The browse button's caption holds the window's state. A first click shows a file dialog and
 * switches the caption to "DEC". A second click builds the output path and calls DecryptFile.
 * DecryptFile derives the key and IV from the password and streams the file through a decryptor.
 * On success it deletes the input file, and on failure it deletes the partial output. ClearForm
 * then returns the window to its starting state.
 */
using Microsoft.Windows.Controls;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Security.Cryptography;
using System.IO;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

namespace Decryptor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the mouse anywhere on the window starts dragging it.
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the starting caption that btnOpenFilePicker_Click checks; ClearForm restores
            // the same value.
            this.BrowseButton.Content = "...";
        }

        private void btnOpenFilePicker_Click(object sender, RoutedEventArgs e)
        {
            // "..." means no file has been chosen yet, and "DEC" means a path is set and this
            // click decrypts it.
            if (this.BrowseButton.Content == "...")
            {
                //Create a new OpenFileDialog
                OpenFileDialog picker = new OpenFileDialog();

                //Default File and its Format
                picker.DefaultExt = ".psdec";
                picker.Filter = "Password Locker|*.psdec";

                //Show OpenFileDialog.ShowDialog
                var result = picker.ShowDialog();
                // ShowDialog returns a nullable bool; cancelling gives false and leaves the path
                // and caption unchanged.
                if (result == true)
                {
                    //Show the selected file's path
                    this.PathTextBox.Text = picker.FileName;

                    //Set Picker Button's Text to "DEC"
                    this.BrowseButton.Content = "DEC";
                }
            }
            else if (this.BrowseButton.Content == "DEC")
            {
                //Do Decryption
                var fileName = FilepathToResultFilename();
                DecryptFile(this.PathTextBox.Text, fileName, this.PasswordInput.Password);
            }
        }

        

        string FilepathToResultFilename()
        {
            string file = System.IO.Path.GetFileName(this.PathTextBox.Text);
            // The directory is the typed path with the file name cut off its end, so it keeps the
            // trailing separator: "C:\d\notes.txt.psdec" gives "C:\d\".
            string directory = this.PathTextBox.Text.Substring(0, this.PathTextBox.Text.Length - file.Length);

            //Remove ".psdec"
            if (file.Contains(".psdec"))
            {
                // Replace removes every ".psdec" in the name, so "notes.txt.psdec" becomes
                // "notes.txt" in the same directory.
                return directory + file.Replace(".psdec", "");
            }
            else
            {
                // Names without ".psdec" get a prefix, so the output path differs from the input
                // path.
                return directory + "decrypted_" + file;
            }
        }

		//DecryptFile
        public void DecryptFile(string inputFile, string outputFile, string password)
        {
            this.StatusLabel.Content = "Decrypting...";

            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            //generate key from the password
            PasswordDeriveBytes key = new PasswordDeriveBytes(password, salt);

            Rijndael aes = Rijndael.Create();
            // Successive GetBytes calls continue one derived byte stream, so the key takes the
            // first bytes and the IV the next; swapping these calls changes both values.
            aes.Key = key.GetBytes(aes.KeySize / 8);
            aes.IV = key.GetBytes(aes.BlockSize / 8);

            FileStream fsIn = null;
            try
            {
                fsIn = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
                // FileMode.Create overwrites any existing file at the output path.
                FileStream fsOut = new FileStream(outputFile, FileMode.Create, FileAccess.Write);
                //Decrypt by using CryptoStreamMode.Write
                CryptoStream cs = new CryptoStream(fsOut, aes.CreateDecryptor(), CryptoStreamMode.Write);
                //4KB buffer
                int bufferSize = 1024 * 4;
                byte[] buf = new byte[bufferSize];

                try
                {
                    int result;
                    do
                    {
                        // The loop stops once Read returns 0; writing that final zero-length chunk
                        // adds nothing.
                        result = fsIn.Read(buf, 0, bufferSize);
                        cs.Write(buf, 0, result);
                    } while (result != 0);

                    // Closing the CryptoStream decrypts the last block and checks its padding; a
                    // wrong password usually throws here and reaches the catch below.
                    cs.Close();
                    fsIn.Close();

                    MessageBox.Show("Successfully Decrypted!");

                    //If Successful, Delete Original File
                    try
                    {
                        // The input file is removed only after the whole output has been written
                        // and closed.
                        File.Delete(inputFile);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error!");
                    }

                    //Clear Form
                    ClearForm();
                }
                catch
                {
                    //If decryption Failed
                    fsIn.Close();
                    fsOut.Close();

                    //Delete Generated File
                    File.Delete(outputFile);

                    // This catch handles any exception from reading, writing or closing, after the
                    // partial output file has been deleted.
                    MessageBox.Show("Failed to Decrypt!" + Environment.NewLine + "If your password contains non-alphanumeric characters, try it with simple password.", "Sorry :(");

                    //Clear Form
                    ClearForm();
                }
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("FileNotFoundException", "Error!");

                //Delete Generated File(if exists when exception occurs)
                File.Delete(outputFile);

                //Clear Form
                ClearForm();
            }
            catch (Exception ex)
            {
                //If the output file can't be created
                if (fsIn != null)
                    fsIn.Close();

                // Reached when, for example, the output file cannot be created, so there is no
                // output to delete.
                MessageBox.Show(ex.Message, "Error!");

                //Clear Form
                ClearForm();
            }
        }

        void ClearForm()
        {
            // Returns the button to the "..." state, so the next click opens the file picker
            // again.
            this.BrowseButton.Content = "...";
            this.PathTextBox.Text = String.Empty;
            this.PasswordInput.Clear();
            this.StatusLabel.Content = string.Empty;
        }

        private void btnClearForm_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
        }
    }
}
