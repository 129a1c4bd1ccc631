/*
 * Gathers a directory tree from one root decorator, with the songs, artists, albums and titles
 * collected from it. The directory, file and playlist lists are rebuilt on every property read.
 */
using System.Collections.Generic;

namespace GatewayDataBase {
  public class DataBase {

    public readonly DirectoryInfoDecorator Root;
    public List<DirectoryInfoDecorator> Directories {
      get {
        // Root comes first, then its subdirectories depth-first in sorted order.
        List<DirectoryInfoDecorator> dirs = Root.AllDirectories();
        dirs.Insert(0, Root);
        return dirs;
      }
    }
    public List<FileInfoDecorator> Files { get { return Root.AllFiles(); } }
    public List<FileInfoDecorator> Playlists { get { return Root.AllPlaylists(); } }
    public readonly List<Song> Songs = new List<Song>();
    public readonly ArtistsContainer Artists = new ArtistsContainer();
    public readonly AlbumContainer Albums = new AlbumContainer();
    public readonly TitleContainer Titles = new TitleContainer();

    public DataBase(DirectoryInfoDecorator Root) {
      this.Root = Root;
    }
  }
}
