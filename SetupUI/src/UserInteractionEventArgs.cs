using System;
using System.Windows;

namespace SetupUI
{
	/// <summary>
	/// An engine error to put to the user: the message, the buttons to offer, and the answer,
	/// which the handler writes back.
	/// </summary>
	public class UserInteractionEventArgs : EventArgs
	{
		public MessageBoxButton Buttons { get; set; }

		public string Message { get; set; }

		public MessageBoxResult Result { get; set; }
	}
}
