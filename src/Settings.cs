namespace Foundry.IntegrationGateway.Components.XmlQueueFilter
{
    using System;
    using System.Collections.Generic;
    using Foundry.IntegrationGateway.Common;
    using Foundry.IntegrationGateway.Common.ClientApi;

    /// <summary>
    /// Settings overrides for Consumer
    /// </summary>
    public class Settings : AppSettings
    {
        /// <summary>
        /// Gets or sets consumer life-span before the application service is closed down.
        /// </summary>
        public TimeSpan LifeSpan { get; set; }
        
        /// <summary>
        /// Gets or sets the xpath to a node, that defines the doucment type
        /// </summary>
        public string FilterXPath { get; set; }

        /// <summary>
        /// Gets or sets the value the filter node must have for a message to be forwarded
        /// </summary>
        public string FilterValue { get; set; }

        /// <summary>
        /// Gets or sets the tag names and xpaths whose node values are added as tags
        /// </summary>
        public List<LoggingHelper> Logging = new List<LoggingHelper>(); 
    }

    /// <summary>
    /// One entry per tag: every node the XPath selects becomes a string in that tag's list, and an
    /// XPath that selects nothing yields an empty list.
    /// </summary>
    public class LoggingHelper
    {
        /// <summary>
        /// Gets or sets tag name 
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the Xpath
        /// </summary>
        public string XPath { get; set; }
    }
}
