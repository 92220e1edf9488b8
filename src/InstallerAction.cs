/*
 * Registers a custom URL protocol for an installed launcher and cleans it up on uninstall, driven
 * by the installer host through the Installer overrides. Before installation it writes a key under
 * HKEY_CLASSES_ROOT whose open command runs the launcher with the invoked URL. After installation
 * it starts the launcher. On uninstall it deletes that key, then removes an install-state file
 * beside the assembly and a config file under local application data. Paths come from the
 * "targetdir" and "assemblypath" context parameters.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System;


namespace InstallerAction
{
    [RunInstaller(true)]
    public class InstallerAction : Installer
    {
        private const string launcherFileName = "NPS_NpokerSlot_launcher.exe";
        private const string configFileName = "NPokerSlotLauncher.config";
        private string regKeyName = "PC.NpokerSlot.BRANEREN";

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            string targetPath = Context.Parameters["targetdir"];

            // Both the launcher path and %1 are quoted so that spaces in either stay inside one
            // argument, e.g. targetdir C:\App gives "C:\App\NPS_NpokerSlot_launcher.exe" "%1".
            string openCmdPath = "\"" + Path.Combine(targetPath, launcherFileName) + "\" \"%1\"";

            // Registration runs before the base call, so an InstallException from it stops the
            // install before the base step.
            SetOpenCommand(openCmdPath);

            base.OnBeforeInstall(savedState);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            // Runs after the base step so installed files exist; StartLauncher returns quietly if
            // the exe is missing.
            StartLauncher();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        private void StartLauncher()
        {
            string targetPath = Context.Parameters["targetdir"];

            string launcherFilePath = Path.Combine(targetPath, launcherFileName);

            if (File.Exists(launcherFilePath) == false)
                return;

            Process process = new Process();
            process.StartInfo.FileName = launcherFilePath;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Disposing only frees this Process object; the started launcher keeps running.
            process.Dispose();
        }

        protected override void OnCommitting(IDictionary savedState)
        {
            base.OnCommitting(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                // The key is opened and closed only to test that it exists before the whole tree
                // is deleted; any registry error is ignored so uninstall continues.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(regKeyName, true);
                if (key != null)
                {
                    key.Close();
                    Registry.ClassesRoot.DeleteSubKeyTree(regKeyName);
                }
            }
            catch (Exception)
            {
            }

            base.Uninstall(savedState);
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            try
            {
                // Drops the last path segment to get the assembly's folder, e.g.
                // C:\App\InstallerAction.dll splits into C:, App, InstallerAction.dll and rebuilds
                // as C:\App with no trailing backslash.
                string[] arrPath = Context.Parameters["assemblypath"].Split('\\');
                string installPath = string.Empty;
                for (int i = 0; i < arrPath.Length - 1; ++i)
                {
                    installPath += arrPath[i];
                    if (i < arrPath.Length - 2)
                        installPath += "\\";
                }

                // InstallState 파일 삭제
                string installStateFilePath = Path.Combine(installPath, "InstallerAction.InstallState");
                if (File.Exists(installStateFilePath) == true)
                {
                    File.Delete(installStateFilePath);
                }

                // config 파일 삭제
                string configFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BRANEREN", "config", configFileName);
                if (File.Exists(configFilePath) == true)
                {
                    File.Delete(configFilePath);
                }
            }
            catch (Exception)
            {
            }

            // Cleanup errors are swallowed above, so the base step always runs.
            base.OnAfterUninstall(savedState);
        }

        private void SetOpenCommand(string launcherPath)
        {
            // On empty input a message is shown and nothing is registered, but installation is not
            // aborted.
            if( string.IsNullOrEmpty( launcherPath ) )
            {
                
                MessageBox.Show("launcherPath is Null.");
                return;
            }

            try
            {
                RegistryKey rkey = Registry.ClassesRoot.OpenSubKey(regKeyName, true);
                // A new key gets the product name as its default value and an empty "URL Protocol"
                // value, which marks it as a URL protocol handler.
                if (rkey == null)
                {
                    string productName = Context.Parameters["ProductName"];

                    rkey = Registry.ClassesRoot.CreateSubKey(regKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    rkey.SetValue(string.Empty, productName);
                    rkey.SetValue("URL Protocol", string.Empty);

                    // The using closes the parent key while rkey moves to the command subkey, so
                    // only that subkey remains open until the Close below.
                    using (RegistryKey classKey = rkey)
                        rkey = classKey.CreateSubKey(@"shell\open\command", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    rkey.SetValue(string.Empty, launcherPath);
                }
                else
                {
                    using (RegistryKey classKey = rkey)
                        rkey = classKey.CreateSubKey(@"shell\open\command", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // For an existing key only the command is rewritten, and only when it differs;
                    // the product name and URL Protocol values are left as they are.
                    if ((string)rkey.GetValue(string.Empty) != launcherPath)
                    {
                        rkey.SetValue(string.Empty, launcherPath);
                    }
                }

                if (rkey != null)
                {
                    rkey.Close();
                }
            }
            catch (Exception ex)
            {
                throw new InstallException("Registering " + regKeyName + " failed.", ex);
            }
        }
    }
}
