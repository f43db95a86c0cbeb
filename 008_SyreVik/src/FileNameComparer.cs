/*
 * Treats two file system entries as equal when their full paths match exactly, using ordinal
 * case-sensitive string comparison, and serves both generic and non-generic hashed collections;
 * the object overloads cast with as and forward to the typed ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Nonlinear.Rothbury.Core;
using ReactiveUI;

namespace SyreVik
{
    public class FileNameComparer : IEqualityComparer<FileSystemInfo>, System.Collections.IEqualityComparer
    {
        public bool Equals(FileSystemInfo x, FileSystemInfo y)
        {
            return x.FullName.Equals(y.FullName);
        }

        public bool Equals(object x, object y)
        {
            return Equals(x as FileSystemInfo, y as FileSystemInfo);
        }

        public int GetHashCode(FileSystemInfo obj)
        {
            return obj.FullName.GetHashCode();
        }

        public int GetHashCode(object obj)
        {
            return GetHashCode(obj as FileSystemInfo);
        }
    }
}
