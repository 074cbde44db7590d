using System;
using System.Runtime.InteropServices;

/// <summary>
/// The helpers the record layer calls: NativeString, the 104-byte MiaouMsg record, HiString, the
/// std wrappers, room and user lookups, and the 32-bit iterator words.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// NativeString: NUL-terminated allocated text at 0 (null when empty), length in bytes at 8.
	/// </summary>
	internal unsafe static void AssignNativeString(std.NativeString* self, std.NativeString* _Right)
	{
		if (self == _Right)
		{
			return;
		}
		
		int length = (int)GetNativeStringLength(_Right);
		sbyte* text = null;
		if (length > 0)
		{
			text = (sbyte*)Marshal.AllocHGlobal(length + 1);
			Buffer.MemoryCopy(GetNativeStringText(_Right), text, length, length);
			text[length] = 0;
		}
		
		DestroyNativeString(self);
		*(sbyte**)self = text;
		*(int*)((byte*)self + 8) = length;
	}
	
	internal unsafe static void DestroyNativeString(std.NativeString* self)
	{
		Marshal.FreeHGlobal((IntPtr)GetNativeStringText(self));
		*(sbyte**)self = null;
		*(int*)((byte*)self + 8) = 0;
	}
	
	internal unsafe static sbyte* GetNativeStringText(std.NativeString* self)
	{
		return *(sbyte**)self;
	}
	
	internal unsafe static uint GetNativeStringLength(std.NativeString* self)
	{
		return *(uint*)((byte*)self + 8);
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNativeStringEmpty(std.NativeString* self)
	{
		return GetNativeStringLength(self) == 0;
	}
	
	internal unsafe static string ToManagedString(sbyte* _str, uint _count)
	{
		char[] buffer = new char[GetWideLength(_str, _count)];
		fixed (char* dest = buffer)
		{
			ConvertToWide(dest, (uint)buffer.Length, _str, _count);
			return new string(dest);
		}
	}
	
	/// <summary>
	/// The one assign body of the 104-byte record; MiaouMsg.AssignFrom and the copy constructors
	/// go through it.
	/// </summary>
	internal unsafe static void CopyMsg(MiaouMsg* self, MiaouMsg* _Right)
	{
		*(long*)self = *(long*)_Right;
		*(int*)((byte*)self + 8) = (int)GetMessageType(_Right);
		AssignNativeString(GetMessageSenderName(self), GetMessageSenderName(_Right));
		AssignNativeString(GetMessageRoomName(self), GetMessageRoomName(_Right));
		AssignNativeString(GetMessageText(self), GetMessageText(_Right));
		*(int*)((byte*)self + 96) = GetMessageSequence(_Right);
		*((byte*)self + 100) = *((byte*)_Right + 100);
	}
	
	internal unsafe static void DestroyMessage(MiaouMsg* self)
	{
		DestroyNativeString(GetMessageSenderName(self));
		DestroyNativeString(GetMessageRoomName(self));
		DestroyNativeString(GetMessageText(self));
	}
	
	/// <summary>
	/// Constructs a copy in raw memory: the slot is zeroed first, so no stale text is freed.
	/// </summary>
	internal unsafe static void CopyConstructMessage(MiaouMsg* _Ptr, MiaouMsg* _Val)
	{
		ZeroBytes((byte*)_Ptr, sizeof(MiaouMsg));
		CopyMsg(_Ptr, _Val);
	}
	
	internal unsafe static void ZeroBytes(byte* bytes, int count)
	{
		for (int i = 0; i < count; i++)
		{
			bytes[i] = 0;
		}
	}
	
	internal unsafe static MiaouMsg* CopyConstructMessages(MiaouMsg* _First, MiaouMsg* _Last, MiaouMsg* _Dest, std.NativeAllocator* _Al)
	{
		for (; _First != _Last; _First = (MiaouMsg*)((byte*)_First + 104), _Dest = (MiaouMsg*)((byte*)_Dest + 104))
		{
			CopyConstructMessage(_Dest, _First);
		}
		
		return _Dest;
	}
	
	/// <summary>
	/// HiString: a NativeString at 0 and 16 plain bytes after it.
	/// </summary>
	internal unsafe static void AssignHiString(HiString* self, HiString* _Right)
	{
		AssignNativeString((std.NativeString*)self, (std.NativeString*)_Right);
		Buffer.MemoryCopy((byte*)_Right + sizeof(std.NativeString), (byte*)self + sizeof(std.NativeString), 16, 16);
	}
	
	internal unsafe static void DestroyHiString(HiString* self)
	{
		DestroyNativeString((std.NativeString*)self);
	}
	
	internal unsafe static void AssignCopyValue(std.NativeCopyValue* self, std.NativeCopyValue* _Right) { *self = *_Right; }
	internal unsafe static void AssignVectorBase(std.NativeVectorBase* self, std.NativeVectorBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignMapBase(std.NativeMapBase* self, std.NativeMapBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignSetBase(std.NativeSetBase* self, std.NativeSetBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignDequeBase(std.NativeDequeBase* self, std.NativeDequeBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignMsgAllocator(std.NativeAllocator* self, std.NativeAllocator* _Right) { *self = *_Right; }
	internal unsafe static void AssignPairBase(std.NativePairBase* self, std.NativePairBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignTreeBase(std.NativeTreeBase* self, std.NativeTreeBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignListBase(std.NativeListBase* self, std.NativeListBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignSharedPointer(std.NativeSharedPointer* self, std.NativeSharedPointer* _Right) { *self = *_Right; }
	
	/// <summary>
	/// CSipRoomList: the CSipRoom array pointer at 4 and the count at 12.
	/// </summary>
	internal unsafe static int GetRoomCount(CSipRoomList* self)
	{
		return *(int*)((byte*)self + 12);
	}
	
	internal unsafe static CSipRoom* GetRoomAt(CSipRoomList* self, int index)
	{
		return (CSipRoom*)(*(byte**)((byte*)self + 4) + index * sizeof(CSipRoom));
	}
	
	internal unsafe static CSipUser* GetUserAt(std.UserVector* self, int index)
	{
		return (CSipUser*)(*(byte**)self + index * sizeof(CSipUser));
	}
	
	/// <summary>
	/// Returns the room whose name is roomName, or null.
	/// </summary>
	internal unsafe static CSipRoom* FindRoomByName(CSipRoomList* self, std.NativeString* roomName)
	{
		string name = ToManagedString(roomName);
		for (int i = 0; i < GetRoomCount(self); i++)
		{
			if (ToManagedString((std.NativeString*)GetRoomAt(self, i)) == name)
			{
				return GetRoomAt(self, i);
			}
		}
		
		return null;
	}
	
	internal unsafe static void AssignFilePath(CFilePath* self, CFilePath* _Right)
	{
		AssignNativeString((std.NativeString*)self, (std.NativeString*)_Right);
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsUserStatusValid(UserStatus.Value status)
	{
		return status != UserStatus.Value.eOffline;
	}
	
	internal unsafe static void FreeNativeBuffer(void* _ptr)
	{
		Marshal.FreeHGlobal((IntPtr)_ptr);
	}
	
	// The 32-bit iterator and char-buffer words: a container word at 0 and a position word at 4.
	internal unsafe static void InitSizedContainerIterator(std.SizedContainer.const_iterator* self, int _Ptr, std.SizedContainer* _Cont)
	{
		*(int*)self = (int)_Cont;
		*(int*)((byte*)self + 4) = _Ptr;
	}
	
	internal unsafe static void InitTreeMapIterator(std.TreeMap.const_iterator* self, int _Ptr, std.TreeMap* _Cont)
	{
		*(int*)self = (int)_Cont;
		*(int*)((byte*)self + 4) = _Ptr;
	}
	
	internal unsafe static int* GetSizedContainerBeginWord(std.SizedContainer* self) { return (int*)((byte*)self + 20); }
	internal unsafe static int* GetTreeMapHeadWord(std.TreeMap* self) { return (int*)self; }
	internal unsafe static void* WordToPointer(int _Ptr) { return (void*)_Ptr; }
	internal unsafe static std.SizedContainer* GetIteratorContainer(std._Iterator_base_aux* self) { return (std.SizedContainer*)*(int*)self; }
	internal unsafe static bool IsIteratorValid(std._Iterator_base_aux* self) { return *(int*)self != 0; }
	internal static void _invalid_parameter_noinfo() { Environment.FailFast("invalid parameter"); }
	internal static void delete(int _Ptr) { Marshal.FreeHGlobal((IntPtr)_Ptr); }
}
