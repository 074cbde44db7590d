using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Miaou.Tests
{
    /// <summary>
    /// A window signed in to an in-process CsServer with rooms lobby and vault:secret.
    /// </summary>
    public abstract class ChatTest : IDisposable
    {
        /// <summary>
        /// These flags let the tests reach the window's private fields and handlers.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        protected static readonly string[] Rooms = { "lobby", "vault:secret" };
        /// <summary>
        /// Port 0 lets the system pick a free port; Server.Port reports the one bound.
        /// </summary>
        protected CsServer Server = new CsServer(0, Rooms);
        protected MiaouWin Win;

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, Members).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            // Passing a Type calls a static method, with no target object.
            Type type = o as Type ?? o.GetType();
            return type.GetMethod(method, Members).Invoke(o is Type ? null : o, args);
        }

        public static void Pump(int ms)
        {
            // The condition is never met and must is false, so this pumps messages for the whole
            // ms without asserting.
            Until(() => false, ms, false);
        }

        public static void Until(Func<bool> done, int ms = 8000, bool must = true)
        {
            // DoEvents lets the window handle its queued events between 10 ms sleeps. The default
            // limit is 8 seconds.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !done() && DateTime.Now < end; Thread.Sleep(10))
            {
                Application.DoEvents();
            }
            // Checked once more, so a condition met right at the deadline still passes.
            Assert.True(!must || done());
        }

        /// <summary>
        /// Runs act on the first open form of type T once it is there, e.g. a modal dialog.
        /// </summary>
        public static void WhenShown<T>(Action<T> act) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Forms that exist but are not yet shown are skipped.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    // The timer is disposed before act runs, so act runs once even if it opens a
                    // modal loop where the timer would tick again.
                    timer.Dispose();
                    act(form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Options of user alice with auto login at the server and no sounds, on an emptied
        /// registry key.
        /// </summary>
        protected MiaouOptions Options()
        {
            // Emptying the key keeps options saved by one test from reaching the next.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Miaou", false);
            MiaouOptions options = new MiaouOptions();
            options.mCsAddrPort = "127.0.0.1:" + Server.Port;
            options.mUsername = "alice";
            options.mPassword = "pw";
            options.mAutoLogin = true;
            options.mAutoRoomInfo = false;
            // Without a sound device, Mono's system sounds hold pool threads that connecting needs.
            options.mEnableSounds = false;
            return options;
        }

        protected void Open(MiaouOptions options)
        {
            if (options != null)
            {
                // Options are saved before the window is made, since they reach it only through
                // the registry.
                options.SaveToRegistry();
            }
            Win = new MiaouWin();
            Win.Show();
        }

        protected void OpenInLobby()
        {
            MiaouOptions options = Options();
            options.mStartRoom = "lobby";
            Open(options);
            // alice appears in the user list only once the start room has been entered.
            Until(() => Users.Contains("alice"));
        }

        protected T Control<T>(string name)
        {
            return Get<T>(Win, name);
        }

        protected string Text(string control)
        {
            return Control<Control>(control).Text;
        }

        protected string History
        {
            get { return Text("mHistoryBox"); }
        }

        protected string[] Users
        {
            get { return Control<RichTextBox>("mUserListBox").Lines; }
        }

        protected void LoggedIn()
        {
            Until(() => Text("mLoginIndicator") == "Logged in");
        }

        protected void Send(string text)
        {
            Control<RichTextBox>("mInputBox").Text = text;
            Control<Button>("buttonSend").PerformClick();
        }

        public void Dispose()
        {
            if (Win != null)
            {
                Win.Dispose();
            }
            // The server is stopped after the window, so the window cannot report a closed
            // connection to a form that is still live.
            Server.Stop();
        }
    }

    /// <summary>
    /// Another person: a plain TCP client of the protocol.
    /// </summary>
    public sealed class Peer : IDisposable
    {
        private readonly TcpClient tcp;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        public Peer(int port, string user)
        {
            // The timeout makes Expect throw after 8 seconds instead of waiting forever.
            tcp = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 8000 };
            reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
            writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            Send("LOGIN " + user + " pw " + user);
            Expect("WELCOME");
        }

        public void Send(string line)
        {
            writer.WriteLine(line);
        }

        public string Expect(string prefix)
        {
            string line;
            // Lines with other prefixes are skipped. If the connection closes, ReadLine returns
            // null and this line throws.
            while (!(line = reader.ReadLine()).StartsWith(prefix))
            {
            }
            return line;
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }
}
