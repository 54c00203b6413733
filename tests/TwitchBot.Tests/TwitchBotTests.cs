using Xunit;

namespace TwitchBot.Tests
{
    // One class, so that the tests never run at once over confic.json and the console.
    public class TwitchBotTests
    {
        [Fact]
        public async Task StartLogsInJoinsAndGreetsEveryChannel()
        {
            ChatServer server = await ChatServer.StartBot();

            Assert.Equal(new[]
            {
                "PASS oauth:token", "NICK bot",
                "JOIN #chan1", "PRIVMSG #chan1 : hello from bot ",
                "JOIN #chan2", "PRIVMSG #chan2 : hello from bot ",
            }, server.StartLines);
        }
    }
}
