using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autofac;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Extensions;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Framework.UI.UndoRedo;
using IxleLia.Infrastructure;
using IxleLia.Messages;
using Math = System.Math;

namespace IxleLia.Models
{
    public class EditableSongStructure : NotifyingObject
    {
        #region Feedback members

        #region Events

        public event EventHandler<EventArgs> SegmentsChanged;

        public event EventHandler<EventArgs> StartedInteractiveEdit;
        public event EventHandler<EventArgs> EndedInteractiveEdit;

        protected virtual void OnEndedInteractiveEdit()
        {
            var handler = EndedInteractiveEdit;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void OnStartedInteractiveEdit()
        {
            var handler = StartedInteractiveEdit;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void OnSegmentsChanged()
        {
            var handler = SegmentsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        public EditableEnergySegmentCollection EnergySegments { get; private set; }
        public EditableKeySegmentCollection KeySegments { get; private set; }

        private BeatGrid _beatGrid;

        public BeatGrid BeatGrid
        {
            get { return _beatGrid; }
            set
            {
                _beatGrid = value;
                RaisePropertyChanged("BeatGrid");
            }
        }

        #endregion

        #endregion

        private readonly Framework.UI.UndoRedo.UndoManager _undoManager = new UndoManager();
        private bool _segmentsChangedWhilstInInteractiveEdit;

        private double MinimumSegmentSize = App.CueDevMode ? 0.25 : 8;
        private readonly Messenger _messenger;

        public EditableSongStructure(Messenger messenger)
        {
            EnergySegments = new EditableEnergySegmentCollection();
            EnergySegments.CollectionChanged += HandleCollectionChanged;
            EnergySegments.ChildChanged += HandleChildChanged;

            KeySegments = new EditableKeySegmentCollection();
            KeySegments.CollectionChanged += HandleCollectionChanged;
            KeySegments.ChildChanged += HandleChildChanged;

            _messenger = messenger;
        }

        private void HandleChildChanged<T>(object sender, ChildPropertyChangedEventArgs<T> e)
        {
            NotifySegmentsChanged();
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifySegmentsChanged();
        }

        private void NotifySegmentsChanged()
        {
            OnSegmentsChanged();
        }

        public static EditableSongStructure FromSongStructure(SongStructure songStructure, bool createHalfBeats, double tempo, TimeSpan duration)
        {
            var beatGrid = songStructure.CreateBeatGrid(tempo, duration);

            var structure = new EditableSongStructure(ContainerProvider.Container.Resolve<Messenger>())
                {
                    BeatGrid = beatGrid
                };

            structure.EnergySegments.AddRange(songStructure.EnergySegments.Select(s => new EditableEnergySegment
                {
                    EndBeat = beatGrid.GetNormalizedBeatPosition(s.EndTime.TotalSeconds),
                    StartBeat = beatGrid.GetNormalizedBeatPosition(s.StartTime.TotalSeconds),
                    EnergyLevel = s.Energy
                }));

            structure.KeySegments.AddRange(songStructure.KeySegments.Select(s => new EditableKeySegment
            {
                EndBeat = (int)Math.Round(beatGrid.GetNormalizedBeatPosition(s.EndTime.TotalSeconds)),
                StartBeat = (int)Math.Round(beatGrid.GetNormalizedBeatPosition(s.StartTime.TotalSeconds)),
                Key = s.KeyResult,
                IsSingleNote = s.IsSingleNote,
                KeyConfidence = s.KeyConfidence,
                Volume = s.Volume
            }));

            return structure;
        }

        public bool IsInInteractiveEdit { get; private set; }

        #region History Members

        public bool CanUndo { get { return _undoManager.CanUndo(); } }
        public bool CanRedo { get { return _undoManager.CanRedo(); } }

        public IUndoQueue UndoQueue { get { return _undoManager; } }

        // Typically you'd call this when the mouse goes down.
        public void BeginInteractiveEdit()
        {
            OnStartedInteractiveEdit();
            IsInInteractiveEdit = true;
        }

        public void EndInteractiveEdit()
        {
            OnEndedInteractiveEdit();
            IsInInteractiveEdit = false;
            _messenger.Publish(new CuePointEditedMessage());
        }

        public SegmentBoundary<EditableEnergySegment> GetClosestEnergySegmentBoundary(double beat)
        {
            return GetClosestSegmentBoundary(EnergySegments, beat);
        }


        public SegmentBoundary<EditableKeySegment> GetKeySegmentBoundaryCloseTo(int beat, double zoomLevel)
        {
            return GetSegmentBoundary(KeySegments, beat, zoomLevel);
        }


        private SegmentBoundary<T> GetSegmentBoundary<T>(IList<T> segments, int beat, double zoomLevel) where T : EditableSegment
        {
            // The first and last segments are indexed without a count check, so an empty list
            // throws here; an exact match on the outer edges wins over any inner boundary.
            if (segments.Count == 0)
                return null;
            if (segments[0].StartBeat == beat)
                return new SegmentBoundary<T> { Right = segments[0] };
            else if (segments.Last().EndBeat == beat)
                return new SegmentBoundary<T> { Left = segments.Last() };

            for (int i = 0; i < segments.Count - 1; i++)
            {
                int zoomBuffer = 0;

                // At zoom level zero a click one beat either side of an inner boundary still
                // selects it; at any other zoom only an exact beat match does.
                if (zoomLevel == 0.0) // Extremely zoomed out. 
                    zoomBuffer = 1;

                if (beat >= segments[i].EndBeat - zoomBuffer && beat <= segments[i].EndBeat + zoomBuffer)
                    return new SegmentBoundary<T> { Left = segments[i], Right = segments[i + 1] };
            }

            // Null means the beat is on no boundary, so callers must handle a missing result.
            return null;
        }

        private SegmentBoundary<T> GetClosestSegmentBoundary<T>(IList<T> segments, double beat) where T : EditableSegment
        {
            if (segments.Count == 0)
                return null;
            // Beats before the first segment or after the last snap to the outer edge, so only
            // beats strictly inside the covered range reach the search below.
            if (beat <= segments[0].StartBeat)
                return new SegmentBoundary<T> { Right = segments[0] };
            else if (beat >= segments.Last().EndBeat)
                return new SegmentBoundary<T> { Left = segments.Last() };
            else if (segments.Count < 2)
                return null;

            // The search starts from the left edge of the first segment, so an inner boundary is
            // chosen only when it is strictly closer than that edge; on a tie the earlier boundary
            // is kept.
            var closestBoundary = new SegmentBoundary<T> { Right = segments[0] };
            var closestDistance = Math.Abs(beat - segments[0].StartBeat);
            for (var i = 0; i < segments.Count - 1; i++)
            {
                var distanceToBoundary = Math.Abs(beat - segments[i].EndBeat);
                if (closestBoundary == null || distanceToBoundary < closestDistance)
                {
                    closestBoundary = new SegmentBoundary<T> { Left = segments[i], Right = segments[i + 1] };
                    closestDistance = distanceToBoundary;
                }
            }

            if (Math.Abs(beat - segments.Last().EndBeat) < closestDistance)
                closestBoundary = new SegmentBoundary<T> { Left = segments.Last() };

            return closestBoundary;
        }

        public SegmentBoundary<EditableEnergySegment> GetSegmentBoundaries(EditableEnergySegment segment)
        {
            var index = EnergySegments.IndexOf(segment);
            return new SegmentBoundary<EditableEnergySegment>
                {
                    Left = index > 0 ? EnergySegments[index - 1] : null,
                    Right = index + 1 < EnergySegments.Count ? EnergySegments[index + 1] : null
                };
        }

        private SegmentBoundary<T> GetSegmentBoundaries<T>(IList<T> segments, T segment) where T : EditableSegment
        {
            var index = segments.IndexOf(segment);
            return new SegmentBoundary<T>
            {
                Left = index > 0 ? segments[index - 1] : null,
                Right = index + 1 < segments.Count ? segments[index + 1] : null
            };
        }

        public void MoveSegmentBoundary<T>(SegmentBoundary<T> segmentBoundary, double beat) where T : EditableSegment
        {
            if (segmentBoundary.HasLeft && segmentBoundary.HasRight)
            {
                var leftSegment = segmentBoundary.Left;
                // Clamping from both sides keeps each neighbour at least MinimumSegmentSize beats
                // long. If the two neighbours together span less than twice that size, the Min
                // runs last and wins.
                beat = Math.Max(beat, leftSegment.StartBeat + MinimumSegmentSize);
                var rightSegment = segmentBoundary.Right;
                beat = Math.Min(beat, rightSegment.EndBeat - MinimumSegmentSize);

                // Both ends move in one transaction, so a single undo restores the shared boundary
                // and the segments never show a gap or an overlap.
                using (_undoManager.BeginTransaction(false))
                {
                    _undoManager.ExecuteChangeProperty(() => leftSegment.EndBeat, beat);
                    _undoManager.ExecuteChangeProperty(() => rightSegment.StartBeat, beat);
                }
            }
            else if (segmentBoundary.HasLeft)
            {
                var leftSegment = segmentBoundary.Left;
                beat = Math.Max(beat, leftSegment.StartBeat + MinimumSegmentSize);
                _undoManager.ExecuteChangeProperty(() => leftSegment.EndBeat, beat);
            }
            else if (segmentBoundary.HasRight)
            {
                var rightSegment = segmentBoundary.Right;
                beat = Math.Min(beat, rightSegment.EndBeat - MinimumSegmentSize);
                _undoManager.ExecuteChangeProperty(() => rightSegment.StartBeat, beat);
            }
        }


        public SongStructure ToSongStructure()
        {
            return SongStructure.CreateFromStructure(BeatGrid, EnergySegments.Select(s => new SongEnergySegment(TimeSpan.FromSeconds(this.BeatGrid.GetTimeAtNormalizedBeatPosition(s.StartBeat)),
                                                                               TimeSpan.FromSeconds(this.BeatGrid.GetTimeAtNormalizedBeatPosition(s.EndBeat)),
                                                                               s.EnergyLevel)),
                                                                               KeySegments.Select(s => new KeySegment((int)Math.Round(s.StartBeat), 
                                                                                                                      (int)Math.Round(s.EndBeat), 
                                                                                                                      s.Key, 
                                                                                                                      s.IsSingleNote,
                                                                                                                      s.KeyConfidence, 
                                                                                                                      s.Volume)));
        }

        /// <summary>
        /// An outer boundary deletes the edge segment outright, but never the last one left. An
        /// inner boundary merges the right segment into the left one.
        /// </summary>
        public void MergeOrDeleteSegments(SegmentBoundary<EditableEnergySegment> segmentBoundary)
        {
            if (!segmentBoundary.HasLeft && segmentBoundary.HasRight && EnergySegments.Count > 1)
            {
                _undoManager.ExecuteRemoveItem(EnergySegments, segmentBoundary.Right);
            }
            else if (!segmentBoundary.HasRight && segmentBoundary.HasLeft && EnergySegments.Count > 1)
            {
                _undoManager.ExecuteRemoveItem(EnergySegments, segmentBoundary.Left);
            }
            else if (segmentBoundary.HasLeft && segmentBoundary.HasRight)
            {
                // The merged energy is the length-weighted mean, cut toward zero by the int cast.
                // For example, level 4 over 16 beats and level 7 over 16 beats give 88 / 32 = 5.5,
                // stored as 5.
                var energyLevel = (int)((segmentBoundary.Left.EnergyLevel * segmentBoundary.Left.Length
                                         + segmentBoundary.Right.EnergyLevel * segmentBoundary.Right.Length) / (segmentBoundary.Left.Length + segmentBoundary.Right.Length));

                BeginInteractiveEdit();
                using (_undoManager.BeginTransaction(false))
                {

                    var leftSegment = segmentBoundary.Left;
                    _undoManager.ExecuteChangeProperty(() => leftSegment.EnergyLevel, energyLevel, false);
                    // The left segment must be widened before the right one is removed, or the
                    // track is left with a gap between them.
                    _undoManager.ExecuteChangeProperty(() => leftSegment.EndBeat, segmentBoundary.Right.EndBeat, false);
                    _undoManager.ExecuteRemoveItem(EnergySegments, segmentBoundary.Right);
                }
                EndInteractiveEdit();
            }
        }

        public void MergeOrDeleteSegments(SegmentBoundary<EditableKeySegment> segmentBoundary)
        {
            if (!segmentBoundary.HasLeft && segmentBoundary.HasRight && KeySegments.Count > 1)
            {
                _undoManager.ExecuteRemoveItem(KeySegments, segmentBoundary.Right);
            }
            else if (!segmentBoundary.HasRight && segmentBoundary.HasLeft && KeySegments.Count > 1)
            {
                _undoManager.ExecuteRemoveItem(KeySegments, segmentBoundary.Left);
            }
            else if (segmentBoundary.HasLeft && segmentBoundary.HasRight)
            {
                BeginInteractiveEdit();
                using (_undoManager.BeginTransaction(false))
                {
                    var leftSegment = segmentBoundary.Left;
                    _undoManager.ExecuteChangeProperty(() => leftSegment.EndBeat, segmentBoundary.Right.EndBeat, false);
                    _undoManager.ExecuteRemoveItem(KeySegments, segmentBoundary.Right);
                }
                EndInteractiveEdit();
            }
        }

        public void SplitOrAddEnergySegment(double beat)
        {
            // The new segment copies its energy level from the segment it splits or lies next to.
            SplitOrAddSegment(EnergySegments, beat, (templateSegment, start, end) => new EditableEnergySegment
            {
                StartBeat = start,
                EndBeat = end,
                EnergyLevel = templateSegment.EnergyLevel
            });
        }

        public void SplitOrAddKeySegment(int beat)
        {
            SplitOrAddSegment(KeySegments, beat, (templateSegment, start, end) => new EditableKeySegment
            {
                StartBeat = start,
                EndBeat = end,
                Key = templateSegment.Key,
            });
        }

        private void SplitOrAddSegment<T>(IList<T> segmentsList, double beat, Func<T, double, double, T> segmentFactory) where T : EditableSegment
        {
            // With no segments there is nothing to take a level or key from, so no segment is
            // created.
            if (!segmentsList.Any())
                return;

            var firstSegment = segmentsList.First();
            var lastSegment = segmentsList.Last();

            // A beat outside the covered range adds a segment that reaches from the beat to the
            // nearest edge, so coverage stays continuous.
            if (beat < firstSegment.StartBeat)
            {
                var newSegment = segmentFactory(firstSegment, beat, firstSegment.StartBeat);
                _undoManager.ExecuteInsertItem(segmentsList, newSegment, 0);
            }
            else if (beat > lastSegment.EndBeat)
            {
                var newSegment = segmentFactory(lastSegment, lastSegment.EndBeat, beat);
                _undoManager.ExecuteAddItem(segmentsList, newSegment);
            }
            else
            {
                // A beat that lands exactly on a boundary lies strictly inside no segment, so
                // nothing is split there.
                var intersectedSegment = segmentsList.FirstOrDefault(s => s.StartBeat < beat && beat < s.EndBeat);
                if (intersectedSegment == null)
                    return;
                var insertIndex = segmentsList.IndexOf(intersectedSegment);

                BeginInteractiveEdit();
                using (_undoManager.BeginTransaction(false))
                {
                    // The right half is inserted and the original is shortened in one transaction,
                    // so one undo restores the unsplit segment.
                    var newSegment = segmentFactory(intersectedSegment, beat, intersectedSegment.EndBeat);
                    _undoManager.ExecuteInsertItem(segmentsList, newSegment, insertIndex + 1);
                    _undoManager.ExecuteChangeProperty(() => intersectedSegment.EndBeat, beat, false);
                }

                EndInteractiveEdit();
            }

            _messenger.Publish(new CuePointAddedMessage());
            _messenger.Publish(new CuePointAmountChangedMessage(segmentsList.Count));
        }

        public EditableEnergySegment GetEnergySegmentContainingBeat(double beat)
        {
            return EnergySegments.FirstOrDefault(s => s.StartBeat <= beat && beat < s.EndBeat);
        }

        public EditableKeySegment GetKeySegmentContainingBeat(int beat)
        {
            return KeySegments.FirstOrDefault(s => s.StartBeat <= beat && beat < s.EndBeat);
        }

        private void RemoveSegment<T>(IList<T> segments, T segment) where T : EditableSegment
        {
            // The last segment left is never removed, as in MergeOrDeleteSegments.
            if (segment == null || segments.Count < 2)
                return;

            var boundaries = GetSegmentBoundaries(segments, segment);

            using (_undoManager.BeginTransaction(false))
            {
                // The neighbouring segment takes over the removed span: the left one grows if it
                // exists, otherwise the right one.
                if (boundaries.HasLeft)
                {
                    var leftSegment = boundaries.Left;
                    _undoManager.ExecuteChangeProperty(() => leftSegment.EndBeat, segment.EndBeat, false);
                }
                else
                {
                    var rightSegment = boundaries.Right;
                    _undoManager.ExecuteChangeProperty(() => rightSegment.StartBeat, segment.StartBeat, false);
                }

                _undoManager.ExecuteRemoveItem(segments, segment);
            }

            // The published count is taken after the removal.
            _messenger.Publish(new CuePointAmountChangedMessage(segments.Count));
        }

        public void RemoveSegment(EditableEnergySegment segment)
        {
            RemoveSegment(EnergySegments, segment);
        }

        public void RemoveSegment(EditableKeySegment segment)
        {
            RemoveSegment(KeySegments, segment);
        }

        public void RemoveSegmentBoundary(SegmentBoundary<EditableEnergySegment> segmentBoundary)
        {
            if (segmentBoundary == null)
                return;

            if (!segmentBoundary.HasLeft || !segmentBoundary.HasRight)
            {
                return;
            }

            // Here the weighted mean is rounded with decimal.Round, which rounds halves to even,
            // unlike the truncating cast in MergeOrDeleteSegments. So 5.5 becomes 6 here, and 4.5
            // becomes 4.
            var energyLevel = decimal.Round(Convert.ToDecimal((float)((segmentBoundary.Left.Length * segmentBoundary.Left.EnergyLevel)
                                                 + (segmentBoundary.Right.Length * segmentBoundary.Right.EnergyLevel)) / (segmentBoundary.Left.Length + segmentBoundary.Right.Length)));

            using (_undoManager.BeginTransaction(false))
            {
                var leftSegment = segmentBoundary.Left;
                _undoManager.ExecuteChangeProperty(() => leftSegment.EnergyLevel, Convert.ToInt32(energyLevel), false);
                // RemoveSegment widens the left neighbour over the removed span. The level above
                // is set first, inside the same transaction.
                RemoveSegment(segmentBoundary.Right);

                _messenger.Publish(new CuePointRemovedMessage());
            }
        }

        public void RemoveSegmentBoundary(SegmentBoundary<EditableKeySegment> segmentBoundary)
        {
            if (segmentBoundary == null)
                return;

            if (!segmentBoundary.HasLeft || !segmentBoundary.HasRight)
            {
                return;
            }

            using (_undoManager.BeginTransaction(false))
            {
                RemoveSegment(segmentBoundary.Right);
            }
        }

        public void Undo()
        {
            // Undo and Redo are wrapped as interactive edits so listeners see one begin and end
            // pair and a CuePointEditedMessage goes out.
            BeginInteractiveEdit();
            _undoManager.Undo();
            EndInteractiveEdit();
        }

        public void Redo()
        {
            BeginInteractiveEdit();
            _undoManager.Redo();
            EndInteractiveEdit();
        }
        #endregion

        /// <summary>
        /// Returns the energy level with the longest total time. On a tie the higher level wins.
        /// First throws when there are no segments.
        /// </summary>
        public int CalculateOverallEnergy()
        {
            var splitSegments = EnergySegments.Select(s => new
            {
                Duration = BeatGrid.BeatToTime(s.EndBeat) - BeatGrid.BeatToTime(s.StartBeat),
                Energy = s.EnergyLevel
            });

            var maxSegment = splitSegments
                .GroupBy(s => s.Energy)
                .Select(group => new
                {
                    TotalDuration = group.Sum(g => g.Duration),
                    Energy = group.Key
                })
                .OrderByDescending(t => t.TotalDuration)
                .ThenByDescending(t => t.Energy)
                .First();

            return maxSegment.Energy;
        }
    }
}
