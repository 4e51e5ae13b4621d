// Example: plays Explorer's context menu for RalleLin. It calls the running RalleLin's ServerMethods
// over ipc://BelraTecChannel/ServerMethods, as the menu does, and prints what each call returns.
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using BelraTec.MainUI;

namespace IpcClient
{
    /// <summary>
    /// Accepts a command and, for most commands, a file path, then makes one call on the running
    /// server and prints any result.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            // GetFullPath resolves the path against this client's current folder, so the server
            // always receives an absolute path.
            string path = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
            // Only show and close may run without a path. Any other command, even an unknown one,
            // needs a path; without one the usage is printed and the exit code is 1.
            if (!(command == "show" || command == "close") && path == null)
            {
                Console.WriteLine("usage: IpcClient.exe <show|close|lock|lockinfo|unlock|sharelink|upload> [path]");
                return 1;
            }

            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            // Once this type is registered, `new ServerMethods()` on the next line returns a
            // remoting proxy to the ipc URL rather than a local object. The channel has to be
            // registered before that.
            RemotingConfiguration.RegisterWellKnownClientType(typeof(ServerMethods), "ipc://BelraTecChannel/ServerMethods");
            ServerMethods server = new ServerMethods();
            switch (command)
            {
                case "show": server.ShowBelraTec(); break;
                case "close": server.CloseBelraTec(); break;
                case "lock": Console.WriteLine(server.LockFile(path, IntPtr.Zero)); break;
                case "lockinfo": Console.WriteLine(server.GetLockInfo(path, IntPtr.Zero)); break;
                case "unlock": Console.WriteLine(server.UnlockFile(path)); break;
                case "sharelink": Console.WriteLine(server.GetShareLink(path, IntPtr.Zero)); break;
                // Upload returns nothing, so nothing is printed.
                case "upload": server.UploadFile(path); break;
                // An unknown command that comes with a path reaches this case and exits with 1.
                default: Console.WriteLine("unknown command: " + command); return 1;
            }
            return 0;
        }
    }
}
