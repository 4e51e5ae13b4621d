using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallerHost
{
    /// <summary>
    /// Does the setup program's part for an installer assembly (mono's installutil runs Install
    /// even for /u): loads the assembly, creates each [RunInstaller(true)] Installer and calls
    /// Install + Commit, or Uninstall with /u.
    /// Usage: mono InstallerHost.exe [/u] &lt;assembly&gt;
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            bool bUninstall = args.Length == 2 && args[0] == "/u";
            if (args.Length != (bUninstall ? 2 : 1))
            {
                Console.Error.WriteLine("Usage: InstallerHost.exe [/u] <assembly>");
                return 2;
            }
            Assembly assembly = Assembly.LoadFrom(args[args.Length - 1]);
            foreach (Type type in assembly.GetTypes())
            {
                RunInstallerAttribute runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (runInstaller == null || !runInstaller.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
                {
                    continue;
                }
                using (Installer installer = (Installer)Activator.CreateInstance(type))
                {
                    installer.Context = new InstallContext(null, args);
                    IDictionary savedState = new Hashtable();
                    if (bUninstall)
                    {
                        installer.Uninstall(savedState);
                    }
                    else
                    {
                        installer.Install(savedState);
                        installer.Commit(savedState);
                    }
                }
                Console.WriteLine((bUninstall ? "Uninstalled: " : "Installed: ") + type.FullName);
            }
            return 0;
        }
    }
}
