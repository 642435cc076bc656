using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ImageSource = System.Windows.Media.ImageSource;
using IxleLia.Audio;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI.Extensions;

namespace IxleLia.UI.Controls
{ 
    /// <summary>
    /// Keeps the last rendered waveform as fixed-width image tiles, each tagged with the time span
    /// it covers, and reuses the tiles whose grid slot still lines up when the view scrolls, so
    /// only the uncovered slots are rendered again.
    /// </summary>
    internal class TiledWaveformRenderer
    {
        Size _renderSize;
        WaveformTile[] _tiles;
        Deck _deck;
        FrameworkElement _frameworkElement;
        Danceability.AudioEngine.WaveRenderArgs _renderArgs;
        int _frameCount;
        int _renderCount;
        bool _isRendering;
        bool _pendingRender;
        bool _invalidBitmap;
        bool _flushCacheOnNextUpdate;
        DrawingParameters _fallbackDrawingParameters;
        TaskScheduler _highPriorityUIThread;
        double _time;
        double _avgTimeDelta;

        public int SkippedFramesCount;

        public TiledWaveformRenderer(FrameworkElement frameworkElement)
        {
            this._frameworkElement = frameworkElement;

            // Continuations scheduled here run on the dispatcher that is current when the renderer
            // is built, at Send priority, so the renderer must be created on the UI thread of the
            // element it draws into.
            var contextSwitch =  new System.Threading.Tasks.Schedulers.DispatcherTaskScheduler(Dispatcher.CurrentDispatcher, DispatcherPriority.Send);
            this._highPriorityUIThread = contextSwitch;
        }

        double _scaleFactor = 1.0;
        public double ScaleFactor
        {
            get { return this._scaleFactor; }
            set
            {
                if(_scaleFactor != value)
                {
                    // Zero or negative scale factors are ignored because GetDpiFactor divides by
                    // this value.
                    if (value > 0.0)
                    {
                        _scaleFactor = value;
                        FlushCache();
                    }
                }
            }
        }

        double _opacity = 1.0;
        public double Opacity
        {
            get { return this._opacity; }
            set
            {
                if (_opacity != value)
                {
                    // Values outside 0 to 1 are ignored, not clamped, so the previous opacity
                    // stays.
                    if (value >= 0.0 && value <= 1.0)
                    {
                        _opacity = value;
                        Update();
                    }
                }
            }
        }

        Point _absolutePosition;
        public Point AbsolutePosition
        {
            get { return _absolutePosition; }
            set
            {
                if(!_absolutePosition.Equals(value))
                {
                    _absolutePosition = value;
                    this.FlushCache();
                }
            }
        }
        public Danceability.AudioEngine.WaveRenderArgs RenderArgs
        {
            get
            {
                return this._renderArgs;
            }
            set
            {
                _renderArgs = value;
                this.Update();
            }
        }

        /// <summary>
        /// Sets render arguments.
        /// </summary>
        /// <param name="renderArgs">Wav render arguments.</param>
        /// <param name="invalidateCurrentBitmap">Whether to update latest bitmap to incorporate current settings.</param>
        /// <param name="waitForUpdate">Whether to wait for update to complete asynchronously.</param>
        public void SetRenderArgs(Danceability.AudioEngine.WaveRenderArgs renderArgs, bool invalidateCurrentBitmap, bool waitForUpdate)
        {
            _renderArgs = renderArgs;

            if (invalidateCurrentBitmap)
            {
                InvalidateCurrentBitmap(waitForUpdate);
            }
            else
            {
                Update(waitForUpdate);
            }
        }

        public void Update(bool waitForUpdate = false)
        {
            // The flag is set before the check so that a render loop already running picks up this
            // request on its next pass, without a second loop being started.
            _pendingRender = true;
            InvalidateVisual();

            if (!_isRendering)
            {
                BeginBitmapUpdate(waitForUpdate);
            }
        }

        public void InvalidateCurrentBitmap(bool waitForUpdate = false)
        {
            // Dropping tiles and fallback parameters stops any in-flight result from being stored:
            // the loop sees the flag after its await and runs again instead of keeping stale
            // images.
            _invalidBitmap = true;
            _tiles = null;
            _fallbackDrawingParameters = null;
            this.Update(waitForUpdate);
        }

