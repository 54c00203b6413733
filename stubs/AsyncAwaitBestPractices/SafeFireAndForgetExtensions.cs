// Stand-in for the NuGet package AsyncAwaitBestPractices, which no registry here serves:
// only the member that the bot calls.
namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        /// <summary>
        /// Lets the task run on without being awaited; an exception from it is caught and handed to
        /// onException, so that it cannot end the process unless the handler does.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, Action<Exception>? onException = null)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                onException?.Invoke(exception);
            }
        }
    }
}
