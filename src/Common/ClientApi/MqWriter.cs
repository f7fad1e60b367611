namespace Foundry.IntegrationGateway.Common.ClientApi
{
    using System;
    using System.Collections.Generic;
    using RabbitMQ.Client;

    /// <summary>
    /// Publishes messages to a durable fanout exchange.
    /// </summary>
    public class MqWriter : IDisposable
    {
        private readonly IConnection _connection;
        private readonly IModel _channel;

        /// <summary>
        /// Initializes a new instance of the <see cref="MqWriter" /> class.
        /// </summary>
        public MqWriter(IConnection connection, string exchangeName)
        {
            this._connection = connection;
            this._channel = connection.CreateModel();
            this._channel.ExchangeDeclare(exchangeName, ExchangeType.Fanout, durable: true);
            this._channel.ConfirmSelect();
            this.WriteToExchangeName = exchangeName;
        }

        /// <summary>
        /// Gets the name of the exchange written to.
        /// </summary>
        public string WriteToExchangeName { get; }

        /// <summary>
        /// Gets a new, empty tag dictionary.
        /// </summary>
        public IDictionary<string, object> Tags => new Dictionary<string, object>();

        /// <summary>
        /// Publishes the payload, persistent, with the tags as headers, and waits for the broker's confirm.
        /// </summary>
        public void WriteTo(byte[] payload, IDictionary<string, object> tags)
        {
            var properties = this._channel.CreateBasicProperties();
            properties.Persistent = true;
            properties.Headers = tags;
            this._channel.BasicPublish(this.WriteToExchangeName, string.Empty, properties, payload);
            this._channel.WaitForConfirmsOrDie();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this._channel.Dispose();
            this._connection.Dispose();
        }
    }
}
