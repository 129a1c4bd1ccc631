/*
 * Writes a DataBase to a binary file: a 16-byte header, then length-prefixed records in the fixed
 * order directories, files, playlists, songs, artists, albums, titles. Write opens the file,
 * writes the content and closes it even when an exception occurs. Setting terminate stops the
 * current loop and skips later sections, which leaves a partial file. ProgressChanged gets a
 * percentage and a status text at every seventh record of each section.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;

namespace GatewayDataBase {

  public class DataBaseWriter {

    /// <summary>
    /// Checked before each record and again after each section.
    /// </summary>
    public bool terminate = false;

    private BinaryWriter binaryDBWriter;
    private DataBase db;

    public ProgressChangedEventHandler ProgressChanged;

    private void ReportProgress(int percent, object state) {
      if (ProgressChanged != null)
        ProgressChanged(null, new ProgressChangedEventArgs(percent, state));
    }

    /// <summary>
    /// Values start at 1 and rise by one, so folders are 1 and title strings 7. Each value is
    /// written as the record's type byte.
    /// </summary>
    private enum RecordType : byte {
      RECORDTYPE_FOLDER = 1,
      RECORDTYPE_FILE,
      RECORDTYPE_PLS,
      RECORDTYPE_SONG,
      RECORDTYPE_ARTISTSTR,
      RECORDTYPE_ALBUMSTR,
      RECORDTYPE_TITLESTR,
    };

    private void WriteHeader() {
      List<byte> headerEnum = new List<byte>();
      // The header is a 4-byte 1, the ASCII texts "USDB" and "0008", and a 4-byte 0, making 16
      // bytes. Numbers use the machine's byte order.
      headerEnum.AddRange(BitConverter.GetBytes((uint)1));
      headerEnum.AddRange(Encoding.ASCII.GetBytes("USDB"));
      headerEnum.AddRange(Encoding.ASCII.GetBytes("0008"));
      headerEnum.AddRange(BitConverter.GetBytes((uint)0));
      binaryDBWriter.Write(headerEnum.ToArray());
    }

    private void WriteEntry(RecordType type, List<byte> entryByteList) {
      List<byte> typeByteList = new List<byte>();
      typeByteList.Add((byte)type);
      typeByteList.Add(0);
      // The length counts the payload, the type byte, the zero byte and the 2-byte length field
      // itself. A 10-byte payload gives 14, written as length, type, 0, then the payload.
      typeByteList.InsertRange(0, BitConverter.GetBytes((ushort)(entryByteList.Count + typeByteList.Count + 2)));
      binaryDBWriter.Write(typeByteList.ToArray());
      binaryDBWriter.Write(entryByteList.ToArray());
    }

    public DataBaseWriter(DataBase db) {
      this.db = db;
    }

    /// <summary>
    /// Releases the writer if Close was never called.
    /// </summary>
    ~DataBaseWriter() {
      if (binaryDBWriter != null) Close();
    }

    public void WriteDirectories(List<DirectoryInfoDecorator> dirs) {
      for (int i = 0; i < dirs.Count; i++) {
        if (terminate) return;
        // Progress is reported at items 0, 7, 14 and so on. With 50 items, item 14 reports 1400 /
        // 50 = 28 percent.
        if (i % 7 == 0)
          ReportProgress((i * 100) / dirs.Count, "Writing directories ... ");
        WriteEntry(RecordType.RECORDTYPE_FOLDER, dirs[i].ToGateWayByteStream());
      }
    }

    public void WriteFiles(List<FileInfoDecorator> files) {
      for (int i = 0; i < files.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / files.Count, "Writing files ... ");
        WriteEntry(RecordType.RECORDTYPE_FILE, files[i].ToGateWayByteStream());
      }
    }

    public void WritePlayLists(List<FileInfoDecorator> playlists) {
      for (int i = 0; i < playlists.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / playlists.Count, "Writing playlists ... ");
        WriteEntry(RecordType.RECORDTYPE_PLS, playlists[i].ToGateWayByteStream());
      }
    }

    public void WriteSongs(List<Song> songs) {
      for (int i = 0; i < songs.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / songs.Count, "Writing songs ... ");
        WriteEntry(RecordType.RECORDTYPE_SONG, songs[i].ToGateWayByteStream());
      }
    }

    public void WriteArtists(ArtistsContainer artists) {
      for (int i = 0; i < artists.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / artists.Count, "Writing artists ... ");
        WriteEntry(RecordType.RECORDTYPE_ARTISTSTR, artists[i].ToGateWayByteStream());
      }
    }

    public void WriteAlbums(AlbumContainer albums) {
      for (int i = 0; i < albums.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / albums.Count, "Writing albums ... ");
        WriteEntry(RecordType.RECORDTYPE_ALBUMSTR, albums[i].ToGateWayByteStream());
      }
    }

    public void WriteTitles(TitleContainer titles) {
      for (int i = 0; i < titles.Count; i++) {
        if (terminate) return;
        if (i % 7 == 0)
          ReportProgress((i * 100) / titles.Count, "Writing titles ... ");
        WriteEntry(RecordType.RECORDTYPE_TITLESTR, titles[i].ToGateWayByteStream());
      }
    }
    
    public void WriteContent() {

      List<DirectoryInfoDecorator> dirs = db.Directories;
      if (dirs.Count > 0) WriteDirectories(db.Directories);
      if (terminate) return;

      List<FileInfoDecorator> files = db.Files;
      if (files.Count > 0) WriteFiles(db.Files);
      if (terminate) return;

      List<FileInfoDecorator> playlists = db.Playlists;
      if (playlists.Count > 0) {
        // AllPlaylists does not sort, so playlists are ordered here before writing.
        playlists.Sort(new FileInfoDecoratorComparer());
        WritePlayLists(playlists);
      }
      if (terminate) return;

      if (db.Songs.Count > 0) {
        db.Songs.Sort();
        WriteSongs(db.Songs);
      }
      if (terminate) return;

      // Each container is sorted just before its section, so records come out in sort order, not
      // id order.
      if (db.Artists.Count > 0) {
        db.Artists.Sort();
        WriteArtists(db.Artists);
      }
      if (terminate) return;

      if (db.Albums.Count > 0) {
        db.Albums.Sort();
        WriteAlbums(db.Albums);
      }
      if (terminate) return;

      if (db.Songs.Count > 0) {
        db.Titles.Sort();
        WriteTitles(db.Titles);
      }
      if (terminate) return;
    }

    public void Open() {
      // The file name is the root directory's text followed by GW_DBA.BIN, and FileMode.Create
      // overwrites an existing file. The header is written at once, so every section must come
      // after Open.
      string DBFilePath = db.Root.DecoratedDirectoryInfo.Root + "GW_DBA.BIN";
      FileStream DBFile = new FileStream(DBFilePath, FileMode.Create);
      binaryDBWriter = new BinaryWriter(DBFile, Encoding.ASCII);
      WriteHeader();
    }

    public void Close() {
      // Setting the field to null makes a second Close, or the finalizer, do nothing.
      if (binaryDBWriter != null) {
        binaryDBWriter.Close();
        binaryDBWriter = null;
      }
    }

    public void Write() {
      // Open runs outside the try, so if the file cannot be created the exception comes before
      // there is anything to close.
      Open();
      try {
        WriteContent();
      }
      finally {
        Close();
      }
    }
  }
}
