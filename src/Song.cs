/*
 * Represents one song that ties a file to shared album, artist and title records. Sorting goes by
 * album, then track, then file name. Serialization writes the referenced ids and uses 0 where a
 * reference is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GatewayDataBase
{
    public class Song : IComparable<Song>, IGateWayByteStream
    {
        public readonly FileInfoDecorator File;
        public Album Album;
        public ArtistsType Artists;
        public TitleType Title;
        /// <summary>
        /// Starts at 1 unless the caller sets it.
        /// </summary>
        public uint Track = 1;
        public Song(FileInfoDecorator File)
        {
            this.File = File;
        }
        /// <summary>
        /// A song without an album sorts before any song with one; two album-less songs fall
        /// through to the track comparison.
        /// </summary>
        public int CompareTo(Song other)
        {
            {
                int i;
                if (null == Album)
                {
                    if (null != other.Album)
                        return -1;
                }
                else
                {
                    if (null == other.Album)
                        return 1;
                    if (0 != (i = Album.CompareTo(other.Album)))
                        return i;
                }
            }
            {
                int i = Track.CompareTo(other.Track);
                if (0 != i)
                    return i;
            }
            // Final tie-breaker: the bare file name, ordinal and ignoring case.
            return CultureInfo.InvariantCulture.CompareInfo.Compare(File.DecoratedFileInfo.Name, other.File.DecoratedFileInfo.Name, CompareOptions.OrdinalIgnoreCase);
        }
        public List<byte> ToGateWayByteStream()
        {
            List<byte> Buffer = new List<byte>();

            Buffer.AddRange(BitConverter.GetBytes(File.Id));
            Buffer.AddRange(BitConverter.GetBytes(Artists == null ? (uint)0 : Artists.Id));
            Buffer.AddRange(BitConverter.GetBytes(Album == null ? (uint)0 : Album.Id));
            Buffer.AddRange(BitConverter.GetBytes(Title == null ? (uint)0 : Title.Id));
            Buffer.AddRange(BitConverter.GetBytes(Track));
            // The record ends with two 2-byte zeros and a 4-byte zero; this method never writes
            // other values there.
            Buffer.AddRange(BitConverter.GetBytes((ushort)0));
            Buffer.AddRange(BitConverter.GetBytes((ushort)0));
            Buffer.AddRange(BitConverter.GetBytes((uint)0));

            return Buffer;
        }
    }
}
