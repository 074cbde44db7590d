using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// The shell's native records. They declare no managed fields: Module1 reads and writes them by
/// byte offset in zeroed Marshal.AllocHGlobal memory, so each Size must match those offsets.
/// </summary>
[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 800), UnsafeValueType]
internal struct CSipShell
{
}

/// <summary>
/// Module1 writes flag bytes at 987 to 989, beyond CSipShell's 800 bytes, so a shell record is
/// always allocated at this size and only viewed as a CSipShell.
/// </summary>
[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 1024), UnsafeValueType]
internal struct CSipShellMiaou
{
}

[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 148), UnsafeValueType]
internal struct CSipRoomList
{
}

[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 300), UnsafeValueType]
internal struct CSipUserList
{
}

/// <summary>
/// ReplaceRecords uses this Size as the stride of the room array; the ROOMS handler writes at 0, 28
/// and 48 and destroys a NativeString at 52, all within 80 bytes.
/// </summary>
[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 80), UnsafeValueType]
internal struct CSipRoom
{
}

/// <summary>
/// This Size is the stride of the user array; the USERS handler writes a NativeString at 0 and an
/// int at 40.
/// </summary>
[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 132), UnsafeValueType]
internal struct CSipUser
{
}

[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 28), UnsafeValueType]
internal struct CFilePath
{
}

[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 4), UnsafeValueType]
internal struct HWND__
{
}

/// <summary>
/// Holds at 0 the GCHandle of the shell's Miaou.MiaouMsgStash.
/// </summary>
[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 32), UnsafeValueType]
internal struct MiaouMsgStash
{
}

public struct ShellEvent
{
	public enum Value
	{
		eNewText,
		eRoomUpdate,
		eIEnteredRoom,
		eIExitedRoom,
		eUEnteredRoom,
		eUExitedRoom,
		eUWentOffline,
		eUsersUpdated,
		eTimedOut,
		eLoginComplete,
		ePageEvent,
		eLogoutComplete,
		ePageCreationFailed,
		eOperatorRequestError,
		eUserFlagsChange,
		eUsageError,
		Shutdown
	}
}

internal struct MiaouMsgType
{
	/// <summary>
	/// Carried as an int in MiaouMsg.Type and at offset 8 of the record; UpdateHistory colours
	/// ePage violet, eNotice blue and the rest black.
	/// </summary>
	public enum Value
	{
		eRoomText,
		ePage,
		eNotice
	}
}

internal struct UserStatus
{
	public enum Value
	{
		eOffline,
		eOnline,
		eAway
	}
}
