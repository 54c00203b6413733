// Stand-in for the NuGet package AsyncAwaitBestPractices, which no registry here serves:
// only the member that the bot calls.
namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        /// <summary>
        /// Lets the task run on without being awaited; an exception from it is caught and written
        /// to the error output, so that it cannot end the process.
        /// </summary>
        public static async void SafeFireAndForget(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
            }
        }
    }
}
