// Stand-in for the SystemWrapper library (SystemInterface and SystemWrapper namespaces), which NuGet
// does not serve here. It holds only the members that this project calls, doing the work on
// System.IO.
using System.IO;
using SystemInterface.IO;

namespace SystemInterface.IO
{
    public interface IFile
    {
        bool Exists(string path);
    }

    public interface IDirectory
    {
        bool Exists(string path);
        IDirectoryInfo CreateDirectory(string path);
    }

    public interface IFileInfo
    {
    }

    public interface IDirectoryInfo
    {
    }
}

namespace SystemWrapper.IO
{
    public class FileWrap : IFile
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }
    }

    public class DirectoryWrap : IDirectory
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public IDirectoryInfo CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
            return new DirectoryInfoWrap(path);
        }
    }

    public class FileInfoWrap : IFileInfo
    {
        private readonly FileInfo fileInfo;

        public FileInfoWrap(string path)
        {
            fileInfo = new FileInfo(path);
        }
    }

    public class DirectoryInfoWrap : IDirectoryInfo
    {
        private readonly DirectoryInfo directoryInfo;

        public DirectoryInfoWrap(string path)
        {
            directoryInfo = new DirectoryInfo(path);
        }
    }
}
