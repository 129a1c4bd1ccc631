/*
 * Pairs a trimmed album name with its artists. Equality and hashing use both, but ordering uses
 * the name alone, compared ordinally without case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GatewayDataBase {

  public class AlbumKey : IEqualityComparer<AlbumKey>, IComparable<AlbumKey> {

    /// <summary>
    /// A null name stays null. Other names lose surrounding whitespace, so " X " and "X" give the
    /// same name.
    /// </summary>
    public AlbumKey(string Album, ArtistsType Artists) {
      if (Album != null)
        this.Album = Album.Trim();
      this.Artists = Artists;
    }

    public bool Equals(AlbumKey x, AlbumKey y) {
      return x.Album == y.Album && x.Artists == y.Artists;
    }

    public override bool Equals(object obj) {
      return Equals(this, (AlbumKey)obj);
    }

    public int GetHashCode(AlbumKey albumKey) {
      return (albumKey.Album + albumKey.Artists.ArtistsString).GetHashCode();
    }

    public override int GetHashCode() {
      return GetHashCode(this);
    }

    /// <summary>
    /// Artists play no part here, so keys that differ only by artists compare as 0.
    /// </summary>
    public int CompareTo(AlbumKey other) {
      return CultureInfo.InvariantCulture.CompareInfo.Compare(this.Album, other.Album, CompareOptions.OrdinalIgnoreCase);
    }

    public readonly string Album;
    public readonly ArtistsType Artists;
  }
}
