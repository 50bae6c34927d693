// Stand-in for the two Trinet.Core.IO.Ntfs extension methods that TracksDeamon calls, compiled
// on non-Windows builds, where the package's kernel32 calls fail. A file's stream is taken to be
// the file "<path>:<stream>", the name NTFS gives it.
using System.IO;

namespace Trinet.Core.IO.Ntfs
{
    public static class AlternateDataStreams
    {
        public static bool AlternateDataStreamExists(this FileSystemInfo file, string streamName)
        {
            return File.Exists(file.FullName + ":" + streamName);
        }

        public static bool DeleteAlternateDataStream(this FileSystemInfo file, string streamName)
        {
            if (!AlternateDataStreamExists(file, streamName))
            {
                return false;
            }
            File.Delete(file.FullName + ":" + streamName);
            return true;
        }
    }
}
