// Stand-in for the KnownFolders package (namespace Syroot.Windows.IO), which NuGet does not serve:
// only the Downloads folder that the download dialog starts in.
using System;
using System.IO;

namespace Syroot.Windows.IO
{
    public static class KnownFolders
    {
        public static readonly KnownFolder Downloads = new KnownFolder();
    }

    public class KnownFolder
    {
        public string Path
        {
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"); }
        }
    }
}
