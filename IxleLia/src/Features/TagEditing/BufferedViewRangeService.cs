/*
 * Widens the rows in view of a grid by a buffer on each side, kept within the list, so the rows
 * just out of view are ready when scrolled to.
 */
using System;

namespace IxleLia.Features.TagEditing
{
    public class Range
    {
        public int Start { get; set; }

        public int Size { get; set; }
    }

    public class BufferedViewRangeService<T>
    {
        private readonly int _buffer;

        public BufferedViewRangeService(int buffer)
        {
            _buffer = buffer;
        }

        public Range GetLoadRange(int position, int size, int count)
        {
            var start = Math.Max(0, position - _buffer);
            var end = Math.Min(count, position + size + _buffer);

            return new Range { Start = start, Size = Math.Max(0, end - start) };
        }
    }
}
