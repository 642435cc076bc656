/*
 * Builds the slices of a key wheel when the control is loaded, using the rendered width and height
 * of the grid named OuterEllipse: twelve minor keys fill an inner ring and twelve major keys fill
 * the outer ring around it. The markup's list binds to Keys, and every selection change in that
 * list raises KeyChanged. SelectedKey is a dependency property that the ClearSelection command
 * sets to null. Its value is read before the slices are added and assigned again afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxleLia.Data;
using IxleLia.Framework.UI;


namespace IxleLia.UI.Controls
{
	public partial class CamelotWheelControl : ContentControl
	{
		public CamelotWheelControl()
		{
			Keys = new ObservableCollection<KeyViewModel>();
			InitializeComponent();

			Loaded += OnLoaded;
			CamelotList.SelectionChanged += CamelotListOnSelectionChanged;
		}

		public event EventHandler<EventArgs> KeyChanged;

		private ICommand _clearCommand;

		/// <summary>
		/// The command is created on first access and cached, so every caller gets the same
		/// instance.
		/// </summary>
		public ICommand ClearSelection =>
			_clearCommand ??
			(_clearCommand = new ActionInvokingCommand(() => SelectedKey = null));

		public ObservableCollection<KeyViewModel> Keys { get; private set; }


		public CamelotKey SelectedKey
		{
			get => (CamelotKey)GetValue(SelectedKeyProperty);
			set => SetValue(SelectedKeyProperty, value);
		}

		public static readonly DependencyProperty SelectedKeyProperty
			= DependencyProperty.Register(nameof(SelectedKey), typeof(CamelotKey),
										  typeof(CamelotWheelControl),
										  new UIPropertyMetadata(null));


		public KeyFormat KeyDisplayFormat
		{
			get => (KeyFormat)GetValue(KeyDisplayFormatProperty);
			set => SetValue(KeyDisplayFormatProperty, value);
		}

		public static readonly DependencyProperty KeyDisplayFormatProperty
			= DependencyProperty.Register(nameof(KeyDisplayFormat), typeof(KeyFormat),
										  typeof(CamelotWheelControl),
										  new UIPropertyMetadata(default(KeyFormat)));



		/// <summary>
		/// Our coordinates are based on a diameter, but the Camelot Wheel is on a GRID. 
		/// This represents the SIZE of the wheel, because some geometry elements are sized with respect to it.
		/// </summary>
		public double OuterEllipseDiameter => OuterEllipse.ActualWidth;



		public void OnKeyChanged(EventArgs e)
			=> KeyChanged?.Invoke(this, e);


		/// <summary>
		/// Handlers of KeyChanged receive null as their event args, not an EventArgs instance.
		/// </summary>
		private void CamelotListOnSelectionChanged(object sender,
												   SelectionChangedEventArgs e)
			=> OnKeyChanged(null);

		private void OnLoaded(object sender, RoutedEventArgs e)
			=> InitializeViewModels();


		private void InitializeViewModels()
		{
			var selection = SelectedKey;
			Keys.Clear();

			Point center = new Point(OuterEllipse.ActualWidth / 2,
									 OuterEllipse.ActualHeight / 2);

			// Radii are fractions of the rendered width. For a width of 400, the minor ring runs
			// from 69 to 144 and the major ring from 144 to 200, so the two rings share a
			// boundary.
			double minorInnerRadius = (OuterEllipseDiameter * 0.175) - 1;
			double minorOuterRadius = OuterEllipseDiameter * 0.36;

			double majorInnerRadius = minorOuterRadius;
			double majorOuterRadius = OuterEllipseDiameter * 0.5;

			// The angle for slot i is i * 30 - 15, giving 15 for i = 1 and 345 for i = 12, with
			// slots 30 degrees apart. Only the minor keys get a text offset of 3. MinorKeys and
			// MajorKeys are read at indexes 0 through 11.
			for (int i = 1; i <= 12; i++)
			{
				var minor = new KeyViewModel(Data.CamelotKey.MinorKeys[i - 1],
											 minorInnerRadius,
											 minorOuterRadius,
											 center, i * 30 - 15, 3);
				Keys.Add(minor);

				var major = new KeyViewModel(Data.CamelotKey.MajorKeys[i - 1],
											 majorInnerRadius,
											 majorOuterRadius,
											 center, i * 30 - 15);
				Keys.Add(major);
			}

			SelectedKey = selection;
		}
	}
}
