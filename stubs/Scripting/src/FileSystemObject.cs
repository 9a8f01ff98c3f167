// Stands in for Windows' script runtime Scripting.FileSystemObject: only the drive's serial
// number, taken from the identifier of the file system that holds the path (statvfs f_fsid),
// or from /etc/machine-id where the file system gives none.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Scripting {
    public interface FileSystemObject {
        Drive GetDrive(string DriveSpec);
    }

    public class FileSystemObjectClass : FileSystemObject {
        public Drive GetDrive(string DriveSpec) {
            return new Drive(DriveSpec);
        }
    }

    public class Drive {
        private readonly string path;

        [DllImport("libc")]
        private static extern int statvfs(string path, byte[] buf);

        internal Drive(string path) {
            this.path = path;
        }

        public int SerialNumber {
            get {
                // struct statvfs (glibc): eight unsigned longs come before f_fsid.
                byte[] buf = new byte[256];
                ulong id = 0;
                if (statvfs(path, buf) == 0) {
                    id = IntPtr.Size == 8 ? BitConverter.ToUInt64(buf, 64) : BitConverter.ToUInt32(buf, 32);
                }
                if (id == 0) {
                    id = Convert.ToUInt64(File.ReadAllText("/etc/machine-id").Substring(0, 16), 16);
                }
                return (int)(id ^ (id >> 32));
            }
        }
    }
}
