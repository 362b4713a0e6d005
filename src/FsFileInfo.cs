/*
 * Holds metadata reported for a file: its full path, its size in bytes, and its UTC creation and
 * last-write times, which are nullable so they can be left unset.
 */
using System;

namespace BrisaTec.Sys.Io.Cloud
{
    public class FsFileInfo
    {
        public DateTime? CreationTimeUtc
        {
            get;
            set;
        }

        public DateTime? LastWriteTimeUtc
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            set;
        }

        public long Length
        {
            get;
            set;
        }
    }
}