        public void FlushCache()
        {
            // Several changes within one frame collapse into a single Update on the next frame
            // update.
            if (this._flushCacheOnNextUpdate)
            {
                // Don't want top spam so many requests to OnNextTick
                return;
            }

            this._flushCacheOnNextUpdate = true;

            EventHandler<RenderingEventArgs> onNextTick = null;
            onNextTick = (a, b) =>
            {
                CompositionTargetEx.FrameUpdating -= onNextTick;

                // Note, underlying code will also check this value, setting this flag is done as an optomization to suppress additional requests
                if (this._flushCacheOnNextUpdate)
                {
                    this.Update();
                }
                return;
            };

            CompositionTargetEx.FrameUpdating += onNextTick;
        }

        void InvalidateVisual()
        {
            // Inside a frame update the element can be invalidated at once; otherwise the
            // invalidation waits for the next frame update through a handler that removes itself.
            if (CompositionTargetEx.IsFrameUpdating)
            {
                InvalidateVisualInternal();
                return;
            }

            EventHandler<RenderingEventArgs> handler = null;
            handler = (a, b) =>
            {
                CompositionTargetEx.FrameUpdating -= handler;
                this.InvalidateVisualInternal();
                return;
            };
            CompositionTargetEx.FrameUpdating += handler;
        }

        void UpdateFps()
        {

            var time = CompositionTargetEx.RenderingTime.TotalSeconds;

            // The first sample only records the time; a repeated or earlier rendering time leaves
            // the average unchanged.
            if (this._time > 0.0 && time > this._time)
            {
                double delta = time - this._time;

                if (this._avgTimeDelta <= 0.0)
                {
                    this._avgTimeDelta = delta;
                }

                double timeDampingFactor = 0.01;
                // The damping grows with the relative jump between this delta and the average and
                // is capped at 0.05. For example, an average of 16 ms and a delta of 20 ms give
                // 4/18 = 0.22, square root 0.47, capped to 0.05, so the average moves to 16.2 ms.
                timeDampingFactor = Math.Abs(delta - this._avgTimeDelta) / (0.5 * (this._avgTimeDelta + delta));
                timeDampingFactor = Math.Pow(timeDampingFactor, 0.5);
                timeDampingFactor = Math.Min(timeDampingFactor, 0.05);
                this._avgTimeDelta += (delta - this._avgTimeDelta) * timeDampingFactor;
            }

            this._time = time;
        }

        void InvalidateVisualInternal()
        {
            _frameworkElement.InvalidateVisual();
        }
       
