/*
 * Runs InstallHost in-process against InstallerAction.dll and checks three things: the protocol
 * key it writes under HKEY_CLASSES_ROOT, that the launcher starts, and that uninstall removes the
 * key and files. xUnit builds a new instance for each test, so each test gets its own random
 * target folder, and Dispose removes the key, that folder and the launcher log.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace InstallerAction.Tests
{
    // One class, so that its tests never run at once against the one registry key.
    public class InstallerActionTests : IDisposable
    {
        private const string keyName = "PC.NpokerSlot.BRANEREN";
        private readonly string folder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The trailing "/" lets the tests append file names directly, as in targetDir +
        /// "NPS_NpokerSlot_launcher.exe".
        /// </summary>
        private readonly string targetDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";

        public InstallerActionTests()
        {
            Directory.CreateDirectory(targetDir);
            // InstallHost resolves the relative "InstallerAction.dll" with Path.GetFullPath, so it
            // must resolve against the test output folder.
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            // Passing false keeps this from throwing when the key is already gone, as after the
            // uninstall test.
            Registry.ClassesRoot.DeleteSubKeyTree(keyName, false);
            Directory.Delete(targetDir, true);
            File.Delete(Path.Combine(folder, "launched.log"));
        }

        private static void Install(string targetPath)
        {
            // targetdir and ProductName reach the action as context parameters; ProductName
            // becomes the key's default value.
            InstallHost.Program.Main(new string[] { "/targetdir=" + targetPath, "/ProductName=NPoker Slot", "InstallerAction.dll" });
        }

        private static string OpenCommand()
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName + @"\shell\open\command"))
                return (string)key.GetValue(string.Empty);
        }

        [Fact]
        public void InstallRegistersProtocolAndReinstallRepointsIt()
        {
            Install(targetDir);
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName))
            {
                Assert.Equal("NPoker Slot", key.GetValue(string.Empty));
                Assert.Equal(string.Empty, key.GetValue("URL Protocol"));
            }
            Assert.Equal("\"" + targetDir + "NPS_NpokerSlot_launcher.exe\" \"%1\"", OpenCommand());

            // Installs again to another folder without uninstalling first, and expects the open
            // command to be overwritten.
            Install(targetDir + "other/");
            Assert.Equal("\"" + targetDir + "other/NPS_NpokerSlot_launcher.exe\" \"%1\"", OpenCommand());
        }

        [Fact]
        public void InstallStartsLauncher()
        {
            Install(folder);
            string log = Path.Combine(folder, "launched.log");
            // The launcher may start after Main returns, so this polls up to 50 times at 100 ms
            // each, about 5 seconds in all.
            for (int i = 0; i < 50 && File.Exists(log) == false; ++i)
                Thread.Sleep(100);
            Assert.True(File.Exists(log));
        }

        [Fact]
        public void UninstallRemovesKeyStateAndConfig()
        {
            Install(targetDir);
            // The state and config files are created by hand, so the assertions test that
            // uninstall deletes them whether or not install wrote them.
            string stateFile = Path.Combine(folder, "InstallerAction.InstallState");
            string configDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BRANEREN", "config");
            Directory.CreateDirectory(configDir);
            File.WriteAllText(stateFile, string.Empty);
            File.WriteAllText(Path.Combine(configDir, "NPokerSlotLauncher.config"), string.Empty);

            InstallHost.Program.Main(new string[] { "/u", "InstallerAction.dll" });

            Assert.Null(Registry.ClassesRoot.OpenSubKey(keyName));
            Assert.False(File.Exists(stateFile));
            Assert.False(File.Exists(Path.Combine(configDir, "NPokerSlotLauncher.config")));
        }
    }
}
