/*
 * Acts as a custom setup action that the setup framework runs. During installation it replaces a
 * DLL in the installed folder with a copy staged in a "Temporary" subfolder, then removes that
 * subfolder. During commit it makes sure c:\temp exists and checks that both driver MSI packages
 * are there. It then walks the user through dialogs to launch one of them. Install work runs
 * before base.Install and commit work after base.Commit, and file errors are swallowed so they do
 * not abort setup.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;

namespace runJalvemexUSBInstaller
{
    /// <summary>
    /// Instruct the Visual Studio installer that installation of this assembly
    /// requires a commit stage.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The container is released only on explicit disposal; when disposing is false the call
        /// goes straight to the base class.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            components = new Container ();
        }
        /// <summary>
        /// Calling InitializeComponent here ensures components is set before Dispose can reach it.
        /// </summary>
        public Installer1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replace DotRas.dll with its updated version to match RAS feature with audio capabilities on Windows 8/ Windows 10 versions
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                // This is the folder of the running installer assembly, so the replacement happens
                // where the product was installed; GetDirectoryName can return null, hence the
                // check.
                string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if ((assemblyFolder != null) && Directory.Exists(assemblyFolder))
                {
                    string[] filenameArray = Directory.GetFiles(assemblyFolder);
                    foreach (string filename in filenameArray)
                    {
                        // Full paths are compared case-insensitively, and the staged copy must
                        // exist, so once the Temporary folder is gone a later run leaves the file
                        // alone.
                        if (filename.Equals(Path.Combine(assemblyFolder, "DotRas.DLL"), StringComparison.OrdinalIgnoreCase) && File.Exists(Path.Combine(assemblyFolder, "Temporary", "DotRas.dll")))
                        {
                            // The old file is removed first because File.Copy without overwrite
                            // throws if the target exists; if the delete silently fails, Copy
                            // throws and the catch skips the folder cleanup.
                            SafeDeleteFile(filename);
                            File.Copy(Path.Combine(assemblyFolder, "Temporary", "DotRas.dll"), Path.Combine(assemblyFolder, "DotRas.dll"));
                            // Deleting the staging folder only after a successful copy keeps the
                            // staged DLL available for a retry.
                            SafeDeleteDirectory(Path.Combine(assemblyFolder, "Temporary"));
                        }
                    }
                }
            }
            catch { /* Do nothing if no access to DotRas, already replaced in a previous instance */}
            // Reached whether or not the replacement succeeded, since every exception above is
            // caught.
            base.Install(stateSaver);
        }

        /// <summary>
        /// Delete a file on local disk
        /// </summary>
        /// <param name="file">Pathname to the file to delete</param>
        private static void SafeDeleteFile ( string file )
        {
            try
            {
                File.Delete(file);
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Safely delete a directory
        /// </summary>
        /// <param name="directory">Pathname of the directory to delete</param>
        private static void SafeDeleteDirectory ( string directory )
        {
            try
            {
                // The recursive flag is needed because a non-empty directory would otherwise
                // throw.
                System.IO.Directory.Delete(directory, true);
            }
            catch (Exception)
            {
                // Do nothing
            }
        }


        /// <summary>
        /// Install completion stage: starts the corresponding driver installer.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            // Standard commit processing finishes before any prompts appear.
            base.Commit(savedState);

            try
            {
                // A failure here is shown in two message boxes but does not stop the method; the
                // File.Exists checks below then just return false.
                String sDest = "c:\\temp";
                if (!System.IO.Directory.Exists(sDest))
                {
                    System.IO.Directory.CreateDirectory(sDest);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The process failed:");
                MessageBox.Show(ex.ToString());
            }

            // Both packages must be present to continue; for example, with only the x64 file
            // present, a single warning is shown for x86 and nothing is launched.
            if (!File.Exists("c:\\temp\\JalvemexModulesDrivers_x86.msi") ||  !File.Exists("c:\\temp\\JalvemexModulesDrivers_x64.msi")) 
            {
                if (!File.Exists("c:\\temp\\JalvemexModulesDrivers_x86.msi"))
                {
                    MessageBox.Show("JalvemexModulesDrivers_x86 missing\nInstallation process will be interrupted", "Warning");
                }
                if (!File.Exists("c:\\temp\\JalvemexModulesDrivers_x64.msi"))
                {
                    MessageBox.Show("JalvemexModulesDrivers_x64 missing\nInstallation process will be interrupted", "Warning");
                }
            }
            else
            {
                // This starting value is replaced by the result of the dialog below.
                DialogResult dialogResult = DialogResult.Yes;
                string message = "Jalvemex.TCM.Setup is going now to prompt you to install the new USB drivers";
                message += "\n              >>>  Jalvemex_USB_Driver_Win_Desktop_UF.0.1  <<<";
                message += "\n\nIf they are not yet installed on your PC, please keep in mind that";
                message += "\nbefore running the Jalvemex USB Driver Installer you must manually remove";
                message += "\nevery previous installation of Jalvemex USB Drivers from your system.";
                message += "\n\nPlease check for old driver installations in the Programs and Features";
                message += "\ncontrol panel applet: their entries are identified by label \"U8.00.0X\"";

                // Cancel or closing the box ends Commit without starting anything.
                dialogResult = MessageBox.Show(message, "Note", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (dialogResult == DialogResult.OK)
                {
                    dialogResult = MessageBox.Show("Do you want to install the Jalvemex USB Drivers for a 32-bit architecture?", "Architecture selection", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    // The 32-bit question comes first, and answering No leads to the 64-bit
                    // question; answering No to both launches nothing.
                    if (dialogResult == DialogResult.Yes)
                    {
                        // Process.Start opens the .msi through its shell file association and
                        // returns without waiting for that installer.
                        Process.Start("c:\\temp\\JalvemexModulesDrivers_x86.msi");
                    }
                    else
                    {
                        dialogResult = MessageBox.Show("Do you want to install the Jalvemex USB Drivers for a 64-bit architecture?", "Architecture selection", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (dialogResult == DialogResult.Yes)
                        {
                            Process.Start("c:\\temp\\JalvemexModulesDrivers_x64.msi");
                        }
                    }
                }
            } 
        } // commit
    }
}
