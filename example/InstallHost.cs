// Plays installutil's part, and no more: Mono's own installutil cannot host the action.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace InstallHost
{
    /// <summary>
    /// Stands in for installutil: it turns the command line into an InstallContext, loads the named
    /// assembly, and for each exported Installer subclass marked RunInstaller(true) creates an
    /// instance and calls its lifecycle methods by reflection in a fixed order. All installers and
    /// all steps share one Hashtable, so values saved in an early step such as Install can be read
    /// back in a later one such as Commit. It prints one line when it is done.
    /// </summary>
    public static class Program
    {
        // Usage: mono InstallHost.exe [/u] /name=value ... InstallerAction.dll
        public static void Main(string[] args)
        {
            bool uninstall = false;
            string assemblyPath = null;
            InstallContext context = new InstallContext();
            foreach (string arg in args)
            {
                // For "/targetdir=/tmp/x/", split is 10, giving key "targetdir" and value
                // "/tmp/x/". Any other argument, including a "/" switch without '=', is taken as
                // the assembly path, and the last one given wins.
                int split = arg.IndexOf('=');
                if (arg == "/u")
                    uninstall = true;
                else if (arg.StartsWith("/") && split > 0)
                    context.Parameters[arg.Substring(1, split - 1)] = arg.Substring(split + 1);
                else
                    assemblyPath = Path.GetFullPath(arg);
            }
            context.Parameters["assemblypath"] = assemblyPath;

            // The steps .NET Framework's Installer runs, in its order; Mono's Installer runs none of them.
            string[] steps = uninstall
                ? new string[] { "OnBeforeUninstall", "Uninstall", "OnAfterUninstall" }
                : new string[] { "OnBeforeInstall", "Install", "OnAfterInstall", "OnCommitting", "Commit", "OnCommitted" };
            Hashtable state = new Hashtable();
            foreach (Type type in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
            {
                RunInstallerAttribute runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                // Skips types that are not Installers, that lack the attribute, or that are marked
                // RunInstaller(false).
                if (typeof(Installer).IsAssignableFrom(type) == false || runInstaller == null || runInstaller.RunInstaller == false)
                    continue;

                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                // NonPublic is needed because the On* methods are protected. If a step throws,
                // Invoke wraps the exception in a TargetInvocationException and the remaining
                // steps do not run.
                foreach (string step in steps)
                    type.GetMethod(step, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });
            }
            Console.WriteLine((uninstall ? "Uninstalled " : "Installed ") + assemblyPath);
        }
    }
}
