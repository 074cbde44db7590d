// Stand-in for the CS chat server, which can't be had here: a small working server of the line
// protocol the Miaou shell speaks (one UTF-8 line each way), listening on 127.0.0.1.
// Usage: CsServer <port> <room>[:<password>] ...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class CsServer
{
    private class Client
    {
        public TcpClient Tcp;
        public StreamWriter Writer;
        public string User;
        public string Room;
    }

    private readonly TcpListener listener;
    private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
    private readonly List<Client> clients = new List<Client>();

    public CsServer(int port, IEnumerable<string> rooms)
    {
        foreach (string room in rooms)
        {
            string[] parts = room.Split(new char[] { ':' }, 2);
            passwords[parts[0]] = parts.Length > 1 ? parts[1] : "";
        }
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port
    {
        get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
    }

    public static void Main(string[] args)
    {
        CsServer server = new CsServer(int.Parse(args[0]), args.Skip(1));
        Console.WriteLine("CsServer listening on 127.0.0.1:" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Stops listening and drops every connection.
    /// </summary>
    public void Stop()
    {
        listener.Stop();
        lock (clients)
        {
            foreach (Client client in clients.ToArray())
            {
                client.Tcp.Close();
            }
        }
    }

    private void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient tcp = listener.AcceptTcpClient();
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException)
        {
        }
        catch (InvalidOperationException)
        {
            // Stopped between two accepts.
        }
    }

    private void Serve(TcpClient tcp)
    {
        Client me = new Client { Tcp = tcp };
        me.Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
        lock (clients)
        {
            clients.Add(me);
        }
        try
        {
            StreamReader reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
            string line;
            bool open = true;
            while (open && (line = reader.ReadLine()) != null)
            {
                lock (clients)
                {
                    open = Handle(me, line);
                }
            }
        }
        catch (IOException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        lock (clients)
        {
            clients.Remove(me);
            if (me.Room != null)
            {
                Leave(me, "GONE");
            }
        }
        tcp.Close();
    }

    /// <summary>
    /// Handles one client line; false ends the connection.
    /// </summary>
    private bool Handle(Client me, string line)
    {
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1);
        string[] words = rest.Split(new char[] { ' ' }, 2);
        string now = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        if (me.User == null && command != "LOGIN")
        {
            return true;
        }
        switch (command)
        {
            case "LOGIN":
                string[] login = rest.Split(new char[] { ' ' }, 3);
                if (login.Length < 2 || login[0] == "" || login[1] == "")
                {
                    Send(me, "DENIED A user ID and a password are needed");
                    return false;
                }
                if (clients.Any(c => c.User == login[0]))
                {
                    Send(me, "DENIED " + login[0] + " is already on");
                    return false;
                }
                me.User = login[0];
                Send(me, RoomsLine());
                Send(me, "WELCOME " + me.User);
                break;
            case "JOIN":
                string password;
                if (!passwords.TryGetValue(words[0], out password))
                {
                    Send(me, "REFUSED There is no room " + words[0]);
                }
                else if (password != "" && (words.Length < 2 || words[1] != password))
                {
                    Send(me, "REFUSED Wrong password for " + words[0]);
                }
                else
                {
                    if (me.Room != null)
                    {
                        Send(me, "LEFT " + me.Room);
                        Leave(me, "PARTED");
                    }
                    me.Room = words[0];
                    Send(me, "ENTERED " + me.Room);
                    Tell(me.Room, me, "JOINED " + me.User);
                    ListsChanged(me.Room);
                }
                break;
            case "SAY":
                if (me.Room == null)
                {
                    Send(me, "REFUSED You are not in a room");
                }
                else
                {
                    Tell(me.Room, null, "MSG " + now + " " + me.User + " " + me.Room + " " + rest);
                }
                break;
            case "PAGE":
                Client to = clients.Find(c => c.User == words[0]);
                if (to == null)
                {
                    Send(me, "NOPAGE " + words[0]);
                }
                else
                {
                    string paged = "PAGED " + now + " " + me.User + " " + to.User + " " + (words.Length > 1 ? words[1] : "");
                    Send(me, paged);
                    if (to != me)
                    {
                        Send(to, paged);
                    }
                }
                break;
            case "INFO":
                if (!passwords.ContainsKey(rest))
                {
                    Send(me, "REFUSED There is no room " + rest);
                }
                else
                {
                    Send(me, "NOTE In " + rest + ": " + string.Join(", ", Members(rest).Select(c => c.User)));
                }
                break;
            case "PING":
                Send(me, "PONG");
                break;
            case "QUIT":
                Send(me, "BYE");
                return false;
        }
        return true;
    }

    private IEnumerable<Client> Members(string room)
    {
        return clients.Where(c => c.User != null && c.Room == room);
    }

    private string RoomsLine()
    {
        return "ROOMS " + string.Join(" ", passwords.Select(r => r.Key + ":" + (r.Value == "" ? 0 : 1) + ":" + Members(r.Key).Count()));
    }

    private void Leave(Client me, string how)
    {
        string room = me.Room;
        me.Room = null;
        Tell(room, me, how + " " + me.User);
        ListsChanged(room);
    }

    /// <summary>
    /// Sends the room's user list to its members and the room list to everyone logged in.
    /// </summary>
    private void ListsChanged(string room)
    {
        string users = "USERS " + room + " " + string.Join(" ", Members(room).Select(c => c.User + ":1"));
        Tell(room, null, users);
        foreach (Client client in clients.Where(c => c.User != null))
        {
            Send(client, RoomsLine());
        }
    }

    private void Tell(string room, Client except, string line)
    {
        foreach (Client client in Members(room).Where(c => c != except))
        {
            Send(client, line);
        }
    }

    private static void Send(Client client, string line)
    {
        try
        {
            client.Writer.WriteLine(line);
        }
        catch (IOException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
