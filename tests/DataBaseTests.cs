/*
 * Runs the database steps on real files in a temporary folder under "/" and checks the result.
 * Build makes two tagged MP3s, an empty Ogg file, a text file and two playlists, and gets a
 * database with terminate set. It then hangs the folder and an empty subfolder under the root by
 * hand and runs ParseFiles, Clean and Tag. The tests check what survives, the record layout
 * DataBaseWriter puts in /GW_DBA.BIN, and that setting terminate from a progress handler stops
 * tagging and writing early.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace GatewayDataBase.Tests {

  // Only "/" is a drive root on Linux: the tests hang their own folder under it, and the writer
  // writes /GW_DBA.BIN, so the tests of this class run one after another.
  public class DataBaseTests {

    private static void WriteSong(string path, string title, string[] performers, string album, uint track) {
      // A silent MPEG-1 Layer III frame, 128 kbit/s at 44.1 kHz, is 417 bytes.
      byte[] frame = new byte[417];
      frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
      using (FileStream stream = File.Create(path)) {
        // Twenty frames give 8340 bytes of audio, which TagLib then opens to set the tag fields.
        for (int i = 0; i < 20; i++) stream.Write(frame, 0, frame.Length);
      }
      using (TagLib.File file = TagLib.File.Create(path)) {
        file.Tag.Title = title;
        file.Tag.Performers = performers;
        file.Tag.Album = album;
        file.Tag.Track = track;
        file.Save();
      }
    }

    // Hangs a new folder under the root the way ParseDirectories does, then runs the remaining steps.
    private static DataBase Build(HierarchyBuilder builder, out string folder) {
      folder = Directory.CreateTempSubdirectory("gwdb").FullName;
      // Both songs share the album and name the same two performers in swapped order, so they
      // should fold into one artists entry and one album, ordered by track.
      WriteSong(Path.Combine(folder, "a.mp3"), "Alpha", new string[] { "B", "A" }, "Café", 2);
      WriteSong(Path.Combine(folder, "b.mp3"), "Beta", new string[] { "A", "B" }, "Café", 1);
      // The empty Ogg file is expected to stay and the text file to be dropped.
      File.WriteAllText(Path.Combine(folder, "d.ogg"), "");
      File.WriteAllText(Path.Combine(folder, "notes.txt"), "text");
      File.WriteAllText(Path.Combine(folder, "good.m3u"), "a.mp3\n");
      // bad.pls names a missing file, so only good.m3u is expected to survive as a playlist.
      File.WriteAllText(Path.Combine(folder, "bad.pls"), "[playlist]\nFile1=missing.mp3\n");
      DirectoryInfo empty = Directory.CreateDirectory(Path.Combine(folder, "Empty"));

      // With terminate set, BuildDataBase still returns a database with a root, which the lines
      // below fill in by hand.
      builder.terminate = true;
      DataBase db = builder.BuildDataBase();
      builder.terminate = false;
      // The ids come from the builder's own counter, just as the builder hands them out.
      DirectoryInfoDecorator top = new DirectoryInfoDecorator(builder.directoryCounter++, db.Root, new DirectoryInfo(folder));
      new DirectoryInfoDecorator(builder.directoryCounter++, top, empty);
      builder.ParseFiles(db.Root);
      db.Root.Clean();
      builder.Tag();
      return db;
    }

    /// <summary>
    /// Names in records end with a zero byte after their Latin-1 bytes, where "é" is one byte.
    /// </summary>
    private static byte[] Name(string name) {
      return Encoding.Latin1.GetBytes(name + "\0");
    }

    [Fact]
    public void BuildDataBaseKeepsMusicAndValidPlaylistsAndReadsTags() {
      string folder;
      DataBase db = Build(new HierarchyBuilder(new DirectoryInfo("/")), out folder);
      // Deleting the folder first is fine, because the checks only read what the database already
      // holds.
      Directory.Delete(folder, true);

      List<DirectoryInfoDecorator> dirs = db.Directories;
      // These are the root and the temp folder; Empty is expected to be removed by Clean.
      Assert.Equal(2, dirs.Count);
      Assert.Equal(folder, dirs[1].DecoratedDirectoryInfo.FullName);
      List<FileInfoDecorator> files = db.Files;
      Assert.Equal(3, files.Count);
      Assert.Equal("a.mp3", files[0].DecoratedFileInfo.Name);
      Assert.Equal("b.mp3", files[1].DecoratedFileInfo.Name);
      Assert.Equal("d.ogg", files[2].DecoratedFileInfo.Name);
      Assert.Equal(GateWayFileTypes.MPEG3, files[0].Type);
      Assert.Equal(GateWayFileTypes.OGG, files[2].Type);
      Assert.Equal("good.m3u", Assert.Single(db.Playlists).DecoratedFileInfo.Name);

      Assert.Equal(2, db.Songs.Count);
      Assert.Equal("Alpha", db.Songs[0].Title.Title);
      Assert.Equal(2u, db.Songs[0].Track);
      Assert.Equal("Beta", db.Songs[1].Title.Title);
      Assert.Equal(1u, db.Songs[1].Track);
      // Performers "B, A" and "A, B" give one artists entry, joined in sorted order.
      Assert.Equal("A / B", Assert.Single(db.Artists).ArtistsString);
      Assert.Same(db.Artists[0], db.Songs[1].Artists);
      Assert.Equal("Café", Assert.Single(db.Albums).AlbumKey.Album);
      Assert.Same(db.Albums[0], db.Songs[1].Album);
    }

    [Fact]
    public void RefusesFolderThatIsNotDriveRoot() {
      ApplicationException e = Assert.Throws<ApplicationException>(() => new HierarchyBuilder(new DirectoryInfo(Path.GetTempPath())));
      Assert.Equal("Directory Info is not root directory", e.Message);
    }

    [Fact]
    public void WriteWritesHeaderThenRecordsInOrder() {
      string folder;
      DataBase db = Build(new HierarchyBuilder(new DirectoryInfo("/")), out folder);
      byte[] bytes;
      try {
        new DataBaseWriter(db).Write();
        bytes = File.ReadAllBytes("/GW_DBA.BIN");
      }
      finally {
        File.Delete("/GW_DBA.BIN");
        Directory.Delete(folder, true);
      }

      Assert.Equal(1u, BitConverter.ToUInt32(bytes, 0));
      Assert.Equal("USDB0008", Encoding.ASCII.GetString(bytes, 4, 8));
      Assert.Equal(0u, BitConverter.ToUInt32(bytes, 12));
      List<byte> types = new List<byte>();
      List<byte[]> records = new List<byte[]>();
      // After the 16-byte header, each record starts with a 2-byte length that includes its own
      // 4-byte head, followed by its type and a zero byte.
      int at = 16;
      while (at < bytes.Length) {
        int length = BitConverter.ToUInt16(bytes, at);
        types.Add(bytes[at + 2]);
        Assert.Equal(0, bytes[at + 3]);
        records.Add(bytes[(at + 4)..(at + length)]);
        at += length;
      }
      Assert.Equal(bytes.Length, at);
      // Types by record: 1 for the two folders, 2 for the three files, 3 for the playlist, 4 for
      // the two songs, 5 for the artists, 6 for the album and 7 for the two titles.
      Assert.Equal(new byte[] { 1, 1, 2, 2, 2, 3, 4, 4, 5, 6, 7, 7 }, types.ToArray());

      // Folder names start at byte 28 of a record's body and file names at byte 24, with the file
      // type as a ushort at byte 14.
      Assert.Equal(Name(Path.GetFileName(folder)), records[1][28..]);
      Assert.Equal(Name("a.mp3"), records[2][24..]);
      Assert.Equal((ushort)GateWayFileTypes.MPEG3, BitConverter.ToUInt16(records[2], 14));
      Assert.Equal(Name("good.m3u"), records[5][24..]);
      // Same album: track 1 (b.mp3) before track 2 (a.mp3).
      Assert.Equal(db.Files[1].Id, BitConverter.ToUInt32(records[6], 0));
      Assert.Equal(db.Files[0].Id, BitConverter.ToUInt32(records[7], 0));
      Assert.Equal(Name("A / B"), records[8][4..]);
      Assert.Equal(Name("Café"), records[9][4..]);
      Assert.Equal(Name("Alpha"), records[10][4..]);
      Assert.Equal(Name("Beta"), records[11][4..]);
    }

    [Fact]
    public void TerminateStopsTaggingAndWriting() {
      HierarchyBuilder builder = new HierarchyBuilder(new DirectoryInfo("/"));
      List<string> states = new List<string>();
      builder.ProgressChanged += delegate (object sender, ProgressChangedEventArgs e) {
        states.Add((string)e.UserState);
        // Stopping at the first report should leave one progress message and one tagged song out
        // of three files.
        builder.terminate = true;
      };
      string folder;
      DataBase db = Build(builder, out folder);
      Assert.Equal("Tagging ... (0 / 3)", Assert.Single(states));
      Assert.Single(db.Songs);

      DataBaseWriter writer = new DataBaseWriter(db);
      writer.ProgressChanged += delegate (object sender, ProgressChangedEventArgs e) { writer.terminate = true; };
      byte[] bytes;
      try {
        writer.Write();
        bytes = File.ReadAllBytes("/GW_DBA.BIN");
      }
      finally {
        File.Delete("/GW_DBA.BIN");
        Directory.Delete(folder, true);
      }
      // Stopping the writer at its first report leaves the header and a single record, of type 1.
      Assert.Equal(16 + BitConverter.ToUInt16(bytes, 16), bytes.Length);
      Assert.Equal(1, bytes[18]);
    }
  }
}
