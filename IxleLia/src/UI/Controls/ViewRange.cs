using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using IxleLia.Framework.Extensions;

namespace IxleLia.UI.Controls
{
    [SuppressMessage("Microsoft.Design", "CA1066:ImplementIEquatableT")]
    public struct ViewRange
    {
        public static readonly ViewRange Empty;

        readonly double _end;
        readonly double _start;

        public ViewRange(ViewRange src)
        {
            this._start = src.Start;
            this._end = src.End;
        }

        public ViewRange(double start, double end)
        {
            if (double.IsNaN(start) || double.IsNaN(end))
            {
                start = end = 0;
            }

            this._start = start;
            this._end = end;
        }

        public Double Start{  get { return this._start; } }

        public double End { get { return this._end; } }

        public double Range { get { return this._end - this._start; } }

        public bool Equals(ViewRange src)
        {
            if (!src._start.Equals(this._start))
                return false;
            return src._end.Equals(this._end);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != typeof(ViewRange))
            {
                return false;
            }
            return Equals((ViewRange)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var startHash = this._start.GetHashCode();
                var endHash = this._end.GetHashCode();
                return (startHash*397) ^ endHash;
            }
        }

        public static bool operator ==(ViewRange left, ViewRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ViewRange left, ViewRange right)
        {
            return !left.Equals(right);
        }

        /// <param name="deltaZoomMagnitude">
        /// Magnitude to zoom by. i.e. A parameter of 3.0 would result in a range increase or
        /// decrease by factor of 2^3 = 8, a value of 0.0 would result in no zoom.
        /// </param>
        /// <param name="anchorTime">
        /// Time where the zoom is centered on. If set to double.NaN,
        /// final scale will be centered around middle of the view.
        /// </param>
        /// <param name="minRange">
        /// Minimum seconds to limit zoom to.
        /// </param>
        public ViewRange Zoom(double deltaZoomMagnitude, double anchorTime, double minRange)
        {
            if (double.IsNaN(anchorTime))
            {
                anchorTime = 0.5 * (this.Start + this.End);
            }
            double newRelPos = this.TimeToRelativePosition(anchorTime);
            // Positive magnitudes zoom in. The anchor keeps its relative place in the view unless
            // the start has to be clamped to 0.
            double factor = Math.Pow(2.0, -deltaZoomMagnitude);
            double newRange = this.Range * factor;
            if (newRange < minRange)
            {
                newRange = minRange;
            }
            
            double newStart = anchorTime - newRelPos * newRange;

            if(newStart < 0)
            {
                newStart = 0;
            }

            double newEnd = newStart + newRange;

            if(newStart == this.Start && newEnd == this.End)
                return this;

            return new ViewRange(newStart, newEnd);
        }

        public ViewRange Clip(double start, double end)
        {
            var newStart = this.Start;
            var newEnd = this.End;

            // The range is shifted first to keep its length, and cut only if it is wider than the
            // limits. For example, 8 to 18 clipped to 0 to 12 becomes 2 to 12.
            if (newStart < start)
            {
                newEnd += (start - newStart);
                newStart = start;
            }

            if (newEnd > end)
            {
                newStart -= (newEnd - end);
                newEnd = end;
            }

            if (newStart < start)
            {
                newStart = start;
            }
            if (newEnd > end)
            {
                newEnd = end;
            }

            if (newStart == this.Start && newEnd == this.End)
                return this;

            return new ViewRange(newStart, newEnd);
        }

