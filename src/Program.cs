using AsyncAwaitBestPractices;

namespace TwitchBot
{
    public class Program
    {
        static async Task Main(string[] args)
        {
            TwitchBot twitchBot = new TwitchBot();
            // Run loops for as long as the connection lasts, so it is not awaited, and JoinChannel
            // continues once login is sent. A failed or closed connection ends the process.
            twitchBot.Run().SafeFireAndForget(exception =>
            {
                Console.Error.WriteLine(exception.Message);
                Environment.Exit(1);
            });
            await twitchBot.JoinChannel();

            // Keeps the process alive; the bot runs until the process is stopped or Run fails.
            await Task.Delay(Timeout.Infinite);
        }
    }
}
