using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Miaou.Tests
{
    public class ChatTests : ChatTest
    {
        [Fact]
        public void AutoLoginSignsInAtStartAndListsTheRooms()
        {
            Open(Options());
            LoggedIn();
            Assert.Equal("Connected", Text("mConnectedIndicator"));
            // The locked room vault is listed too, in the order of Rooms.
            Assert.Equal(new[] { "lobby", "vault" }, Control<ComboBox>("mRoomListBox").Items.Cast<string>());
            // Saved options already name a user, so the user info dialog must not appear.
            Assert.Empty(Application.OpenForms.OfType<GetUserInfoDlg>());
        }

        [Fact]
        public void FirstStartAsksForUserInfo()
        {
            // false: a missing key does not throw. The program then starts with no saved user.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Miaou", false);
            bool asked = false;
            // This is registered before Open because the dialog may be shown modally inside Open.
            // The timer still ticks in the dialog's message loop.
            WhenShown<GetUserInfoDlg>(d => { asked = true; d.Close(); });
            Open(null);
            Until(() => asked);
            Assert.Equal("Not Connected", Text("mConnectedIndicator"));
        }

        [Fact]
        public void WrongAddressGivesANoticeAndNotConnected()
        {
            MiaouOptions options = Options();
            // Nothing listens on loopback port 1, so the connect is refused.
            options.mCsAddrPort = "127.0.0.1:1";
            Open(options);
            Until(() => History.Contains("Cannot connect to 127.0.0.1:1"));
            Assert.Equal("Not Connected", Text("mConnectedIndicator"));
        }

        [Fact]
        public void RefusedLoginShowsTheReasonAndStaysLoggedOut()
        {
            // The peer takes the name alice first, so the server denies the window's login with
            // "alice is already on".
            using (new Peer(Server.Port, "alice"))
            {
                Open(Options());
                Until(() => History.Contains("alice is already on"));
                Assert.Equal("Logged out", Text("mLoginIndicator"));
            }
        }

        [Fact]
        public void UserInfoDialogWantsBothAndSavesThePasswordOnlyWithAutoLogin()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Miaou", false);
            foreach (bool autoLogin in new[] { false, true })
            {
                using (GetUserInfoDlg dlg = new GetUserInfoDlg(new MiaouOptions()))
                {
                    dlg.Show();
                    TextBox user = Get<TextBox>(dlg, "mUsernameBox");
                    TextBox password = Get<TextBox>(dlg, "mPasswordBox");
                    // With the user name still empty, the click must keep the dialog open and move
                    // focus to the user box.
                    Call(dlg, "EnterButton_Click", null, EventArgs.Empty);
                    Assert.Same(user, dlg.ActiveControl);
                    user.Text = "carol";
                    password.Focus();
                    Call(dlg, "EnterButton_Click", null, EventArgs.Empty);
                    Assert.Same(password, dlg.ActiveControl);
                    Assert.Equal(DialogResult.None, dlg.DialogResult);
                    password.Text = "pw";
                    Get<CheckBox>(dlg, "mAutoLoginCkBx").Checked = autoLogin;
                    Call(dlg, "EnterButton_Click", null, EventArgs.Empty);
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                }
                MiaouOptions saved = new MiaouOptions();
                saved.GetFromRegistry();
                Assert.Equal("carol", saved.mUsername);
                // The password is written to the registry only when auto login is on.
                Assert.Equal(autoLogin ? "pw" : "", saved.mPassword);
            }
        }

        [Fact]
        public void StartRoomIsEnteredAfterLoginAndListed()
        {
            OpenInLobby();
            Assert.Contains("You entered lobby", History);
            Assert.Equal("lobby", Control<ComboBox>("mRoomListBox").SelectedItem);
            Assert.Equal(new[] { "alice" }, Users);
        }

        private void Choose(string room, Action<PasswordBox> answer)
        {
            WhenShown(answer);
            Control<ComboBox>("mRoomListBox").SelectedItem = room;
            Call(Win, "RoomListBox_SelectionChangeCommitted", null, EventArgs.Empty);
        }

        private static Action<PasswordBox> Answer(string password)
        {
            return box =>
            {
                Get<TextBox>(box, "mTxtBxPassword").Text = password;
                Get<Button>(box, "mBtnOk").PerformClick();
            };
        }

        [Fact]
        public void LockedRoomAsksForItsPassword()
        {
            OpenInLobby();
            // Pump gives a wrongly joined room time to show, since there is no event to wait for.
            Choose("vault", box => box.Close());
            Pump(500);
            Assert.Equal("lobby", Control<ComboBox>("mRoomListBox").SelectedItem);
            Assert.DoesNotContain("vault", History);

            // The vault's password is "secret" (see Rooms), so "nope" is refused.
            Choose("vault", Answer("nope"));
            Until(() => History.Contains("Wrong password for vault"));
            Assert.Equal("lobby", Control<ComboBox>("mRoomListBox").SelectedItem);

            Choose("vault", Answer("secret"));
            Until(() => History.Contains("You entered vault"));
            Assert.Equal("vault", Control<ComboBox>("mRoomListBox").SelectedItem);
        }

        [Fact]
        public void OthersEnteringAndLeavingAreNoticedAndListed()
        {
            OpenInLobby();
            int height = Control<RichTextBox>("mUserListBox").Height;
            using (Peer bob = new Peer(Server.Port, "bob"))
            {
                bob.Send("JOIN lobby");
                Until(() => History.Contains("bob entered the room") && Users.Length == 2);
                Assert.Equal(new[] { "alice", "bob" }, Users);
                Assert.True(Control<RichTextBox>("mUserListBox").Height > height);
                // Moving to vault makes the server report PARTED in lobby, and the window shows
                // this as leaving.
                bob.Send("JOIN vault secret");
                Until(() => History.Contains("bob left the room") && Users.Length == 1);
                // Going back to lobby makes the disconnect at the end of the block a GONE in
                // alice's room, which she can see.
                bob.Send("JOIN lobby");
            }
            Until(() => History.Contains("bob went offline") && Users.Length == 1);
        }

        [Fact]
        public void SentTextReachesTheRoomAndClearsTheInput()
        {
            OpenInLobby();
            using (Peer bob = new Peer(Server.Port, "bob"))
            {
                bob.Send("JOIN lobby");
                bob.Expect("ENTERED");
                // Empty input must send nothing; otherwise the first MSG bob reads would not end
                // in "hi there".
                Send("");
                Send("hi there");
                // The server sends MSG <time> <user> <room> <text>.
                Assert.EndsWith(" alice lobby hi there", bob.Expect("MSG "));
                Assert.Equal("", Text("mInputBox"));
                RichTextBox input = Control<RichTextBox>("mInputBox");
                input.Focus();
                input.Text = "by enter";
                // Enter in the input box sends the text just as the Send button does.
                Call(Win, "ProcessCmdKey", new Message(), Keys.Enter);
                Assert.EndsWith(" alice lobby by enter", bob.Expect("MSG "));
                Until(() => History.Contains("alice: by enter"));
            }
        }

        [Fact]
        public void DoubleClickedNamesArePagedUntilPrivatingEnds()
        {
            OpenInLobby();
            // bob is not in a using block because the test closes him halfway through to make him
            // go offline.
            Peer bob = new Peer(Server.Port, "bob");
            bob.Send("JOIN lobby");
            Until(() => Users.Length == 2);
            RichTextBox users = Control<RichTextBox>("mUserListBox");
            users.SelectionStart = users.Text.IndexOf("bob");
            Call(Win, "UserListBox_DoubleClick", null, EventArgs.Empty);
            Assert.True(Control<CheckBox>("mCkBxPrivating").Visible && Control<TextBox>("mTxBxPrivating").Visible);
            Assert.Equal("bob", Text("mTxBxPrivating"));

            Send("psst");
            // The server sends PAGED <time> <from> <to> <text>.
            Assert.EndsWith(" alice bob psst", bob.Expect("PAGED "));
            Until(() => History.Contains("alice: psst"));
            bob.Dispose();
            Until(() => History.Contains("bob went offline"));
            Send("still there?");
            // The server answers NOPAGE once bob has gone.
            Until(() => History.Contains("Cannot page bob"));

            Control<CheckBox>("mCkBxPrivating").Checked = false;
            Assert.False(Control<CheckBox>("mCkBxPrivating").Visible || Control<TextBox>("mTxBxPrivating").Visible);
            Assert.Contains("No longer paging bob", History);
        }

        [Fact]
        public void StoppedServerIsNoticedAndAnIndicatorSignsInAgain()
        {
            Open(Options());
            LoggedIn();
            // The port is kept so the new server binds the same one the window connects to.
            int port = Server.Port;
            Server.Stop();
            Until(() => Text("mConnectedIndicator") == "Not Connected" && Text("mLoginIndicator") == "Logged out");
            Assert.Contains("The server closed the connection", History);
            Server = new CsServer(port, Rooms);
            Control<RadioButton>("mConnectedIndicator").PerformClick();
            LoggedIn();
        }
    }
}
