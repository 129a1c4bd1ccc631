/*
 * Reads a FAT32 volume or image file directly to find a folder's first cluster and the slot index
 * of a file's directory entry. The constructor reads the boot sector once and keeps the layout
 * that every lookup uses. GetClusterInfo walks the path below the drive root one name at a time.
 * ReadDirectory joins a folder's clusters by following the FAT chain through NextCluster, and
 * FindEntry finds the name among the 32-byte entries. GetEntryOffset looks up the parent folder
 * the same way and returns the entry's index.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace FatReader {

  public class FatInfoProvider {

    public readonly uint RootClusterNum;

    private FileStream volume;
    private int bytesPerSector;
    private int clusterSize;
    private long fatStart;
    private long dataStart;

    public FatInfoProvider(string drive) {
      string path = drive;
      if (drive.Length == 2 && drive[1] == ':')
        path = @"\\.\" + drive;
      volume = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);

      // 4096 bytes hold whole sectors for every FAT sector size (512 to 4096).
      byte[] boot = Read(0, 4096);
      // Boot sector fields: sector size at 11, sectors per cluster at 13, reserved sectors at 14,
      // FAT count at 16, sectors per FAT at 36 and root cluster at 44. For example, 32 reserved
      // sectors, 2 FATs of 600 sectors and 512-byte sectors put the data at 16384 + 614400 =
      // 630784.
      bytesPerSector = BitConverter.ToUInt16(boot, 11);
      clusterSize = bytesPerSector * boot[13];
      fatStart = (long)BitConverter.ToUInt16(boot, 14) * bytesPerSector;
      dataStart = fatStart + (long)boot[16] * BitConverter.ToUInt32(boot, 36) * bytesPerSector;
      RootClusterNum = BitConverter.ToUInt32(boot, 44);
    }

    public uint GetClusterInfo(DirectoryInfo directory) {
      uint cluster = RootClusterNum;
      string relative = directory.FullName.Substring(directory.Root.FullName.Length);
      foreach (string name in relative.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)) {
        byte[] entries = ReadDirectory(cluster);
        int index = FindEntry(entries, name);
        if (index < 0)
          throw new DirectoryNotFoundException("Directory not found on the volume: " + directory.FullName);
        // The first cluster is split into a high word at byte 20 and a low word at byte 26, so
        // 0x0001 and 0x0003 give 0x10003.
        cluster = (uint)(BitConverter.ToUInt16(entries, index * 32 + 20) << 16 | BitConverter.ToUInt16(entries, index * 32 + 26));
      }
      return cluster;
    }

    public ushort GetEntryOffset(FileInfo file) {
      int index = FindEntry(ReadDirectory(GetClusterInfo(file.Directory)), file.Name);
      if (index < 0)
        throw new FileNotFoundException("File not found on the volume: " + file.FullName, file.FullName);
      return (ushort)index;
    }

    private byte[] Read(long offset, int count) {
      byte[] buffer = new byte[count];
      volume.Position = offset;
      volume.ReadExactly(buffer, 0, count);
      return buffer;
    }

    private uint NextCluster(uint cluster) {
      // Reads the whole sector that holds the 4-byte entry, then masks off the top 4 bits, which
      // are not part of a FAT32 cluster number.
      long offset = fatStart + cluster * 4L;
      byte[] sector = Read(offset - offset % bytesPerSector, bytesPerSector);
      return BitConverter.ToUInt32(sector, (int)(offset % bytesPerSector)) & 0x0FFFFFFF;
    }

    private byte[] ReadDirectory(uint cluster) {
      List<byte> entries = new List<byte>();
      // A value below 2, or 0x0FFFFFF8 and above, ends the chain, so a folder's clusters come back
      // as one array in chain order.
      for (; cluster >= 2 && cluster < 0x0FFFFFF8; cluster = NextCluster(cluster))
        entries.AddRange(Read(dataStart + (cluster - 2) * (long)clusterSize, clusterSize));
      return entries.ToArray();
    }

    // Index of the 8.3 entry whose long name or short name is the given name, or -1.
    private static int FindEntry(byte[] entries, string name) {
      string longName = "";
      // A zero first byte ends the directory; i / 32 counts every slot, long-name and deleted ones
      // included.
      for (int i = 0; i < entries.Length && entries[i] != 0; i += 32) {
        byte attributes = entries[i + 11];
        if (entries[i] == 0xE5) {
          longName = "";
        }
        else if (attributes == 0x0F) {
          // Long-name slots stand before their 8.3 entry, last part first.
          string part = Encoding.Unicode.GetString(entries, i + 1, 10) + Encoding.Unicode.GetString(entries, i + 14, 12) + Encoding.Unicode.GetString(entries, i + 28, 4);
          if (part.IndexOf('\0') >= 0)
            part = part.Substring(0, part.IndexOf('\0'));
          // Bit 0x40 marks that last part, which starts a new name; each following slot holds an
          // earlier part and goes in front.
          longName = (entries[i] & 0x40) != 0 ? part : part + longName;
        }
        else {
          string shortName = Encoding.Latin1.GetString(entries, i, 8).TrimEnd();
          string extension = Encoding.Latin1.GetString(entries, i + 8, 3).TrimEnd();
          if (extension.Length > 0)
            shortName += "." + extension;
          // Volume labels (0x08) never match, and the long name is cleared after each 8.3 entry so
          // it cannot carry over to the next one.
          if ((attributes & 0x08) == 0 && (string.Equals(name, longName, StringComparison.OrdinalIgnoreCase) || string.Equals(name, shortName, StringComparison.OrdinalIgnoreCase)))
            return i / 32;
          longName = "";
        }
      }
      return -1;
    }
  }
}
