/*
 * Width and height in whole pixels, as needed for bitmap buffers.
 */
namespace IxleLia.Framework
{
    public struct Int32Size
    {
        public Int32Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
