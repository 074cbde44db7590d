/*
 * A Windows Forms chat window lays out a room picker, a user list, a read-only history, an input
 * box and status indicators, and drives a native shell object from a timer. Each timer tick passes
 * the current tick count to the shell. The ShellXxx handlers refresh the room or user lists and
 * mark that new text has arrived, flashing the window when another window is in front. The user
 * list grows with the user count, up to 20 rows, and the history box takes the height that is
 * left; both are recomputed whenever the form moves or resizes. Options edited in dialogs are
 * pushed back into the shell, and the window size is saved on closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Miaou
{
    public partial class MiaouWin : System.Windows.Forms.Form
    {
        private System.Windows.Forms.RichTextBox mUserListBox;
        private System.Windows.Forms.ComboBox mRoomListBox;
        private System.Windows.Forms.RichTextBox mHistoryBox;
        private System.Windows.Forms.RichTextBox mInputBox;
        private System.Windows.Forms.Button buttonSend;
        private System.Windows.Forms.ProgressBar mProgressBar1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.RadioButton mConnectedIndicator;
        private System.Windows.Forms.RadioButton mLoginIndicator;
        private System.Windows.Forms.CheckBox mUseCsfCheckBox;
        private System.Diagnostics.Process mSystemProcessForHotlinks;
        private System.Windows.Forms.Button mCfgButton;
        private System.Windows.Forms.Button mPeopleBt;
        private System.Windows.Forms.CheckBox mCkBxPrivating;
        private System.Windows.Forms.TextBox mTxBxPrivating;
        /// <summary>
        /// Native shell pointer: the Set… calls receive it as is, and the other calls cast it to
        /// CSipShell*.
        /// </summary>
        private unsafe CSipShellMiaou* mCSipShell;
        private MiaouOptions mOptions;
        /// <summary>
        /// Last value read from GetTickCount in timer1_Tick; the shutdown sound in Dispose_Children
        /// reuses it.
        /// </summary>
        private uint mTimerTicks;
        /// <summary>
        /// Guards timer1_Tick so that a tick arriving while ShellTick is still running is skipped
        /// rather than nested.
        /// </summary>
        private bool mInTick;
        private bool mNewText;
        private bool mWasMinimized;
        /// <summary>
        /// Capped user count from the previous ScaleUserBox call, used to detect that the list
        /// grew.
        /// </summary>
        private int mLastNumUsers;
        private bool mSpewInitialMsgs;
        /// <summary>
        /// True while the history box has focus; HistoryBox_Enter sets it and HistoryBox_Leave
        /// clears it.
        /// </summary>
        private bool mInhibitScrolling;
        private System.ComponentModel.IContainer components;

        private void Dispose_Children()
        {
            // The shutdown sound is raised before the components are disposed, using the last
            // recorded tick count.
            EventSound(ShellEvent.Value.Shutdown, mTimerTicks);
            if (components != null)
            {
                components.Dispose();
            }
            if (mSystemProcessForHotlinks != null)
            {
                mSystemProcessForHotlinks.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mUserListBox = new System.Windows.Forms.RichTextBox();
            this.mHistoryBox = new System.Windows.Forms.RichTextBox();
            this.mInputBox = new System.Windows.Forms.RichTextBox();
            this.buttonSend = new System.Windows.Forms.Button();
            this.mProgressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.mConnectedIndicator = new System.Windows.Forms.RadioButton();
            this.mLoginIndicator = new System.Windows.Forms.RadioButton();
            this.mRoomListBox = new System.Windows.Forms.ComboBox();
            this.mUseCsfCheckBox = new System.Windows.Forms.CheckBox();
            this.mCfgButton = new System.Windows.Forms.Button();
            this.mPeopleBt = new System.Windows.Forms.Button();
            this.mCkBxPrivating = new System.Windows.Forms.CheckBox();
            this.mTxBxPrivating = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mUserListBox
            // 
            this.mUserListBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.mUserListBox.CausesValidation = false;
            this.mUserListBox.Location = new System.Drawing.Point(6, 32);
            this.mUserListBox.Name = "mUserListBox";
            this.mUserListBox.ReadOnly = true;
            this.mUserListBox.Size = new System.Drawing.Size(254, 21);
            this.mUserListBox.TabIndex = 9;
            this.mUserListBox.Text = "";
            this.mUserListBox.WordWrap = false;
            this.mUserListBox.DoubleClick += new System.EventHandler(this.UserListBox_DoubleClick);
            // 
            // mHistoryBox
            // 
            this.mHistoryBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.mHistoryBox.BackColor = System.Drawing.SystemColors.Control;
            this.mHistoryBox.Location = new System.Drawing.Point(6, 59);
            this.mHistoryBox.Name = "mHistoryBox";
            this.mHistoryBox.ReadOnly = true;
            this.mHistoryBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.mHistoryBox.Size = new System.Drawing.Size(254, 316);
            this.mHistoryBox.TabIndex = 10;
            this.mHistoryBox.TabStop = false;
            this.mHistoryBox.Text = "";
            this.mHistoryBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.HistoryBox_LinkClicked);
            this.mHistoryBox.Enter += new System.EventHandler(this.HistoryBox_Enter);
            this.mHistoryBox.Leave += new System.EventHandler(this.HistoryBox_Leave);
            // 
            // mInputBox
            // 
            this.mInputBox.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.mInputBox.Location = new System.Drawing.Point(6, 420);
            this.mInputBox.MaxLength = 240;
            this.mInputBox.Name = "mInputBox";
            this.mInputBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.mInputBox.Size = new System.Drawing.Size(254, 54);
            this.mInputBox.TabIndex = 0;
            this.mInputBox.Text = "";
            // 
            // buttonSend
            // 
            this.buttonSend.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonSend.Location = new System.Drawing.Point(185, 480);
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size(75, 32);
            this.buttonSend.TabIndex = 1;
            this.buttonSend.Text = "Send";
            this.buttonSend.UseVisualStyleBackColor = true;
            this.buttonSend.Click += new System.EventHandler(this.SendButtonClick);
            // 
            // mProgressBar1
            // 
            this.mProgressBar1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.mProgressBar1.Location = new System.Drawing.Point(6, 381);
            this.mProgressBar1.Name = "mProgressBar1";
            this.mProgressBar1.Size = new System.Drawing.Size(254, 10);
            this.mProgressBar1.TabIndex = 4;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // mConnectedIndicator
            // 
            this.mConnectedIndicator.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.mConnectedIndicator.AutoCheck = false;
            this.mConnectedIndicator.AutoSize = true;
            this.mConnectedIndicator.Location = new System.Drawing.Point(6, 397);
            this.mConnectedIndicator.Name = "mConnectedIndicator";
            this.mConnectedIndicator.Size = new System.Drawing.Size(97, 17);
            this.mConnectedIndicator.TabIndex = 5;
            this.mConnectedIndicator.Text = "Not Connected";
            this.mConnectedIndicator.UseVisualStyleBackColor = true;
            this.mConnectedIndicator.Click += new System.EventHandler(this.ConnectedIndicator_Click);
            // 
            // mLoginIndicator
            // 
            this.mLoginIndicator.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.mLoginIndicator.AutoCheck = false;
            this.mLoginIndicator.AutoSize = true;
            this.mLoginIndicator.Location = new System.Drawing.Point(181, 397);
            this.mLoginIndicator.Name = "mLoginIndicator";
            this.mLoginIndicator.Size = new System.Drawing.Size(79, 17);
            this.mLoginIndicator.TabIndex = 6;
            this.mLoginIndicator.Text = "Logged out";
            this.mLoginIndicator.UseVisualStyleBackColor = true;
            this.mLoginIndicator.Click += new System.EventHandler(this.LoginIndicator_Click);
            // 
            // mRoomListBox
            // 
            this.mRoomListBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.mRoomListBox.CausesValidation = false;
            this.mRoomListBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mRoomListBox.FormattingEnabled = true;
            this.mRoomListBox.Location = new System.Drawing.Point(6, 5);
            this.mRoomListBox.MaxDropDownItems = 20;
            this.mRoomListBox.Name = "mRoomListBox";
            this.mRoomListBox.Size = new System.Drawing.Size(254, 21);
            this.mRoomListBox.TabIndex = 8;
            this.mRoomListBox.SelectionChangeCommitted += new System.EventHandler(this.RoomListBox_SelectionChangeCommitted);
            // 
            // mUseCsfCheckBox
            // 
            this.mUseCsfCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.mUseCsfCheckBox.AutoSize = true;
            this.mUseCsfCheckBox.Location = new System.Drawing.Point(1, 505);
            this.mUseCsfCheckBox.Name = "mUseCsfCheckBox";
            this.mUseCsfCheckBox.Size = new System.Drawing.Size(46, 17);
            this.mUseCsfCheckBox.TabIndex = 2;
            this.mUseCsfCheckBox.Text = "CSF";
            this.mUseCsfCheckBox.UseVisualStyleBackColor = true;
            this.mUseCsfCheckBox.Visible = false;
            this.mUseCsfCheckBox.CheckStateChanged += new System.EventHandler(this.UseCsfCheckBox_CheckStateChanged);
            // 
            // mCfgButton
            // 
            this.mCfgButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.mCfgButton.Location = new System.Drawing.Point(1, 476);
            this.mCfgButton.Name = "mCfgButton";
            this.mCfgButton.Size = new System.Drawing.Size(17, 23);
            this.mCfgButton.TabIndex = 3;
            this.mCfgButton.Text = ">";
            this.mCfgButton.UseVisualStyleBackColor = true;
            this.mCfgButton.Click += new System.EventHandler(this.CfgButton_Click);
            // 
            // mPeopleBt
            // 
            this.mPeopleBt.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.mPeopleBt.Enabled = false;
            this.mPeopleBt.Location = new System.Drawing.Point(24, 476);
            this.mPeopleBt.Name = "mPeopleBt";
            this.mPeopleBt.Size = new System.Drawing.Size(51, 23);
            this.mPeopleBt.TabIndex = 7;
            this.mPeopleBt.Text = "People";
            this.mPeopleBt.UseVisualStyleBackColor = true;
            this.mPeopleBt.Visible = false;
            this.mPeopleBt.Click += new System.EventHandler(this.PeopleBt_Click);
            // 
            // mCkBxPrivating
            // 
            this.mCkBxPrivating.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.mCkBxPrivating.AutoSize = true;
            this.mCkBxPrivating.Checked = true;
            this.mCkBxPrivating.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mCkBxPrivating.Location = new System.Drawing.Point(7, 399);
            this.mCkBxPrivating.Name = "mCkBxPrivating";
            this.mCkBxPrivating.Size = new System.Drawing.Size(15, 14);
            this.mCkBxPrivating.TabIndex = 11;
            this.mCkBxPrivating.UseVisualStyleBackColor = true;
            this.mCkBxPrivating.Visible = false;
            this.mCkBxPrivating.CheckedChanged += new System.EventHandler(this.CkBxPrivating_CheckedChanged);
            // 
            // mTxBxPrivating
            // 
            this.mTxBxPrivating.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.mTxBxPrivating.BackColor = System.Drawing.Color.Violet;
            this.mTxBxPrivating.Location = new System.Drawing.Point(19, 396);
            this.mTxBxPrivating.Name = "mTxBxPrivating";
            this.mTxBxPrivating.Size = new System.Drawing.Size(241, 20);
            this.mTxBxPrivating.TabIndex = 12;
            this.mTxBxPrivating.Visible = false;
            // 
            // MiaouWin
            // 
            this.AcceptButton = this.buttonSend;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(267, 518);
            this.Controls.Add(this.mCkBxPrivating);
            this.Controls.Add(this.mTxBxPrivating);
            this.Controls.Add(this.mPeopleBt);
            this.Controls.Add(this.mCfgButton);
            this.Controls.Add(this.mUseCsfCheckBox);
            this.Controls.Add(this.mRoomListBox);
            this.Controls.Add(this.mLoginIndicator);
            this.Controls.Add(this.mConnectedIndicator);
            this.Controls.Add(this.mProgressBar1);
            this.Controls.Add(this.buttonSend);
            this.Controls.Add(this.mInputBox);
            this.Controls.Add(this.mHistoryBox);
            this.Controls.Add(this.mUserListBox);
            this.MinimumSize = new System.Drawing.Size(200, 410);
            this.Name = "MiaouWin";
            this.ShowIcon = false;
            this.Text = "Miaou";
            this.SizeChanged += new System.EventHandler(this.MiaouWin_SizeChanged);
            this.Shown += new System.EventHandler(this.MiaouWin_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MiaouWin_FormClosing);
            this.LocationChanged += new System.EventHandler(this.MiaouWin_LocationChanged);
            this.ResizeEnd += new System.EventHandler(this.MiaouWin_ResizeEnd);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void AppendStringToHistoryBox(string msg, Font drawFont, Color color)
        {
            // A zero-length selection at the end makes the colour and font apply only to the text
            // appended next, leaving earlier history unchanged.
            mHistoryBox.SelectionStart = mHistoryBox.TextLength;
            mHistoryBox.SelectionLength = 0;
            mHistoryBox.SelectionColor = color;
            mHistoryBox.SelectionFont = drawFont;
            mHistoryBox.AppendText(msg);
        }

        private unsafe void ScaleUserBox()
        {
            CSipUserList* userList = global::Module1.GetShellUserList((CSipShell*)mCSipShell);
            int numUsers;
            // The user vector sits 4 bytes into the user list; its size is capped at 20 rows.
            if (20u < Module1.GetListSize((std.UserVector*)((byte*)userList + 4)))
            {
                numUsers = 20;
            }
            else
            {
                numUsers = (int)Module1.GetListSize((std.UserVector*)((byte*)userList + 4));
            }

            if (WindowState != FormWindowState.Minimized)
            {
                Rectangle formBounds = this.Bounds;
                Rectangle userBounds = mUserListBox.Bounds;
                Rectangle historyBounds = mHistoryBox.Bounds;

                int listHeight;
                // Rows are 14 pixels with a 21-pixel minimum: 0 users gives 21 (box 23), 5 users
                // gives 70 (box 72), and the 20-row cap gives 280 (box 282).
                if (21 > numUsers * 14)
                {
                    listHeight = 21;
                }
                else
                {
                    listHeight = numUsers * 14;
                }
                int userBoxHeight = listHeight + 2;

                Point progressLocation = mProgressBar1.Location;
                Point userLocation = mUserListBox.Location;
                // Fills the gap between the bottom of the user box and the progress bar with
                // 5-pixel margins; with user Y 32, box 23 and progress Y 381 this gives
                // 381-5-(32+23+5)=316.
                int historyHeight = progressLocation.Y - 5 - (userLocation.Y + userBoxHeight + 5);

                userBounds.Height = userBoxHeight;
                userBounds.Width = formBounds.Width - 25;
                historyBounds.Height = historyHeight;
                historyBounds.Width = formBounds.Width - 25;
                // The history top follows the user box height, so the two boxes move together.
                historyBounds.Y = userBoxHeight + 38;
                mHistoryBox.Bounds = historyBounds;
                mUserListBox.Bounds = userBounds;

                // When the list has grown, the history caret is moved to the end of the text.
                if (mLastNumUsers < numUsers)
                {
                    mHistoryBox.AppendText("");
                    mHistoryBox.SelectionStart = mHistoryBox.TextLength + 1;
                    mHistoryBox.SelectionLength = 0;
                }
                mLastNumUsers = numUsers;
            }
        }

        private bool GetUserInfo()
        {
            bool accepted;
            using (GetUserInfoDlg dlg = new GetUserInfoDlg(mOptions))
            {
                accepted = dlg.ShowDialog(this) == DialogResult.OK;
                if (accepted)
                {
                    mOptions = dlg.GetOptions();
                }
            }
            return accepted;
        }

        private unsafe void ShellNewText()
        {
            mNewText = true;
            // The history is redrawn only when it is visible and not focused; otherwise only
            // mNewText records the arrival.
            if (WindowState != FormWindowState.Minimized && !mHistoryBox.Focused)
            {
                UpdateHistory(false);
            }
            HWND__* window = (HWND__*)this.Handle.ToPointer();
            // Flashes the window only when another window is in the foreground.
            if (Module1.GetForegroundWindow() != window)
            {
                Module1.FlashWindow(window, 1);
            }
        }

        private void ShellRoomUpdate()
        {
            UpdateRoomList();
        }

        private void ShellIEnteredRoom(string room)
        {
            UpdateCurrentRoom(room);
            if (mSpewInitialMsgs)
            {
                mSpewInitialMsgs = false;
            }
            ShellNewText();
        }

        private void ShellIExitedRoom()
        {
            UpdateCurrentRoom("");
            ShellNewText();
        }

        private void ShellUEnteredRoom()
        {
            UpdateRoomList();
            ShellNewText();
        }

        private void ShellUExitedRoom()
        {
            UpdateRoomList();
            ShellNewText();
        }

        private void ShellUWentOffline()
        {
            UpdateRoomList();
            ShellNewText();
        }

        private void ShellUsersUpdated()
        {
            UpdateUserList();
        }

        private void ShellTimedOut(string msg)
        {
            ShellNewText();
        }

        private unsafe void timer1_Tick(object sender, EventArgs e)
        {
            // Ticks run on the UI thread, so this flag only stops a re-entered tick, not a
            // concurrent one.
            if (!mInTick)
            {
                mInTick = true;
                mTimerTicks = Module1.GetTickCount();
                Module1.ShellTick((CSipShell*)mCSipShell, mTimerTicks);
                mInTick = false;
            }
        }

        private unsafe void CkBxPrivating_CheckedChanged(object sender, EventArgs e)
        {
            // Clicking unchecks the box; re-checking it raises CheckedChanged once more, and 0 is
            // passed to SetPrivating each time.
            mCkBxPrivating.Checked = true;
            Module1.SetPrivating(mCSipShell, 0);
        }

        private void HistoryBox_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            Uri link;
            // Only http, https, ftp and mailto links are opened; any previously started process
            // object is disposed first.
            if (TryGetWebLink(e.LinkText, out link))
            {
                if (mSystemProcessForHotlinks != null)
                {
                    mSystemProcessForHotlinks.Dispose();
                }
                try
                {
                    mSystemProcessForHotlinks = System.Diagnostics.Process.Start(link.AbsoluteUri);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // No program here opens the link; the window stays open.
                }
            }
        }

        private static bool TryGetWebLink(string text, out Uri link)
        {
            if (!Uri.TryCreate(text, UriKind.Absolute, out link) && text != null
                && text.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            {
                Uri.TryCreate("http://" + text, UriKind.Absolute, out link);
            }
            return link != null
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps
                    || link.Scheme == Uri.UriSchemeFtp || link.Scheme == Uri.UriSchemeMailto);
        }

        private void HistoryBox_Leave(object sender, EventArgs e)
        {
            // Leaving the history box lets it scroll again and forces the redraw that ShellNewText
            // skipped while the box was focused.
            mInhibitScrolling = false;
            UpdateHistory(true);
        }

        private void HistoryBox_Enter(object sender, EventArgs e)
        {
            mInhibitScrolling = true;
        }

        private void UseCsfCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            mOptions.mUseCsFont = mUseCsfCheckBox.Checked;
            UpdateHistory(true);
        }

        private unsafe void CfgButton_Click(object sender, EventArgs e)
        {
            using (MiaouCfgDlg dlg = new MiaouCfgDlg(mOptions))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    mOptions = dlg.GetOptions();
                    // Pushes the edited options into the shell. Syncing the checkbox raises
                    // CheckStateChanged, which also updates history when the value changes.
                    Module1.SetAutoRoomInfo(mCSipShell, mOptions.mAutoRoomInfo);
                    Module1.SetUseCsFont(mCSipShell, mOptions.mUseCsFont);
                    Module1.SetEnableSounds(mCSipShell, mOptions.mEnableSounds);
                    mUseCsfCheckBox.Checked = mOptions.mUseCsFont;
                    UpdateHistory(true);
                }
            }
        }

        private unsafe void PeopleBt_Click(object sender, EventArgs e)
        {
            Module1.GetShellTimestamp((CSipShell*)mCSipShell);
        }

        private void ConnectedIndicator_Click(object sender, EventArgs e)
        {
            // Both indicators start a sign-in, but only while the login indicator shows logged
            // out.
            if (!mLoginIndicator.Checked)
            {
                SignIntoCS(true);
            }
        }

        private void LoginIndicator_Click(object sender, EventArgs e)
        {
            if (!mLoginIndicator.Checked)
            {
                SignIntoCS(true);
            }
        }

        private void MiaouWin_LocationChanged(object sender, EventArgs e)
        {
            ScaleUserBox();
            // The minimized state is recorded; the first move after restoring rebuilds the
            // history, because ShellNewText skipped redraws while the window was minimized.
            if (WindowState == FormWindowState.Minimized)
            {
                mWasMinimized = true;
            }
            else if (mWasMinimized)
            {
                UpdateHistory(true);
                mWasMinimized = false;
            }
        }

        private void MiaouWin_ResizeEnd(object sender, EventArgs e)
        {
            ScaleUserBox();
        }

        private void MiaouWin_SizeChanged(object sender, EventArgs e)
        {
            ScaleUserBox();
        }

        private void MiaouWin_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The size is saved only in the Normal state, so maximized or minimized dimensions are
            // never stored.
            if (WindowState == FormWindowState.Normal)
            {
                mOptions.mWinWid = this.Width;
                mOptions.mWinHgt = this.Height;
                mOptions.SaveWindowPlacementToRegistry();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // try/finally makes sure the base form is disposed even if the child cleanup
                // throws.
                try
                {
                    Dispose_Children();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }
    }
}
