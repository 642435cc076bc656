using System;
using System.Collections.Generic;
using IxleLia.Data;
using IxleLia.Framework.INPC;

namespace IxleLia.CuePointDev
{
	public class CuePointPredictionPerformance
	{
		public string FilePath;
		public IList<SongEnergySegment> ReferenceCuePoints { get; set; }
		public IList<SongEnergySegment> PredictedCuePoints { get; set; }
		public BeatGrid ReferenceBeatGrid;
		public BeatGrid PredictedBeatGrid;
		public int HitCount { get; set; }
		public int MissCount { get; set; }
		public double HitRate { get; set; }
		public double MissRate { get; set; }
		public double Score { get; set; }
		public bool CorrectTempo;
		public bool CorrectInitialPhraseStart;
		public bool CorrectPhraseStarts;
		public bool ReferenceHasFixedTempo;
		public int ReferencePhraseLengthHCF;
		public double InitialPhraseStartError;
		public double ReferenceTempo;
		public double PredictedTempo;
		public IList<double> PrioritizedHitRates { get; set; }
		public CuePointPredictionPerformance PerformanceForOptimalCuePointLimit { get; set; }
		public double? EstimatedTempoError;
		public double? TempoError;
		public int PhaseErrorMask;
		public double PhaseError;
		/// <summary>
		/// This is the part of PhaseError left after removing the nearest whole beat, so it always
		/// lies between -0.5 and 0.5. Example: 2.3 gives 0.3.
		/// </summary>
		public double SubBeatError => PhaseError - ( Math.Round( PhaseError / 1.0 ) * 1.0 );

		/// <summary>
		/// Returns 1 when this instance is better: a lower phase error mask wins, and the smaller
		/// absolute sub-beat error breaks a tie.
		/// </summary>
		public int CompareDownbeatPerformance( CuePointPredictionPerformance p2 )
		{
			var p1 = this;
			if ( p1.PhaseErrorMask < p2.PhaseErrorMask )
				return 1;
			if ( p1.PhaseErrorMask > p2.PhaseErrorMask )
				return -1;
			if ( Math.Abs( p1.SubBeatError ) < Math.Abs( p2.SubBeatError ) )
				return 1;
			if ( Math.Abs( p1.SubBeatError ) > Math.Abs( p2.SubBeatError ) )
				return -1;
			return 0;
		}

		public int CompareTempoPerformance( CuePointPredictionPerformance p2 )
		{
			var p1 = this;
			// A missing TempoError ranks below any known error. After that, the smaller absolute
			// error returns 1.
			if ( !p1.TempoError.HasValue && !p2.TempoError.HasValue )
				return 0;
			if ( !p1.TempoError.HasValue )
				return -1;
			if ( !p2.TempoError.HasValue )
				return 1;
			if ( Math.Abs( p1.TempoError.Value ) < Math.Abs( p2.TempoError.Value ) )
				return 1;
			if ( Math.Abs( p1.TempoError.Value ) > Math.Abs( p2.TempoError.Value ) )
				return -1;
			return 0;
		}
	}

	public class CuePointAnalysisParameterDTO
	{
		public string Algorithm { get; set; }
		public string Id { get; set; }
		public double Value { get; set; }
	}

	public class CuePointDevDTO
	{
		public List<CuePointAnalysisParameterDTO> Parameters { get; set; }
	}

	public class CuePointAnalysisParameter : Observable
	{
		private string _name;
		private double _normalizedValue;
		public string Algorithm { get; set; }
		public string Id { get; set; }

		public string Name
		{
			get { return _name; }
			set
			{
				if ( _name == value )
					return;
				_name = value;
				OnPropertyChanged( nameof( Name ) );
			}
		}
		public double NormalizedValue
		{
			get { return _normalizedValue; }
			set
			{
				if ( _normalizedValue == value )
					return;
				_normalizedValue = value;
				OnPropertyChanged( nameof( NormalizedValue ) );
				OnPropertyChanged( nameof( Value ) );
				OnPropertyChanged( nameof( ValueDisplayString ) );
			}
		}
		public double Value
		{
			get { return NormalizedToPlainValue( _normalizedValue ); }
			set
			{
				// The normalized field is never snapped, so a value is skipped when it maps to the
				// current snapped plain value or to the same normalized position.
				if ( NormalizedToPlainValue( _normalizedValue ) == value || PlainToNormalizedValue( value ) == _normalizedValue )
					return;
				_normalizedValue = PlainToNormalizedValue( value );
				OnPropertyChanged( nameof( Value ) );
				OnPropertyChanged( nameof( NormalizedValue ) );
				OnPropertyChanged( nameof( ValueDisplayString ) );
			}
		}
		public string ValueDisplayString => $"{Value:0.000}";
		public double MinimumValue { get; set; }
		public double MaximumValue { get; set; } = 1.0;
		public double StepSize { get; set; }
		/// <summary>
		/// This expresses the step as a fraction of the range, matching the 0..1 scale of
		/// NormalizedValue. Example: step 0.5 over range 0..10 gives 0.05.
		/// </summary>
		public double TickFrequency => StepSize / ( MaximumValue - MinimumValue );
		public bool IsSnapToTickEnabled => TickFrequency > 0;

		public void SetRange( double min, double max, double step )
		{
			if ( MinimumValue == min && MaximumValue == max && StepSize == step )
				return;
			// Value is read under the old range and written back under the new one, so the plain
			// value stays put and only its normalized position moves. Example: 0.5 in range 0..1
			// becomes 0.25 in range 0..2.
			double v = Value;
			MinimumValue = min;
			MaximumValue = max;
			StepSize = step;
			OnPropertyChanged( nameof( MinimumValue ) );
			OnPropertyChanged( nameof( MaximumValue ) );
			OnPropertyChanged( nameof( StepSize ) );
			OnPropertyChanged( nameof( TickFrequency ) );
			OnPropertyChanged( nameof( IsSnapToTickEnabled ) );
			Value = v;
			OnPropertyChanged( nameof( Value ) );
			OnPropertyChanged( nameof( NormalizedValue ) );
			OnPropertyChanged( nameof( ValueDisplayString ) );
		}

		private double NormalizedToPlainValue( double v )
		{
			double v2 = MinimumValue + ( MaximumValue - MinimumValue ) * v;
			if ( IsSnapToTickEnabled && StepSize > 0 )
			{
				// Snapping counts steps from MinimumValue, not from zero. With min 0.1 and step
				// 0.25, a raw 0.4 gives 0.1 + round(1.2) * 0.25 = 0.35.
				v2 = Math.Round( ( ( v2 - MinimumValue ) / StepSize ) ) * StepSize + MinimumValue;
			}
			return v2;
		}
		private double PlainToNormalizedValue( double v )
		{
			// Values outside the range give normalized values below 0 or above 1 and are not
			// clamped. Equal minimum and maximum divide by zero.
			return ( v - MinimumValue ) / ( MaximumValue - MinimumValue );
		}
	}
}
