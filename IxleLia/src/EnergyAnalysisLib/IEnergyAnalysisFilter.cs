using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EnergyAnalysisLib
{
	/// <summary>
	/// COM interface for song-energy analysis segments; member order sets the vtable layout, so
	/// members must not be reordered.
	/// </summary>
	[TypeIdentifier]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("F5399CD0-3A03-4298-988B-330F1C449461")]
	public interface IEnergyAnalysisFilter
	{
		/// <summary>
		/// Property getter and setter take vtable slots in this order, before GetSegmentCount.
		/// </summary>
		[DispId(1610678287)]
		int ThreadPriority
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetSegmentCount();

		[MethodImpl(MethodImplOptions.InternalCall)]
		double GetSegmentStartTime(int segmentIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		double GetSegmentEndTime(int segmentIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		double GetSegmentTempo(int segmentIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetSegmentDataCount(int segmentIndex);

		/// <summary>
		/// dataIndex is expected to be below GetSegmentDataCount for the same segment.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		double GetSegmentData(int segmentIndex, int dataIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		double GetSegmentRmsDecibels(int segmentIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		bool GetSegmentSkipped(int segmentIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetVersion([In] int ver);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetFileDuration([In] double seconds);
	}
}
