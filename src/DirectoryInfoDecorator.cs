/*
 * Wraps a directory as a tree node with an id, a parent link, a FAT cluster and lists of child
 * directories, files and playlists. Each child adds itself to its parent when it is constructed.
 * Clean prunes the tree, the All methods flatten it for writing, and ToGateWayByteStream builds
 * the folder record.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace GatewayDataBase {

  public class DirectoryInfoDecorator : IGateWayByteStream {

    public readonly uint Id;
    public readonly DirectoryInfoDecorator Parent;
    public readonly DirectoryInfo DecoratedDirectoryInfo;
    public uint Cluster = 0;
    /// <summary>
    /// Takes the text before the first backslash of the full path, so "E:\Music" gives "E:".
    /// </summary>
    public string DriverLetter {
      get { return DecoratedDirectoryInfo.FullName.Substring(0, DecoratedDirectoryInfo.FullName.IndexOf('\\')); }
    }
    public readonly List<DirectoryInfoDecorator> Directories = new List<DirectoryInfoDecorator>();
    public readonly List<FileInfoDecorator> Files = new List<FileInfoDecorator>();
    public readonly List<FileInfoDecorator> Playlists = new List<FileInfoDecorator>();

    public DirectoryInfoDecorator(uint Id, DirectoryInfoDecorator Parent, DirectoryInfo DecoratedDirectoryInfo) {
      this.Id = Id;
      this.Parent = Parent;
      // Because the link is made here, constructing a decorator is enough to place it in the tree.
      if (Parent != null)
        Parent.Directories.Add(this);
      this.DecoratedDirectoryInfo = DecoratedDirectoryInfo;
    }

    public bool IsEmpty() {
      return Directories.Count == 0 && Files.Count == 0 && Playlists.Count == 0;
    }

    /// <summary>
    /// Each list is walked backwards so that RemoveAt does not skip the next entry. Children are
    /// cleaned before the emptiness test, so a directory holding only empty directories is removed
    /// too.
    /// </summary>
    public void Clean() {
      for (int i = Files.Count - 1; i >= 0; i--) {
        if (Files[i].IsPlayable == false)
          Files.RemoveAt(i);
      }
      for (int i = Playlists.Count - 1; i >= 0; i--) {
        if (Playlists[i].IsValidPlaylist == false)
          Playlists.RemoveAt(i);
      }
      for (int i = Directories.Count - 1; i >= 0; i--) {
        Directories[i].Clean();
        if (Directories[i].IsEmpty())
          Directories.RemoveAt(i);
      }
    }

    public List<DirectoryInfoDecorator> AllDirectories() {
      List<DirectoryInfoDecorator> dirs = new List<DirectoryInfoDecorator>();
      // This is the same list object as Directories, so the sort reorders the children in place.
      List<DirectoryInfoDecorator> subdirs = Directories;
      subdirs.Sort(new DirectoryInfoDecoratorComparer());
      foreach (DirectoryInfoDecorator di in subdirs) {
        dirs.Add(di);
        // Pre-order: each directory comes before its own descendants.
        dirs.AddRange(di.AllDirectories());
      }
      return dirs;
    }

    public List<FileInfoDecorator> AllFiles() {
      List<FileInfoDecorator> files = new List<FileInfoDecorator>();
      // This directory's own files come first, sorted, then each subdirectory's files in sorted
      // subdirectory order.
      files.AddRange(Files);
      files.Sort(new FileInfoDecoratorComparer());
      List<DirectoryInfoDecorator> subdirs = Directories;
      subdirs.Sort(new DirectoryInfoDecoratorComparer());
      foreach (DirectoryInfoDecorator di in subdirs) {
        files.AddRange(di.AllFiles());
      }
      return files;
    }

    public List<FileInfoDecorator> AllPlaylists() {
      List<FileInfoDecorator> playlists = new List<FileInfoDecorator>();
      playlists.AddRange(Playlists);
      // Nothing is sorted here; the order is whatever earlier sorts left in Directories.
      foreach (DirectoryInfoDecorator di in Directories) {
        playlists.AddRange(di.AllPlaylists());
      }
      return playlists;
    }

    public List<byte> ToGateWayByteStream() {
      List<byte> entryEnum = new List<byte>();
      entryEnum.AddRange(BitConverter.GetBytes(this.Id));
      // The root has no parent and writes uint.MaxValue as its parent id.
      entryEnum.AddRange(BitConverter.GetBytes(this.Parent == null ? uint.MaxValue : this.Parent.Id));
      entryEnum.AddRange(BitConverter.GetBytes((int)0));
      entryEnum.AddRange(BitConverter.GetBytes(this.Cluster));
      entryEnum.AddRange(BitConverter.GetBytes((ushort)0));
      entryEnum.AddRange(BitConverter.GetBytes((ushort)0));
      entryEnum.AddRange(BitConverter.GetBytes(this.Files.Count));
      entryEnum.AddRange(BitConverter.GetBytes((int)0));
      // Only non-root directories carry a name. The root record is 28 fixed bytes plus the
      // terminator, 29 in all, and a child named "Rock" takes 33.
      if (Parent != null)
        entryEnum.AddRange(Encoding.Latin1.GetBytes(this.Parent == null ? "" : this.DecoratedDirectoryInfo.Name));
      entryEnum.Add(0);
      return entryEnum;
    }
  }
}
