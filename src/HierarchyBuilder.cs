/*
 * Builds a DataBase from a drive's root directory in stages that BuildDataBase runs in order. It
 * scans directories breadth-first, scans files depth-first by extension, then prunes unplayable
 * files, invalid playlists and empty directories. It then reads tags into songs, artists, albums
 * and titles, and looks up FAT clusters and entry offsets. The public counters hand out ids across
 * stages. Setting terminate stops the current stage at its next check, and BuildDataBase returns
 * the partial database.
 */
using System;
using System.IO;
using System.Collections.Generic;
using FatReader;
using System.ComponentModel;
using TagLib;

namespace GatewayDataBase {

  public class HierarchyBuilder {

    public bool terminate = false;

    private DataBase db;

    /// <summary>
    /// Directory ids start at 1 with the root. Files and playlists keep separate sequences, so a
    /// file and a playlist can share an id.
    /// </summary>
    public uint directoryCounter = 1;
    public uint fileCounter = 1;
    public uint playlistCounter = 1;

    public ProgressChangedEventHandler ProgressChanged;

    private void ReportProgress(int percent, object state) {
      if (ProgressChanged != null)
        ProgressChanged(this, new ProgressChangedEventArgs(percent, state));
    }

    private void ReportProgress(int percent) {
      ReportProgress(percent, null);
    }

    /// <summary>
    /// Throws ApplicationException unless the directory has no parent, then makes it the root with
    /// id 1.
    /// </summary>
    public HierarchyBuilder(DirectoryInfo root) {
      CheckIfRootDir(root);
      db = new DataBase(new DirectoryInfoDecorator(directoryCounter++, null, root));
    }

    public void ParseDirectories() {

      // The list doubles as a queue: it grows while the loop walks it, so the loop ends once no
      // new subdirectory turns up, and ids follow breadth-first order.
      List<DirectoryInfoDecorator> scanqueue = new List<DirectoryInfoDecorator>();
      scanqueue.Add(db.Root);

      for (int j = 0; j < scanqueue.Count; j++) {

        if (terminate) return;

        if (j % 7 == 0)
          ReportProgress(0, "Building directory hierarchy ... (dirs: " + j + ")");

        List<DirectoryInfo> subdirs = new List<DirectoryInfo>(scanqueue[j].DecoratedDirectoryInfo.GetDirectories());
        foreach (DirectoryInfo subdir in subdirs) {
          // Directories marked System are left out, together with everything below them.
          if ((subdir.Attributes & FileAttributes.System) == 0) {
            scanqueue.Add(new DirectoryInfoDecorator(directoryCounter++, scanqueue[j], subdir));
          }
        }
      }
    }

    public void ParseFiles(DirectoryInfoDecorator entry) {

      foreach (FileInfo fi in entry.DecoratedDirectoryInfo.GetFiles()) {

        if (terminate) return;

        // fileCounter only advances on recognised files, so skipped files can repeat the same
        // report.
        if (fileCounter % 7 == 0)
          ReportProgress(0, "Building directory hierarchy ... (files: " + fileCounter + ")");

        string ext = fi.Extension.Substring(fi.Extension.LastIndexOf('.') + 1).ToLower();
        // Other extensions create no decorator and are dropped. The constructor links each new
        // decorator into its directory, so the result does not need to be kept.
        switch (ext) {
          case "aac":
            new FileInfoDecorator(fileCounter++, entry, fi, GateWayFileTypes.AAC);
            break;
          case "mp2":
            new FileInfoDecorator(fileCounter++, entry, fi, GateWayFileTypes.MPEG2);
            break;
          case "mp3":
            new FileInfoDecorator(fileCounter++, entry, fi, GateWayFileTypes.MPEG3);
            break;
          case "ogg":
            new FileInfoDecorator(fileCounter++, entry, fi, GateWayFileTypes.OGG);
            break;
          case "wav":
            new FileInfoDecorator(fileCounter++, entry, fi, GateWayFileTypes.WAW);
            break;
          case "wma":
            new FileInfoDecorator(fileCounter++, entry, fi, GateWayFileTypes.MPEG4);
            break;
          case "mp!":
            new FileInfoDecorator(fileCounter++, entry, fi, GateWayFileTypes.MPEG3);
            break;

          case "pls":
          case "m3u":
            new FileInfoDecorator(playlistCounter++, entry, fi, GateWayFileTypes.PLAYLIST);
            break;
        }
      }

      List<DirectoryInfoDecorator> subdirs = entry.Directories;
	    // Sorting the children first makes file and playlist ids follow sorted directory order,
	    // depth-first.
	    subdirs.Sort(new DirectoryInfoDecoratorComparer());
      foreach (DirectoryInfoDecorator df in subdirs) ParseFiles(df);
    }

