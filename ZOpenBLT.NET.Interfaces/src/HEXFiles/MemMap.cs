using System;
using System.Collections.Generic;

namespace ZOpenBLT.NET.HEXFiles
{
    /// <summary>
    /// A firmware image as runs of bytes at addresses. Adjacent data is kept as one segment, and
    /// segments stay sorted by address.
    /// </summary>
    public class MemMap
    {
        private readonly List<MemSegment> _segments = new List<MemSegment>();

        /// <summary>
        /// The segments in ascending address order; none overlap.
        /// </summary>
        public IList<MemSegment> Segments
        {
            get { return _segments.AsReadOnly(); }
        }

        /// <summary>
        /// Adds data at the address, joining it to a segment it continues or precedes. Returns false
        /// and adds nothing when the data overlaps data already in the map.
        /// </summary>
        public bool Add(uint address, byte[] data)
        {
            if (data.Length == 0)
                return true;
            ulong end = (ulong)address + (ulong)data.Length;
            int index = 0;
            while (index < _segments.Count && _segments[index].End <= address)
                index++;
            if (index < _segments.Count && _segments[index].Address < end)
                return false;

            if (index > 0 && _segments[index - 1].End == address)
            {
                _segments[index - 1].Append(data);
                if (index < _segments.Count && _segments[index].Address == end)
                {
                    _segments[index - 1].Append(_segments[index].Data);
                    _segments.RemoveAt(index);
                }
            }
            else if (index < _segments.Count && _segments[index].Address == end)
            {
                _segments[index] = new MemSegment(address, data).Append(_segments[index].Data);
            }
            else
            {
                _segments.Insert(index, new MemSegment(address, data));
            }
            return true;
        }
    }

    /// <summary>
    /// One contiguous run of image bytes.
    /// </summary>
    public class MemSegment
    {
        private readonly List<byte> _data;

        public MemSegment(uint address, byte[] data)
        {
            Address = address;
            _data = new List<byte>(data);
        }

        public uint Address { get; private set; }

        public byte[] Data
        {
            get { return _data.ToArray(); }
        }

        /// <summary>
        /// First address after the segment.
        /// </summary>
        public ulong End
        {
            get { return (ulong)Address + (ulong)_data.Count; }
        }

        internal MemSegment Append(byte[] data)
        {
            _data.AddRange(data);
            return this;
        }
    }
}
