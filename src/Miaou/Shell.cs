using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using msclr.interop;

namespace Miaou
{
    /// <summary>
    /// The chat shell. It keeps its state in a CSipShellMiaou record, speaks the CS server's line
    /// protocol and reports every event to the window's CsNotificationDelegate with a MiaouMsg
    /// record, after putting any text of the event into the message stash.
    /// </summary>
    partial class Module1
    {
        // The shell's own state, below the user string at 232. Managed objects are GCHandles.
        private const int ConnectionOffset = 0;
        /// <summary>
        /// The first three slots hold an 8-byte GCHandle each. The NativeStrings at 24 and 52 are
        /// 28 bytes apart. LastMsgTime is a long, and LastReceive and LastPing are uint tick
        /// counts.
        /// </summary>
        private const int CallbackOffset = 8;
        private const int PendingBytesOffset = 16;
        private const int CurrentRoomOffset = 24;
        private const int PageTargetOffset = 52;
        private const int PrivatingOffset = 80;
        private const int LastMsgTimeOffset = 88;
        private const int LastReceiveOffset = 96;
        private const int LastPingOffset = 100;
        private const int LoggedInOffset = 104;
        private const int ConnectedOffset = 344;
        private const int PeriodOffset = 796;
        /// <summary>
        /// These flag bytes lie past CSipShell's 800 bytes and exist only in a CSipShellMiaou.
        /// </summary>
        private const int AutoRoomInfoOffset = 987;
        private const int UseCsFontOffset = 988;
        private const int SoundsOffset = 989;
        /// <summary>
        /// In milliseconds; the wait blocks the calling thread.
        /// </summary>
        private const int ConnectTimeout = 3000;

        private static unsafe object GetHeld(void* record, int offset)
        {
            IntPtr handle = *(IntPtr*)((byte*)record + offset);
            // A zero slot means nothing is held; Release writes zero back, so a second Release or
            // a GetHeld after it finds nothing.
            return handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target;
        }

        /// <summary>
        /// Overwrites the slot without freeing a handle already there, so a slot is Released before
        /// it is held again.
        /// </summary>
        private static unsafe void Hold(void* record, int offset, object value)
        {
            *(IntPtr*)((byte*)record + offset) = GCHandle.ToIntPtr(GCHandle.Alloc(value));
        }

        private static unsafe void Release(void* record, int offset)
        {
            IntPtr handle = *(IntPtr*)((byte*)record + offset);
            if (handle != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(handle).Free();
                *(IntPtr*)((byte*)record + offset) = IntPtr.Zero;
            }
        }

        private static unsafe byte* AllocZeroed(int size)
        {
            byte* bytes = (byte*)Marshal.AllocHGlobal(size);
            // AllocHGlobal does not zero memory; the zeroes are what mark GCHandle slots as empty
            // and record arrays as empty.
            global::Module1.ZeroBytes(bytes, size);
            return bytes;
        }

        private static unsafe void SetNativeString(std.NativeString* target, string value)
        {
            using (marshal_context context = new marshal_context())
            {
                global::Module1.AssignNativeString(target, context.marshal_as(value));
            }
        }

        internal static unsafe CSipShellMiaou* CreateShell(CsNotificationDelegate callback)
        {
            // Allocated at the CSipShellMiaou size because the flag bytes lie past a CSipShell's
            // size.
            CSipShellMiaou* shell = (CSipShellMiaou*)AllocZeroed(sizeof(CSipShellMiaou));
            Hold(shell, CallbackOffset, callback);
            // The stash's GCHandle sits at offset 0 of the record GetShellMessageStash returns,
            // where GetShellStash reads it.
            Hold(global::Module1.GetShellMessageStash(shell), 0, new MiaouMsgStash());
            // Milliseconds: a PING every 15 s, and a drop after 30 s without data.
            global::Module1.SetShellPeriod((CSipShell*)shell, 15000);
            return shell;
        }

        internal static unsafe MiaouMsgStash GetShellStash(CSipShellMiaou* self)
        {
            return (MiaouMsgStash)GetHeld(global::Module1.GetShellMessageStash(self), 0);
        }

        internal static unsafe uint GetListSize(std.UserVector* self)
        {
            // Same count slot that ReplaceRecords writes at offset 8.
            return *(uint*)((byte*)self + 8);
        }

        internal static unsafe long GetShellTimestamp(CSipShell* self)
        {
            return *(long*)((byte*)self + LastMsgTimeOffset);
        }

