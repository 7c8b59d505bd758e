/*
 * xUnit tests that run the install and uninstall hooks against a setup folder in a fresh temporary
 * directory, then check the task file, marker files, processes and folders left behind. xUnit
 * creates a new instance per test, so the constructor builds drive/SetupSample for each test and
 * Dispose deletes it. HostedInstaller reaches the protected hooks, with assemblypath set to the
 * copied App1.dll.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace helpinstall.Tests
{
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Relative on Linux, so it resolves inside drive; a sibling file ending in .running stands
        /// for the started task in these assertions.
        /// </summary>
        private const string Task = "C:/Windows/System32/Tasks/SetupSample";
        private readonly string drive = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string folder;

        public InstallerTests()
        {
            folder = Path.Combine(drive, "SetupSample");
            Directory.CreateDirectory(folder);
            foreach (var name in new[] { "App1.dll", "DMTaskAdd.bat", "DMTaskAdd64.bat", "DMTaskDelete.bat", "SchedulerSample.xml" })
            {
                var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
                // Missing names are skipped rather than failing, and SabiDrvInst.exe is not
                // listed, so only the 64-bit test supplies the driver.
                if (File.Exists(file))
                {
                    File.Copy(file, Path.Combine(folder, name));
                }
            }
            // Windows-style paths such as Task and C:/Users/... have no leading slash, so they
            // land under drive and are deleted with it.
            Directory.SetCurrentDirectory(drive);
            // Environment variables are process-wide and outlive a test, so each test starts
            // without the 64-bit marker unless it sets one.
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", null);
        }

        public void Dispose()
        {
            // Leaves drive before deleting it, so the process does not keep a removed current
            // directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Process.Start("rm", $"-rf \"{drive}\"").WaitForExit();
        }

        [Fact]
        public void InstallIsRefusedOnThisPC()
        {
            var ex = Assert.Throws<InstallException>(() => new HostedInstaller(folder).RaiseBeforeInstall());
            Assert.Equal("This setup is only available on Quavilor Computer.", ex.Message);
        }

        [Fact]
        public void AfterInstallOn64BitInstallsTheDriverAndStartsTheTask()
        {
            var sabi = Path.Combine(folder, "SABI", "x64");
            Directory.CreateDirectory(sabi);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SabiDrvInst.exe"), Path.Combine(sabi, "SabiDrvInst.exe"));
            // Adds a symlink named x64 plus one backslash, pointing at x64, so that folder written
            // with a trailing backslash resolves here too.
            Process.Start("ln", $"-s x64 \"{sabi}\\\\\"").WaitForExit();
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", "AMD64");

            new HostedInstaller(folder).RaiseAfterInstall();

            Assert.Equal(File.ReadAllText(Path.Combine(folder, "SchedulerSample.xml")), File.ReadAllText(Task));
            Assert.True(File.Exists(Task + ".running"));
            Assert.True(File.Exists(Path.Combine(sabi, "installed")));
        }

        [Fact]
        public void AfterInstallWithoutTheDriverStillStartsTheTask()
        {
            new HostedInstaller(folder).RaiseAfterInstall();

            Assert.Equal(File.ReadAllText(Path.Combine(folder, "SchedulerSample.xml")), File.ReadAllText(Task));
            Assert.True(File.Exists(Task + ".running"));
        }

        [Fact]
        public void UninstallClosesProgramsRemovesTheTaskAndEachUsersData()
        {
            var program = Path.Combine(drive, "SmartRotation");
            // A copy of sleep named SmartRotation runs for 60 seconds; exiting within 5 seconds
            // shows the uninstall ended it.
            File.Copy("/bin/sleep", program);
            var smartRotation = Process.Start(program, "60");
            Directory.CreateDirectory(Path.GetDirectoryName(Task));
            File.WriteAllText(Task, "");
            File.WriteAllText(Task + ".running", "");
            Directory.CreateDirectory("C:/Users/alice/AppData/Local/Quavilor/SetupSample");
            // Bob's Local folder must survive, so only the SetupSample data folder may be removed.
            Directory.CreateDirectory("C:/Users/bob/AppData/Local");

            new HostedInstaller(folder).RaiseUninstall();

            Assert.True(smartRotation.WaitForExit(5000));
            Assert.False(File.Exists(Task));
            Assert.False(File.Exists(Task + ".running"));
            Assert.False(Directory.Exists("C:/Users/alice/AppData/Local/Quavilor/SetupSample"));
            Assert.True(Directory.Exists("C:/Users/bob/AppData/Local"));
        }

        private class HostedInstaller : Installer
        {
            public HostedInstaller(string folder)
            {
                Context = new InstallContext();
                Context.Parameters["assemblypath"] = Path.Combine(folder, "App1.dll");
            }

            public void RaiseBeforeInstall()
            {
                OnBeforeInstall(new Hashtable());
            }

            public void RaiseAfterInstall()
            {
                OnAfterInstall(new Hashtable());
            }

            public void RaiseUninstall()
            {
                OnBeforeUninstall(new Hashtable());
                OnAfterUninstall(new Hashtable());
            }
        }
    }
}
