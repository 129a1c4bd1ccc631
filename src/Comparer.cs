/*
 * Supplies comparers that order files, directories and their decorators by name alone, ignoring
 * case with ordinal rules. Entries with the same name in different folders therefore compare as 0.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GatewayDataBase
{
    class FileSystemInfoComparer : IComparer<FileSystemInfo>
    {
        public int Compare(FileSystemInfo x, FileSystemInfo y)
        {
            return CultureInfo.InvariantCulture.CompareInfo.Compare(x.Name, y.Name, CompareOptions.OrdinalIgnoreCase);
        }
    }
    class DirectoryInfoComparer : FileSystemInfoComparer, IComparer<DirectoryInfo>
    {
        /// <summary>
        /// this.Compare binds to the inherited FileSystemInfo overload rather than back to this
        /// explicit member, so there is no recursion.
        /// </summary>
        int IComparer<DirectoryInfo>.Compare(DirectoryInfo x, DirectoryInfo y)
        {
            return this.Compare(x, y);
        }
    }
    class FileInfoComparer : FileSystemInfoComparer, IComparer<FileInfo>
    {
        /// <summary>
        /// Reuses the same inherited name comparison for FileInfo.
        /// </summary>
        int IComparer<FileInfo>.Compare(FileInfo x, FileInfo y)
        {
            return this.Compare(x, y);
        }
    }
    class DirectoryInfoDecoratorComparer : IComparer<DirectoryInfoDecorator>
    {
        public int Compare(DirectoryInfoDecorator x, DirectoryInfoDecorator y)
        {
            // Compares only the wrapped directory's name, e.g. "abc" and "ABC" give 0.
            return CultureInfo.InvariantCulture.CompareInfo.Compare(x.DecoratedDirectoryInfo.Name, y.DecoratedDirectoryInfo.Name, CompareOptions.OrdinalIgnoreCase);
        }
    }
    class FileInfoDecoratorComparer : IComparer<FileInfoDecorator>
    {
        public int Compare(FileInfoDecorator x, FileInfoDecorator y)
        {
            // Like the directory decorator comparer, but for the wrapped file's name.
            return CultureInfo.InvariantCulture.CompareInfo.Compare(x.DecoratedFileInfo.Name, y.DecoratedFileInfo.Name, CompareOptions.OrdinalIgnoreCase);
        }
    }
}
