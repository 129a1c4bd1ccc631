/*
 * Holds albums as numbered keys and turns each into a database record; AlbumContainer numbers new
 * albums from 1 and returns the existing album when a repeated key is added.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace GatewayDataBase {
  public class Album : IComparable<Album>, IGateWayByteStream {

    public readonly uint Id;
    public readonly AlbumKey AlbumKey;

    public Album(uint Id, AlbumKey AlbumKey) {
      this.Id = Id;
      this.AlbumKey = AlbumKey;
    }

    /// <summary>
    /// Albums without a key sort first, and two keyless albums compare equal.
    /// </summary>
    public int CompareTo(Album other) {
      if (this.AlbumKey == null) {
        if (other.AlbumKey == null)
          return 0;
        return -1;
      }
      else {
        if (other.AlbumKey == null)
          return 1;
      }
      return this.AlbumKey.CompareTo(other.AlbumKey);
    }

    /// <summary>
    /// The record is the id as 4 bytes, the Latin-1 name, then a zero terminator, so id 3 with
    /// "Abc" gives 8 bytes.
    /// </summary>
    public List<byte> ToGateWayByteStream() {
      List<byte> entryEnum = new List<byte>();
      entryEnum.AddRange(BitConverter.GetBytes(Id));
      entryEnum.AddRange(Encoding.Latin1.GetBytes(this.AlbumKey.Album));
      entryEnum.Add(0);
      return entryEnum;
    }
  }

  public class AlbumContainer : List<Album> {

    private uint counter = 1;

    public Album AddAlbum(string Album, ArtistsType Artists) {
      return AddAlbum(new AlbumKey(Album, Artists));
    }

    /// <summary>
    /// Searches the list one by one. Ids follow insertion order, so a later Sort does not renumber
    /// them.
    /// </summary>
    public Album AddAlbum(AlbumKey AlbumKey) {
      foreach (Album a in this) {
        if (a.AlbumKey.Equals(AlbumKey))
          return a;
      }
      Add(new Album(counter++, AlbumKey));
      return this[Count - 1];
    }
  }
}
