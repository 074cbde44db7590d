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
	internal unsafe static void azr(std.NativeString* self, std.NativeString* _Right)
	{
		if (self == _Right)
		{
			return;
		}
		
		int length = (int)bfm(_Right);
		sbyte* text = null;
		if (length > 0)
		{
			text = (sbyte*)Marshal.AllocHGlobal(length + 1);
			Buffer.MemoryCopy(azk(_Right), text, length, length);
			text[length] = 0;
		}
		
		azj(self);
		*(sbyte**)self = text;
		*(int*)((byte*)self + 8) = length;
	}
	
	internal unsafe static void azi(std.NativeString* self, std.NativeString* _Right)
	{
		azr(self, _Right);
	}
	
	internal unsafe static void azj(std.NativeString* self)
	{
		Marshal.FreeHGlobal((IntPtr)azk(self));
		*(sbyte**)self = null;
		*(int*)((byte*)self + 8) = 0;
	}
	
	internal unsafe static sbyte* azk(std.NativeString* self)
	{
		return *(sbyte**)self;
	}
	
	internal unsafe static uint bfm(std.NativeString* self)
	{
		return *(uint*)((byte*)self + 8);
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool azt(std.NativeString* self)
	{
		return bfm(self) == 0;
	}
	
	internal unsafe static string ays(sbyte* _str, uint _count)
	{
		char[] buffer = new char[GetWideLength(_str, _count)];
		fixed (char* dest = buffer)
		{
			ConvertToWide(dest, (uint)buffer.Length, _str, _count);
			return new string(dest);
		}
	}
	
	/// <summary>
	/// The one assign body of the 104-byte record; ava, axj and axk go through it.
	/// </summary>
	internal unsafe static void CopyMsg(MiaouMsg* self, MiaouMsg* _Right)
	{
		*(long*)self = *(long*)_Right;
		*(int*)((byte*)self + 8) = (int)GetMessageType(_Right);
		azr(GetMessageSenderName(self), GetMessageSenderName(_Right));
		azr(GetMessageRoomName(self), GetMessageRoomName(_Right));
		azr(GetMessageText(self), GetMessageText(_Right));
		*(int*)((byte*)self + 96) = GetMessageSequence(_Right);
		*((byte*)self + 100) = *((byte*)_Right + 100);
	}
	
	internal unsafe static void ava(MiaouMsg* self, MiaouMsg* _Right)
	{
		CopyMsg(self, _Right);
	}
	
	internal unsafe static void aet(MiaouMsg* self)
	{
		azj(GetMessageSenderName(self));
		azj(GetMessageRoomName(self));
		azj(GetMessageText(self));
	}
	
	/// <summary>
	/// Constructs a copy in raw memory: the slot is zeroed first, so no stale text is freed.
	/// </summary>
	internal unsafe static void axj(MiaouMsg* _Ptr, MiaouMsg* _Val)
	{
		ZeroBytes((byte*)_Ptr, 104);
		CopyMsg(_Ptr, _Val);
	}
	
	internal unsafe static void ZeroBytes(byte* bytes, int count)
	{
		for (int i = 0; i < count; i++)
		{
			bytes[i] = 0;
		}
	}
	
	internal unsafe static MiaouMsg* axk(MiaouMsg* _First, MiaouMsg* _Last, MiaouMsg* _Dest, std.NativeAllocator* _Al)
	{
		for (; _First != _Last; _First = (MiaouMsg*)((byte*)_First + 104), _Dest = (MiaouMsg*)((byte*)_Dest + 104))
		{
			axj(_Dest, _First);
		}
		
		return _Dest;
	}
	
	/// <summary>
	/// HiString: a NativeString at 0 and 16 plain bytes after it.
	/// </summary>
	internal unsafe static void beg(HiString* self, HiString* _Right)
	{
		azr((std.NativeString*)self, (std.NativeString*)_Right);
		Buffer.MemoryCopy((byte*)_Right + 28, (byte*)self + 28, 16, 16);
	}
	
	internal unsafe static void adj(HiString* self)
	{
		azj((std.NativeString*)self);
	}
	
	internal unsafe static void AssignBufferBase(std.NativeCopyValue* self, std.NativeCopyValue* _Right) { *self = *_Right; }
	internal unsafe static void AssignEn(std.NativeVectorBase* self, std.NativeVectorBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignEr(std.NativeMapBase* self, std.NativeMapBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignEz(std.NativeSetBase* self, std.NativeSetBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignFd(std.NativeDequeBase* self, std.NativeDequeBase* _Right) { *self = *_Right; }
	internal unsafe static void AssignMsgAllocator(std.NativeAllocator* self, std.NativeAllocator* _Right) { *self = *_Right; }
	internal unsafe static void anl(std.NativePairBase* self, std.NativePairBase* _Right) { *self = *_Right; }
	internal unsafe static void anz(std.NativeTreeBase* self, std.NativeTreeBase* _Right) { *self = *_Right; }
	internal unsafe static void aoq(std.NativeListBase* self, std.NativeListBase* _Right) { *self = *_Right; }
	internal unsafe static void bgj(std.NativeSharedPointer* self, std.NativeSharedPointer* _Right) { *self = *_Right; }
	
	/// <summary>
	/// CSipRoomList: the CSipRoom array pointer at 4 and the count at 12.
	/// </summary>
	internal unsafe static int GetRoomCount(CSipRoomList* self)
	{
		return *(int*)((byte*)self + 12);
	}
	
	internal unsafe static CSipRoom* GetRoomAt(CSipRoomList* self, int index)
	{
		return (CSipRoom*)(*(byte**)((byte*)self + 4) + index * 80);
	}
	
	internal unsafe static CSipUser* GetUserAt(std.UserVector* self, int index)
	{
		return (CSipUser*)(*(byte**)self + index * 132);
	}
	
	/// <summary>
	/// Returns the room whose name is roomName, or null.
	/// </summary>
	internal unsafe static CSipRoom* bgh(CSipRoomList* self, std.NativeString* roomName)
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
	
	internal unsafe static void bev(CFilePath* self, CFilePath* _Right)
	{
		azr((std.NativeString*)self, (std.NativeString*)_Right);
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
	internal unsafe static void alz(std.SizedContainer.const_iterator* self, int _Ptr, std.SizedContainer* _Cont)
	{
		*(int*)self = (int)_Cont;
		*(int*)((byte*)self + 4) = _Ptr;
	}
	
	internal unsafe static void amf(std.TreeMap.const_iterator* self, int _Ptr, std.TreeMap* _Cont)
	{
		*(int*)self = (int)_Cont;
		*(int*)((byte*)self + 4) = _Ptr;
	}
	
	internal unsafe static int* aju(std.SizedContainer* self) { return (int*)((byte*)self + 20); }
	internal unsafe static int* akg(std.TreeMap* self) { return (int*)self; }
	internal unsafe static void* amz(int _Ptr) { return (void*)_Ptr; }
	internal unsafe static std.SizedContainer* auj(std._Iterator_base_aux* self) { return (std.SizedContainer*)*(int*)self; }
	internal unsafe static bool IsIteratorValid(std._Iterator_base_aux* self) { return *(int*)self != 0; }
	internal static void _invalid_parameter_noinfo() { Environment.FailFast("invalid parameter"); }
	internal static void delete(int _Ptr) { Marshal.FreeHGlobal((IntPtr)_Ptr); }
}
