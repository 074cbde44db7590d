using System;
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Miaou.Tests
{
    public class WindowTests : ChatTest
    {
        [Fact]
        public void SettingsShowTheStoredValuesOkSavesAndAppliesCancelKeeps()
        {
            OpenInLobby();
            // The handler is registered before the click that opens the dialog, so its checks and
            // button press run while the dialog is shown.
            WhenShown<MiaouCfgDlg>(d =>
            {
                Assert.Equal("lobby", Get<TextBox>(d, "mRoomEdit").Text);
                Assert.Equal("Nickname", Get<TextBox>(d, "mNickEdit").Text);
                // An empty stored nickname is shown as a grey "Nickname" hint, not as text.
                Assert.Equal(SystemColors.InactiveCaptionText, Get<TextBox>(d, "mNickEdit").ForeColor);
                Get<CheckBox>(d, "mUseCsFontCkBx").Checked = true;
                Get<CheckBox>(d, "mAutoRoomInfoCkBx").Checked = true;
                Get<Button>(d, "mOkayBt").PerformClick();
            });
            Call(Win, "CfgButton_Click", null, EventArgs.Empty);
            // Reading the registry again proves that OK stored the values, not just applied them.
            MiaouOptions saved = new MiaouOptions();
            saved.GetFromRegistry();
            Assert.True(saved.mUseCsFont && saved.mAutoRoomInfo);
            // OK also applies the values to the main window: the checkbox and a monospace history
            // font.
            Assert.True(Control<CheckBox>("mUseCsfCheckBox").Checked);
            RichTextBox history = Control<RichTextBox>("mHistoryBox");
            history.Select(0, 1);
            Assert.Equal(FontFamily.GenericMonospace.Name, history.SelectionFont.Name);

            // With auto room info now on, committing the room selection lists the room's users.
            Call(Win, "RoomListBox_SelectionChangeCommitted", null, EventArgs.Empty);
            Until(() => History.Contains("In lobby: alice"));

            WhenShown<MiaouCfgDlg>(d =>
            {
                Get<TextBox>(d, "mNickEdit").Text = "Al";
                Get<Button>(d, "mCancelBt").PerformClick();
            });
            // Cancel must leave the stored nickname empty even though the field was edited.
            Call(Win, "CfgButton_Click", null, EventArgs.Empty);
            saved.GetFromRegistry();
            Assert.Equal("", saved.mNickname);
        }

        [Fact]
        public void HistoryShowsTimesSpacingColoursAndTheFontAndARedrawKeepsAll()
        {
            MiaouOptions options = Options();
            options.mStartRoom = "lobby";
            options.mShowTimestamps = true;
            options.mExtraLineSpacing = true;
            options.mFontName = FontFamily.GenericSerif.Name;
            options.mFontSize = 10;
            Open(options);
            Until(() => Users.Contains("alice"));
            using (Peer bob = new Peer(Server.Port, "bob"))
            {
                bob.Send("JOIN lobby");
                bob.Send("SAY hello");
                bob.Send("PAGE alice psst");
                Until(() => History.Contains("bob: psst"));
            }
            // Timestamps add "[hh:mm] ", extra spacing adds a blank line after each entry, and a
            // page shows like a line of chat.
            Assert.Matches(new Regex(@"\[\d\d:\d\d\] bob: hello\n\n\[\d\d:\d\d\] bob: psst\n\n"), History);
            RichTextBox history = Control<RichTextBox>("mHistoryBox");
            Color[] colours = new Color[3];
            string[] texts = { "You entered", "hello", "psst" };
            for (int i = 0; i < 3; i++)
            {
                // Two characters from the start of each text are enough to read its colour. The
                // entry notice, chat and page must all differ.
                history.Select(History.IndexOf(texts[i]), 2);
                colours[i] = history.SelectionColor;
            }
            Assert.Equal(3, new System.Collections.Generic.HashSet<Color>(colours).Count);
            Assert.Equal(FontFamily.GenericSerif.Name, history.SelectionFont.Name);

            string before = History;
            // A full redraw must reproduce exactly the same text.
            Call(Win, "UpdateHistory", true);
            Assert.Equal(before, History);
        }

        [Fact]
        public void OnlyWebLinksAreStarted()
        {
            object[] args = { "www.example.org", null };
            Assert.True((bool)Call(typeof(MiaouWin), "TryGetWebLink", args));
            Assert.Equal("http://www.example.org/", ((Uri)args[1]).AbsoluteUri);
            foreach (string text in new[] { "https://a.org/x", "mailto:a@b.org" })
            {
                Assert.True((bool)Call(typeof(MiaouWin), "TryGetWebLink", text, null));
            }
            Open(Options());
            // A file link is refused, so no process object is ever created.
            Call(Win, "HistoryBox_LinkClicked", null, new LinkClickedEventArgs("file:///etc/passwd"));
            Assert.Null(Control<object>("mSystemProcessForHotlinks"));
            // A web link that no program here can open leaves the window running.
            Call(Win, "HistoryBox_LinkClicked", null, new LinkClickedEventArgs("www.example.org"));
        }

        [Fact]
        public void SoundsPlayForPagesAndEnteringAtMostOnceASecondWhileOn()
        {
            Open(Options());
            Control<MiaouOptions>("mOptions").mEnableSounds = true;
            // Returns the tick count of the last sound played, so a skipped sound leaves it
            // unchanged.
            Func<ShellEvent.Value, uint, uint> play = (ev, ticks) =>
            {
                Call(Win, "EventSound", ev, ticks);
                return Control<uint>("mLastSoundTicks");
            };
            Assert.Equal(10000u, play(ShellEvent.Value.ePageEvent, 10000));
            // This comes 500 ticks after the last sound, so it stays silent.
            Assert.Equal(10000u, play(ShellEvent.Value.eUEnteredRoom, 10500));
            // Plain new text plays no sound even after a second has passed.
            Assert.Equal(10000u, play(ShellEvent.Value.eNewText, 12000));
            Assert.Equal(12000u, play(ShellEvent.Value.eUEnteredRoom, 12000));
            Control<MiaouOptions>("mOptions").mEnableSounds = false;
            // With sounds off, nothing plays however long ago the last sound was.
            Assert.Equal(12000u, play(ShellEvent.Value.ePageEvent, 20000));
        }

        [Fact]
        public void TheSizeAtCloseIsTheSizeAtTheNextStart()
        {
            Open(Options());
            Win.Size = new Size(420, 610);
            Win.Close();
            // Passing no options makes the window use the stored ones, including the size saved at
            // close.
            Open(null);
            Assert.Equal(new Size(420, 610), Win.Size);
        }

        [Fact]
        public unsafe void ReadingTheHistoryHoldsNewTextAndAWindowInFrontAsksToFlash()
        {
            OpenInLobby();
            RichTextBox history = Control<RichTextBox>("mHistoryBox");
            using (Peer bob = new Peer(Server.Port, "bob"))
            {
                bob.Send("JOIN lobby");
                // While the history has focus, new text is held back. Moving focus to the input
                // box lets it in.
                history.Focus();
                bob.Send("SAY while you read");
                Pump(500);
                Assert.DoesNotContain("while you read", History);
                Control<RichTextBox>("mInputBox").Focus();
                Assert.Contains("while you read", History);

                using (Form other = new Form())
                {
                    other.Show();
                    other.Activate();
                    // This is cleared first so that only a flash caused by the next message
                    // counts.
                    Module1.FlashedWindow = null;
                    bob.Send("SAY look here");
                    Until(() => History.Contains("look here"));
                    Assert.Equal(Win.Handle, (IntPtr)Module1.FlashedWindow);
                }
            }
        }
    }
}