        /// <summary>
        /// Loops while requests keep arriving. Everything read from fields is copied at the top of
        /// each pass, so changes made during the await are handled by the next pass. Being async
        /// void, exceptions are not returned to the caller.
        /// </summary>
        async void BeginBitmapUpdate(bool runSynchronously)
        {
            try
            {
                this._isRendering = true;
                while (this._pendingRender)
                {
                    if (this._invalidBitmap)
                    {
                        this._invalidBitmap = false;
                    }
                    this._pendingRender = false;

                    var bitmapSize = GetRequiredBitmapSize();

                    Danceability.AudioEngine.WaveRenderArgs waveRenderArgs = null;
                    if (this._renderArgs != null)
                    {
                        // The copy is modified per tile below, so the shared render arguments are
                        // left untouched.
                        waveRenderArgs = this._renderArgs.ShallowCopy();
                    }
                    Deck waveformDeck = _deck;


                    // Captured for use in UI context
                    //
                    var viewRange = new ViewRange(0.0, 1.0);
                    if (waveRenderArgs != null)
                    {
                        viewRange = new ViewRange(waveRenderArgs.TimeStart, waveRenderArgs.TimeEnd);
                    }
                    ImageSource[] images = null;


                    var tileCount = 1;
                    var pixelsPerSecond = 1.0;
                    var tile1 = 0;
                    var tile2 = 0;

                    var tileWidth = 128;
                    var tileExtraWidth = 1; // extra column to make stitching less visible

                    var tileTimeOffset = 0.0;
                    int[] tileFlags = null;
                    IList<WaveformTile> reusableTiles = null;


                    var analyzingWaveform = (waveformDeck != null) && waveformDeck.IsAnalyzingWaveform;
                    var overdraw = 0.14;
                    var extraBackEdge = 0.14;
                    // While the waveform is still being analysed, the back edge margin becomes
                    // twice the overdraw, so more tiles ahead of the view are covered.
                    if (analyzingWaveform) {
                        extraBackEdge = 2.0 * overdraw;
                    }

                    if ((waveRenderArgs != null) && (waveformDeck != null) && (bitmapSize.Width > 0) && (bitmapSize.Height > 0)
                        && (waveRenderArgs.TimeEnd > waveRenderArgs.TimeStart))
                    {
                        // Tiles are drawn without the cursor; Render draws it on top so that
                        // moving the cursor never makes a tile stale.
                        waveRenderArgs.EnableCursor = false;

                        var existingTiles = _tiles;


                        var rangeWidthSeconds = waveRenderArgs.TimeEnd - waveRenderArgs.TimeStart;
                        var rangeStart = waveRenderArgs.TimeStart - rangeWidthSeconds * overdraw;
                        var rangeEnd = waveRenderArgs.TimeEnd;
                        var minX = 0.0;
                        var maxX = bitmapSize.Width;

                        // ReSharper disable once UselessBinaryOperation
                        var dpiFactor = 1.0 / GetDpiFactor();

                        pixelsPerSecond = bitmapSize.Width / rangeWidthSeconds;

                        

                        reusableTiles = new List<WaveformTile>();
                        var numNewTiles = 0;

                        if ((existingTiles != null) && (existingTiles.Count() > 0))
                        {
                            var existingPixelsPerSecond = 0.0;
                            if (existingTiles[0].ViewRange.End > existingTiles[0].ViewRange.Start)
                            {
                                existingPixelsPerSecond = existingTiles[0].Image.Width / (existingTiles[0].ViewRange.End - existingTiles[0].ViewRange.Start);
                            }

                            // Tiles are reused only if the zoom matches to within 1/10000 of
                            // pixels per second, no flush is pending and the height is the same.
                            // Their first start time becomes the grid origin, so new tiles line up
                            // with the old ones.
                            if ((Math.Abs(existingPixelsPerSecond - pixelsPerSecond) < pixelsPerSecond / 10000.0)
                                && !_flushCacheOnNextUpdate
                                && (existingTiles[0].Image != null)
                                && (existingTiles[0].Image.Height == bitmapSize.Height))
                            {
                                tileTimeOffset = existingTiles[0].ViewRange.Start;

                                minX = ((rangeStart - tileTimeOffset) * pixelsPerSecond) - 2.0; // offset for filter edge
                                // Clamped to half the int range so the later floor and ceiling
                                // casts to int cannot overflow.
                                minX = Math.Min(Math.Max(minX, int.MinValue / 2), int.MaxValue / 2);
                                // Covers the view width plus overdraw behind and the back edge
                                // margin ahead, with 3 extra pixels. For example, a 1000 px width
                                // with 0.14 and 0.14 gives 1.28 * 1000 + 3 = 1283 px past minX.
                                var maxX2 = minX + ((1.0 + extraBackEdge + overdraw) * maxX) + 3;

                                // The extra half tile on each side keeps partial tiles at the
                                // edges inside the range.
                                tile1 = (int)Math.Floor(minX / tileWidth - 0.5);
                                tile2 = (int)Math.Ceiling(maxX2 / tileWidth + 0.5);

                                tileCount = tile2 - tile1;
                                numNewTiles = tileCount;

                                if (tileCount > 0)
                                {
                                    tileFlags = new int[tileCount];
                                }

                                foreach (var tile in existingTiles)
                                {
                                    var tileStart = tile.ViewRange.Start;
                                    // The tile's start is snapped back to the nearest grid slot.
                                    // It is kept only if that snap moves it by less than a tenth
                                    // of a pixel and the slot is free, so duplicate old tiles fill
                                    // a slot once.
                                    var tileIndex = (int)Math.Floor(((tileStart - tileTimeOffset) * pixelsPerSecond / tileWidth) + 0.5);
                                    tileStart = tileIndex * tileWidth / pixelsPerSecond + tileTimeOffset;
                                    if ((tileIndex >= tile1) && (tileIndex < tile2) && (Math.Abs(tileStart - tile.ViewRange.Start) < 0.1 / pixelsPerSecond))
                                    {
                                        if (tileFlags[tileIndex - tile1] == 0)
                                        {
                                            tileFlags[tileIndex - tile1] = 1;
                                            --numNewTiles;

                                            reusableTiles.Add(tile);
                                        }
                                    }
                                }
                            }
                        }

                        // Cleared only after the reuse check above, so a pending flush forces
                        // every tile to be rendered again once.
                        _flushCacheOnNextUpdate = false;

                        if ((reusableTiles == null) || (reusableTiles.Count == 0))
                        {
                            // With nothing to reuse, the grid is anchored at the view start.
                            tileTimeOffset = viewRange.Start;

                            minX = ((rangeStart - tileTimeOffset) * pixelsPerSecond) - 2.0; // offset for filter edge
                            minX = Math.Min(Math.Max(minX, int.MinValue / 2), int.MaxValue / 2);
                            var maxX2 = minX + ((1.0 + +extraBackEdge + overdraw) * maxX) + 3;

                            tile1 = (int)Math.Floor(minX / tileWidth - 0.5);
                            tile2 = (int)Math.Ceiling(maxX2 / tileWidth + 0.5);

                            tileCount = tile2 - tile1;
                            numNewTiles = tileCount;
                            tileFlags = null;
                        }

                        // Each tile is rendered one column wider than the grid step, so that
                        // neighbouring tiles overlap by one pixel.
                        waveRenderArgs.Width = tileWidth + tileExtraWidth;
                        waveRenderArgs.Height = bitmapSize.Height;
                        waveRenderArgs.Pitch = Renderer.CalculatePitch(waveRenderArgs.Width);
                        waveRenderArgs.DpiScale = dpiFactor;

                        if (numNewTiles > 0)
                        {
                            Action<IntPtr[]> renderAction = buffer =>
                            {
                                var n = 0;

                                // The buffer index n advances only for slots not marked as reused,
                                // which matches the order of numNewTiles buffers and, later, of
                                // the returned images.
                                for (var tileIndex = 0; tileIndex < tileCount; ++tileIndex)
                                {
                                    if ((tileFlags != null) && (tileFlags[tileIndex] == 1))
                                    {
                                        continue;
                                    }
                                    var adjustedTileIndex = tile1 + tileIndex;
                                    waveRenderArgs.TimeStart = adjustedTileIndex * tileWidth / pixelsPerSecond + tileTimeOffset;
                                    waveRenderArgs.TimeEnd = ((adjustedTileIndex * tileWidth) + waveRenderArgs.Width) / pixelsPerSecond + tileTimeOffset;

                                    waveRenderArgs.Buffer = buffer[n];


                                    waveformDeck.RenderWave(waveRenderArgs);
                                    ++n;
                                }
                            };

                            if (!runSynchronously)
                            {
                                images = await Renderer.RenderMultipleAsync(waveRenderArgs.Width, bitmapSize.Height, numNewTiles, renderAction, this._highPriorityUIThread)
                                    .ScheduleAwait(this._highPriorityUIThread);
                            }
                            else
                            {
                                images = Renderer.RenderMultiple(waveRenderArgs.Width, bitmapSize.Height, numNewTiles, renderAction);
                            }
                        }
                    }
                    // Results rendered against settings invalidated during the await are thrown
                    // away, and the loop goes round again.
                    if (this._invalidBitmap)
                    {
                        this._pendingRender = true;
                    }
                    else
                    {
                        var newTiles = new List<WaveformTile>();

                        if (images != null)
                        {
                            var nt = 0;
                            // Walks the slots in the same order as renderAction, so image nt
                            // belongs to slot ti. A null image leaves that slot empty.
                            for (var ti = 0; ti < tileCount; ++ti)
                            {
                                if ((tileFlags != null) && (tileFlags[ti] == 1))
                                {
                                    continue;
                                }

                                if (nt >= images.Count())
                                {
                                    break;
                                }

                                var img = images[nt];
                                ++nt;

                                if (img != null)
                                {
                                    var padTile = new WaveformTile();
                                    var adjustedT1 = tile1 + ti;
                                    padTile.ViewRange = new ViewRange(adjustedT1 * tileWidth / pixelsPerSecond + tileTimeOffset,
                                        ((adjustedT1 * tileWidth) + waveRenderArgs.Width) / pixelsPerSecond + tileTimeOffset);

                                    padTile.Image = img;
                                    newTiles.Add(padTile);
                                }
                            }
                        }

                        if (reusableTiles != null)
                        {
                            foreach (var t in reusableTiles)
                            {
                                newTiles.Add(t);
                            }
                        }

                        // An empty list is stored as null, which Render treats as nothing to draw.
                        if (newTiles.Count() == 0)
                        {
                            newTiles = null;
                        }

                        this._tiles = newTiles?.ToArray();
                        ++this._frameCount;

                        // update ircached drawing parameters, which will be ued whenever our content should change
                        var drawingParameters = new DrawingParameters();
                        drawingParameters.Tiles = _tiles;
                        drawingParameters.ViewRange = viewRange;

                        _fallbackDrawingParameters = drawingParameters;


                        // only request update if our bitmaps haven't been invalidated since last request!
                        InvalidateVisual();

                        reusableTiles = null;
                    }
                }
            }
            finally
            {
                _isRendering = false;
            }
        }

