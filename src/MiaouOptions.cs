using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

/// <summary>
/// User settings kept under HKCU\Software\Miaou. The constructor starts from the Clear defaults,
/// and the registry methods read or write the same key.
/// </summary>
public class MiaouOptions
{
	// 
	// Fields
	// 
	
	public string mCsAddrPort;
	
	public string mUsername;
	
	public string mPassword;
	
	public string mNickname;
	
	public string mStartRoom;
	
	public string mAwayPhrase;
	
	public string mFontName;
	
	public int mFontStyle;
	
	public float mFontSize;
	
	public bool mUseCsFont;
	
	public bool mAutoLogin;
	
	public bool mShowTimestamps;
	
	public bool mExtraLineSpacing;
	
	public bool mEnableSounds;
	
	public bool mAutoRoomInfo;
	
	public int mWinWid;
	
	public int mWinHgt;
	
	// 
	// Methods
	// 
	
	public MiaouOptions()
	{
		Clear();
	}
	
	public void Clear()
	{
		// GetFromRegistry falls back to this same address when the stored value is missing or
		// empty.
		mCsAddrPort = "CommodoreServer.com:1541";
		mUsername = "";
		mPassword = "";
		mNickname = "";
		mStartRoom = "";
		mAwayPhrase = "";
		mFontName = "";
		mFontStyle = 0;
		mFontSize = 8.00f;
		mUseCsFont = false;
		mAutoLogin = false;
		mShowTimestamps = false;
		mExtraLineSpacing = false;
		mEnableSounds = true;
		mAutoRoomInfo = true;
		mWinWid = 0;
		mWinHgt = 0;
	}
	
	/// <summary>
	/// Returns false if any registry call throws; the keys are closed either way. The password is
	/// written only when auto-login is on, otherwise an empty string overwrites any stored one.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool SaveToRegistry()
	{
		RegistryKey mainKey = null;
		RegistryKey subKey = null;
		bool result = true;
		
		mainKey = Registry.CurrentUser;
		
		try
		{
			subKey = mainKey.OpenSubKey("Software\\Miaou", true);
			
			if (subKey == null)
			{
				subKey = mainKey.CreateSubKey("Software\\Miaou");
			}
			
			if (subKey != null)
			{
				subKey.SetValue("Description", "CommodoreServer chat software by Sam Porter");
				subKey.SetValue("Username", mUsername);
				
				if (mAutoLogin)
				{
					subKey.SetValue("Password", mPassword);
				}
				else
				{
					subKey.SetValue("Password", "");
				}
				
				subKey.SetValue("CsAddrPort", mCsAddrPort);
				subKey.SetValue("Nickname", mNickname);
				subKey.SetValue("StartRoom", mStartRoom);
				subKey.SetValue("AwayPhrase", mAwayPhrase);
				subKey.SetValue("FontName", mFontName);
				// SetValue stores ints as numbers and floats and bools as strings. Convert reads
				// the strings back using the current culture.
				subKey.SetValue("FontSize", mFontSize);
				subKey.SetValue("FontStyle", mFontStyle);
				subKey.SetValue("UseCsFont", mUseCsFont);
				subKey.SetValue("AutoLogin", mAutoLogin);
				subKey.SetValue("ShowTimestamps", mShowTimestamps);
				// mExtraLineSpacing is saved under the name "DoubleLineSpacing", and
				// GetFromRegistry reads the same name.
				subKey.SetValue("DoubleLineSpacing", mExtraLineSpacing);
				subKey.SetValue("EnableSounds", mEnableSounds);
				subKey.SetValue("AutoRoomInfo", mAutoRoomInfo);
				subKey.SetValue("WinWid", mWinWid);
				subKey.SetValue("WinHgt", mWinHgt);
			}
		}
		catch (Exception)
		{
			result = false;
		}
		
		if (subKey != null)
		{
			subKey.Close();
		}
		
		if (mainKey != null)
		{
			mainKey.Close();
		}
		
		return result;
	}
	
