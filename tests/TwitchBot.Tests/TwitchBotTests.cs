/*
 * Tests the waiting-list bot over a raw chat connection: ChatServer starts the bot against a local
 * listener, each test sends chat lines as viewers or the moderator "mod", and Sync gathers every
 * line the bot wrote up to the PONG, which is compared with the expected PRIVMSG lines. The
 * replies come from the text templates that ChatServer writes into confic.json. StartAndOpen and
 * Join move the bot into a known state and drop the replies of those steps. Two tests instead run
 * the bot as a separate process to check its exit code and error output.
 */
using System.Diagnostics;
using System.Net.Sockets;
using Xunit;

namespace TwitchBot.Tests
{
    // One class, so that the tests never run at once over confic.json and the console.
    public class TwitchBotTests
    {
        /// <summary>
        /// The lines that send text to both configured channels.
        /// </summary>
        static string[] ToAll(string text) => new[] { $"PRIVMSG #chan1 : {text} ", $"PRIVMSG #chan2 : {text} " };

        /// <summary>
        /// Opens the list as the moderator; the Sync drops the "open" reply, so the test's next
        /// Sync returns only lines caused by the test itself.
        /// </summary>
        static async Task<ChatServer> StartAndOpen(int maxWaitingListMember = 20)
        {
            ChatServer server = await ChatServer.StartBot(maxWaitingListMember);
            await server.Say("mod", "chan1", "!open");
            await server.Sync();
            return server;
        }

        /// <summary>
        /// Every user joins from chan1, and a single Sync at the end waits until all of the joins
        /// are handled.
        /// </summary>
        static async Task Join(ChatServer server, params string[] users)
        {
            foreach (string user in users)
                await server.Say(user, "chan1", "!join");
            await server.Sync();
        }

        [Fact]
        public async Task StartLogsInJoinsAndGreetsEveryChannel()
        {
            ChatServer server = await ChatServer.StartBot();

            // Login comes first, then each channel is joined and greeted before the next one.
            Assert.Equal(new[]
            {
                "PASS oauth:token", "NICK bot",
                "JOIN #chan1", "PRIVMSG #chan1 : hello from bot ",
                "JOIN #chan2", "PRIVMSG #chan2 : hello from bot ",
            }, server.StartLines);
        }

        [Fact]
        public async Task StartEndsWithTheErrorWhenTheServerIsUnreachableOrClosesTheConnection()
        {
            TcpListener listener = ChatServer.Listen();

            // Started only after Listen, so the bot reads the confic.json that points at this
            // listener.
            Process bot = StartProgram();
            StreamReader reader = new StreamReader((await listener.AcceptTcpClientAsync()).GetStream());
            // Stopping the listener leaves the configured port closed, which is why the second
            // start below is refused.
            listener.Stop();
            // Reads the login and both joins and greetings, each line followed by a blank one, so
            // that the bot has written all it will before the connection closes.
            for (int i = 0; i < 12; i++)
                await reader.ReadLineAsync();
            // Closing the reader closes the socket, which the bot sees as the server closing the
            // connection.
            reader.Close();
            Assert.Equal("The server closed the connection.", await ExitError(bot));

            // Same confic.json, but nothing listens on that port any more.
            Assert.Equal("Connection refused", await ExitError(StartProgram()));
        }

