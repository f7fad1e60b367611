namespace Foundry.IntegrationGateway.Common
{
    using System;
    using System.Threading;

    /// <summary>
    /// Base of a service that runs for its life-span, then stops.
    /// </summary>
    public abstract class Starter
    {
        /// <summary>
        /// Gets or sets how long the service runs before it is stopped.
        /// </summary>
        public TimeSpan LifeSpan { get; set; }

        /// <summary>
        /// Creates the service, initializes it, waits for its life-span and stops it.
        /// </summary>
        public static void Start<T>(string[] args) where T : Starter, new()
        {
            var service = new T();
            service.Initialize(args);
            Thread.Sleep(service.LifeSpan);
            service.Stop();
        }

        /// <summary>
        /// Starts the service's work.
        /// </summary>
        protected abstract void Initialize(string[] args = null);

        /// <summary>
        /// Ends the service's work.
        /// </summary>
        protected abstract void Stop();

        /// <summary>
        /// Writes a line to standard output.
        /// </summary>
        protected void ReportConsole(string message) => Console.WriteLine(message);

        /// <summary>
        /// Writes an exception to standard error.
        /// </summary>
        protected void ReportErrorConsole(Exception exception) => Console.Error.WriteLine(exception);
    }
}
