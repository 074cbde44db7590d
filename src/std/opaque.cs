using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	/// <summary>
	/// Tag and iterator types that Module1 passes or reads by offset; they declare no managed fields
	/// and are sized as their readers use them (32-bit words for the iterator accessors).
	/// </summary>
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct _Undefined_move_tag
	{
	}

	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct _Unchanged_checked_iterator_base_type_tag
	{
	}

	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct forward_iterator_tag
	{
	}

	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct _Nonscalar_ptr_iterator_tag
	{
	}

	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct _Range_checked_iterator_tag
	{
	}

	/// <summary>
	/// Begin word at 20, end word at 24.
	/// </summary>
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 28), UnsafeValueType]
	internal struct SizedContainer
	{
		/// <summary>
		/// Container word at 0, position word at 4.
		/// </summary>
		[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 8), UnsafeValueType]
		internal struct const_iterator
		{
		}
	}

	/// <summary>
	/// Head word at 0.
	/// </summary>
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 4), UnsafeValueType]
	internal struct TreeMap
	{
		[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 8), UnsafeValueType]
		internal struct const_iterator
		{
		}
	}

	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 4), UnsafeValueType]
	internal struct CharBuffer
	{
	}

	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 4), UnsafeValueType]
	internal struct _Iterator_base_aux
	{
	}

	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 1), UnsafeValueType]
	internal struct RoomSlot
	{
	}

	/// <summary>
	/// CSipUser array pointer at 0, count at 8.
	/// </summary>
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 16), UnsafeValueType]
	internal struct UserVector
	{
	}
}
