using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// At 44 bytes this is larger than NativeString. AssignFrom and Destroy forward their pointers
/// unchecked.
/// </summary>
[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 44), UnsafeValueType]
internal struct HiString
{
	[SpecialName]
	public unsafe static void AssignFrom(HiString* self, HiString* _Right)
	{
		Module1.AssignHiString(self, _Right);
	}
	
	[SpecialName]
	public unsafe static void Destroy(HiString* self)
	{
		Module1.DestroyHiString(self);
	}
}