        internal static unsafe bool IsShellLoggedIn(CSipShell* self)
        {
            return *((byte*)self + LoggedInOffset) != 0;
        }

        internal static unsafe std.NativeString* GetShellRoomName(CSipShell* self)
        {
            return (std.NativeString*)((byte*)self + CurrentRoomOffset);
        }

        internal static unsafe void SetShellPageTarget(CSipShell* self, std.NativeString* user)
        {
            global::Module1.AssignNativeString((std.NativeString*)((byte*)self + PageTargetOffset), user);
        }

        internal static unsafe void SetAutoRoomInfo(CSipShellMiaou* self, bool on)
        {
            *((byte*)self + AutoRoomInfoOffset) = (byte)(on ? 1 : 0);
        }

        internal static unsafe void SetUseCsFont(CSipShellMiaou* self, bool on)
        {
            *((byte*)self + UseCsFontOffset) = (byte)(on ? 1 : 0);
        }

        internal static unsafe void SetEnableSounds(CSipShellMiaou* self, bool on)
        {
            *((byte*)self + SoundsOffset) = (byte)(on ? 1 : 0);
        }

        /// <summary>
        /// Turning privating off, when it was on, is reported as eUserFlagsChange with a notice.
        /// </summary>
        internal static unsafe void SetPrivating(CSipShellMiaou* self, int on)
        {
            int* privating = (int*)((byte*)self + PrivatingOffset);
            // Only a change from on to off is reported; turning off twice reports once.
            bool ended = *privating != 0 && on == 0;
            *privating = on;
            if (ended)
            {
                string user = global::Module1.ToManagedString((std.NativeString*)((byte*)self + PageTargetOffset));
                Report((CSipShell*)self, ShellEvent.Value.eUserFlagsChange, MiaouMsgType.Value.eNotice, "", user, "No longer paging " + user);
            }
        }

        /// <summary>
        /// Connects to host:port and logs in with the stored credentials and name. A failure is
        /// stashed and reported as eTimedOut.
        /// </summary>
        internal static unsafe void ConnectShell(CSipShell* self, string addrPort)
        {
            // Any old connection is closed first, so the slots are empty before they are held
            // again.
            Disconnect(self);
            TcpClient client = new TcpClient();
            try
            {
                // The split is at the last colon, so "::1:5000" gives host "::1" and port 5000.
                // Without a colon, Substring throws and the failure is reported.
                int colon = addrPort.LastIndexOf(':');
                // Not ConnectAsync: waiting on its task here would block the continuation it
                // posts back to this (the window's) thread.
                IAsyncResult connecting = client.BeginConnect(addrPort.Substring(0, colon), int.Parse(addrPort.Substring(colon + 1)), null, null);
                // On timeout the exception leads to the catch, which closes the client.
                if (!connecting.AsyncWaitHandle.WaitOne(ConnectTimeout))
                {
                    throw new TimeoutException("no answer");
                }
                // EndConnect throws any error the connect ended with.
                client.EndConnect(connecting);
            }
            catch (Exception e)
            {
                client.Close();
                // GetBaseException gives the innermost message.
                Report(self, ShellEvent.Value.eTimedOut, MiaouMsgType.Value.eNotice, "", "", "Cannot connect to " + addrPort + ": " + e.GetBaseException().Message);
                return;
            }

            // The Socket itself is held, and Disconnect closes it. Both tick stamps start now, so
            // the first tick neither pings nor drops.
            Hold(self, ConnectionOffset, client.Client);
            Hold(self, PendingBytesOffset, new List<byte>());
            *((byte*)self + ConnectedOffset) = 1;
            *(uint*)((byte*)self + LastReceiveOffset) = *(uint*)((byte*)self + LastPingOffset) = GetTickCount();
            // The three stored strings are joined by single spaces, so each has to be free of
            // spaces to stay one field.
            SendLine(self, "LOGIN " + ShellString(self, 232) + " " + ShellString(self, 260) + " " + ShellString(self, 316));
        }

        private static unsafe string ShellString(CSipShell* self, int offset)
        {
            return global::Module1.ToManagedString((std.NativeString*)((byte*)self + offset));
        }

