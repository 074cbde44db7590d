using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using msclr.interop;

namespace Miaou
{
    public partial class MiaouWin
    {
        /// <summary>
        /// Starts at 0, so no sound plays until the tick count reaches 1000.
        /// </summary>
        private uint mLastSoundTicks;

        [STAThread]
        private static void Main()
        {
            Application.Run(new MiaouWin());
        }

        /// <summary>
        /// Creates the shell before InitializeComponent: setting ClientSize there raises
        /// SizeChanged, and ScaleUserBox reads the shell's user list.
        /// </summary>
        public unsafe MiaouWin()
        {
            mOptions = new MiaouOptions();
            mOptions.GetFromRegistry();
            // CreateShell keeps the delegate in a GCHandle in the shell record, so it is not
            // collected while the shell lives.
            mCSipShell = Module1.CreateShell(new CsNotificationDelegate(ShellNotification));
            InitializeComponent();
            // A stored size is used only if both sides are positive; otherwise the designer size
            // stays.
            if (mOptions.mWinWid > 0 && mOptions.mWinHgt > 0)
            {
                Size = new Size(mOptions.mWinWid, mOptions.mWinHgt);
            }
            Module1.SetAutoRoomInfo(mCSipShell, mOptions.mAutoRoomInfo);
            Module1.SetUseCsFont(mCSipShell, mOptions.mUseCsFont);
            Module1.SetEnableSounds(mCSipShell, mOptions.mEnableSounds);
            mUseCsfCheckBox.Checked = mOptions.mUseCsFont;
        }

        private void MiaouWin_Shown(object sender, EventArgs e)
        {
            // GetUserInfo is asked only when auto login cannot be used; when it returns false,
            // nothing is signed in.
            if ((mOptions.mAutoLogin && mOptions.UserAndPassSet()) || GetUserInfo())
            {
                SignIntoCS(false);
            }
        }

        /// <summary>
        /// A retry asks for the user info again while it is still missing.
        /// </summary>
        private unsafe void SignIntoCS(bool retry)
        {
            // A retry goes ahead without asking when the credentials are already set.
            if (retry && !mOptions.UserAndPassSet() && !GetUserInfo())
            {
                return;
            }
            // The marshalled strings live only until the context is disposed, so every call that
            // takes them stays inside this block.
            using (marshal_context context = new marshal_context())
            {
                global::Module1.SetShellCredentials((CSipShell*)mCSipShell, context.marshal_as(mOptions.mUsername), context.marshal_as(mOptions.mPassword));
                global::Module1.SetShellName((CSipShell*)mCSipShell, context.marshal_as(mOptions.mNickname));
            }
            // Blocks the window for up to three seconds. A failure arrives as eTimedOut through
            // ShellNotification before this returns. Logged in is set only later, by WELCOME.
            Module1.ConnectShell((CSipShell*)mCSipShell, mOptions.mCsAddrPort);
            UpdateIndicators();
        }

        private unsafe void UpdateIndicators()
        {
            mConnectedIndicator.Checked = global::Module1.IsShellConnected((CSipShell*)mCSipShell);
            mConnectedIndicator.Text = mConnectedIndicator.Checked ? "Connected" : "Not Connected";
            mLoginIndicator.Checked = Module1.IsShellLoggedIn((CSipShell*)mCSipShell);
            mLoginIndicator.Text = mLoginIndicator.Checked ? "Logged in" : "Logged out";
        }

