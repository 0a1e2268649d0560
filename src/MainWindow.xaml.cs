/*
 * Drives a single-window WPF tool that checks two ZIP files in the working directory against fixed
 * MD5 digests and then builds an output folder from them. The constructor only reports whether
 * both files exist. The button starts DoWork on a BackgroundWorker. DoWork verifies both files,
 * unpacks the package, pulls nested archives out of the SDK ZIP into an sdk subfolder, moves parts
 * into place, and lays two difference archives from the package over them with
 * ImprovedExtractToDirectory. Because DoWork runs off the UI thread, Log and SetIsDone pass every
 * update of the bound properties through the Dispatcher, and once isDone is set the same button
 * closes the application.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace PAN1760A_Unzipper
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Registered so the window, which is its own DataContext, can expose them to bindings.
        /// notInProgress starts true and is false while the worker runs. isDone starts false and
        /// turns the button into a shutdown button. LogText collects messages, and ButtonText
        /// starts as Proceed.
        /// </summary>
        public static readonly DependencyProperty notInProgressProperty = DependencyProperty.Register("notInProgress", typeof(bool), typeof(MainWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty isDoneProperty = DependencyProperty.Register("isDone", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty LogTextProperty = DependencyProperty.Register("LogText", typeof(string), typeof(MainWindow), new PropertyMetadata(""));
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(MainWindow), new PropertyMetadata("Proceed"));
        public bool notInProgress
        {
            get { return (bool)GetValue(notInProgressProperty); }
            set { SetValue(notInProgressProperty, value); }
        }
        public bool isDone
        {
            get { return (bool)GetValue(isDoneProperty); }
            set { SetValue(isDoneProperty, value); }
        }
        public string LogText
        {
            get { return (string)GetValue(LogTextProperty); }
            set { SetValue(LogTextProperty, value); }
        }
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        /// <summary>
        /// Opened relative to the current working directory, as is the package file, so the tool
        /// must be started from the folder that holds both ZIPs.
        /// </summary>
        const string SdkFileName = "BT_SDK_v_3_2_0_1.zip";

        /// <summary>
        /// Expected MD5 digest of SdkFileName. Changing the SDK file means updating this,
        /// SdkFileName, and the SDK folder name in the entry paths.
        /// </summary>
        byte[] SdkMd5Sum = new byte[] { 0x8e, 0xac, 0x0e, 0x61, 0x93, 0x50, 0x8c, 0x1f, 0x1e, 0x98, 0x88, 0xdc, 0x37, 0x2a, 0x15, 0x94 };

        public MainWindow()
        {
            // Setting DataContext before InitializeComponent means bindings created by the XAML
            // already resolve against this window.
            DataContext = this;

            InitializeComponent();
            // Appends the package file name to the window title, for example " for
            // pan1760a_usb_v1_0.zip".
            this.Title += " for " + Package.PackageFileName;

            Log("Working directory is '" + Directory.GetCurrentDirectory() + "'.");

            // A missing file only marks the run as done, so the button offers nothing but Close.
            // The files are opened again for real in DoWork.
            if (!File.Exists(SdkFileName))
            {
                Log("Could not find '" + SdkFileName + "'.");
                SetIsDone();
                return;
            }
            Log("Found '" + SdkFileName + "'.");

            if (!File.Exists(Package.PackageFileName))
            {
                Log("Could not find '" + Package.PackageFileName + "'.");
                SetIsDone();
                return;
            }
            Log("Found '" + Package.PackageFileName + "'.");

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The same button starts the work or, once isDone is true, shuts the application down.
            if(isDone)
            {
                // Termination
                Application.Current.Shutdown();
                return;
            }

            // Do the work
            var w = new BackgroundWorker();
            w.DoWork += (sender1, e1) =>
            {
                e1.Result = DoWork();
            };
            w.RunWorkerCompleted += (sender1, e1) => {
                // BackgroundWorker raises RunWorkerCompleted on the UI thread. Because
                // notInProgress is cleared before RunWorkerAsync, it stays false for the whole
                // run, including runs that stop early.
                notInProgress = true;
            };
            notInProgress = false;
            w.RunWorkerAsync();

        }

        private void Log(string s)
        {
            // Can be called from the worker thread because the append is queued on the Dispatcher.
            // Items queued at the same priority run in the order they were posted, so the log
            // keeps call order.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                LogText += s + Environment.NewLine;
            }));
        }
        /// <summary>
        /// Queues the switch to the finished state on the UI thread and returns true, so each
        /// failure path in DoWork can end with a single return SetIsDone(). isDone changes only
        /// when the dispatcher runs the queued action, not when this method returns.
        /// </summary>
        private bool SetIsDone()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                isDone = true;
                ButtonText = "Close";
            }));

            return true;   /// return type is so the compiler stops complaining
        }

        /// <summary>
        /// do the work
        /// </summary>
        /// <returns></returns>
        private bool DoWork()
        {
            /// Check minimum is there
            try
            {
                // Both files must match their digests before anything is deleted or written. Any
                // exception from a missing file, an I/O error or a mismatch is logged and ends the
                // run.
                VerifyFileAndMd5(SdkFileName, SdkMd5Sum);
            }
            catch (Exception e)
            {
                Log("Integrity check failed. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Integrity check of " + SdkFileName + " ok.");

            try
            {
                VerifyFileAndMd5(Package.PackageFileName, Package.PackageMd5Sum);
            }
            catch (Exception e)
            {
                Log("Integrity check failed. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Integrity check of " + Package.PackageFileName + " ok.");


            /// get output directory name, i.e. pan1760a_usb_v1_0 in the current working directory
            string OutputDirectory = Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileNameWithoutExtension(Package.PackageFileName));

            /// Maintain standalone and bluetooth driver in a subdir of this
            string OutputSubdirectory = Path.Combine(OutputDirectory, "sdk");


            /// delete and rebuild target directory
            try
            {
                // The recursive delete clears output from an earlier run, and a missing directory
                // is the expected first-run case. Any other failure is only logged, and the steps
                // below go on over whatever is left.
                Directory.Delete(OutputDirectory, true);
                Log("Existing target directory '" + OutputDirectory + "' deleted.");
            }
            catch(DirectoryNotFoundException)
            {
                Log("Target directory does not exist yet. Good.");
            }
            catch(Exception e)
            {
                Log("Cannot delete destination directory '" + OutputDirectory + "'. Error was '" + e.Message + "'");
            }
            try
            {
                Directory.CreateDirectory(OutputDirectory);
            }
            catch(Exception e)
            {
                Log("Cannot create output directory. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Target directory '" + OutputDirectory + "' created.");

            /// extract main package
            try
            {
                // Unpacks the whole package straight into OutputDirectory. Later steps read
                // bluetooth_differences.zip and standalone_differences.zip from this folder and
                // move a file into binaries/at_command_mode under it.
                using (var PackageZip = ZipFile.OpenRead(Package.PackageFileName))
                {
                    PackageZip.ExtractToDirectory(OutputDirectory);
                }
            }
            catch (Exception e)
            {
                Log("Cannot extract package. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Extraction of package ok.");

            // extract SDK portions
            try
            {
                Directory.CreateDirectory(OutputSubdirectory);
            }
            catch (Exception e)
            {
                Log("Cannot create sdk output directory. Error was '" + e.Message + "'");
                return SetIsDone();
            }

            // Archives taken from inside the SDK
            ZipArchive BluetoothPortionZip;
            ZipArchive StandalonePortionZip;
            ZipArchive EasyStandalonePortionZip;
            ZipArchive AtCommandInterpreterPortionZip;
            try
            {
                using (var SdkZip = ZipFile.OpenRead(SdkFileName))
                {
                    // The archives are nested. software.zip and pc_tools.zip are entries of the
                    // SDK ZIP, and each wanted portion is an entry inside one of them. A name that
                    // is not found yields null, which fails at its next use and is reported by the
                    // catch of whichever step uses it.
                    var SdkSoftwareZip = FindZipInArchive(SdkZip, @"BT_SDK_v_3_2_0_1/software.zip");

                    BluetoothPortionZip = FindZipInArchive(SdkSoftwareZip, @"software/bluetooth_driver.zip");
                    Log("Found Bluetooth driver portion from Toshiba Bluetooth SDK.");

                    StandalonePortionZip = FindZipInArchive(SdkSoftwareZip, @"software/standalone_deployment.zip");
                    Log("Found standalone driver portion from Toshiba Bluetooth SDK.");

                    var EasyStandalonePcToolsZip = FindZipInArchive(SdkZip, @"BT_SDK_v_3_2_0_1/pc_tools.zip");
                    EasyStandalonePortionZip = FindZipInArchive(EasyStandalonePcToolsZip, @"pc_tools/easy_standalone.zip");
                    Log("Found EasyStandalone from Toshiba Bluetooth SDK.");

                    AtCommandInterpreterPortionZip = FindZipInArchive(SdkZip, @"BT_SDK_v_3_2_0_1/at_command_interpreter.zip");
                    Log("Found AT command interpreter portion from Toshiba Bluetooth SDK.");
                }
            }
            catch (Exception e)
            {
                Log("Cannot find necessary files in Toshiba Bluetooth SDK. Error was '" + e.Message + "'");
                return SetIsDone();
            }

            try
            {
                // Each SDK portion unpacks with its own top-level folder. The move lifts the inner
                // folder up one level, so sdk/bluetooth_driver/bluetooth becomes sdk/bluetooth,
                // and then the wrapper is removed. This Delete is not recursive, so
                // bluetooth_driver must hold nothing else.
                BluetoothPortionZip.ExtractToDirectory(OutputSubdirectory);
                Directory.Move(Path.Combine(OutputSubdirectory, "bluetooth_driver/bluetooth"), Path.Combine(OutputSubdirectory, "bluetooth"));
                Directory.Delete(Path.Combine(OutputSubdirectory, "bluetooth_driver"));
            }
            catch (Exception e)
            {
                Log("Cannot extract Bluetooth driver portion. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Extracted Bluetooth driver portion from Toshiba Bluetooth SDK.");

            try
            {
                StandalonePortionZip.ExtractToDirectory(OutputSubdirectory);
                Directory.Move(Path.Combine(OutputSubdirectory, "standalone_deployment/standalone"), Path.Combine(OutputSubdirectory, "standalone"));
                // This wrapper is deleted recursively, so anything left beside
                // standalone_deployment/standalone is discarded.
                Directory.Delete(Path.Combine(OutputSubdirectory, "standalone_deployment"), true);
            }
            catch (Exception e)
            {
                Log("Cannot extract standalone driver portion. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Extracted standalone driver portion from Toshiba Bluetooth SDK.");

            try
            {
                EasyStandalonePortionZip.ExtractToDirectory(OutputSubdirectory);
                // Only a rename: the extracted folder easy_standalone becomes sdk/EasyStandalone.
                Directory.Move(Path.Combine(OutputSubdirectory, "easy_standalone"), Path.Combine(OutputSubdirectory, "EasyStandalone"));
            }
            catch (Exception e)
            {
                Log("Cannot extract EasyStandalone. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Extracted EasyStandalone from Toshiba Bluetooth SDK.");

            try
            {
                AtCommandInterpreterPortionZip.ExtractToDirectory(OutputSubdirectory);
                // Keeps one firmware file from the AT command interpreter archive by moving it
                // into binaries/at_command_mode in the unpacked package, then deletes the rest of
                // that extraction. File.Move throws if the target folder is missing or the file
                // already exists there.
                File.Move(Path.Combine(OutputSubdirectory, "at_command_interpreter/TC35678/configuration_3RS_2RM_5TC/project.hex"), Path.Combine(OutputDirectory, "binaries/at_command_mode/project.hex"));
                Directory.Delete(Path.Combine(OutputSubdirectory, "at_command_interpreter"), true);
            }
            catch (Exception e)
            {
                Log("Cannot extract AT command interpreter firmware. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Extracted AT command interpreter firmware from Toshiba Bluetooth SDK.");

            /// overlay necessary changes
            try
            {
                using (var BluetoothDiffPackageZip = ZipFile.OpenRead(Path.Combine(OutputDirectory, "bluetooth_differences.zip")))
                {
                    // The difference archive is laid over the extracted SDK folder with
                    // Overwrite.Always. Each entry replaces the file at the same relative path,
                    // and paths that did not exist are created.
                    ImprovedExtractToDirectory(BluetoothDiffPackageZip, Path.Combine(OutputSubdirectory, "bluetooth"), Overwrite.Always);
                }
            }
            catch (Exception e)
            {
                Log("Cannot extract Bluetooth differential package. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Extracted Bluetooth differential package.");

            try
            {
                using (var StandaloneDiffPackageZip = ZipFile.OpenRead(Path.Combine(OutputDirectory, "standalone_differences.zip")))
                {
                    ImprovedExtractToDirectory(StandaloneDiffPackageZip, Path.Combine(OutputSubdirectory, "standalone"), Overwrite.Always);
                }
            }
            catch (Exception e)
            {
                Log("Cannot extract standalone differential package. Error was '" + e.Message + "'");
                return SetIsDone();
            }
            Log("Extracted standalone differential package.");

            // Reached only when every step above has succeeded.
            Log("Everything ok. Please check '" + OutputDirectory + "'.");


            /// set is done to allow termintion of the application through the button
            SetIsDone();

            return true;
        }

        /// <summary>
        /// Hashes the whole file and compares the two 16-byte digests element by element.
        /// StructuralEqualityComparer is needed because arrays otherwise compare by reference. A
        /// mismatch throws, and File.OpenRead throws for a missing or unreadable file, so callers
        /// handle every failure in one catch.
        /// </summary>
        private void VerifyFileAndMd5(string FileName, byte[] ExpectedMd5Sum)
        {
            byte[] hash;
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(FileName))
                {
                    hash = md5.ComputeHash(stream);
                }
            }
            if (!StructuralComparisons.StructuralEqualityComparer.Equals(hash, ExpectedMd5Sum))
            {
                throw new System.Exception("unexpected MD5 checksum");
            }
        }

        /// <summary>
        /// tries to find and open a ZIP by its name
        /// </summary>
        /// <param name="Archive">the Archive</param>
        /// <param name="ZipName">the name of the ZIP file, e.g. "sub/abc.zip"</param>
        /// <returns>the ZipArchive if found, otherwise null</returns>
        private ZipArchive FindZipInArchive(ZipArchive Archive, string ZipName)
        {
            // Scans the entries in order and compares full paths without regard to case. ZipName
            // must therefore include the folder, written the way the entry name is stored. The
            // first match wins, and the returned archive reads from that entry's stream.
            foreach (ZipArchiveEntry entry in Archive.Entries)
            {
                if(entry.FullName.Equals(ZipName,StringComparison.OrdinalIgnoreCase))
                {
                    return new ZipArchive(entry.Open());
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses how ImprovedExtractToFile treats a destination file that already exists.
        /// </summary>
        public enum Overwrite
        {
            Always,
            IfNewer,
            Never,
        }
        /// <summary>
        /// ZipFileExtensions.ExtractToDirectory fails when a target file already exists. This
        /// method instead extracts entry by entry, which lets existing files be replaced according
        /// to overwriteMethod.
        /// </summary>
        public static void ImprovedExtractToDirectory(ZipArchive archive, string destinationDirectoryName, Overwrite overwriteMethod = Overwrite.IfNewer)
        {
            foreach (ZipArchiveEntry file in archive.Entries)
            {
                ImprovedExtractToFile(file, destinationDirectoryName, overwriteMethod);
            }
        }

        public static void ImprovedExtractToFile(ZipArchiveEntry file, string destinationPath, Overwrite overwriteMethod = Overwrite.IfNewer)
        {
            // The entry's full path is appended to the destination. Its parent folder is created
            // first because ExtractToFile does not create directories.
            string destinationFilePath = Path.Combine(destinationPath, file.FullName);

            Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));

            switch (overwriteMethod)
            {
                case Overwrite.Always:
                    file.ExtractToFile(destinationFilePath, true);
                    break;

                case Overwrite.IfNewer:
                    // Newer means the entry's timestamp is strictly later than the file's. For
                    // example, a file written at 10:00 is replaced by an entry stamped 10:05, but
                    // kept if the entry is stamped 10:00.
                    if (!File.Exists(destinationFilePath) || File.GetLastWriteTime(destinationFilePath) < file.LastWriteTime)
                    {
                        file.ExtractToFile(destinationFilePath, true);
                    }
                    break;

                case Overwrite.Never:
                    if (!File.Exists(destinationFilePath))
                    {
                        // Without the overwrite flag, ExtractToFile would throw on an existing
                        // file. The check above is what makes this case skip the file instead of
                        // failing.
                        file.ExtractToFile(destinationFilePath);
                    }
                    break;
            }
        }

    }
}
