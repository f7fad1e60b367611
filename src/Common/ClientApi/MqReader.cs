namespace Foundry.IntegrationGateway.Common.ClientApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RabbitMQ.Client;
    using RabbitMQ.Client.Events;

    /// <summary>
    /// Reads messages from a durable queue.
    /// </summary>
    public class MqReader : IDisposable
    {
        private readonly IConnection _connection;
        private readonly IModel _channel;
        private readonly string _queueName;

        /// <summary>
        /// Initializes a new instance of the <see cref="MqReader" /> class.
        /// </summary>
        public MqReader(IConnection connection, string queueName)
        {
            this._connection = connection;
            this._channel = connection.CreateModel();
            this._queueName = queueName;
        }

        /// <summary>
        /// Gets a new tag dictionary, holding the queue's name.
        /// </summary>
        public IDictionary<string, object> Tags => new Dictionary<string, object> { ["Queue"] = this._queueName };

        /// <summary>
        /// Consumes the queue, acknowledging each message as the callback answers. A negative answer
        /// requeues the message once; on its redelivery it is rejected for good.
        /// </summary>
        public void ReadFrom(Func<byte[], AknowledgeStatus> callback)
        {
            this._channel.QueueDeclare(this._queueName, durable: true, exclusive: false, autoDelete: false);
            var consumer = new EventingBasicConsumer(this._channel);
            consumer.Received += (sender, message) =>
            {
                if (callback(message.Body.ToArray()) == AknowledgeStatus.Positive)
                {
                    this._channel.BasicAck(message.DeliveryTag, false);
                }
                else
                {
                    this._channel.BasicNack(message.DeliveryTag, false, !message.Redelivered);
                }
            };
            this._channel.BasicConsume(this._queueName, false, consumer);
        }

        /// <summary>
        /// Writes the tags as one log line of key=value pairs to standard output.
        /// </summary>
        public void WriteTags(IDictionary<string, object> tags) =>
            Console.WriteLine(string.Join(" ", tags.Select(tag => $"{tag.Key}={tag.Value}")));

        /// <inheritdoc />
        public void Dispose()
        {
            this._channel.Dispose();
            this._connection.Dispose();
        }
    }
}
