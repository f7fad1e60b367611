/*
 * Runs the queue filter end to end against the broker named in the shared settings and checks what
 * reaches the target exchange. Each test calls Run, which points the static App settings at
 * freshly named endpoints, seeds the source queue, runs Program.Main for its life-span and reports
 * how many messages it left behind. A result of 0 means every seeded message was consumed,
 * acknowledged or finally rejected. The settings are process-wide statics, so the tests must run
 * one at a time.
 */
namespace Foundry.IntegrationGateway.Components.XmlQueueFilter.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Foundry.IntegrationGateway.Common;
    using Foundry.IntegrationGateway.Common.ClientApi;
    using RabbitMQ.Client;
    using Xunit;

    /// <summary>
    /// Runs the service against the local broker; the tests share the settings, so they run one by one.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// One channel shared by all tests for seeding, binding, reading and cleanup; it outlives
        /// each run of the program.
        /// </summary>
        private static readonly IModel _channel = new ConnectionFactory { Uri = new Uri(App<MqSettings>.Instance.Uri) }
            .CreateConnection().CreateModel();

        private string _targetQueue;

        [Fact]
        public void ForwardsMatchingMessageUnchangedWithTags()
        {
            var payload = "<Order><Type> PURCHASE\n</Type><Id>1</Id><Id>2</Id></Order>";
            // The Type text differs from the filter value in case and surrounding whitespace, yet
            // the test expects the message to pass the filter.
            Assert.Equal(0u, this.Run(payload));

            var message = _channel.BasicGet(this._targetQueue, true);
            Assert.Equal(payload, Encoding.UTF8.GetString(message.Body.ToArray()));
            // The broker client returns each string in a header list as a byte array, so the ids
            // are decoded as UTF-8.
            var ids = (List<object>)message.BasicProperties.Headers["OrderIds"];
            Assert.Equal(new[] { "1", "2" }, ids.Select(id => Encoding.UTF8.GetString((byte[])id)));
            // Only one copy may arrive.
            Assert.Null(_channel.BasicGet(this._targetQueue, true));
        }

        [Fact]
        public void DropsNonMatchingMessages()
        {
            Assert.Equal(0u, this.Run("<Order><Type>Sale</Type></Order>", "<Order><Id>1</Id></Order>"));
            Assert.Null(_channel.BasicGet(this._targetQueue, true));
        }

        [Fact]
        public void ReportsMalformedXmlAndTriesItOnceMore()
        {
            var error = new StringWriter();
            // Synchronized because the consumer reports from its own thread.
            Console.SetError(TextWriter.Synchronized(error));
            Assert.Equal(0u, this.Run("<Order><Type>Purchase</Type>"));
            // The first failure requeues the message and the redelivery is rejected, so the
            // exception is reported exactly twice.
            Assert.Equal(2, error.ToString().Split("XmlException").Length - 1);
            Assert.Null(_channel.BasicGet(this._targetQueue, true));
        }

        [Fact]
        public void GetNodeValueConvertsOrGivesDefault()
        {
            Assert.Equal(42, Program.GetNodeValue<int>(new XElement("Id", "42")));
            Assert.Equal(0, Program.GetNodeValue<int>(null));
            Assert.ThrowsAny<Exception>(() => Program.GetNodeValue<int>(new XElement("Id", "x")));
        }

        // Publishes the payloads into a fresh source queue, binds a fresh queue to a fresh target
        // exchange, runs the program for its life-span, then deletes both and returns the count
        // of messages left in the source queue.
        private uint Run(params string[] payloads)
        {
            var id = Guid.NewGuid().ToString("N");
            App<MqSettings>.Instance.ReadFromQueueName = "in-" + id;
            App<MqSettings>.Instance.WriteToExchangeName = "out-" + id;
            App<Settings>.Instance.LifeSpan = TimeSpan.FromSeconds(3);
            App<Settings>.Instance.FilterXPath = "/Order/Type";
            App<Settings>.Instance.FilterValue = "Purchase";
            App<Settings>.Instance.Logging = new List<LoggingHelper> { new LoggingHelper { Name = "OrderIds", XPath = "/Order/Id" } };
            _channel.QueueDeclare("in-" + id, true, false, false);
            _channel.ExchangeDeclare("out-" + id, ExchangeType.Fanout, true);
            // A server-named queue bound to the exchange catches its output.
            this._targetQueue = _channel.QueueDeclare().QueueName;
            _channel.QueueBind(this._targetQueue, "out-" + id, string.Empty);
            foreach (var payload in payloads)
            {
                // The default exchange routes by queue name, straight into the source queue.
                _channel.BasicPublish(string.Empty, "in-" + id, null, Encoding.UTF8.GetBytes(payload));
            }

            Program.Main(Array.Empty<string>());
            _channel.ExchangeDelete("out-" + id);
            // QueueDelete returns the count of messages still waiting.
            return _channel.QueueDelete("in-" + id);
        }
    }
}
