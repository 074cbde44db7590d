using System;
using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Assigns *_Val into every 104-byte slot of [_First, _Last). _Last is exclusive, so an equal
	/// pair writes nothing. The stride equals MiaouMsg's declared Size = 104, so both pointers must
	/// lie in the same MiaouMsg array.
	/// </summary>
	internal unsafe static void FillMessageRange(MiaouMsg* _First, MiaouMsg* _Last, MiaouMsg* _Val)
	{
		while (_First != _Last)
		{
			CopyMsg(_First, _Val);
			_First = (MiaouMsg*)((byte*)_First + 104);
		}
	}
	
	/// <summary>
	/// Returns a default tag and never reads its argument.
	/// </summary>
	internal unsafe static std._Undefined_move_tag GetMoveTag(MiaouMsg** static_object)
	{
		return default(std._Undefined_move_tag);
	}
	
	internal unsafe static void ConstructMessage(std.NativeAllocator* static_object, MiaouMsg* _Ptr, MiaouMsg* _Val)
	{
		CopyConstructMessage(_Ptr, _Val);
	}
	
	/// <summary>
	/// Takes the first 32-bit word at _It as the element address, which holds only where pointers
	/// are 4 bytes wide.
	/// </summary>
	internal unsafe static MiaouMsg* DereferenceIterator(MiaouMsg** _It, std._Unchanged_checked_iterator_base_type_tag __unnamed001)
	{
		return (MiaouMsg*)*(int*)_It;
	}
	
	/// <summary>
	/// Copies forward one 104-byte record at a time and returns the slot just past the last one
	/// written. If the ranges overlap, _Dest must not lie after _First, or records are overwritten
	/// before they are read.
	/// </summary>
	internal unsafe static MiaouMsg* CopyMessages(MiaouMsg* _First, MiaouMsg* _Last, MiaouMsg* _Dest, std.forward_iterator_tag __unnamed003, std._Nonscalar_ptr_iterator_tag __unnamed004, std._Range_checked_iterator_tag __unnamed005)
	{
		while (_First != _Last)
		{
			CopyMsg(_Dest, _First);
			_First = (MiaouMsg*)((byte*)_First + 104);
			_Dest = (MiaouMsg*)((byte*)_Dest + 104);
		}
		
		return _Dest;
	}
	
	internal unsafe static MiaouMsg* CopyMessagesChecked(MiaouMsg* _First, MiaouMsg* _Last, MiaouMsg* _Dest, std.NativeAllocator* _Al, std._Undefined_move_tag __unnamed004, std._Range_checked_iterator_tag __unnamed005)
	{
		return CopyConstructMessages(_First, _Last, _Dest, _Al);
	}
	
	/// <summary>
	/// Walks down from the exclusive ends _Last and _Dest. This lets an overlapping destination
	/// that lies after the source be filled without clobbering unread records. Returns the lowest
	/// slot written, or _Dest itself for an empty range.
	/// </summary>
	internal unsafe static MiaouMsg* CopyMessagesBackward(MiaouMsg* _First, MiaouMsg* _Last, MiaouMsg* _Dest, std.forward_iterator_tag __unnamed003, std._Nonscalar_ptr_iterator_tag __unnamed004, std._Range_checked_iterator_tag __unnamed005)
	{
		while (_First != _Last)
		{
			_Last = (MiaouMsg*)((byte*)_Last - 104);
			_Dest = (MiaouMsg*)((byte*)_Dest - 104);
			CopyMsg(_Dest, _Last);
		}
		
		return _Dest;
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetMessageFlag(MiaouMsg* self)
	{
		// Each field below is read at a fixed byte offset into the 104-byte native record, so the
		// offsets must change together with that layout.
		return *((byte*)self + 100) != 0;
	}
	
	internal unsafe static MiaouMsgType.Value GetMessageType(MiaouMsg* self)
	{
		return (MiaouMsgType.Value)(*(int*)((byte*)self + 8));
	}
	
	/// <summary>
	/// Three 28-byte NativeString fields sit back to back: sender at 12, room at 40 (12 + 28) and
	/// text at 68 (40 + 28). They end at 96, where the sequence int starts.
	/// </summary>
	internal unsafe static std.NativeString* GetMessageSenderName(MiaouMsg* self)
	{
		return (std.NativeString*)((byte*)self + 12);
	}
	
	internal unsafe static std.NativeString* GetMessageRoomName(MiaouMsg* self)
	{
		return (std.NativeString*)((byte*)self + 40);
	}
	
	internal unsafe static std.NativeString* GetMessageText(MiaouMsg* self)
	{
		return (std.NativeString*)((byte*)self + 68);
	}
	
	internal unsafe static int GetMessageSequence(MiaouMsg* self)
	{
		return *(int*)((byte*)self + 96);
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsRoomHidden(CSipRoom* self)
	{
		return *((byte*)self + 48) != 0;
	}
	
	/// <summary>
	/// Shares the byte at 48 with IsRoomHidden. The result is true only when that byte is set and
	/// the string at 52 is empty, i.e. no password is stored for the room yet.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool RoomRequiresPassword(CSipRoom* self)
	{
		return *((byte*)self + 48) != 0 && IsNativeStringEmpty((std.NativeString*)((byte*)self + 52));
	}
	
	internal unsafe static std.NativeString* GetRoomPassword(CSipRoom* self)
	{
		return (std.NativeString*)((byte*)self + 52);
	}
	
	internal unsafe static void SetRoomPassword(CSipRoom* self, std.NativeString* pw)
	{
		AssignNativeString((std.NativeString*)((byte*)self + 52), pw);
	}
	
	internal unsafe static std.NativeString* GetRoomListTitle(CSipRoomList* self)
	{
		return (std.NativeString*)((byte*)self + 120);
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsUserActive(CSipUser* self)
	{
		// IsUserStatusOnline compares this same int at offset 40 directly with 1 instead of going
		// through IsUserStatusValid.
		return IsUserStatusValid((UserStatus.Value)(*(int*)((byte*)self + 40)));
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsUserStatusOnline(CSipUser* self)
	{
		return *(int*)((byte*)self + 40) == 1;
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsUserIgnored(CSipUser* self)
	{
		return *((byte*)self + 128) != 0;
	}
	
	internal unsafe static int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		return SendMessageW(hWnd, Msg, wParam, lParam);
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsShellConnected(CSipShell* self)
	{
		return *((byte*)self + 344) != 0;
	}
	
	/// <summary>
	/// User, password, tag and name strings sit at 232, 260, 288 and 316, one 28-byte NativeString
	/// apart.
	/// </summary>
	internal unsafe static void SetShellCredentials(CSipShell* self, std.NativeString* user, std.NativeString* pass)
	{
		AssignNativeString((std.NativeString*)((byte*)self + 232), user);
		AssignNativeString((std.NativeString*)((byte*)self + 260), pass);
	}
	
	internal unsafe static void SetShellTag(CSipShell* self, std.NativeString* tag)
	{
		AssignNativeString((std.NativeString*)((byte*)self + 288), tag);
	}
	
	internal unsafe static void SetShellName(CSipShell* self, std.NativeString* name)
	{
		AssignNativeString((std.NativeString*)((byte*)self + 316), name);
	}
	
	internal unsafe static CSipRoomList* GetShellRoomList(CSipShell* self)
	{
		return (CSipRoomList*)((byte*)self + 348);
	}
	
	internal unsafe static CSipUserList* GetShellUserList(CSipShell* self)
	{
		return (CSipUserList*)((byte*)self + 496);
	}
	
	internal unsafe static CSipRoom* FindShellRoom(CSipShell* self, std.NativeString* roomName)
	{
		return FindRoomByName((CSipRoomList*)((byte*)self + 348), roomName);
	}
	
	/// <summary>
	/// The uint is stored bit for bit, so periods above int.MaxValue land in the native int as
	/// negative values.
	/// </summary>
	internal unsafe static void SetShellPeriod(CSipShell* self, uint period)
	{
		*(int*)((byte*)self + 796) = unchecked((int)period);
	}
	
	internal unsafe static void SetShellFilePath(CSipShellMiaou* self, CFilePath* path)
	{
		AssignFilePath((CFilePath*)((byte*)self + 996), path);
	}
	
	internal unsafe static MiaouMsgStash* GetShellMessageStash(CSipShellMiaou* self)
	{
		return (MiaouMsgStash*)((byte*)self + 952);
	}
	
	/// <summary>
	/// The flag bytes are online at 984, busy at 985 and away at 986, which is not the order of
	/// these setters.
	/// </summary>
	internal unsafe static void SetShellMiaouOnlineFlag(CSipShellMiaou* self, [MarshalAs(UnmanagedType.U1)] bool on)
	{
		*((byte*)self + 984) = (on ? (byte)1 : (byte)0);
	}
	
	internal unsafe static void SetShellMiaouAwayFlag(CSipShellMiaou* self, [MarshalAs(UnmanagedType.U1)] bool on)
	{
		*((byte*)self + 986) = (on ? (byte)1 : (byte)0);
	}
	
	internal unsafe static void SetShellMiaouBusyFlag(CSipShellMiaou* self, [MarshalAs(UnmanagedType.U1)] bool on)
	{
		*((byte*)self + 985) = (on ? (byte)1 : (byte)0);
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsShellMiaouBusyFlag(CSipShellMiaou* self)
	{
		return *((byte*)self + 985) != 0;
	}
	
	/// <summary>
	/// Returns the UTF-16 length of _count input bytes plus one for a terminator, i.e. the buffer
	/// size in chars. For example, 5 bytes that convert to 5 chars give 6. Counts above
	/// int.MaxValue are rejected because the API takes an int.
	/// </summary>
	internal unsafe static uint GetWideLength(sbyte* _str, uint _count)
	{
		if (_count > int.MaxValue)
		{
			throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
		}
		
		uint length = (uint)MultiByteToWideChar(3, 0, _str, (int)_count, null, 0);
		// A zero result counts as failure only when there was input, so an empty source yields 1.
		if (length == 0 && _count != 0)
		{
			throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
		}
		
		return length + 1;
	}
	
	/// <summary>
	/// _size is in chars and must leave room for the terminator. A result equal to or larger than
	/// _size throws, and zero chars is accepted only when _size is 1.
	/// </summary>
	internal unsafe static void ConvertToWide(char* _dest, uint _size, sbyte* _src, uint _count)
	{
		if (_size > int.MaxValue || _count > int.MaxValue)
		{
			throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
		}
		
		uint length = (uint)MultiByteToWideChar(3, 0, _src, (int)_count, _dest, (int)_size);
		if (length >= _size || (length == 0 && _size != 1))
		{
			throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
		}
		
		_dest[length] = '\0';
	}
	
	internal unsafe static string ToManagedString(std.NativeString* _from_obj)
	{
		return ToManagedString(GetNativeStringText(_from_obj), GetNativeStringLength(_from_obj));
	}
	
	internal unsafe static std.SizedContainer.const_iterator* GetVectorBegin(std.SizedContainer* self, std.SizedContainer.const_iterator* _Result)
	{
		// Fills the caller-owned _Result and returns that same pointer. GetVectorEnd does the same
		// with the word at offset 24.
		InitSizedContainerIterator(_Result, *(int*)GetSizedContainerBeginWord(self), self);
		return _Result;
	}
	
	internal unsafe static std.SizedContainer.const_iterator* GetVectorEnd(std.SizedContainer* self, std.SizedContainer.const_iterator* _Result)
	{
		InitSizedContainerIterator(_Result, *(int*)((byte*)self + 24), self);
		return _Result;
	}
	
	internal unsafe static std.TreeMap.const_iterator* GetDequeBegin(std.TreeMap* self, std.TreeMap.const_iterator* _Result)
	{
		InitTreeMapIterator(_Result, *(int*)GetTreeMapHeadWord(self), self);
		return _Result;
	}
	
	/// <summary>
	/// std.CharBuffer holds a single char pointer in its first 4 bytes.
	/// </summary>
	internal unsafe static std.CharBuffer* SetCharBufferPointer(std.CharBuffer* self, char* _Ptr)
	{
		*(int*)self = (int)_Ptr;
		return self;
	}
	
	internal unsafe static void FreeCharBuffer(std.CharBuffer* self)
	{
		// Leaves the stored pointer in place, so the buffer must not be read or freed through it
		// again.
		delete(*(int*)self);
	}
	
	internal unsafe static char* GetCharBufferPointer(std.CharBuffer* self)
	{
		return (char*)*(int*)self;
	}
	
	internal unsafe static std.RoomSlot* GetIteratorElement(std.SizedContainer.const_iterator* self)
	{
		return GetCheckedIteratorElement(self);
	}
	
	/// <summary>
	/// Calls _invalid_parameter_noinfo rather than throwing. This happens for an invalid iterator,
	/// or for one whose position equals the container's end word at offset 24.
	/// </summary>
	internal unsafe static std.RoomSlot* GetCheckedIteratorElement(std.SizedContainer.const_iterator* self)
	{
		if (!IsIteratorValid((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		
		if (*(int*)((byte*)self + 4) == *(int*)((byte*)GetIteratorContainer((std._Iterator_base_aux*)self) + 24))
		{
			_invalid_parameter_noinfo();
		}
		
		return (std.RoomSlot*)WordToPointer(*(int*)((byte*)self + 4));
	}
	
	/// <summary>
	/// Only the listed ShellEvent values return true; every other value returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsShellEventRelevant(ShellEvent.Value v)
	{
		switch (v)
		{
			case ShellEvent.Value.ePageEvent:
			case ShellEvent.Value.eLogoutComplete:
			case ShellEvent.Value.ePageCreationFailed:
			case ShellEvent.Value.eOperatorRequestError:
			case ShellEvent.Value.eUserFlagsChange:
			case ShellEvent.Value.eUsageError:
				return true;
		}
		
		return false;
	}
}
