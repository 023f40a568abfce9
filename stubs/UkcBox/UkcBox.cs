// Stand-in for UkcBox.exe, the signing program that net_ukcbox starts, and for its
// installer. Run as UkcBox.exe: writes the arguments it got, one a line exactly as in args[],
// to UkcBox.args.txt next to itself (overwritten each run). Run under the name install_ukcbox.exe
// (as installUkcbox downloads it from the portal stand-in's /net/): installs, as the real installer
// does to its fixed folder, a copy of itself as UkcBox/UkcBox.exe beside itself.
using System;
using System.IO;

class UkcBox
{
    static void Main(string[] args)
    {
        string yo = typeof(UkcBox).Assembly.Location;
        string carpeta = Path.GetDirectoryName(yo);
        if (Path.GetFileName(yo).Equals("install_ukcbox.exe", StringComparison.OrdinalIgnoreCase))
        {
            Directory.CreateDirectory(Path.Combine(carpeta, "UkcBox"));
            File.Copy(yo, Path.Combine(carpeta, "UkcBox", "UkcBox.exe"), true);
            return;
        }
        File.WriteAllLines(Path.Combine(carpeta, "UkcBox.args.txt"), args);
    }
}
