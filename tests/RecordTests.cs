using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using msclr.interop;
using Xunit;

namespace Miaou.Tests
{
    public unsafe class RecordTests
    {
        /// <summary>
        /// AllocHGlobal leaves the block uninitialised, so it is zeroed before any native struct is
        /// built in it.
        /// </summary>
        private static byte* Zeroed(int size)
        {
            byte* bytes = (byte*)Marshal.AllocHGlobal(size);
            global::Module1.ZeroBytes(bytes, size);
            return bytes;
        }

        [Fact]
        public void NativeStringsHoldUtf8TextAndCopyIt()
        {
            // The string must start from zeroed storage so that the first assignment sees an empty
            // value.
            std.NativeString* text = (std.NativeString*)Zeroed(28);
            using (marshal_context context = new marshal_context())
            {
                global::Module1.AssignNativeString(text, context.marshal_as("héllo €"));
            }
            Assert.Equal("héllo €", global::Module1.ToManagedString(text));
            // The length counts UTF-8 bytes, not characters: h, l, l, o and the space take 1 byte
            // each, é takes 2 and € takes 3, giving 10 for 7 characters.
            Assert.Equal(10u, global::Module1.GetNativeStringLength(text));
            using (marshal_context context = new marshal_context())
            {
                global::Module1.AssignNativeString(text, context.marshal_as(""));
            }
            Assert.True(global::Module1.IsNativeStringEmpty(text));
            // Assigning "" leaves no text pointer at all, yet converting it back still gives "".
            Assert.True(global::Module1.GetNativeStringText(text) == null);
            Assert.Equal("", global::Module1.ToManagedString(text));

            // Disposing twice, as IDisposable allows, frees each block once.
            char* wide;
            MarshaledUnicodeString unicode = new MarshaledUnicodeString(&wide, "héllo");
            Assert.Equal("héllo", new string(wide));
            unicode.Dispose();
            unicode.Dispose();
            marshal_context twice = new marshal_context();
            twice.marshal_as("héllo");
            twice.Dispose();
            twice.Dispose();
        }

        private static global::MiaouMsg* Slot(byte* records, int index)
        {
            // Records sit 104 bytes apart, so index 2 starts at byte 208.
            return (global::MiaouMsg*)(records + index * 104);
        }

        private static string TextOf(byte* records, int index)
        {
            return global::Module1.ToManagedString(global::Module1.GetMessageText(Slot(records, index)));
        }

        [Fact]
        public void MessageRangesCopyForwardAndBackwardWithTheirOwnText()
        {
            // Four slots of 104 bytes make 416 bytes, all zeroed so unused slots hold empty text.
            byte* records = Zeroed(4 * 104);
            using (marshal_context context = new marshal_context())
            {
                global::Module1.AssignNativeString(global::Module1.GetMessageText(Slot(records, 0)), context.marshal_as("one"));
                global::Module1.AssignNativeString(global::Module1.GetMessageText(Slot(records, 1)), context.marshal_as("two"));
            }
            *(int*)(records + 8) = (int)MiaouMsgType.Value.ePage;
            // Slots 0 and 1 are copied into slots 2 and 3. The returned pointer is one past the
            // last slot written, slot 4.
            global::MiaouMsg* end = global::Module1.CopyMessagesChecked(Slot(records, 0), Slot(records, 2), Slot(records, 2), null,
                new std._Undefined_move_tag(), new std._Range_checked_iterator_tag());
            Assert.True(end == Slot(records, 4));
            // Destroying the source afterwards shows that slot 2 holds its own copy of the text,
            // not a shared one.
            global::Module1.DestroyMessage(Slot(records, 0));
            Assert.Equal("one", TextOf(records, 2));
            Assert.Equal(MiaouMsgType.Value.ePage, global::Module1.GetMessageType(Slot(records, 2)));

            // Slots 1 and 2 are copied into slots 2 and 3. The ranges overlap, so copying from the
            // back reads old slot 2 before it is overwritten, giving two, two, one.
            global::Module1.CopyMessagesBackward(Slot(records, 1), Slot(records, 3), Slot(records, 4),
                new std.forward_iterator_tag(), new std._Nonscalar_ptr_iterator_tag(), new std._Range_checked_iterator_tag());
            Assert.Equal(new[] { "two", "two", "one" }, new[] { TextOf(records, 1), TextOf(records, 2), TextOf(records, 3) });
        }

