/*
 * Holds artist lists as numbered records and writes them in the gateway byte format. The
 * constructor trims and sorts names, so the same set given in any order gives equal lists.
 * ArtistsContainer relies on Equals to reuse an existing record and hands out ids from 1 upward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GatewayDataBase
{
    public class ArtistsType : IEqualityComparer<ArtistsType>, IComparable<ArtistsType>, IGateWayByteStream
    {
        public readonly uint Id;
        public readonly List<string> Artists = new List<string>();
        /// <summary>
        /// Names are trimmed and sorted, so [" B", "A"] is stored as ["A", "B"] and matches a later
        /// ["A", "B"].
        /// </summary>
        public ArtistsType(uint Id, string[] Artists)
        {
            this.Id = Id;
            for (int i = 0; i < Artists.Length; i++)
            {
                this.Artists.Add(Artists[i].Trim());
            }
            this.Artists.Sort();
        }
        /// <summary>
        /// Joins the sorted names with " / ", e.g. "A / B"; an empty list gives an empty string.
        /// </summary>
        public string ArtistsString
        {
            get
            {
                if (Artists.Count == 0)
                {
                    return "";
                }
                string Buffer = Artists[0];
                for (int i = 1; i < Artists.Count; i++)
                {
                    Buffer += " / " + Artists[i];
                }
                return Buffer;
            }
        }
        /// <summary>
        /// Compares the sorted lists ordinally and case-sensitively while ignoring Id, so records
        /// with different ids can be equal.
        /// </summary>
        public bool Equals(ArtistsType x, ArtistsType y)
        {
            if (x.Artists.Count != y.Artists.Count)
            {
                return false;
            }
            for (int i = 0; i < x.Artists.Count; i++)
            {
                if (x.Artists[i] != y.Artists[i])
                {
                    return false;
                }
            }
            return true;
        }
        public override bool Equals(object obj)
        {
            return Equals(this, (ArtistsType)obj);
        }
        /// <summary>
        /// Hashes the joined string, so lists that are equal under Equals get equal hashes.
        /// </summary>
        public int GetHashCode(ArtistsType Artists)
        {
            return Artists.ArtistsString.GetHashCode();
        }
        public override int GetHashCode()
        {
            return GetHashCode(this);
        }
        /// <summary>
        /// Compares names pairwise ignoring case, then puts the shorter list first; lists differing
        /// only in case give 0 though Equals is false.
        /// </summary>
        public int CompareTo(ArtistsType other)
        {
            for (int i = 0; i < Artists.Count && i < other.Artists.Count; i++)
            {
                int r = CultureInfo.InvariantCulture.CompareInfo.Compare(Artists[i], other.Artists[i], CompareOptions.OrdinalIgnoreCase);
                if (r != 0) return r;
            }
            if (Artists.Count < other.Artists.Count) return -1;
            if (Artists.Count > other.Artists.Count) return 1;
            return 0;
        }
        public List<byte> ToGateWayByteStream()
        {
            List<byte> Buffer = new List<byte>();

            // BitConverter writes the 4-byte id in the machine's byte order.
            Buffer.AddRange(BitConverter.GetBytes(Id));
            // Characters outside Latin-1 cannot be represented. The trailing zero terminates the
            // string.
            Buffer.AddRange(Encoding.Latin1.GetBytes(this.ArtistsString));
            Buffer.Add(0);

            return Buffer;
        }
    }
    public class ArtistsContainer : List<ArtistsType>
    {
        /// <summary>
        /// Next id to hand out. It advances only when a new record is added, so ids stay
        /// consecutive from 1.
        /// </summary>
        uint counter = 1;
        /// <summary>
        /// Runs a linear search: builds a candidate, but returns the first existing equal record
        /// instead, keeping that record's id.
        /// </summary>
        public ArtistsType AddArtists(string[] Artists)
        {
            ArtistsType Buffer = new ArtistsType(counter, Artists);
            foreach (ArtistsType a in this)
            {
                if (a.Equals(Buffer))
                {
                    return a;
                }
            }
            Add(Buffer);
            counter++;
            return Buffer;
        }
    }
}
