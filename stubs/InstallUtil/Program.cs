// Stand-in for Windows' InstallUtil.exe, for Mono on Linux: "InstallUtil.exe App1.dll" installs, "InstallUtil.exe /u App1.dll" uninstalls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var assemblyPath = Path.GetFullPath(args.Last());
            var steps = args.Contains("/u") ? new[] { "OnBeforeUninstall", "OnAfterUninstall" } : new[] { "OnBeforeInstall", "OnAfterInstall" };
            try
            {
                foreach (var type in Assembly.LoadFrom(assemblyPath).GetTypes())
                {
                    var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (runInstaller == null || !runInstaller.RunInstaller)
                    {
                        continue;
                    }

                    var installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = new InstallContext();
                    installer.Context.Parameters["assemblypath"] = assemblyPath;
                    foreach (var step in steps)
                    {
                        // Unlike InstallUtil, which calls Install or Uninstall and then Commit or
                        // Rollback, this stub only invokes the before and after hooks, each with a
                        // new empty state.
                        typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { new Hashtable() });
                    }
                }
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine(ex.InnerException.Message);
                return 1;
            }
            return 0;
        }
    }
}
