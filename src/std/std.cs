using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	/// <summary>
	/// Module1 steps across string fields by this 28-byte size, so the offsets there depend on it.
	/// </summary>
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 28), UnsafeValueType]
	internal struct NativeString
	{
		/// <summary>
		/// Passes both pointers on without a null check, so each must point at a live value.
		/// </summary>
		[SpecialName]
		public unsafe static void AssignFrom(NativeString* self, NativeString* _Right)
		{
			Module1.AssignNativeString(self, _Right);
		}
		
		/// <summary>
		/// Once destroyed, the value must not be used or destroyed again.
		/// </summary>
		[SpecialName]
		public unsafe static void Destroy(NativeString* self)
		{
			Module1.DestroyNativeString(self);
		}
	}
	
	/// <summary>
	/// These wrappers declare no managed fields. Each AssignFrom hands both pointers unchecked to a
	/// Module1 helper, so both must point at live native objects.
	/// </summary>
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeCopyValue
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeCopyValue* self, NativeCopyValue* _Value)
		{
			Module1.AssignCopyValue(self, _Value);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeVectorBase
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeVectorBase* self, NativeVectorBase* _Right)
		{
			Module1.AssignVectorBase(self, _Right);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeMapBase
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeMapBase* self, NativeMapBase* _Bxty)
		{
			Module1.AssignMapBase(self, _Bxty);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeSetBase
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeSetBase* self, NativeSetBase* _Bxty)
		{
			Module1.AssignSetBase(self, _Bxty);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeDequeBase
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeDequeBase* self, NativeDequeBase* _Bxty)
		{
			Module1.AssignDequeBase(self, _Bxty);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeAllocator
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeAllocator* self, NativeAllocator* _Right)
		{
			Module1.AssignMsgAllocator(self, _Right);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativePairBase
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativePairBase* self, NativePairBase* _Right)
		{
			Module1.AssignPairBase(self, _Right);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeTreeBase
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeTreeBase* self, NativeTreeBase* _Right)
		{
			Module1.AssignTreeBase(self, _Right);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeListBase
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeListBase* self, NativeListBase* _Right)
		{
			Module1.AssignListBase(self, _Right);
		}
	}
	
	[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB]
	internal struct NativeSharedPointer
	{
		[SpecialName]
		public unsafe static void AssignFrom(NativeSharedPointer* self, NativeSharedPointer* _Right)
		{
			Module1.AssignSharedPointer(self, _Right);
		}
	}
}
