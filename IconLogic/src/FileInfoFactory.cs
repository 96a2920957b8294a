/*
 * Creates IFileInfo and IDirectoryInfo objects by wrapping a path; both methods are virtual, so a
 * subclass can hand out substitutes in place of the wrappers.
 */
using SystemInterface.IO;
using SystemWrapper.IO;

namespace IconLogic
{
    public class FileInfoFactory
    {
        public virtual IFileInfo FileInfo(string path)
        {
            return new FileInfoWrap(path);
        }

        public virtual IDirectoryInfo DirectoryInfo(string path)
        {
            return new DirectoryInfoWrap(path);
        }
    };
}
