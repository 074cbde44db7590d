/*
 * Defines a sequential-layout message record and a callback taking an event value and a MiaouMsg
 * pointer.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public unsafe struct MiaouMsgLayout{
	public int unread, date;
	public sbyte* from, to, content;
}

public unsafe delegate void CsNotificationDelegate(
			ShellEvent.Value ev, 
			MiaouMsg* msg);