        /// <summary>
        /// Gets or sets the size to render the waveform image at.
        /// </summary>
        public Size RenderSize
        {
            get { return _renderSize; }
            set { _renderSize = value; }
        }

        public Deck Deck
        {
            get { return this._deck; }
            set
            {
                if (this._deck != value)
                {
                    this._deck = value;
                    this.InvalidateVisual();
                }
            }
        }

        protected void Render(DrawingContext drawingContext, DrawingParameters drawingParameters)
        {
            double dpiFactor = GetDpiFactor();

            var absPos = GetAbsolutePosition();

            double opacity = this.Opacity;

            var p1 = new Point(absPos.X/dpiFactor, absPos.Y/dpiFactor);
            // The fractional part of the screen position, scaled back, is used as a sub-pixel
            // shift so that tiles land on whole device pixels.
            var p2 = new Point((Math.Round((double)p1.X) - p1.X) * dpiFactor, (Math.Round((double)p1.Y) - p1.Y) * dpiFactor);

            // Rounds position to integral position to avoid filtering artifacts, etc...
            var r2 = new Rect(new Point(), RenderSize);
            drawingContext.PushClip(new RectangleGeometry(r2, RoundingRadius, RoundingRadius));

            // The opacity layer is pushed only for partial opacity, and the matching Pop below
            // uses the same test, so the pushes and pops stay balanced.
            if (opacity > 0.0 && opacity < 1.0)
            {
                drawingContext.PushOpacity(opacity);
            }

            var viewRange = drawingParameters.ViewRange;

            if (opacity > 0.0)
            {
                foreach (var tile in drawingParameters.Tiles)
                {
                    var x1 = 0.0;
                    var tileStart = tile.ViewRange.Start;
                    var tileWidth = tile.ViewRange.End - tile.ViewRange.Start;
                    var ratio = tileWidth / (viewRange.End - viewRange.Start);
                    // Tiles are placed by time, not by index. For example, a tile starting 2 s
                    // into a 10 s view on an 800 px width is drawn at x = 160.
                    x1 = (tileStart - viewRange.Start) / (viewRange.End - viewRange.Start);
                    drawingContext.DrawImage(tile.Image, new Rect(new Point(x1 * RenderSize.Width + p2.X, p2.Y),
                        new Size(ratio * RenderSize.Width, RenderSize.Height)));
                }
            }

            if (drawingParameters.EnableCursor)
            {
                var cursorTime = drawingParameters.CursorTime;
                cursorTime = (cursorTime - viewRange.Start) / (viewRange.End - viewRange.Start) * RenderSize.Width;

                var penWidth = 1.75;
                drawingContext.DrawRectangle(Brushes.Red, null,
                    new Rect(cursorTime - penWidth / 2.0 + p2.X, 0, penWidth, RenderSize.Height));
            }

            if (opacity > 0.0 && opacity < 1.0)
            {
                drawingContext.Pop();
            }

            drawingContext.Pop();
        }

