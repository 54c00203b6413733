using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using AsyncAwaitBestPractices;

namespace TwitchBot.Tests
{
    /// <summary>
    /// Plays the chat server on 127.0.0.1 for one bot: writes confic.json pointing at itself,
    /// starts the bot as Program.Main does and reads the raw lines that the bot writes.
    /// </summary>
    public class ChatServer
    {
        public TwitchBot Bot = null!;
        /// <summary>
        /// What the bot wrote from its start until the first PONG.
        /// </summary>
        public List<string> StartLines = null!;
        StreamReader reader = null!;
        StreamWriter writer = null!;

        public static async Task<ChatServer> StartBot(int maxWaitingListMember = 20)
        {
            TcpListener listener = Listen(maxWaitingListMember);

            ChatServer server = new ChatServer { Bot = new TwitchBot() };
            server.Bot.Run().SafeFireAndForget();
            TcpClient connection = await listener.AcceptTcpClientAsync();
            listener.Stop();
            server.reader = new StreamReader(connection.GetStream());
            server.writer = new StreamWriter(connection.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            await server.Bot.JoinChannel();
            server.StartLines = await server.Sync();
            return server;
        }

        /// <summary>
        /// Listens on a free port of 127.0.0.1 and writes confic.json for a bot that connects there.
        /// </summary>
        public static TcpListener Listen(int maxWaitingListMember = 20)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            File.WriteAllText("confic.json", JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["Ip"] = "127.0.0.1",
                ["Port"] = ((IPEndPoint)listener.LocalEndpoint).Port,
                ["Password"] = "oauth:token",
                ["BotUsername"] = "bot",
                ["Channels"] = new[] { "chan1", "chan2" },
                ["ListMods"] = new[] { "mod" },
                ["MaxWaitingListMember"] = maxWaitingListMember,
                ["StandartPlayerNumber"] = 2,
                ["JoinChannelText"] = "hello from {botUsername}",
                ["JoinComant"] = "!join",
                ["JoinText"] = "join {username} {channel} {userListPos}",
                ["AllredyJointTexst"] = "already {username} {channel} {userListPos}",
                ["ListFullText"] = "full {username} {channel}",
                ["LeaveComant"] = "!leave",
                ["LeaveText"] = "leave {username} {channel}",
                ["ViewWatingListComant"] = "!list",
                ["GetNextPlayerFromListComant"] = "!next",
                ["GetNextPlayerFromListText"] = "next {nexstPlayer}",
                ["GetNextPlayerFromListEmptyText"] = "empty",
                ["RemovePlyerFromListComand"] = "!remove",
                ["RemovePlyerFromListText"] = "removed {mod} {user}",
                ["OpenWiatingListComand"] = "!open",
                ["OpenWiatingListText"] = "open",
                ["CloseWiatingListText"] = "closed",
            }));
            return listener;
        }

        /// <summary>
        /// The bot's next line that is not blank (it ends its lines with an extra CRLF).
        /// </summary>
        public async Task<string> ReadLine()
        {
            string? line;
            do
                line = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(5));
            while (line == "");
            return line!;
        }

        /// <summary>
        /// Sends a chat line from user to #channel.
        /// </summary>
        public Task Say(string user, string channel, string text) =>
            Send($":{user}!{user}@host PRIVMSG #{channel} :{text}");

        public Task Send(string line) => writer.WriteLineAsync(line);

        /// <summary>
        /// Sends a PING and reads until its PONG, so that every line sent before has been handled.
        /// </summary>
        public async Task<List<string>> Sync()
        {
            await Send("PING :sync");
            List<string> lines = new List<string>();
            for (string line = await ReadLine(); line != "PONG :sync"; line = await ReadLine())
                lines.Add(line);
            return lines;
        }
    }
}
