using IxleLia.Framework.UI;
using IxleLia.Data;


namespace IxleLia.Models
{
	/// <summary>
	/// Key segment of a track; each setter raises PropertyChanged, which the containing collection
	/// passes on as ChildChanged.
	/// </summary>
	public class EditableKeySegment : EditableSegment
	{
		CamelotKey _key;
		bool _isSingleNote;
		double _keyConfidence;
		double _volume;

		public CamelotKey Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
				RaisePropertyChanged("Key");
			}
		}
		
		public bool IsSingleNote
		{
			get
			{
				return _isSingleNote;
			}
			set
			{
				_isSingleNote = value;
				RaisePropertyChanged("IsSingleNote");
			}
		}

		public double KeyConfidence
		{
			get
			{
				return _keyConfidence;
			}
			set
			{
				_keyConfidence = value;
				RaisePropertyChanged("KeyConfidence");
			}
		}
		
		public double Volume
		{
			get
			{
				return _volume;
			}
			set
			{
				_volume = value;
				RaisePropertyChanged("Volume");
			}
		}
	
	}
	/// <summary>
	/// Raises ChildChanged whenever a contained key segment changes.
	/// </summary>
	public class EditableKeySegmentCollection : ChildEventPropagatingObservableCollection<EditableKeySegment>
	{
	}
}
