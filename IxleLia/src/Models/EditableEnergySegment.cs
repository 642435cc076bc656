using System;
using IxleLia.Framework.UI;


namespace IxleLia.Models
{
	[Serializable]
	public class EditableEnergySegment : EditableSegment
	{
		int _energyLevel;
		string _comment;
		public int EnergyLevel
		{
			get
			{
				return _energyLevel;
			}
			set
			{
				_energyLevel = value;
				RaisePropertyChanged("EnergyLevel");
			}
		}

		public string Comment
		{
			get { return _comment; }
			set
			{
				_comment = value;
				RaisePropertyChanged(() => Comment);
			}
		}
	}
	/// <summary>
	/// Raises ChildChanged whenever a contained energy segment changes.
	/// </summary>
	public class EditableEnergySegmentCollection : ChildEventPropagatingObservableCollection<EditableEnergySegment>
	{
		public void SetLongest()
		{
			
		}
	}
}
