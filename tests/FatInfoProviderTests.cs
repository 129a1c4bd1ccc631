/*
 * Builds a small FAT32 image with the dosfstools and mtools command-line tools and checks
 * FatInfoProvider's lookups against it. Run starts one tool, returns its standard output and fails
 * the test on a nonzero exit code.
 */
using System.IO;
using System.Diagnostics;
using FatReader;
using Xunit;

namespace GatewayDataBase.Tests {

  public class FatInfoProviderTests {

    private static string Run(string command, params string[] arguments) {
      ProcessStartInfo info = new ProcessStartInfo(command);
      foreach (string argument in arguments) info.ArgumentList.Add(argument);
      info.RedirectStandardOutput = true;
      using (Process process = Process.Start(info)) {
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
      }
    }

    [Fact]
    public void ReadsRootClusterFolderClustersAndEntryIndexesOfImage() {
      string folder = Directory.CreateTempSubdirectory("gwfat").FullName;
      string image = Path.Combine(folder, "IMG");
      // One sector per cluster makes each cluster 512 bytes, so the entries of /Music spill into a
      // second cluster; 40000 is the image size in 1 KiB blocks.
      Run("mkfs.fat", "-F", "32", "-s", "1", "-C", image, "40000");
      Run("mmd", "-i", image, "::/Music", "::/Music/Rock");
      string[] copy = { "-i", image, "SHORT.MP3", "Long File Name.mp3", "Long File Name 2.mp3", "Long File Name 3.mp3", "Long File Name 4.mp3", "::/Music" };
      // Positions 2 to 6 of the mcopy arguments become one-byte files in the temp folder.
      for (int i = 2; i < 7; i++) {
        copy[i] = Path.Combine(folder, copy[i]);
        File.WriteAllText(copy[i], "x");
      }
      Run("mcopy", copy);
      string fat = Run("mshowfat", "-i", image, "::/Music/Rock");
      // Takes the first number inside mshowfat's angle brackets, which ends at '>' or at the '-'
      // of a range.
      uint rock = uint.Parse(fat.Substring(fat.IndexOf('<') + 1).Split('>', '-')[0]);

      FatInfoProvider fip = new FatInfoProvider(image);
      Assert.Equal(2u, fip.RootClusterNum);
      Assert.Equal(rock, fip.GetClusterInfo(new DirectoryInfo("/Music/Rock")));
      // Music: ".", "..", long-name slot and 8.3 entry of Rock, SHORT.MP3, then two long-name
      // slots and the 8.3 entry of each long name; 16 entries fill a 512-byte cluster.
      Assert.Equal((ushort)4, fip.GetEntryOffset(new FileInfo("/Music/SHORT.MP3")));
      Assert.Equal((ushort)7, fip.GetEntryOffset(new FileInfo("/Music/Long File Name.mp3")));
      Assert.Equal((ushort)7, fip.GetEntryOffset(new FileInfo("/Music/longfi~1.mp3")));
      // Index 16 is the first entry of the second cluster and is reached only through the FAT
      // chain.
      Assert.Equal((ushort)16, fip.GetEntryOffset(new FileInfo("/Music/Long File Name 4.mp3")));
      Assert.Throws<DirectoryNotFoundException>(() => fip.GetClusterInfo(new DirectoryInfo("/Music/Jazz")));
      Assert.Throws<FileNotFoundException>(() => fip.GetEntryOffset(new FileInfo("/Music/none.mp3")));
      Directory.Delete(folder, true);
    }
  }
}
