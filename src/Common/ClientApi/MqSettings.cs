namespace Foundry.IntegrationGateway.Common.ClientApi
{
    using System;
    using RabbitMQ.Client;

    /// <summary>
    /// Answer that a message callback gives the queue.
    /// </summary>
    public enum AknowledgeStatus
    {
        /// <summary>The message is done with and removed.</summary>
        Positive,

        /// <summary>The message failed.</summary>
        Negative,
    }

    /// <summary>
    /// Settings of the message broker and its end-points.
    /// </summary>
    public class MqSettings : AppSettings
    {
        /// <summary>
        /// Gets or sets the broker's AMQP URI.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Gets or sets the name of the queue that is read from.
        /// </summary>
        public string ReadFromQueueName { get; set; }

        /// <summary>
        /// Gets or sets the name of the exchange that is written to.
        /// </summary>
        public string WriteToExchangeName { get; set; }

        /// <summary>
        /// Creates a reader of the source queue, on its own connection.
        /// </summary>
        public MqReader CreateFromEndPoint() => new MqReader(this.Connect(), this.ReadFromQueueName);

        /// <summary>
        /// Creates a writer to the target exchange, on its own connection.
        /// </summary>
        public MqWriter CreateToEndPoint() => new MqWriter(this.Connect(), this.WriteToExchangeName);

        private IConnection Connect() => new ConnectionFactory { Uri = new Uri(this.Uri) }.CreateConnection();
    }
}
