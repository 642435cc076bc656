using System;
using Autofac;
using IxleLia.Data;
using IxleLia.Extensions;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Framework.UI.UndoRedo;
using IxleLia.Infrastructure;
using Math = System.Math;

namespace IxleLia.Models
{
    public class SegmentBoundary<T> where T : EditableSegment
    {
        public T Left { get; set; }
        public T Right { get; set; }

        public bool HasLeft
        {
            get { return Left != null; }
        }

        public bool HasRight
        {
            get { return Right != null; }
        }

        /// <summary>
        /// With neither side set, Right is null and this throws; the left side takes priority when
        /// both are present.
        /// </summary>
        public double GetBoundaryBeat()
        {
            return (HasLeft) ? Left.EndBeat : Right.StartBeat;
        }
    }
}
