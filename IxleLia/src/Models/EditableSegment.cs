using System;
using IxleLia.Framework.UI;


namespace IxleLia.Models
{
	public class EditableSegment : NotifyingObject
	{
		/// <summary>
		/// Beats are held as whole fractions of this size: quarter beats, or 1/64 beats in cue dev
		/// mode.
		/// </summary>
		int _beatDivision {  get { return App.CueDevMode ? 64 : 4; } }

		int _startFractionalBeat;
		int _endFractionalBeat;
		

		public double StartBeat
		{
			get
			{
				return ((double)_startFractionalBeat) / _beatDivision;
			}
			set
			{
				// Rounds to the nearest fraction, e.g. 2.3 with division 4 is stored as 9 and read
				// back as 2.25.
				_startFractionalBeat = (int)Math.Round(value * _beatDivision);
				RaisePropertyChanged("StartBeat");
			}
		}

		public double EndBeat
		{
			get
			{
				return ((double)_endFractionalBeat) / _beatDivision;
			}
			set
			{
				_endFractionalBeat = (int)Math.Round(value * _beatDivision);
				RaisePropertyChanged("EndBeat");
			}
		}

		/// <summary>
		/// Measured in beats; it is negative when EndBeat is before StartBeat.
		/// </summary>
		public double Length
		{
			get
			{
				return EndBeat - StartBeat;
			}
		}
	}
}