        /// <summary>
        /// Used to interpolate between a ViewRange and its target. This is used to smoothly follow
        /// a time cursor.
        /// 
        /// InterpolationSpeed will be multiplied by 1.5 to keep its range between 0 and 1 and is less
        /// sensitive than value given. However once InterpolationSpeed is too high it may fluctuate
        /// rapidly between the current and target ranges.
        /// </summary>
        public ViewRange Interpolate(ViewRange target, double timestep)
        {
            if (timestep.IsCloseTo(0.0) || target == this)
            {
                return this;
            }

            // which part of the current toward which should view interpolate 
            double relPos = 0.5;

            {
                double rangeDiff = this.Range - target.Range;

                // This is the relative position that stays fixed while zooming from this range to
                // the target, so a pure zoom keeps its pivot. Values more than 10% outside 0 to 1
                // fall back to the centre, and the rest are clamped.
                if (rangeDiff != 0)
                {
                    relPos = target.Start - this.Start;
                    relPos /= rangeDiff;

                    if (relPos > 1.1 || relPos < -0.1)
                    {
                        relPos = 0.5;
                    }
                    if (relPos > 1.0)
                    {
                        relPos = 1.0;
                    }
                    if (relPos < 0.0)
                    {
                        relPos = 0.0;
                    }
                }
            }

            // limit interpolation speed to 0.5 seconds per second
            var interpolationSpeed = timestep * 1.5;
            // Negative timesteps also use the 0.5 maximum.
            if (interpolationSpeed > 0.5)
            {
                interpolationSpeed = 0.5;
            }
            if (interpolationSpeed < 0.0)
            {
                interpolationSpeed = 0.5;
            }

            // % interpolation towards target range
            var rangeInterpolate = 1.0 - Math.Pow(0.5, 10);

            // minimum zoom-in and zoom-out speed in percent of current range length per sec
            var rangeInterpolateMin = 0.001;

            // apply speed to range interpolation
            rangeInterpolate = 1.0 - Math.Pow(1.0 - rangeInterpolate, interpolationSpeed);
            rangeInterpolateMin = rangeInterpolateMin * 20.0 * interpolationSpeed;

            // limit interpolation
            if (rangeInterpolate > 1.0)
            {
                rangeInterpolate = 1.0;
            }
            if (rangeInterpolateMin > 1.0)
            {
                rangeInterpolateMin = 1.0;
            }

            var currentRange = this.Range;
            var targetRange = target.Range;

            var currentAnchor = this.RelativePositionToTime(relPos);
            var targetAnchor = target.RelativePositionToTime(relPos);

            // Zero or negative ranges cannot be interpolated in log space, so the result jumps
            // straight to the target.
            if (currentRange <= 0.0 || targetRange <= 0.0)
            {
                return target;
            }

            // A far-away anchor is first pulled to within two target widths, so a large seek does
            // not sweep across the whole track.
            var maxAnchorDistance = targetRange * 2;
            if (Math.Abs(targetAnchor - currentAnchor) > maxAnchorDistance)
            {
                currentAnchor = targetAnchor + maxAnchorDistance * Math.Sign(currentAnchor - targetAnchor);
            }

            // Interpolating the logarithm gives equal steps for equal zoom ratios.
            // targetExponential is the log difference, not the target's own logarithm.
            var currentExponential = Math.Log(currentRange, 2);
            var targetExponential = Math.Log(targetRange, 2) - currentExponential;

            // interpolate in power
            var nextRange = currentExponential + (targetExponential) * rangeInterpolate;
            nextRange = Math.Pow(2, nextRange);

            // add minimum zoom speed
            nextRange += Math.Abs(nextRange) * Math.Sign(targetRange - nextRange) * rangeInterpolateMin;

            // make sure we don't overshoot during interpolation
            if (Math.Sign(targetRange - nextRange) != Math.Sign(targetRange - currentRange))
            {
                nextRange = targetRange;
            }

            // limit against 1.0 on the target side!
            if (Math.Sign(targetRange - currentRange) != Math.Sign(nextRange - currentRange))
            {
                nextRange = targetRange;
            }

            // The extra 0.2% of the range in the direction of travel keeps the anchor moving when
            // it is very close, so it reaches the target and does not approach it forever.
            var nextAnchor = currentAnchor + ((targetAnchor - currentAnchor + nextRange * Math.Sign(targetAnchor - currentAnchor) * 0.002) * rangeInterpolate);

            // make sure we don't overshoot during interpolation
            if (Math.Sign(targetAnchor - nextAnchor) != Math.Sign(targetAnchor - currentAnchor))
            {
                nextAnchor = targetAnchor;
            }

            // limit against 1.0 on the target side!
            if (Math.Sign(targetAnchor - currentAnchor) != Math.Sign(nextAnchor - currentAnchor))
            {
                nextAnchor = targetAnchor;
            }

            var nextStart = nextAnchor - relPos * nextRange;
            var nextEnd = nextAnchor + (1.0 - relPos) * nextRange;

            // On an exact hit the target's own bounds are used, which avoids rounding error from
            // relPos.
            if (nextAnchor == targetAnchor && nextRange == targetRange)
            {
                // hit exact target
                nextStart = target.Start;
                nextEnd = target.End;
            }

            if(nextStart == this.Start && nextEnd == this.End)
                return this;

            if (nextStart == target.Start && nextEnd == target.End)
            {
                return target;
            }

            return new ViewRange(nextStart, nextEnd);
        }

        double TimeToRelativePosition(double beat)
        {
            if (this.Range == 0.0)
            {
                return 0.0;
            }

            return (beat - this.Start) / this.Range;
        }

        public double RelativePositionToTime(double x)
        {
            return x * this.Range + this.Start;
        }

        public double TimeToPixel(double beat, double viewWidth)
        {
            var result = beat;

            // With a zero range the time is scaled by the width without any offset.
            if(this.Range != 0)
            {
                result = (result - this.Start) / this.Range;
            }

            return result * viewWidth;
        }

        public double PixelToTime(double pixel, double viewWidth)
        {
            double time = 0.0;
            if(viewWidth > 0)
            {
                time = pixel / viewWidth;
            }
            time = time * this.Range + this.Start;

            return time;
        }

        public double GetSecondsPerPixel(double viewWidth)
        {
            if(viewWidth <= 0)
            {
                return 0;
            }
            return this.Range / viewWidth;
        }
    }
}
