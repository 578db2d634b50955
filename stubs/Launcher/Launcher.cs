// Stand-in for the launcher, the outside program that starts the main program: it starts
// "PELLETIX Robust IO.exe" from its own folder with a start-up delay in ms (first argument,
// default 0) and passes a second argument, such as ShowKernel, on.
using System;
using System.Diagnostics;
using System.IO;

namespace Launcher
{
    public static class Launcher
    {
        public static int Main(string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PELLETIX Robust IO.exe");
            string arguments = (args.Length > 0 ? args[0] : "0") + (args.Length > 1 ? " " + args[1] : "");
            ProcessStartInfo psi = new ProcessStartInfo(exe, arguments) { UseShellExecute = false };
            using (Process main = Process.Start(psi))
            {
                main.WaitForExit();
                return main.ExitCode;
            }
        }
    }
}