        private static unsafe void Disconnect(CSipShell* self)
        {
            // The socket is closed before its handle is freed, while it can still be reached.
            Socket socket = (Socket)GetHeld(self, ConnectionOffset);
            if (socket != null)
            {
                socket.Close();
            }
            Release(self, ConnectionOffset);
            Release(self, PendingBytesOffset);
            *((byte*)self + ConnectedOffset) = 0;
            *((byte*)self + LoggedInOffset) = 0;
            // Clearing the room name lets UpdateRoomList select nothing after a disconnect.
            global::Module1.DestroyNativeString(GetShellRoomName(self));
        }

        private static unsafe void Drop(CSipShell* self, string reason)
        {
            Disconnect(self);
            // Every drop reaches the window as eTimedOut, with the reason as the notice text.
            Report(self, ShellEvent.Value.eTimedOut, MiaouMsgType.Value.eNotice, "", "", reason);
        }

        private static unsafe void SendLine(CSipShell* self, string line)
        {
            Socket socket = (Socket)GetHeld(self, ConnectionOffset);
            // Without a connection, the line is dropped without a report.
            if (socket == null)
            {
                return;
            }
            try
            {
                // Removing CR and turning LF into a space keeps the text one protocol line:
                // "a\r\nb" goes out as "a b\n".
                socket.Send(Encoding.UTF8.GetBytes(line.Replace("\r", "").Replace('\n', ' ') + "\n"));
            }
            catch (SocketException e)
            {
                Drop(self, "Connection lost: " + e.Message);
            }
        }

        /// <summary>
        /// Sends the room's stored password with the join, then forgets it, so a wrong one is
        /// asked for again rather than resent.
        /// </summary>
        internal static unsafe void EnterShellRoom(CSipShell* self, std.NativeString* roomName)
        {
            string line = "JOIN " + global::Module1.ToManagedString(roomName);
            CSipRoom* room = global::Module1.FindShellRoom(self, roomName);
            // The password follows the room name, after one space.
            if (room != null && !global::Module1.IsNativeStringEmpty(global::Module1.GetRoomPassword(room)))
            {
                line += " " + global::Module1.ToManagedString(global::Module1.GetRoomPassword(room));
                // It is forgotten before sending, so a failed send does not keep it either.
                global::Module1.DestroyNativeString(global::Module1.GetRoomPassword(room));
            }
            SendLine(self, line);
        }

        /// <summary>
        /// Says the text in the current room, or pages it to the page target while privating.
        /// </summary>
        internal static unsafe void SendShellText(CSipShell* self, string text)
        {
            if (*(int*)((byte*)self + PrivatingOffset) != 0)
            {
                SendLine(self, "PAGE " + ShellString(self, PageTargetOffset) + " " + text);
            }
            else
            {
                SendLine(self, "SAY " + text);
            }
        }

        /// <summary>
        /// Handles the whole lines the socket has, sends PING every period and ends a connection
        /// that closed or stayed silent for two periods.
        /// </summary>
        internal static unsafe void ShellTick(CSipShell* self, uint ticks)
        {
            Socket socket = (Socket)GetHeld(self, ConnectionOffset);
            if (socket == null)
            {
                return;
            }
            List<byte> pending = (List<byte>)GetHeld(self, PendingBytesOffset);
            bool closed = false;
            try
            {
                // Up to 4096 bytes per Receive; Poll repeats until nothing is left.
                byte[] buffer = new byte[4096];
                // Poll with 0 does not block. A readable socket whose Receive returns 0 has been
                // closed by the peer.
                while (!closed && socket.Poll(0, SelectMode.SelectRead))
                {
                    int read = socket.Receive(buffer);
                    closed = read == 0;
                    // Only the bytes read are kept; any partial line waits in pending for the next
                    // tick.
                    pending.AddRange(buffer.Take(read));
                    *(uint*)((byte*)self + LastReceiveOffset) = ticks;
                }
            }
            catch (SocketException)
            {
                closed = true;
            }

            int end;
            // Rechecked for each line because DENIED, BYE or a failed send disconnects, and the
            // remaining lines are then not handled.
            while (global::Module1.IsShellConnected(self) && (end = pending.IndexOf((byte)'\n')) >= 0)
            {
                // A trailing CR is dropped, so both LF and CRLF lines are accepted.
                string line = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray()).TrimEnd('\r');
                pending.RemoveRange(0, end + 1);
                HandleLine(self, line);
            }