    public void Tag() {

      List<FileInfoDecorator> files = db.Files;

      for (int i = 0; i < files.Count; i++) {

        if (terminate) return;

        if (i % 7 == 0)
          ReportProgress((i * 100) / files.Count, "Tagging ... (" + i + " / " + files.Count + ")");

        TagLib.File mpegFile = null;
        // Files that TagLib cannot open are skipped silently.
        try {
          mpegFile = TagLib.File.Create(files[i].DecoratedFileInfo.FullName, ReadStyle.Average);
        }
        catch {
        }
        if (mpegFile != null && string.IsNullOrEmpty(mpegFile.Tag.Title) == false) {

          Song song = new Song(files[i]);
          db.Songs.Add(song);
          // Titles are appended without merging, so two songs with the same title get separate
          // title entries.
          song.Title = db.Titles.AddTitle(mpegFile.Tag.Title);

          if (mpegFile.Tag.Performers != null && mpegFile.Tag.Performers.Length > 0)
            song.Artists = db.Artists.AddArtists(mpegFile.Tag.Performers);

          // Artists must be set first, because AddAlbum keys the album on song.Artists.
          if (string.IsNullOrEmpty(mpegFile.Tag.Album) == false)
            song.Album = db.Albums.AddAlbum(mpegFile.Tag.Album, song.Artists);

          song.Track = mpegFile.Tag.Track;
        }
      }
    }

    public void FillClusterAndOffsetInfo() {

      List<DirectoryInfoDecorator> dirs = db.Directories;
      if (dirs.Count == 0) return;

      ReportProgress(0, "Filling cluster info ...");

      // dirs[0] is always the root, since DataBase.Directories puts it first. Its cluster comes
      // from the provider's root value; every other directory is looked up on its own.
      FatInfoProvider fip = new FatInfoProvider(dirs[0].DriverLetter);
      dirs[0].Cluster = fip.RootClusterNum;
      for (int i = 1; i < dirs.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / dirs.Count, "Filling FAT cluster info ... (dirs: " + i + " / " + dirs.Count + ")");
        dirs[i].Cluster = fip.GetClusterInfo(dirs[i].DecoratedDirectoryInfo);
      }

      List<FileInfoDecorator> files = db.Files;
      for (int i = 0; i < files.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / files.Count, "Filling FAT entry info ... (files: " + i + " / " + files.Count + ")");

        files[i].EntryOffset = fip.GetEntryOffset(files[i].DecoratedFileInfo);
      }

      List<FileInfoDecorator> playlists = db.Playlists;
      for (int i = 0; i < playlists.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / playlists.Count, "Filling FAT entry info ... (playlists: " + i + " / " + playlists.Count + ")");
        playlists[i].EntryOffset = fip.GetEntryOffset(playlists[i].DecoratedFileInfo);
      }
    }

    public DataBase BuildDataBase() {

      // The order matters: files attach to directories built earlier, Clean needs both lists,
      // tagging reads the cleaned file list, and cluster lookup uses the final tree.
      ParseDirectories();
      if (terminate) return db;

      ParseFiles(db.Root);
      if (terminate) return db;

      ReportProgress(0, "Cleaning directory hierarchy ...");
      // Clean has no terminate check, and it opens every playlist to validate it.
      db.Root.Clean();

      Tag();
      if (terminate) return db;

      FillClusterAndOffsetInfo();

      return db;
    }

    private static void CheckIfRootDir(DirectoryInfo rootDirInfo) {
      if (rootDirInfo.Parent != null)
        throw new ApplicationException("Directory Info is not root directory");
    }
  }
}
