/*
 * Renders raw pixels into memory-mapped sections and wraps each section as a frozen WPF bitmap.
 * Each method sizes a buffer of pitch times height bytes and creates a uniquely named
 * memory-mapped file and view per image. It then pins the view pointer, passes the raw address to
 * a caller-supplied drawing callback, releases the pointer and builds an InteropBitmap over the
 * same section. RenderAsync and RenderMultipleAsync draw on the WaveformRender scheduler, while
 * RenderMultiple draws on the calling thread. The pixel format chosen at construction fixes the
 * bytes per pixel for every pitch calculation.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using IxleLia.Framework.Extensions;

namespace IxleLia.UI.Controls
{
    internal class RawBitmapRenderer
    {
        /// <summary>
        /// Used both for the pitch and for creating the bitmap, so the callback must write pixels
        /// in this format.
        /// </summary>
        private PixelFormat _format;

        public RawBitmapRenderer(PixelFormat format)
        {
            this._format = format;
        }

        public async Task<ImageSource> RenderAsync(int width, int height, Action<IntPtr> render)
        {
            int pitch = this.CalculatePitch(width);

            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException();
            }

            // At 32 bits per pixel, width 101 and height 50 give pitch 416 and a capacity of 20800
            // bytes.
            uint capacity = (uint)(pitch * height);

            // Create file and create a view of file and memory
            using (var file = MemoryMappedFile.CreateNew(Guid.NewGuid().ToString(), capacity))
            using (var section = file.CreateViewAccessor())
            {
                // Sets the view handle's byte length, which AcquirePointer needs before it can
                // hand out a pointer.
                section.SafeMemoryMappedViewHandle.Initialize(capacity);

                // draw to memory
                return await Task.Factory.StartNew(() =>
                {
                    unsafe
                    {
                        byte* ptr = null;
                        try
                        {
                            section.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
                            var buffer = (IntPtr)ptr;
                            // The callback may use the address only during this call, and the
                            // pointer is released in finally even if the callback throws.
                            render(buffer);
                        }
                        finally
                        {
                            section.SafeMemoryMappedViewHandle.ReleasePointer();
                        }
                    }

                    // Draw memory to screen
                    var bitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(file.SafeMemoryMappedFileHandle.DangerousGetHandle(), width, height, this._format, pitch, 0);
                    // Nearest-neighbor scaling keeps individual pixels sharp when the image is
                    // stretched.
                    RenderOptions.SetBitmapScalingMode(bitmap, BitmapScalingMode.NearestNeighbor);
                    // Freezing lets the bitmap, which is created on the render thread, be used
                    // from the UI thread.
                    bitmap.Freeze();

                    // The resulting task is passed through ScheduleAwait with the high-priority UI
                    // scheduler before it is awaited.
                    return bitmap;
                }, CancellationToken.None, TaskCreationOptions.None, Schedulers.WaveformRender).ScheduleAwait(Schedulers.HighPriorityUIThread);
            }
        }

        /// <summary>
        /// Unlike RenderAsync, the caller chooses through returnScheduler the scheduler the result
        /// is passed on with.
        /// </summary>
        public async Task<ImageSource[]> RenderMultipleAsync(int width, int height, int renderCount, Action<IntPtr[]> render, TaskScheduler returnScheduler)
        {
            int pitch = this.CalculatePitch(width);

            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException();
            }

            uint capacity = (uint)(pitch * height);

            // Each image gets its own file and view. A renderCount of zero gives empty arrays, an
            // empty pointer array for the callback and an empty result.
            var files = new MemoryMappedFile[renderCount];
            var sections = new MemoryMappedViewAccessor[renderCount];

            for (int i = 0; i < renderCount; ++i)
            {
                files[i] = MemoryMappedFile.CreateNew(Guid.NewGuid().ToString(), capacity);
            }

            for (int i = 0; i < renderCount; ++i)
            {
                sections[i] = files[i].CreateViewAccessor();
                sections[i].SafeMemoryMappedViewHandle.Initialize(capacity);
            }
            
            // draw to memory
            return await Task.Factory.StartNew(() =>
            {
                // All pointers are acquired before the single callback, so ptrs[i] is the buffer
                // that becomes bitmaps[i], and each holds pitch times height bytes.
                IntPtr[] ptrs = new IntPtr[renderCount];
                try
                {
                    for (int i = 0; i < renderCount; ++i)
                    {
                        unsafe
                        {
                            byte* ptr = null;
                            sections[i].SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
                            ptrs[i] = (IntPtr)ptr;
                        }
                    }

                    render(ptrs);
                }
                finally
                {
                    for (int i = 0; i < renderCount; ++i)
                    {
                        sections[i].SafeMemoryMappedViewHandle.ReleasePointer();
                    }
                }

                // Draw memory to screen
                var bitmaps = new ImageSource[renderCount];
                for (int i = 0; i < renderCount; ++i)
                {
                    var bitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(files[i].SafeMemoryMappedFileHandle.DangerousGetHandle(), width, height, _format, pitch, 0);
                    RenderOptions.SetBitmapScalingMode(bitmap, BitmapScalingMode.NearestNeighbor);
                    bitmap.Freeze();
                    bitmaps[i] = bitmap;
                }

                // Views and files are disposed only after every bitmap has been created from its
                // section.
                foreach (var section in sections)
                {
                    section.Dispose();
                }
                foreach (var file in files)
                {
                    file.Dispose();
                }

                return bitmaps;
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.WaveformRender).ScheduleAwait(returnScheduler);
        }

        /// <summary>
        /// Follows the same steps as RenderMultipleAsync, but all on the calling thread, and
        /// returns the bitmaps directly.
        /// </summary>
        public unsafe ImageSource[] RenderMultiple(int width, int height, int renderCount, Action<IntPtr[]> render)
        {
            int pitch = this.CalculatePitch(width);

            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException();
            }

            uint capacity = (uint)(pitch * height);

            var files = new MemoryMappedFile[renderCount];
            var sections = new MemoryMappedViewAccessor[renderCount];

            for (int i = 0; i < renderCount; ++i)
            {
                files[i] = MemoryMappedFile.CreateNew(Guid.NewGuid().ToString(), capacity);
            }

            for (int i = 0; i < renderCount; ++i)
            {
                sections[i] = files[i].CreateViewAccessor();
                sections[i].SafeMemoryMappedViewHandle.Initialize(capacity);
            }

            // draw to memory
            IntPtr[] ptrs = new IntPtr[renderCount];
            try
            {
                for (int i = 0; i < renderCount; ++i)
                {
                    byte* ptr = null;
                    sections[i].SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
                    ptrs[i] = (IntPtr)ptr;
                }

                render(ptrs);
            }
            finally
            {
                for (int i = 0; i < renderCount; ++i)
                {
                    sections[i].SafeMemoryMappedViewHandle.ReleasePointer();
                }
            }

            // Draw memory to screen
            var bitmaps = new ImageSource[renderCount];
            for (int i = 0; i < renderCount; ++i)
            {
                var bitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(files[i].SafeMemoryMappedFileHandle.DangerousGetHandle(), width, height, _format, pitch, 0);
                RenderOptions.SetBitmapScalingMode(bitmap, BitmapScalingMode.NearestNeighbor);
                bitmap.Freeze();
                bitmaps[i] = bitmap;
            }

            foreach (var section in sections)
            {
                section.Dispose();
            }
            foreach (var file in files)
            {
                file.Dispose();
            }

            return bitmaps;
        }

        /// <summary>
        /// Rounds the row size up to a multiple of 16 bytes: 100 pixels at 32 bits is 400 bytes and
        /// stays 400, while 101 pixels is 404 bytes and becomes 416. Rows in each buffer start
        /// pitch bytes apart, so the callback must step by pitch rather than by width times bytes
        /// per pixel.
        /// </summary>
        public int CalculatePitch(int width)
        {
            return (((width * _format.BitsPerPixel) / 8) + 15) & ~15;
        } 
    }
}
