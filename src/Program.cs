namespace Foundry.IntegrationGateway.Components.XmlQueueFilter
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Foundry.IntegrationGateway.Common;
    using Foundry.IntegrationGateway.Common.ClientApi;

    /// <summary>
    /// Service for filtering XML payloads from one queue to another.
    /// </summary>
    public class Program : Starter
    {
        // Queueing system for reading XML payloads
        private MqReader _fromMq;

        // Queuing system for publishing the filtered payloads
        private MqWriter _toMq;

        /// <summary>
        /// Main entry point for service
        /// </summary>
        /// <param name="args">The CLI arguments</param>
        public static void Main(string[] args) => Starter.Start<Program>(args);

        /// <summary>
        /// Initializes a new instance of the <see cref="Program" /> class.
        /// </summary>
        public Program()
        {
            // The life-span is read once at construction from the settings singleton; later
            // changes to the setting are not picked up.
            this.LifeSpan = App<Settings>.Instance.LifeSpan;
        }
        
        /// <summary>
        /// Overridden start of service
        /// </summary>
        /// <param name="args">CLI arguments</param>
        protected override void Initialize(string[] args = null)
        {
            this._fromMq = App<MqSettings>.Instance.CreateFromEndPoint();
            this._toMq = App<MqSettings>.Instance.CreateToEndPoint();
            this._fromMq.ReadFrom(payload =>
                {
                    // Every path through the callback assigns this before returning, so the queue
                    // always receives a status.
                    AknowledgeStatus status;

                    // Any exception while decoding, parsing or forwarding falls to the catch below
                    // and yields a negative acknowledgement instead of escaping the callback.
                    try
                    {
                        // Gets the payload as a string
                        var payloadString = Encoding.Default.GetString(payload);
                        
                        // Push payload as log-item
                        this._fromMq.WriteTags(this._fromMq.Tags.AppendToDict("Payload", payloadString));
                        
                        // Turns the payload into a string-reader
                        using var stringReader = new StringReader(payloadString);
                        
                        // Turns the string-reader into an XML reader
                        using var xmlReader = XmlReader.Create(stringReader);
                        
                        // XML reader to XPath document
                        var document = new XPathDocument(xmlReader);

                        // Gets the navigator object
                        var nav = document.CreateNavigator();

                        // Gets the node selected by the filter path
                        var filterNode = nav.SelectSingleNode(App<Settings>.Instance.FilterXPath);

                        // Checks the value of the filter node
                        if (!String.Equals(filterNode?.Value.Trim(), App<Settings>.Instance.FilterValue.Trim(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // If the filter value does not match, the message is ignored
                            ReportConsole($"{payloadString.Length} bytes read and ignored");
                            // A non-matching message is acknowledged positively so it is removed
                            // from the source queue rather than redelivered; this is how dropping
                            // works. A missing filter node compares as null and never matches a
                            // configured value.
                            status = AknowledgeStatus.Positive;
                            return status;
                        }

                        // Create new tag dictionary
                        var toMqTags = this._toMq.Tags;
                        
                        // XML-path logging
                        if (App<Settings>.Instance.Logging?.Any() == true)
                        {
                            // For every mapped dictionary entry
                            foreach (var keyValue in App<Settings>.Instance.Logging.Select(c => new { c.Name, Values = nav.Select(c.XPath) }))
                            {
                                // Parses the node values into tags
                                toMqTags[keyValue.Name] = keyValue.Values.Cast<object>().Select(val => val.ToString()).ToList();
                            }
                        }

                        // For sanity check
                        ReportConsole($"{payloadString.Length} bytes read and written to [{this._toMq.WriteToExchangeName}]");

                        // Writes away the same message, but with the new tags
                        this._toMq.WriteTo(payload, toMqTags);

                        // Everything O.K.
                        status = AknowledgeStatus.Positive;
                    }
                    catch (Exception x)
                    {
                        // Some error occured
                        ReportErrorConsole(x);
                        // A negative acknowledgement covers malformed XML, a bad XPath expression
                        // and failures while writing to the target queue alike.
                        status = AknowledgeStatus.Negative;
                    }

                    // Returns acknowledge status
                    return status;
                }
            );
        }
        
        /// <summary>
        /// Safe type-converter
        /// </summary>
        /// <param name="element">The current <see cref="XElement"/></param>
        /// <typeparam name="T">The wanted type</typeparam>
        /// <returns>The typed-value of the <paramref name="element"/>, else default</returns>
        public static T GetNodeValue<T>(XElement element)
        {
            // A null element gives default(T), but a value the converter cannot parse throws
            // rather than returning default.
            return element != null ? (T) TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(element.Value) : default;
        }

        /// <inheritdoc />
        protected override void Stop()
        {
            // The reader is disposed before the writer, so the broker stops delivering and takes
            // back the unacknowledged messages before the writer is released.
            this._fromMq.Dispose();
            this._toMq.Dispose();
        }
    }
}
