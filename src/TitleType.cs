/*
 * Stores song titles with ids and writes each one as its id followed by its zero-terminated
 * Latin-1 text; the container numbers titles from 1.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace GatewayDataBase {

  public class TitleType : IComparable<TitleType>, IGateWayByteStream {

    public readonly string Title;
    public readonly uint Id;

    public TitleType(uint Id, string Title) {
      this.Id = Id;
      if (Title != null)
        this.Title = Title.Trim();
    }

    /// <summary>
    /// Compares ordinally while ignoring case, so "abc" and "ABC" compare equal.
    /// </summary>
    public int CompareTo(TitleType other) {
      return CultureInfo.InvariantCulture.CompareInfo.Compare(this.Title, other.Title, CompareOptions.OrdinalIgnoreCase);
    }

    public List<byte> ToGateWayByteStream() {
      List<byte> entryEnum = new List<byte>();
      entryEnum.AddRange(BitConverter.GetBytes(this.Id));
      entryEnum.AddRange(Encoding.Latin1.GetBytes(this.Title));
      entryEnum.Add(0);
      return entryEnum;
    }
  }

  public class TitleContainer : List<TitleType> {
    private uint counter = 1;
    /// <summary>
    /// Appends every title, even a repeated one, with the next id.
    /// </summary>
    public TitleType AddTitle(string Title) {
      Add(new TitleType(counter++, Title));
      return this[Count - 1];
    }
  }
}