        /// <summary>
        /// The shell's CsNotificationDelegate: every event's text is already in the stash.
        /// </summary>
        private unsafe void ShellNotification(ShellEvent.Value ev, global::MiaouMsg* msg)
        {
            switch (ev)
            {
                case ShellEvent.Value.eNewText:
                    ShellNewText();
                    break;
                case ShellEvent.Value.eRoomUpdate:
                    ShellRoomUpdate();
                    break;
                case ShellEvent.Value.eIEnteredRoom:
                    ShellIEnteredRoom(global::Module1.ToManagedString(global::Module1.GetMessageRoomName(msg)));
                    break;
                case ShellEvent.Value.eIExitedRoom:
                    ShellIExitedRoom();
                    break;
                case ShellEvent.Value.eUEnteredRoom:
                    ShellUEnteredRoom();
                    break;
                case ShellEvent.Value.eUExitedRoom:
                    ShellUExitedRoom();
                    break;
                case ShellEvent.Value.eUWentOffline:
                    ShellUWentOffline();
                    break;
                case ShellEvent.Value.eUsersUpdated:
                    ShellUsersUpdated();
                    break;
                case ShellEvent.Value.eTimedOut:
                    ShellTimedOut(global::Module1.ToManagedString(global::Module1.GetMessageText(msg)));
                    break;
                case ShellEvent.Value.eLoginComplete:
                    // No start room configured means none is entered after login.
                    if (mOptions.mStartRoom.Length > 0)
                    {
                        EnterRoom(mOptions.mStartRoom);
                    }
                    break;
                case ShellEvent.Value.eOperatorRequestError:
                    UpdateRoomList();
                    break;
                case ShellEvent.Value.eUserFlagsChange:
                    // eUserFlagsChange is raised only when SetPrivating turns privating off, so
                    // the page controls are hidden again.
                    mCkBxPrivating.Visible = false;
                    mTxBxPrivating.Visible = false;
                    break;
            }
            // For eNewText this can run ShellNewText a second time.
            if (global::Module1.IsShellEventRelevant(ev))
            {
                ShellNewText();
            }
            // mTimerTicks is the clock that limits sounds to one per second.
            EventSound(ev, mTimerTicks);
            UpdateIndicators();
        }

        /// <summary>
        /// Redraw clears the box and replays the stash from its start; otherwise only what is new
        /// is appended.
        /// </summary>
        private unsafe void UpdateHistory(bool redraw)
        {
            MiaouMsgStash stash = Module1.GetShellStash(mCSipShell);
            if (redraw)
            {
                mHistoryBox.Clear();
                // The cursor goes back to the start, so the whole stash is appended again into the
                // cleared box.
                Module1.ResetStashCursor(stash);
            }
            Font font = HistoryFont();
            // One MiaouMsg is passed to every read.
            MiaouMsg msg = new MiaouMsg();
            while (Module1.TryReadNextMsg(stash, msg))
            {
                // Time is in Unix seconds, shown in local time: 3600 in a UTC zone gives "[01:00]
                // ".
                string line = mOptions.mShowTimestamps ? DateTimeOffset.FromUnixTimeSeconds(msg.Time).LocalDateTime.ToString("[HH:mm] ") : "";
                // Notices have an empty source and so get no "name: " prefix.
                line += (msg.Source.Length > 0 ? msg.Source + ": " : "") + msg.Text + "\n";
                if (mOptions.mExtraLineSpacing)
                {
                    line += "\n";
                }
                AppendStringToHistoryBox(line, font, msg.Type == (int)MiaouMsgType.Value.ePage ? Color.DarkViolet
                    : msg.Type == (int)MiaouMsgType.Value.eNotice ? Color.Blue : Color.Black);
            }
            mNewText = false;
            // While scrolling is inhibited, the view stays where the user left it.
            if (!mInhibitScrolling)
            {
                mHistoryBox.SelectionStart = mHistoryBox.TextLength;
                mHistoryBox.ScrollToCaret();
            }
        }

        private Font HistoryFont()
        {
            if (mOptions.mUseCsFont)
            {
                // The CS font ignores the saved font and keeps the box's current size in a
                // monospace family.
                return new Font(FontFamily.GenericMonospace, mHistoryBox.Font.Size);
            }
            // An empty font name falls back to the box's own font.
            if (mOptions.mFontName.Length > 0)
            {
                return new Font(mOptions.mFontName, mOptions.mFontSize, (FontStyle)mOptions.mFontStyle);
            }
            return mHistoryBox.Font;
        }

        private unsafe void UpdateRoomList()
        {
            CSipRoomList* rooms = global::Module1.GetShellRoomList((CSipShell*)mCSipShell);
            mRoomListBox.Items.Clear();
            for (int i = 0; i < global::Module1.GetRoomCount(rooms); i++)
            {
                mRoomListBox.Items.Add(global::Module1.ToManagedString((std.NativeString*)global::Module1.GetRoomAt(rooms, i)));
            }
            // A room name that is not in the list gives IndexOf -1, which clears the selection;
            // after LEFT or a disconnect the name is destroyed.
            UpdateCurrentRoom(global::Module1.ToManagedString(Module1.GetShellRoomName((CSipShell*)mCSipShell)));
        }

        private void UpdateCurrentRoom(string room)
        {
            mRoomListBox.SelectedIndex = mRoomListBox.Items.IndexOf(room);
        }

