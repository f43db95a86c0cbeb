// Stand-in for the host's Nonlinear.Rothbury.Core library, which is not here: the file and folder
// wrappers that the plug-in (008) and the service (009) use, working on the disk.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Nonlinear.Rothbury.Core
{
    public interface IFileInfo
    {
        bool Exists { get; }
        string FullName { get; }
        string Name { get; }
        long Length { get; }
        Stream Create();
        void Delete();
        Stream Open(FileMode mode, FileAccess access, FileShare share);
        Stream OpenRead();
        StreamReader OpenText();
        Stream OpenWrite();
        void Refresh();
    }

    public interface IDirectoryInfo
    {
        bool Exists { get; }
        string FullName { get; }
        string Name { get; }
        IDirectoryInfo Parent { get; }
        IDirectoryInfo CreateChildDirectoryInfo(string name);
        IFileInfo CreateChildFileInfo(string name);
        IEnumerable<IFileInfo> GetFiles(string searchPattern);
    }

    public interface IFileInfoFactory
    {
        IFileInfo Create(string path);
    }

    public class DiskFileInfo : IFileInfo
    {
        private readonly FileInfo file;

        public DiskFileInfo(string path)
            : this(new FileInfo(path))
        {
        }

        public DiskFileInfo(FileInfo file)
        {
            this.file = file;
        }

        public bool Exists => file.Exists;
        public string FullName => file.FullName;
        public string Name => file.Name;
        public long Length => file.Length;

        public Stream Create()
        {
            return file.Create();
        }

        public void Delete()
        {
            file.Delete();
        }

        public Stream Open(FileMode mode, FileAccess access, FileShare share)
        {
            return file.Open(mode, access, share);
        }

        public Stream OpenRead()
        {
            return file.OpenRead();
        }

        public StreamReader OpenText()
        {
            return file.OpenText();
        }

        public Stream OpenWrite()
        {
            return file.OpenWrite();
        }

        public void Refresh()
        {
            file.Refresh();
        }
    }

    public class DiskFileInfoFactory : IFileInfoFactory
    {
        public IFileInfo Create(string path)
        {
            return new DiskFileInfo(path);
        }
    }

    public class DiskDirectoryInfo : IDirectoryInfo
    {
        private readonly DirectoryInfo directory;

        public DiskDirectoryInfo(string path)
            : this(new DirectoryInfo(path))
        {
        }

        public DiskDirectoryInfo(DirectoryInfo directory)
        {
            this.directory = directory;
        }

        public bool Exists => directory.Exists;
        public string FullName => directory.FullName;
        public string Name => directory.Name;
        public IDirectoryInfo Parent => directory.Parent == null ? null : new DiskDirectoryInfo(directory.Parent);

        public IDirectoryInfo CreateChildDirectoryInfo(string name)
        {
            return new DiskDirectoryInfo(Path.Combine(directory.FullName, name));
        }

        public IFileInfo CreateChildFileInfo(string name)
        {
            return new DiskFileInfo(Path.Combine(directory.FullName, name));
        }

        public IEnumerable<IFileInfo> GetFiles(string searchPattern)
        {
            return directory.GetFiles(searchPattern).Select(file => (IFileInfo)new DiskFileInfo(file));
        }
    }
}
