/*
 * Turns on file-system compression for an existing file. The file is opened exclusively for read
 * and write, and the set-compression control code is sent through DeviceIoControl. The IFileInfo
 * overload goes through a FileInfo built from the file's full path.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public static class FileInfoExtensions
    {
        private const int FsctlSetCompression = 0x9C040;

        private static bool EnableCompression(SafeFileHandle handle)
        {
            int bytesReturned = 0;
            // Passed by reference as the input buffer; the 2 passed below is its size in bytes.
            short compressionFormatDefault = 1;
            try
            {
                return NativeMethods.DeviceIoControl(handle, FsctlSetCompression, ref compressionFormatDefault, 2, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
            }
            catch (EntryPointNotFoundException)
            {
                // Mono off Windows has no such kernel32 call: the volume cannot compress the file.
                return false;
            }
        }

        /// <summary>Compresses the file</summary>
        /// <param name="file">File for compression</param>
        public static void FileSystemCompress(this FileInfo file)
        {
            //http://support2.microsoft.com/kb/307987
            using (var readWriteHandle = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // The Boolean result is not checked, so callers get no indication whether
                // compression was applied. Opening with FileShare.None fails if the file is open
                // elsewhere.
                EnableCompression(readWriteHandle.SafeFileHandle);
            }
        }

        /// <summary>
        /// Acts on the disk file found at FullName.
        /// </summary>
        public static void FileSystemCompress(this IFileInfo file)
        {
            new FileInfo(file.FullName).FileSystemCompress();
        }
    }
}