	/// <summary>
	/// Writes only the window size and leaves every other value untouched.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool SaveWindowPlacementToRegistry()
	{
		RegistryKey mainKey = null;
		RegistryKey subKey = null;
		bool result = true;
		
		mainKey = Registry.CurrentUser;
		
		try
		{
			subKey = mainKey.OpenSubKey("Software\\Miaou", true);
			
			if (subKey == null)
			{
				subKey = mainKey.CreateSubKey("Software\\Miaou");
			}
			
			if (subKey != null)
			{
				subKey.SetValue("WinWid", mWinWid);
				subKey.SetValue("WinHgt", mWinHgt);
			}
		}
		catch (Exception)
		{
			result = false;
		}
		
		if (subKey != null)
		{
			subKey.Close();
		}
		
		if (mainKey != null)
		{
			mainKey.Close();
		}
		
		return result;
	}
	
	/// <summary>
	/// A missing key leaves all fields as they were. Missing strings become empty, and missing
	/// numbers and bools become 0 or false, so EnableSounds and AutoRoomInfo read false rather than
	/// their Clear defaults. A conversion error stops partway, leaves later fields unchanged and
	/// returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool GetFromRegistry()
	{
		RegistryKey mainKey = null;
		RegistryKey subKey = null;
		bool result = true;
		
		mainKey = Registry.CurrentUser;
		
		try
		{
			subKey = mainKey.OpenSubKey("Software\\Miaou", true);
			
			if (subKey != null)
			{
				mCsAddrPort = (string)subKey.GetValue("CsAddrPort");
				
				if (mCsAddrPort == null)
				{
					mCsAddrPort = "";
				}
				
				mUsername = (string)subKey.GetValue("Username");
				
				if (mUsername == null)
				{
					mUsername = "";
				}
				
				mPassword = (string)subKey.GetValue("Password");
				
				if (mPassword == null)
				{
					mPassword = "";
				}
				
				mNickname = (string)subKey.GetValue("Nickname");
				
				if (mNickname == null)
				{
					mNickname = "";
				}
				
				mStartRoom = (string)subKey.GetValue("StartRoom");
				
				if (mStartRoom == null)
				{
					mStartRoom = "";
				}
				
				mAwayPhrase = (string)subKey.GetValue("AwayPhrase");
				
				if (mAwayPhrase == null)
				{
					mAwayPhrase = "";
				}
				
				mFontName = (string)subKey.GetValue("FontName");
				
				if (mFontName == null)
				{
					mFontName = "";
				}
				
				mFontStyle = Convert.ToInt32(subKey.GetValue("FontStyle"));
				mFontSize = Convert.ToSingle(subKey.GetValue("FontSize"));
				mUseCsFont = Convert.ToBoolean(subKey.GetValue("UseCsFont"));
				mAutoLogin = Convert.ToBoolean(subKey.GetValue("AutoLogin"));
				mShowTimestamps = Convert.ToBoolean(subKey.GetValue("ShowTimestamps"));
				mExtraLineSpacing = Convert.ToBoolean(subKey.GetValue("DoubleLineSpacing"));
				mEnableSounds = Convert.ToBoolean(subKey.GetValue("EnableSounds"));
				mAutoRoomInfo = Convert.ToBoolean(subKey.GetValue("AutoRoomInfo"));
				mWinWid = Convert.ToInt32(subKey.GetValue("WinWid"));
				mWinHgt = Convert.ToInt32(subKey.GetValue("WinHgt"));
			}
		}
		catch (Exception)
		{
			result = false;
		}
		
		if (subKey != null)
		{
			subKey.Close();
		}
		
		if (mainKey != null)
		{
			mainKey.Close();
		}
		
		// Runs after the key is closed, so an empty address is replaced even when reading failed.
		if (mCsAddrPort.Length == 0)
		{
			mCsAddrPort = "CommodoreServer.com:1541";
		}
		
		return result;
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	public bool UserAndPassSet()
	{
		// Both must be non-empty; whitespace counts as content.
		return mUsername.Length > 0 && mPassword.Length > 0;
	}
}