        private unsafe void UpdateUserList()
        {
            // The user vector starts 4 bytes into CSipUserList; the USERS handler uses the same
            // offset, and both must change together.
            std.UserVector* users = (std.UserVector*)((byte*)global::Module1.GetShellUserList((CSipShell*)mCSipShell) + 4);
            // The count is read at offset 8 of the vector, where ReplaceRecords stores it.
            string[] names = new string[Module1.GetListSize(users)];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = global::Module1.ToManagedString((std.NativeString*)global::Module1.GetUserAt(users, i));
            }
            // One name per line, since the double click maps a line number back to a name.
            mUserListBox.Text = string.Join("\n", names);
            ScaleUserBox();
        }

        private unsafe void SendButtonClick(object sender, EventArgs e)
        {
            // Empty input is not sent, but the box is cleared either way.
            if (mInputBox.Text.Length > 0)
            {
                Module1.SendShellText((CSipShell*)mCSipShell, mInputBox.Text);
            }
            mInputBox.Clear();
        }

        /// <summary>
        /// Enter in the input box sends, as the AcceptButton means it to: the rich text box would
        /// otherwise take Enter as a new line.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Enter && mInputBox.Focused)
            {
                buttonSend.PerformClick();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void RoomListBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted fires only on a user's choice, so setting SelectedIndex in
            // UpdateCurrentRoom does not enter a room again.
            EnterRoom((string)mRoomListBox.SelectedItem);
        }

        /// <summary>
        /// Asks for the password of a room that requires one and stores it on the room before
        /// entering; Cancel stays in the current room.
        /// </summary>
        private unsafe void EnterRoom(string name)
        {
            using (marshal_context context = new marshal_context())
            {
                std.NativeString* roomName = context.marshal_as(name);
                // A room not in the list is joined without a password.
                CSipRoom* room = global::Module1.FindShellRoom((CSipShell*)mCSipShell, roomName);
                if (room != null && global::Module1.RoomRequiresPassword(room))
                {
                    string password;
                    using (PasswordBox box = new PasswordBox())
                    {
                        if (box.ShowDialog(this) != DialogResult.OK)
                        {
                            // The box already shows the chosen room; rebuilding the list moves the
                            // selection back to the current one.
                            UpdateRoomList();
                            return;
                        }
                        password = box.GetPassword();
                    }
                    // The room list may have been rebuilt while the box was open.
                    room = global::Module1.FindShellRoom((CSipShell*)mCSipShell, roomName);
                    // If the room is gone, the join is still sent, without the password.
                    if (room != null)
                    {
                        global::Module1.SetRoomPassword(room, context.marshal_as(password));
                    }
                }
                Module1.EnterShellRoom((CSipShell*)mCSipShell, roomName);
            }
        }

        /// <summary>
        /// Pages the double-clicked name until privating is turned off.
        /// </summary>
        private unsafe void UserListBox_DoubleClick(object sender, EventArgs e)
        {
            string[] lines = mUserListBox.Lines;
            // A caret past the last line, or on an empty one, pages nobody.
            int line = mUserListBox.GetLineFromCharIndex(mUserListBox.SelectionStart);
            if (line >= lines.Length || lines[line].Length == 0)
            {
                return;
            }
            using (marshal_context context = new marshal_context())
            {
                Module1.SetShellPageTarget((CSipShell*)mCSipShell, context.marshal_as(lines[line]));
            }
            // If privating was already on, only the target changes and no eUserFlagsChange is
            // raised.
            Module1.SetPrivating(mCSipShell, 1);
            mTxBxPrivating.Text = lines[line];
            mCkBxPrivating.Visible = true;
            mTxBxPrivating.Visible = true;
        }

        /// <summary>
        /// A system sound for a page, someone entering and the shutdown while sounds are on, at
        /// most one a second.
        /// </summary>
        private void EventSound(ShellEvent.Value ev, uint ticks)
        {
            // The unsigned difference survives the tick count wrapping: 500 ticks after 4294967000
            // gives 796, still too soon.
            if (mOptions.mEnableSounds && ticks - mLastSoundTicks >= 1000
                && (ev == ShellEvent.Value.ePageEvent || ev == ShellEvent.Value.eUEnteredRoom || ev == ShellEvent.Value.Shutdown))
            {
                mLastSoundTicks = ticks;
                SystemSounds.Asterisk.Play();
            }
        }
    }
}
