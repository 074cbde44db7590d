using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size = 104 is the stride every MiaouMsg range walk in Module1 uses; the two must change
/// together.
/// </summary>
[NativeCppClass, MiscellaneousBits(64), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size = 104), UnsafeValueType]
public struct MiaouMsg
{
	[SpecialName]
	public unsafe static void AssignFrom(MiaouMsg* self, MiaouMsg* _Right)
	{
		Module1.CopyMsg(self, _Right);
	}
	
	[SpecialName]
	public unsafe static void Destroy(MiaouMsg* self)
	{
		Module1.DestroyMessage(self);
	}
}
