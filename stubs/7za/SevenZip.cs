// Stand-in for 7za.exe, the 7-Zip command-line archiver that the program runs to unpack a firmware
// bundle. It hands its arguments on to the 7za on the PATH (Debian's p7zip-full), with the program's
// Windows-style paths turned into this system's, and passes its output and exit code back.
using System;
using System.Diagnostics;
using System.Linq;

namespace SevenZip
{
    public static class SevenZip
    {
        public static int Main(string[] args)
        {
            string arguments = string.Join(" ", args.Select(a => "\"" + a.Replace('\\', '/') + "\""));
            ProcessStartInfo psi = new ProcessStartInfo("7za", arguments) { UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
