using AsyncAwaitBestPractices;

namespace TwitchBot
{
    public class Program
    {
        static async Task Main(string[] args)
        {
            TwitchBot twitchBot = new TwitchBot();
            // Run loops for as long as the bot runs, so it is not awaited, and JoinChannel
            // continues once login is sent.
            twitchBot.Run().SafeFireAndForget();
            await twitchBot.JoinChannel();

            // Keeps the process alive; the bot runs until the process is stopped.
            await Task.Delay(-1);
        }
    }
}