        [Fact]
        public void LockedRoomsNeedAPasswordUntilOneIsStoredAndAwayUsersAreActive()
        {
            CSipRoom* room = (CSipRoom*)Zeroed(80);
            // A zeroed room needs no password. Once the flag byte is set it needs one until a
            // password is stored.
            Assert.False(global::Module1.RoomRequiresPassword(room));
            *((byte*)room + 48) = 1;
            Assert.True(global::Module1.RoomRequiresPassword(room));
            using (marshal_context context = new marshal_context())
            {
                global::Module1.SetRoomPassword(room, context.marshal_as("secret"));
            }
            Assert.False(global::Module1.RoomRequiresPassword(room));

            CSipUser* user = (CSipUser*)Zeroed(132);
            // Away counts as active but not as online.
            Assert.False(global::Module1.IsUserActive(user));
            *(int*)((byte*)user + 40) = (int)UserStatus.Value.eAway;
            Assert.True(global::Module1.IsUserActive(user));
            Assert.False(global::Module1.IsUserStatusOnline(user));
        }

        [Fact]
        public void ShellJoinsSplitLinesPingsEachPeriodAndEndsASilentConnection()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            List<ShellEvent.Value> events = new List<ShellEvent.Value>();
            CSipShellMiaou* shell = Module1.CreateShell((ev, msg) => events.Add(ev));
            // The period is 1000 ticks. Every ShellTick below passes an explicit tick count
            // relative to start, so the test sets the clock.
            global::Module1.SetShellPeriod((CSipShell*)shell, 1000);
            uint start = Module1.GetTickCount();
            Module1.ConnectShell((CSipShell*)shell, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            using (TcpClient server = listener.AcceptTcpClient())
            {
                StreamReader reader = new StreamReader(server.GetStream());
                Assert.StartsWith("LOGIN ", reader.ReadLine());
                // Half a line with no newline must raise no event until the rest arrives.
                server.GetStream().Write(new byte[] { (byte)'N', (byte)'O', (byte)'T', (byte)'E', (byte)' ', (byte)'h', (byte)'e' }, 0, 7);
                System.Threading.Thread.Sleep(100);
                Module1.ShellTick((CSipShell*)shell, start + 100);
                Assert.Empty(events);
                server.GetStream().Write(new byte[] { (byte)'y', (byte)'\n', (byte)'P', (byte)'O', (byte)'N', (byte)'G', (byte)'\n' }, 0, 7);
                System.Threading.Thread.Sleep(100);
                Module1.ShellTick((CSipShell*)shell, start + 200);
                // "NOTE hey" raises exactly one eNewText. The PONG raises nothing.
                Assert.Equal(ShellEvent.Value.eNewText, Assert.Single(events));
                Assert.Equal("hey", Module1.GetShellStash(shell)[0].Text);

                // One period after the start, the shell sends a PING.
                Module1.ShellTick((CSipShell*)shell, start + 1200);
                Assert.Equal("PING", reader.ReadLine());
                // The PING gets no reply. At 2150 the connection is still held, and at 2300 the
                // shell ends it and reports eTimedOut last.
                Module1.ShellTick((CSipShell*)shell, start + 2150);
                Assert.True(global::Module1.IsShellConnected((CSipShell*)shell));
                Module1.ShellTick((CSipShell*)shell, start + 2300);
                Assert.False(global::Module1.IsShellConnected((CSipShell*)shell));
                Assert.Equal(ShellEvent.Value.eTimedOut, events[events.Count - 1]);
            }
            listener.Stop();
        }
    }
}
