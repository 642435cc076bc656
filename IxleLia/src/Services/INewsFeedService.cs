namespace IxleLia.Services
{
	/// <summary>
	/// Implements INotifyPropertyChanged so the unread count can be bound in the UI.
	/// </summary>
	public interface INewsFeedService  : System.ComponentModel.INotifyPropertyChanged
	{
		int UnreadNewsItemsCount { get;  }
		string NewsFeedUrl { get; }
	}
}
