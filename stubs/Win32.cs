// Stand-in for the Win32 calls of the program (user32 and kernel32 are not there under Mono).
// MultiByteToWideChar and GetTickCount do the real work; the window calls are plain: SendMessageW
// does nothing, GetForegroundWindow answers with the program's active form, and FlashWindow only
// records the window it was asked to flash.
using System;
using System.Text;
using System.Windows.Forms;

internal partial class Module1
{
	/// <summary>
	/// Decodes UTF-8, the text encoding of the shell's records, whatever code page is named. With
	/// no output buffer it returns the chars needed; it returns 0 when the buffer is too small.
	/// </summary>
	internal unsafe static int MultiByteToWideChar(uint CodePage, uint dwFlags, sbyte* lpMultiByteStr, int cbMultiByte, char* lpWideCharStr, int cchWideChar)
	{
		if (cbMultiByte == 0)
		{
			return 0;
		}
		
		int needed = Encoding.UTF8.GetCharCount((byte*)lpMultiByteStr, cbMultiByte);
		if (cchWideChar == 0)
		{
			return needed;
		}
		
		return needed > cchWideChar ? 0 : Encoding.UTF8.GetChars((byte*)lpMultiByteStr, cbMultiByte, lpWideCharStr, cchWideChar);
	}
	
	internal unsafe static int SendMessageW(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		return 0;
	}
}

namespace Miaou
{
	partial class Module1
	{
		internal unsafe static HWND__* FlashedWindow;
		
		internal static uint GetTickCount()
		{
			return unchecked((uint)Environment.TickCount);
		}
		
		internal unsafe static HWND__* GetForegroundWindow()
		{
			Form active = Form.ActiveForm;
			return active == null ? null : (HWND__*)active.Handle.ToPointer();
		}
		
		internal unsafe static int FlashWindow(HWND__* hWnd, int bInvert)
		{
			FlashedWindow = hWnd;
			return 1;
		}
	}
}
