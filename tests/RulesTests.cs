/*
 * Checks how artists and albums are matched and ordered, how songs sort, and which playlists Clean
 * keeps, using hand-made decorators.
 */
using System.IO;
using System.Collections.Generic;
using Xunit;

namespace GatewayDataBase.Tests {

  public class RulesTests {

    private static Song NewSong(DirectoryInfoDecorator dir, string name, Album album, uint track) {
      Song song = new Song(new FileInfoDecorator(1, dir, new FileInfo(Path.Combine(Path.GetTempPath(), name)), GateWayFileTypes.MPEG3));
      song.Album = album;
      song.Track = track;
      return song;
    }

    [Fact]
    public void ArtistsAlbumsAndSongsMatchAndOrder() {
      ArtistsContainer artists = new ArtistsContainer();
      ArtistsType ab = artists.AddArtists(new string[] { "B ", "A" });
      // Performer order and trailing spaces are expected not to matter when matching.
      Assert.Same(ab, artists.AddArtists(new string[] { "A", "B" }));
      ArtistsType lower = artists.AddArtists(new string[] { "a", "B" });
      // Matching is case-sensitive, so "a" gives a second entry with id 2, while comparing ignores
      // case and gives 0.
      Assert.NotSame(ab, lower);
      Assert.Equal(2u, lower.Id);
      Assert.Equal(0, ab.CompareTo(lower));
      // A single "A" sorts before the pair.
      Assert.True(artists.AddArtists(new string[] { "A" }).CompareTo(ab) < 0);

      AlbumContainer albums = new AlbumContainer();
      Album album = albums.AddAlbum(" Album ", ab);
      // Album names are expected to be trimmed, and the same name with other artists counts as
      // another album.
      Assert.Same(album, albums.AddAlbum("Album", ab));
      Assert.NotSame(album, albums.AddAlbum("Album", lower));
      Album zebra = albums.AddAlbum("zebra", ab);

      DirectoryInfoDecorator dir = new DirectoryInfoDecorator(1, null, new DirectoryInfo(Path.GetTempPath()));
      Song noAlbum = NewSong(dir, "z.mp3", null, 9);
      Song first = NewSong(dir, "a.mp3", album, 1);
      Song second = NewSong(dir, "B.mp3", album, 1);
      Song later = NewSong(dir, "0.mp3", album, 2);
      Song last = NewSong(dir, "1.mp3", zebra, 1);
      List<Song> songs = new List<Song> { last, later, second, noAlbum, first };
      songs.Sort();
      // Songs without an album come first, then by album, track and, within a track, file name
      // ignoring case, so "a.mp3" precedes "B.mp3".
      Assert.Equal(new Song[] { noAlbum, first, second, later, last }, songs.ToArray());
    }

    [Fact]
    public void PlaylistsNeedExistingEntriesAndSkipOtherLines() {
      string folder = Directory.CreateTempSubdirectory("gwdb").FullName;
      File.WriteAllText(Path.Combine(folder, "a.mp3"), "");
      // Comment lines, other keys, a lower-case "file1" key and a leading space are expected to be
      // skipped or tolerated, so both of these files still find a.mp3.
      File.WriteAllText(Path.Combine(folder, "comments.m3u"), "#EXTM3U\n#EXTINF:1,A\na.mp3\n");
      File.WriteAllText(Path.Combine(folder, "only-comments.m3u"), "#EXTM3U\n");
      File.WriteAllText(Path.Combine(folder, "lines.pls"), "[playlist]\nNumberOfEntries=1\nfile1= a.mp3\nTitle1=B\n");
      DirectoryInfoDecorator dir = new DirectoryInfoDecorator(1, null, new DirectoryInfo(folder));
      uint id = 1;
      foreach (FileInfo fi in dir.DecoratedDirectoryInfo.GetFiles())
        new FileInfoDecorator(id++, dir, fi, fi.Extension == ".mp3" ? GateWayFileTypes.MPEG3 : GateWayFileTypes.PLAYLIST);
      dir.Clean();
      // The folder is deleted only after Clean, since the kept playlists must find a.mp3.
      Directory.Delete(folder, true);

      Assert.Equal(2, dir.Playlists.Count);
      Assert.DoesNotContain(dir.Playlists, delegate (FileInfoDecorator p) { return p.DecoratedFileInfo.Name == "only-comments.m3u"; });
    }
  }
}