            uint period = *(uint*)((byte*)self + PeriodOffset);
            // A handler may already have disconnected; then there is nothing to drop or ping.
            if (!global::Module1.IsShellConnected(self))
            {
                return;
            }
            // Unsigned differences survive the tick count wrapping. With period 15000, more than
            // 30000 ms of silence drops the connection; a PING goes out at most once per period.
            if (closed)
            {
                Drop(self, "The server closed the connection");
            }
            else if (ticks - *(uint*)((byte*)self + LastReceiveOffset) > 2 * period)
            {
                Drop(self, "The server stopped answering");
            }
            else if (ticks - *(uint*)((byte*)self + LastPingOffset) >= period)
            {
                *(uint*)((byte*)self + LastPingOffset) = ticks;
                SendLine(self, "PING");
            }
        }

        private static unsafe void HandleLine(CSipShell* self, string line)
        {
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1);
            // At most four fields, so the text keeps its spaces: "MSG 60 bob lobby hi there" gives
            // 60 as Unix seconds, then bob, lobby and "hi there". MSG and PAGED need all four.
            string[] fields = rest.Split(new char[] { ' ' }, 4);
            // Other commands are ignored, though their bytes still count as received for the
            // silence check.
            switch (command)
            {
                case "WELCOME":
                    *((byte*)self + LoggedInOffset) = 1;
                    Report(self, ShellEvent.Value.eLoginComplete, MiaouMsgType.Value.eNotice, "", "", "");
                    break;
                case "DENIED":
                    Disconnect(self);
                    Report(self, ShellEvent.Value.eUsageError, MiaouMsgType.Value.eNotice, "", "", rest);
                    break;
                case "ROOMS":
                    string[] rooms = rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    CSipRoomList* roomList = global::Module1.GetShellRoomList(self);
                    // The room vector starts 4 bytes into CSipRoomList; the strings at 0 and 52 of
                    // the old records are destroyed.
                    ReplaceRecords((byte*)roomList + 4, rooms.Length, sizeof(CSipRoom), 0, 52);
                    for (int i = 0; i < rooms.Length; i++)
                    {
                        // Each entry is name:flag:number, e.g. "lobby:1:5", with the name at 0, 5
                        // at 28 and 1 at 48, since only "1" sets the flag.
                        string[] room = rooms[i].Split(':');
                        byte* record = (byte*)global::Module1.GetRoomAt(roomList, i);
                        SetNativeString((std.NativeString*)record, room[0]);
                        *(int*)(record + 28) = int.Parse(room[2]);
                        *(record + 48) = (byte)(room[1] == "1" ? 1 : 0);
                    }
                    Report(self, ShellEvent.Value.eRoomUpdate, MiaouMsgType.Value.eNotice, "", "", "");
                    break;
                case "USERS":
                    // The first token is skipped; the rest are name:number entries.
                    string[] users = rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
                    std.UserVector* userVector = (std.UserVector*)((byte*)global::Module1.GetShellUserList(self) + 4);
                    // Only the string at 0 of each old user record is destroyed.
                    ReplaceRecords((byte*)userVector, users.Length, sizeof(CSipUser), 0);
                    for (int i = 0; i < users.Length; i++)
                    {
                        // The number after the colon is stored at offset 40.
                        string[] user = users[i].Split(':');
                        byte* record = (byte*)global::Module1.GetUserAt(userVector, i);
                        SetNativeString((std.NativeString*)record, user[0]);
                        *(int*)(record + 40) = int.Parse(user[1]);
                    }
                    Report(self, ShellEvent.Value.eUsersUpdated, MiaouMsgType.Value.eNotice, "", "", "");
                    break;
                case "ENTERED":
                    // The room name is set before the report, so the window already sees it.
                    SetNativeString(GetShellRoomName(self), rest);
                    Report(self, ShellEvent.Value.eIEnteredRoom, MiaouMsgType.Value.eNotice, "", rest, "You entered " + rest);
                    // With auto room info on, INFO for the new room follows the entry.
                    if (*((byte*)self + AutoRoomInfoOffset) != 0)
                    {
                        SendLine(self, "INFO " + rest);
                    }
                    break;
                case "LEFT":
                    // Clearing the name leaves no room selected in the list.
                    global::Module1.DestroyNativeString(GetShellRoomName(self));
                    Report(self, ShellEvent.Value.eIExitedRoom, MiaouMsgType.Value.eNotice, "", rest, "You left " + rest);
                    break;
                case "JOINED":
                    Report(self, ShellEvent.Value.eUEnteredRoom, MiaouMsgType.Value.eNotice, "", "", rest + " entered the room");
                    break;
                case "PARTED":
                    Report(self, ShellEvent.Value.eUExitedRoom, MiaouMsgType.Value.eNotice, "", "", rest + " left the room");
                    break;
                case "GONE":
                    Report(self, ShellEvent.Value.eUWentOffline, MiaouMsgType.Value.eNotice, "", "", rest + " went offline");
                    break;
                case "MSG":
                    Report(self, ShellEvent.Value.eNewText, MiaouMsgType.Value.eRoomText, fields[1], fields[2], fields[3], long.Parse(fields[0]));
                    break;
                case "PAGED":
                    Report(self, ShellEvent.Value.ePageEvent, MiaouMsgType.Value.ePage, fields[1], fields[2], fields[3], long.Parse(fields[0]));
                    break;
                case "NOPAGE":
                    Report(self, ShellEvent.Value.ePageCreationFailed, MiaouMsgType.Value.eNotice, "", rest, "Cannot page " + rest);
                    break;
                case "REFUSED":
                    Report(self, ShellEvent.Value.eOperatorRequestError, MiaouMsgType.Value.eNotice, "", "", rest);
                    break;
                case "NOTE":
                    Report(self, ShellEvent.Value.eNewText, MiaouMsgType.Value.eNotice, "", "", rest);
                    break;
                case "BYE":
                    // Disconnecting before the report makes the indicators show logged out.
                    Disconnect(self);
                    Report(self, ShellEvent.Value.eLogoutComplete, MiaouMsgType.Value.eNotice, "", "", "Logged out");
                    break;
            }
        }

        /// <summary>
        /// Replaces the record array of a vector (array pointer at 0, count at 8) with count
        /// zeroed records, destroying the NativeStrings at the given offsets of the old ones.
        /// </summary>
        private static unsafe void ReplaceRecords(byte* vector, int count, int size, params int[] strings)
        {
            // A zeroed vector has no array and a count of 0, so nothing is destroyed, and
            // FreeHGlobal of zero does nothing.
            byte* old = *(byte**)vector;
            for (int i = 0; i < *(int*)(vector + 8); i++)
            {
                foreach (int offset in strings)
                {
                    global::Module1.DestroyNativeString((std.NativeString*)(old + i * size + offset));
                }
            }
            // The new array is count times size zeroed bytes: three rooms take 240.
            Marshal.FreeHGlobal((IntPtr)old);
            *(byte**)vector = AllocZeroed(count * size);
            *(int*)(vector + 8) = count;
        }

        /// <summary>
        /// Stashes the event's text, if any, then calls the window with a MiaouMsg record of the
        /// event, destroyed after the call. Time is server Unix seconds; notices take the time now.
        /// </summary>
        private static unsafe void Report(CSipShell* self, ShellEvent.Value ev, MiaouMsgType.Value type, string source, string target, string text, long time = -1)
        {
            MiaouMsg msg = new MiaouMsg();
            // The default -1 means now; server lines pass their own seconds.
            msg.Time = time < 0 ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() : time;
            msg.Type = (int)type;
            msg.Source = source;
            msg.Target = target;
            msg.Text = text;
            TrimTrailingNewline(msg);
            MiaouMsgStash stash = GetShellStash((CSipShellMiaou*)self);
            // Events with empty text add nothing to the stash and leave the last message time
            // alone.
            if (msg.Text.Length > 0)
            {
                stash.Add(msg);
                *(long*)((byte*)self + LastMsgTimeOffset) = msg.Time;
            }

            // The record is freed after the call, so the callback must not keep the pointer or the
            // strings in it.
            global::MiaouMsg* record = (global::MiaouMsg*)AllocZeroed(sizeof(global::MiaouMsg));
            *(long*)record = msg.Time;
            *(int*)((byte*)record + 8) = msg.Type;
            SetNativeString(global::Module1.GetMessageSenderName(record), msg.Source);
            SetNativeString(global::Module1.GetMessageRoomName(record), msg.Target);
            // The stash count goes at 96 of the record.
            SetNativeString(global::Module1.GetMessageText(record), msg.Text);
            *(int*)((byte*)record + 96) = stash.Count;
            try
            {
                ((CsNotificationDelegate)GetHeld(self, CallbackOffset))(ev, record);
            }
            finally
            {
                // Runs even if the callback throws, so the record's strings and memory are always
                // released.
                global::Module1.DestroyMessage(record);
                Marshal.FreeHGlobal((IntPtr)record);
            }
        }
    }
}
