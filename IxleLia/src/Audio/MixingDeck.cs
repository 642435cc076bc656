using System;
using System.Collections.Generic;
using Danceability.AudioEngine;


namespace IxleLia.Audio
{
    /// <summary>
    /// Wraps one engine play deck selected by index in Core.Decks, and raises change notifications
    /// for the UI.
    /// </summary>
    public class MixingDeck : Deck
    {
        public MixingDeck(int deckNumber)
            : base(Core.Decks[deckNumber]) { }

        protected new PlayDeck CoreDeck
        {
            get { return (PlayDeck)base.CoreDeck; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether beat sync is enabled.
        /// </summary>
        public bool SyncEnabled
        {
            get { return this.CoreDeck.BeatSyncEnable; }
            set
            {
                this.CoreDeck.BeatSyncEnable = value;
                this.RaisePropertyChanged("SyncEnabled");
            }
        }

        public bool HeadphonesEnabled
        {
            get { return this.CoreDeck.HeadphoneEnable; }
            set
            {
                this.CoreDeck.HeadphoneEnable = value;
                this.RaisePropertyChanged("HeadphonesEnabled");
            }
        }

        public int DeckNumber
        {
            get { return this.CoreDeck.DeckNumber; }
            // Moves the engine deck to a new index. No change notification is raised here.
            set { Core.MoveDeck(this.CoreDeck.DeckNumber, value, false); }
        }

        public double Low
        {
            get { return ConvertToPercentage(this.CoreDeck.BassVolume); }
            set
            {
                this.CoreDeck.BassVolume = ConvertFromPercentage(value);
                this.RaisePropertyChanged("Low");
            }
        }

        public double Medium
        {
            get { return ConvertToPercentage(this.CoreDeck.MidRangeVolume); }
            set
            {
                this.CoreDeck.MidRangeVolume = ConvertFromPercentage(value);
                this.RaisePropertyChanged("Medium");
            }
        }

        public double High
        {
            get { return ConvertToPercentage(this.CoreDeck.TrebleVolume); }
            set
            {
                this.CoreDeck.TrebleVolume = ConvertFromPercentage(value);
                this.RaisePropertyChanged("High");
            }
        }

        public double Loop
        {
            get { return this.CoreDeck.LoopSize; }
            set
            {
                this.CoreDeck.LoopSize = value;
                this.RaisePropertyChanged("Loop");
            }
        }

        public bool LoopEnable
        {
            get { return this.CoreDeck.LoopEnable; }
            set
            {
                this.CoreDeck.LoopEnable = value;
                this.RaisePropertyChanged("LoopEnable");
            }
        }

        public IEnumerable<Effect> Effects { get { return this.CoreDeck.Effects; } }

        public Guid SongId { get; set; }
        public byte[] Artwork { get; set; }

        #region Midpoint-centric helper methods

        /// <summary>
        /// Maps a 0..1 slider value, with 0.5 as the midpoint, onto engine gain with 1 as unity.
        /// 0.25 gives 0.5 and 0.75 gives 1.25. The cut half has twice the slope of the boost half.
        /// </summary>
        double ConvertFromPercentage(double value)
        {
            if (value < .5)
                return value * 2;
            else if (value > .5)
                return 1 + (value - .5);
            else
                return 1;
        }

        /// <summary>
        /// Inverse of ConvertFromPercentage. Gain 0.5 gives 0.25 and gain 1.25 gives 0.75, so
        /// values round-trip.
        /// </summary>
        double ConvertToPercentage(double value)
        {
            if (value < 1)
                return value / 2;
            else if (value > 1)
                return value - .5;
            else
                return .5;
        }

        #endregion

        public Tuple<double, double> ManualLoopRange
        {
            get { return this.CoreDeck.ManualLoopRange; }
            set { this.CoreDeck.ManualLoopRange = value; }
        }

        public Tuple<double, double> CurrentLoopRange
        {
            get { return this.CoreDeck.CurrentLoopRange; }
        }
    }
}