        public void Render(DrawingContext drawingContext)
        {
            ++this._renderCount;
            this.UpdateFps();

            // Draw bitmap as is, with no update                    
            if ((this._tiles != null) && (this._deck != null) && (this._deck.DeckState != DeckState.Empty))
            {
                var drawingParameters = new DrawingParameters();
                drawingParameters.Tiles = this._tiles;
                // Uses the current render arguments, not the ones the tiles were made with, so
                // scrolling moves the cached tiles at once before new ones arrive.
                drawingParameters.ViewRange = new ViewRange(this._renderArgs.TimeStart, this._renderArgs.TimeEnd);
                drawingParameters.EnableCursor = this._renderArgs.EnableCursor;
                drawingParameters.CursorTime = this._renderArgs.CursorTime;

                var minX = 1e9;
                var maxX = -1e9;

                foreach (var tile in this._tiles)
                {
                    minX = Math.Min(minX, tile.ViewRange.Start);
                    maxX = Math.Max(maxX, tile.ViewRange.End);
                }

                if (drawingParameters != null && drawingParameters.Tiles != null)
                {
                    var viewRange = drawingParameters.ViewRange;

                    this.Render(drawingContext, drawingParameters);
                    this._fallbackDrawingParameters = drawingParameters;

                    if (_drawTestSquare)
                    {
                        // debugging- not for release

                        drawingContext.DrawRectangle(((this._renderCount & 1) == 0) ? Brushes.Black : Brushes.White, null,
                            new Rect(new Point(), new Size(40, 40)));
                    }
                }
            }
            else
            {
                _fallbackDrawingParameters = null;
                var blankBrush = new SolidColorBrush(Colors.Black);
                blankBrush.Opacity = 0;
                drawingContext.DrawRectangle(blankBrush, null, new Rect(new Point(), RenderSize));
            }

            if (_drawTestSquare)
            {
                // debugging- not for release

                drawingContext.DrawRectangle(((this._renderCount & 1) == 0) ? Brushes.Black : Brushes.White, null,
                    new Rect(new Point(), new Size(40, 40)));
            }
        }

