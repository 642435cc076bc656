/*
 * Holds the values needed to draw one slice of the key wheel: the key, its name, a major flag, the
 * ring radii, the wheel center, a rotation angle and a text offset. All of them are set once in
 * the constructor and have private setters.
 */
using System.Windows;
using System.Windows.Media;
using IxleLia.Data;

namespace IxleLia.UI.Controls
{
	/// <summary>
	/// Holds the geometric properties of drawing a single slice
	/// of the Camelot wheel.
	/// </summary>
	public class KeyViewModel
	{
		/// <summary>
		/// textOffsetFromCenter defaults to 0. The wheel control passes 3 for minor keys and leaves
		/// the default for major keys.
		/// </summary>
		public KeyViewModel(CamelotKey key,
							double innerRadius,
							double outerRadius,
							Point centerPoint,
							double angle,
							double textOffsetFromCenter = 0)
		{
			Key = key;
			// IsMajor and Name are copied from the key at construction time. Name is the key's
			// ToString result at that moment.
			IsMajor = key.IsMajor;
			Name = key.ToString();
			RotationAngle = angle;
			InnerRadius = innerRadius;
			OuterRadius = outerRadius;
			CenterPoint = centerPoint;
			TextOffsetFromCenter = textOffsetFromCenter;
		}

		public CamelotKey Key { get; private set; }

		public string Name { get; private set; }

		/// <summary>
		/// Indicates whether this key is a Major key.
		/// </summary>
		public bool IsMajor { get; private set; }
		/// <summary>
		/// Gets the rotation angle for the current key.
		/// </summary>
		public double RotationAngle { get; private set; }
		/// <summary>
		/// Gets the inner radius for the current key.
		/// </summary>
		public double InnerRadius { get; private set; }
		/// <summary>
		/// Gets the outer radius for the current key.
		/// </summary>
		public double OuterRadius { get; private set; }
		/// <summary>
		/// Gets the center point for the current key.
		/// </summary>
		public Point CenterPoint { get; private set; }
		/// <summary>
		/// Gets the fill for the current key.
		/// </summary>
		public Brush Fill { get; private set; }
		/// <summary>
		/// Gets the text placement for the current key relative to CenterPoint.
		/// </summary>

		public double TextOffsetFromCenter { get; private set; }

		/// <summary>
		/// Returns the key's current ToString result, not the Name captured at construction.
		/// </summary>
		public override string ToString() => Key.ToString();
	}
}
