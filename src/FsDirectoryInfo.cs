/*
 * Holds the UTC creation time and the full path reported for a directory.
 */
using System;

namespace BrisaTec.Sys.Io.Cloud
{
    public class FsDirectoryInfo
    {
        public DateTime CreationTimeUtc
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            set;
        }
    }
}