        public Point GetAbsolutePosition()
        {
            try
            {
                var window = this._frameworkElement.FindAncestor<Window>();
                if (window != null)
                {
                    // Any failure, such as no common ancestor, is swallowed and only the stored
                    // offset is returned.
                    var scrnP = this._frameworkElement.TransformToAncestor(window).Transform(new Point(0, 0));
                    return new Point(scrnP.X + this._absolutePosition.X, scrnP.Y + this._absolutePosition.Y);
                }
            }
            catch (Exception)
            {
            }

            return this._absolutePosition;
        }

        public double GetDpiFactor()
        {
            try
            {
                var source = PresentationSource.FromVisual(_frameworkElement);
                if (source == null)
                {
                    return 1.0;
                }
                var target = source.CompositionTarget;
                if (target == null)
                {
                    return 1.0;
                }
                var matrix = target.TransformToDevice;
                // Gives device-independent units per device pixel divided by ScaleFactor. For
                // example, at 150% DPI with scale 1 it is 1/1.5 = 0.667.
                return 1.0 / matrix.M11 / this.ScaleFactor;
            }
            catch (Exception)
            {
            }

            return 1.0 / this.ScaleFactor;
        }

        Int32Size GetRequiredBitmapSize()
        {
            var dpiFactor = GetDpiFactor();

            // restrict dimensions to at most MAX_BYTES
            var width = (int)((RenderSize.Width) / dpiFactor);
            // Dividing by the DPI factor turns the layout size into device pixels. For example,
            // 600 at a factor of 0.667 gives 900.
            var height = (int)((RenderSize.Height) / dpiFactor);

            // Width and height are clamped to at least 0 and at most 4096 and 1024 pixels.
            var qw = Math.Min(Math.Max(width, 0), _MaxSingledimension);
            height = Math.Min(Math.Max(height, 0), _MaxBitmapSize / 4);

            return new Int32Size(qw, height);
        }

        private const double RoundingRadius = 8.0;

        private const int _MaxSingledimension = 4096;

        private const int _MaxBitmapSize = 4096;

        private static bool _drawTestSquare = false;

        private static readonly RawBitmapRenderer Renderer = new RawBitmapRenderer(PixelFormats.Pbgra32);

    }

}
