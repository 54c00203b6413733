// Stand-in for the Twitch chat server, for local runs only: plain IRC over TCP on 127.0.0.1, with
// NICK, JOIN, PRIVMSG and a periodic PING; sign-in (PASS) is accepted and not checked.
// Arguments: the port, and the seconds between PINGs.
using System.Net;
using System.Net.Sockets;

int port = int.Parse(args[0]);
TimeSpan pingEvery = TimeSpan.FromSeconds(args.Length > 1 ? int.Parse(args[1]) : 60);
// Each client's writer and the channels it joined; every use is locked on this list.
List<Client> clients = new List<Client>();

TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");
_ = Task.Run(async () =>
{
    while (true)
    {
        await Task.Delay(pingEvery);
        lock (clients)
            foreach (Client client in clients)
                Send(client, "PING :localhost");
    }
});
while (true)
{
    TcpClient connection = await listener.AcceptTcpClientAsync();
    _ = Serve(connection);
}

async Task Serve(TcpClient connection)
{
    Client client = new Client(new StreamWriter(connection.GetStream()) { NewLine = "\r\n", AutoFlush = true });
    lock (clients)
        clients.Add(client);
    try
    {
        using StreamReader reader = new StreamReader(connection.GetStream());
        for (string? line = await reader.ReadLineAsync(); line != null; line = await reader.ReadLineAsync())
        {
            if (line == "")
                continue;
            Console.WriteLine($"{client.Nick}: {line}");
            string[] words = line.Split(' ');
            lock (clients)
            {
                if (words[0] == "NICK" && words.Length > 1)
                    client.Nick = words[1];
                else if (words[0] == "JOIN" && words.Length > 1)
                {
                    client.Channels.Add(words[1]);
                    SendToChannel(words[1], $":{client.Nick}!{client.Nick}@localhost JOIN {words[1]}", null);
                }
                else if (words[0] == "PRIVMSG" && words.Length > 2)
                    SendToChannel(words[1], $":{client.Nick}!{client.Nick}@localhost {line}", client);
            }
        }
    }
    catch (IOException)
    {
    }
    lock (clients)
        clients.Remove(client);
    Console.WriteLine($"{client.Nick} left");
}

// Sends line to every member of channel but the one left out; called under the lock.
void SendToChannel(string channel, string line, Client? leftOut)
{
    foreach (Client member in clients)
        if (member != leftOut && member.Channels.Contains(channel))
            Send(member, line);
}

// A client that has gone is dropped by its own reader, so a failed write is passed over here.
void Send(Client client, string line)
{
    try
    {
        client.Writer.WriteLine(line);
    }
    catch (IOException)
    {
    }
}

class Client(StreamWriter writer)
{
    public StreamWriter Writer = writer;
    public string Nick = "*";
    public HashSet<string> Channels = new HashSet<string>();
}
