/*
 * Runs machine checks and setup steps around the install and uninstall lifecycle. Before install
 * it aborts unless the WMI manufacturer matches. After install it runs a batch file and a driver
 * installer, then registers and starts a scheduled task from XML. Before uninstall it kills listed
 * processes, runs a delete batch, and ends and removes that same task. After uninstall it deletes
 * a per-user data folder. Both paths find their files beside the installed assembly, and both
 * depend on the task name SetupSample, so the two must change together.
 */
using System;
using System.Management; 
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace helpinstall
{
    [RunInstaller(true)]
    public partial class Installer : System.Configuration.Install.Installer
    {
        public Installer()
        {
            InitializeComponent();
            // The base installer raises these events around its own Install and Uninstall work, so
            // an exception thrown from a Before handler stops that operation.
            BeforeInstall += Installer_OnBeforeInstall;
            AfterInstall += Installer_AfterInstall;
            BeforeUninstall += Installer_OnBeforeUninstall;
            AfterUninstall += Installer_OnAfterUninstall;
        }

        /// <summary>
        /// Built once from the Windows system directory, so no PATH lookup is needed to find
        /// schtasks.exe.
        /// </summary>
        private static string SchedulerPath = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\schtasks.exe";

        private void Installer_OnBeforeInstall(object sender, InstallEventArgs e)
        {
            // Throwing InstallException here makes the install fail before any install work runs.
            if (!IsQuavilorPC())
            {
                throw new InstallException("This setup is only available on Quavilor Computer.");
            }
        }

        private bool IsQuavilorPC()
        {
            // Returns true at the first Win32_ComputerSystem object whose upper-cased Manufacturer
            // contains QUAVILOR, so "Quavilor Ltd" matches. A null Manufacturer throws on
            // ToString, which is swallowed and counts as no match. With no matching objects the
            // method returns false.
            var mc = new ManagementObjectSearcher("root\\CIMV2", "Select * from Win32_ComputerSystem");

            foreach (ManagementObject mo in mc.Get())
            {
                try
                {
                    var manufacturer = mo.GetPropertyValue("Manufacturer").ToString();
                    if (manufacturer.ToUpper().Contains("QUAVILOR")) return true;
                }
                catch
                {
                }
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        private void Installer_AfterInstall(object sender, InstallEventArgs e)
        {
            // The PROCESSOR_ARCHITEW6432 variable is set only in a 32-bit process on 64-bit
            // Windows, so a 64-bit process sees it empty and picks the x86 and non-64 files.
            var is64bit = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")) == false;
            // assemblypath is the full path of the installed assembly, and its directory holds the
            // batch files, the SABI folder and the XML.
            var folderPath = Path.GetDirectoryName(Context.Parameters["assemblypath"]);


            var taskAddBatPath = folderPath + "\\" + (is64bit ? "DMTaskAdd64.bat" : "DMTaskAdd.bat");
            // The batch file is not awaited, and it sits outside any try, so a failure to start it
            // propagates out of the handler.
            Process.Start(taskAddBatPath);
        
            //SABI 드라이브 설치
            try
            {
                string sabiPath = folderPath + "\\SABI\\" + (is64bit ? "x64" : "x86") + "\\";

                var startInfo1 = new ProcessStartInfo();
                startInfo1.FileName = sabiPath + "SabiDrvInst.exe";
                startInfo1.WorkingDirectory = sabiPath;
                startInfo1.CreateNoWindow = true;
                startInfo1.UseShellExecute = false;

                // Waits for the driver installer to finish. Any failure, including a missing
                // executable, is swallowed so the scheduler steps still run.
                var process1 = Process.Start(startInfo1);
                process1.WaitForExit();
            }
            catch
            {

            }
            //실행
            try
            {
                var schedulerFilePath = folderPath + "\\SchedulerSample.xml";

                var startInfo = new ProcessStartInfo();
                startInfo.FileName = SchedulerPath;
                // The task must be created before the /run call, which refers to it only by the
                // name SetupSample.
                startInfo.Arguments = $"/create /xml \"{schedulerFilePath}\" /tn SetupSample";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                var process = Process.Start(startInfo);
                process.WaitForExit();

                var startInfo2 = new ProcessStartInfo();
                startInfo2.FileName = SchedulerPath;
                startInfo2.Arguments = $"/run /tn SetupSample";
                startInfo2.CreateNoWindow = true;
                startInfo2.UseShellExecute = false;

                var process2 = Process.Start(startInfo2);
                process2.WaitForExit();
            }
            catch
            {
            }
        }

        private void Installer_OnBeforeUninstall(object sender, InstallEventArgs e)
        {
            //0. SW 종료
            var closeExeNames = new List<string>();
            // The names are given without .exe because GetProcessesByName matches process names
            // without the extension.
            closeExeNames.Add("EasySettings");
            closeExeNames.Add("SCCSpeedBoot");
            closeExeNames.Add("EasySpeedupManager");
            closeExeNames.Add("SCCMessageBox");
            closeExeNames.Add("SecFastBoot");
            closeExeNames.Add("SmartRotation");

            foreach (var exeName in closeExeNames)
            {
                var processList = Process.GetProcessesByName(exeName);
                foreach (var process in processList)
                {
                    // Kill does not wait for the process to exit before the loop moves on.
                    process.Kill();
                }
            }

            var folderPath = Path.GetDirectoryName(Context.Parameters["assemblypath"]);


            //1. 작업 예약
            var taskDeleteBatPath = folderPath + "\\DMTaskDelete.bat";
            // This batch file is started without waiting, unlike the schtasks calls below.
            Process.Start(taskDeleteBatPath);

            //3. AT Server 예약.
            try
            {

                //작업종료.
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = SchedulerPath;
                // The running instance is ended first. The separate try blocks let the delete run
                // even if /end fails, for example when the task is not running.
                startInfo.Arguments = $"/end /tn SetupSample";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                var process = Process.Start(startInfo);
                process.WaitForExit();
            }
            catch
            {

            }
            try
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = SchedulerPath;
                // /F deletes the task without a confirmation prompt.
                startInfo.Arguments = $"/delete /tn SetupSample /F";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                var process = Process.Start(startInfo);
                process.WaitForExit();
            }
            catch
            {

            }
        }

        private void Installer_OnAfterUninstall(object sender, InstallEventArgs e)
        {
            // Each subfolder of this fixed path is treated as a user profile.
            DirectoryInfo dir = new DirectoryInfo(@"C:\Users");

            DirectoryInfo[] diArr = dir.GetDirectories();

            foreach (DirectoryInfo dri in diArr)
            {
                var myPath = dri.FullName + "\\AppData\\Local\\Quavilor\\SetupSample";
                if (Directory.Exists(myPath))
                {
                    // The recursive delete removes all contents of the folder. Any failure
                    // propagates out of the handler.
                    Directory.Delete(myPath, true);
                }
            }
        }
    }
}
