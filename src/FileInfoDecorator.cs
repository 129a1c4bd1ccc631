/*
 * Wraps a scanned file with its id, type, parent directory and FAT entry offset, and adds itself
 * to the parent's playlist list or file list according to its type. IsValidPlaylist checks a
 * playlist's entries against the disk, and ToGateWayByteStream builds the file or playlist record.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace GatewayDataBase {

  public class FileInfoDecorator : IGateWayByteStream {

    public readonly uint Id;
    public readonly GateWayFileTypes Type;
    /// <summary>
    /// Set by HierarchyBuilder.FillClusterAndOffsetInfo; it stays 0 until then.
    /// </summary>
    public ushort EntryOffset = 0;
    public readonly DirectoryInfoDecorator Parent;
    public readonly FileInfo DecoratedFileInfo;

    public FileInfoDecorator(uint Id, DirectoryInfoDecorator Parent, FileInfo DecoratedFileInfo, GateWayFileTypes Type) {
      this.Id = Id;
      this.Parent = Parent;
      this.DecoratedFileInfo = DecoratedFileInfo;
      this.Type = Type;
      if (IsPlaylist)
        Parent.Playlists.Add(this);
      else
        Parent.Files.Add(this);
    }

    /// <summary>
    /// INFOFILE counts as playable here, so Clean keeps such files.
    /// </summary>
    public bool IsPlayable {
      get { return
        Type == GateWayFileTypes.AAC ||
        Type == GateWayFileTypes.MPEG2 ||
        Type == GateWayFileTypes.MPEG3 ||
        Type == GateWayFileTypes.MPEG4 ||
        Type == GateWayFileTypes.OGG ||
        Type == GateWayFileTypes.WAW ||
        Type == GateWayFileTypes.INFOFILE;
      }
    }

    public bool IsPlaylist {
      get { return Type == GateWayFileTypes.PLAYLIST; }
    }

    public bool IsValidPlaylist {

      get {

        if (IsPlaylist == false)
          return false;
        
        bool valid = true;
        int index = 0;

        TextReader sr = null;

        try {

          sr = new StreamReader(DecoratedFileInfo.FullName);
          // Extension includes the dot, so ".M3U" becomes "m3u", and a file with no extension
          // gives an empty string.
          string ext = DecoratedFileInfo.Extension.Substring(DecoratedFileInfo.Extension.LastIndexOf('.') + 1).ToLower();
          string filename = null;

          do {
            filename = sr.ReadLine();
            if (string.IsNullOrEmpty(filename) == false) {

              filename = filename.Trim();
              if (string.IsNullOrEmpty(filename) == false) {
               
                // Format m3u
                if (ext == "m3u") {
                  // Inside a do-while, continue jumps to the while test; filename is non-null
                  // there, so reading goes on.
                  if (filename[0] == '#')
                    continue;
                }

                // Format pls
                else if (ext == "pls") {
                  // Only "File...=" lines name entries: "File1= song.mp3" yields "song.mp3". All
                  // other lines are skipped.
                  if (filename.StartsWith("File", StringComparison.OrdinalIgnoreCase) && filename.IndexOf('=') > 0) {
                    filename = filename
                      .Substring(filename.IndexOf('=') + 1)
                      .TrimStart();
                  }
                  else
                    continue;
                }

                // Check filename
                if (filename.Length > 1 && filename[1] == ':') {
                  // A path with a drive, such as E:\a.mp3, is checked exactly as written. The
                  // first missing entry makes the whole playlist invalid.
                  if (File.Exists(filename) == false) {
                    valid = false;
                    break;
                  }
                  ++index;
                }
                else {
                  // A relative name is looked up in the playlist file's own directory.
                  if (File.Exists(Path.Combine(DecoratedFileInfo.DirectoryName, filename)) == false) {
                    valid = false;
                    break;
                  }
                  ++index;
                }
              }
            }
          } while (filename != null);
        }
        catch {
          // Any read or path error counts as an invalid playlist.
          valid = false;
        }
        finally {
          if (sr != null)
            sr.Close();
        }

        // A playlist with no usable entries, for example only comment lines, is invalid even
        // though nothing is missing.
        valid = valid && index > 0;
        return valid;
      }
    }

    public List<byte> ToGateWayByteStream() {
      List<byte> entryEnum = new List<byte>();
      entryEnum.AddRange(BitConverter.GetBytes(Id));
      entryEnum.AddRange(BitConverter.GetBytes(Parent.Id));
      entryEnum.AddRange(BitConverter.GetBytes((uint)0));
      entryEnum.AddRange(BitConverter.GetBytes(EntryOffset));
      // Both branches add 6 bytes, so the fixed part is 24 bytes for either kind, and "a.mp3"
      // gives a 30-byte record.
      if (Type == GateWayFileTypes.PLAYLIST) {
        entryEnum.AddRange(BitConverter.GetBytes((ushort)0));
        entryEnum.AddRange(BitConverter.GetBytes((uint)0));
      }
      else {
        entryEnum.AddRange(BitConverter.GetBytes((ushort)Type));
        entryEnum.AddRange(BitConverter.GetBytes((ushort)0));
        entryEnum.AddRange(BitConverter.GetBytes((ushort)0));
      }
      entryEnum.AddRange(BitConverter.GetBytes((uint)0));
      entryEnum.AddRange(Encoding.Latin1.GetBytes(DecoratedFileInfo.Name));
      entryEnum.Add(0);
      return entryEnum;
    }
  }
}
