/*
 * Declares managed mirrors of the Windows multimedia waveOut types for P/Invoke: callback-mode
 * flags for opening a device, the WAVEHDR buffer header in native field order, and the MMTIME
 * position union with its TimeType selector.
 */
using System;
using System.Runtime.InteropServices;

namespace TS_500PC.SoundLogic
{
	public enum WaveOutOpenFlags
	{
		CALLBACK_NULL,
		CALLBACK_WINDOW = 65536,
		CALLBACK_TASK = 131072,
		CALLBACK_FUNCTION = 196608,
		CALLBACK_EVENT = 327680
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct WAVEHDR
	{
		public IntPtr lpData;

		public uint dwBufferLength;

		public uint dwBytesRecorded;

		public IntPtr dwUser;

		public uint dwFlags;

		public uint dwLoops;

		public IntPtr lpNext;

		public IntPtr reserved;
	}

	/// <summary>
	/// Explicit offsets overlay every variant at byte 4 as a C union does. wType, holding a
	/// TimeType value, tells which overlay holds the valid reading.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct MMTIME
	{
		[FieldOffset(0)]
		public uint wType;

		[FieldOffset(4)]
		public uint ms;

		[FieldOffset(4)]
		public uint sample;

		[FieldOffset(4)]
		public uint cb;

		[FieldOffset(4)]
		public uint ticks;

		[FieldOffset(4)]
		public byte hour;

		[FieldOffset(5)]
		public byte min;

		[FieldOffset(6)]
		public byte sec;

		[FieldOffset(7)]
		public byte frame;

		[FieldOffset(8)]
		public byte fps;

		[FieldOffset(9)]
		public byte dummy;

		[FieldOffset(10)]
		public byte pad0;

		[FieldOffset(11)]
		public byte pad1;

		[FieldOffset(4)]
		public uint midiSongPtrPos;
	}

	public enum TimeType
	{
		TIME_MS = 1,
		/// <summary>
		/// TIME_SAMPLES takes 2 implicitly, which keeps the pattern of one bit per time type.
		/// </summary>
		TIME_SAMPLES,
		TIME_BYTES = 4,
		TIME_SMPTE = 8,
		TIME_MIDI = 16,
		TIME_TICKS = 32
	}
}
