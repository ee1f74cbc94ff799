using Serilog;

namespace Plugin.Sdk.Extensions
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Marks the events of the returned logger for a Sentry sink to skip.
        /// </summary>
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);
    }
}