        /// <summary>
        /// Starts the bot as its own process, as `dotnet run` does, with the confic.json written here.
        /// </summary>
        static Process StartProgram() => Process.Start(new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;

        /// <summary>
        /// Waits for the process to end with code 1 and gives what it wrote to the error output.
        /// </summary>
        static async Task<string> ExitError(Process process)
        {
            // A bot that does not end within ten seconds fails the test with a timeout instead of
            // hanging it.
            await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(1, process.ExitCode);
            return (await process.StandardError.ReadToEndAsync()).Trim();
        }

        [Fact]
        public async Task PingGetsPongWithItsToken()
        {
            ChatServer server = await ChatServer.StartBot();

            await server.Send("PING :token");

            Assert.Equal("PONG :token", await server.ReadLine());
        }

        [Fact]
        public async Task ClosedListAnswersEveryViewerLineAndListsNobody()
        {
            ChatServer server = await ChatServer.StartBot();

            await server.Say("anna", "chan1", "hello");
            await server.Say("ben", "chan2", "!join");
            // While the list is closed, even a plain "hello" gets the closed text in both
            // channels, so there are four lines in all.
            Assert.Equal(ToAll("closed").Concat(ToAll("closed")), await server.Sync());

            await server.Say("mod", "chan1", "!open");
            await server.Say("carl", "chan1", "!join");
            // The open reply goes only to the channel it came from, while join replies go to both
            // channels.
            Assert.Equal(new[] { "PRIVMSG #chan1 : open " }.Concat(ToAll("join carl chan1 1")), await server.Sync());
        }

        [Fact]
        public async Task OnlyAModeratorOpensTheList()
        {
            ChatServer server = await ChatServer.StartBot();

            await server.Say("anna", "chan1", "!open");
            // A viewer's "!open" is answered like any other viewer line while the list is closed.
            Assert.Equal(ToAll("closed"), await server.Sync());

            await server.Say("mod", "chan2", "!open");
            Assert.Equal(new[] { "PRIVMSG #chan2 : open " }, await server.Sync());
        }

        [Fact]
        public async Task JoinTellsThePlaceOnceAndRefusesAFullList()
        {
            ChatServer server = await StartAndOpen(maxWaitingListMember: 2);

            await server.Say("anna", "chan1", "!join");
            // The upper-case "!JOIN" still counts as a join, and the reply names chan2, where the
            // repeat came from, while anna keeps place 1.
            await server.Say("anna", "chan2", "!JOIN");
            await server.Say("ben", "chan2", "!join");
            // With the maximum of two already reached, carl is refused.
            await server.Say("carl", "chan1", "!join");

            Assert.Equal(ToAll("join anna chan1 1").Concat(ToAll("already anna chan2 1"))
                .Concat(ToAll("join ben chan2 2")).Concat(ToAll("full carl chan1")), await server.Sync());
        }

        [Fact]
        public async Task LeaveTakesTheViewerOff()
        {
            ChatServer server = await StartAndOpen();
            await Join(server, "anna", "ben");

            await server.Say("anna", "chan2", "!leave");
            Assert.Equal(ToAll("leave anna chan2"), await server.Sync());

            await server.Say("ben", "chan1", "!list");
            // After anna leaves, ben moves up to place 1.
            Assert.Equal(new[] { "PRIVMSG #chan1 :   1. ben " }, await server.Sync());
        }

        [Fact]
        public async Task ViewSendsTheListAsOneLineToTheAskingChannel()
        {
            ChatServer server = await StartAndOpen();
            await Join(server, "anna", "ben");

            await server.Say("carl", "chan2", "!list");

            Assert.Equal(new[] { "PRIVMSG #chan2 :   1. anna  2. ben " }, await server.Sync());
        }

        [Fact]
        public async Task NextTakesTheStandardOrGivenNumberFromTheFront()
        {
            ChatServer server = await StartAndOpen();
            await Join(server, "a", "b", "c", "d", "e", "f");

            // A plain "!next" takes StandartPlayerNumber, which is 2, so a and b. "!next 3" takes
            // c, d and e. "!next 5" asks for more than the one player left and gets only f. The
            // last "!next" finds the list empty and answers only in chan2.
            await server.Say("mod", "chan1", "!next");
            await server.Say("mod", "chan1", "!next 3");
            await server.Say("mod", "chan1", "!next 5");
            await server.Say("mod", "chan2", "!next");

            Assert.Equal(ToAll("next a, b, ").Concat(ToAll("next c, d, e, ")).Concat(ToAll("next f, "))
                .Append("PRIVMSG #chan2 : empty "), await server.Sync());
        }

        [Fact]
        public async Task ModeratorRemovesAPlayer()
        {
            ChatServer server = await StartAndOpen();
            await Join(server, "anna", "ben");

            await server.Say("mod", "chan1", "!remove anna");
            await server.Say("ben", "chan1", "!list");

            Assert.Equal(ToAll("removed mod anna").Append("PRIVMSG #chan1 :   1. ben "), await server.Sync());
        }

        [Fact]
        public async Task ConsoleShowsLastPlayersAndTheNumberedList()
        {
            // Sends the console output into the writer, which is why the tests must not run at the
            // same time.
            StringWriter console = new StringWriter();
            Console.SetOut(console);
            ChatServer server = await StartAndOpen();
            await Join(server, "anna", "ben");
            await server.Say("mod", "chan1", "!next 1");
            await Join(server, "carl");

            string[] lines = console.ToString().Split(Environment.NewLine);
            // Last seven lines: the players just taken, a separator between blank lines, the
            // numbered list, and the empty piece left by the final newline.
            Assert.Equal(new[] { "anna, ", "", "**********************************************************************", "", "1. ben", "2. carl", "" },
                lines[^7..]);
        }

        [Fact]
        public async Task ChannelJoinedWhileRunningGetsAnnouncements()
        {
            ChatServer server = await StartAndOpen();

            // The new channel's JOIN comes before the later join replies, and announcements then
            // reach chan3 after chan1 and chan2.
            await server.Bot.JoinChannel("chan3");
            await server.Say("anna", "chan1", "!join");

            Assert.Equal(new[] { "JOIN #chan3" }.Concat(ToAll("join anna chan1 1")).Append("PRIVMSG #chan3 : join anna chan1 1 "),
                await server.Sync());
        }
    }
}
