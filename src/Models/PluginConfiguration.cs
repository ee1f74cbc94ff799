using System;
using System.Collections.Generic;

namespace Plugin.App.Models
{
    /// <summary>
    /// The plug-in's settings, kept in one XML file by ConfigurationService.
    /// </summary>
    public class PluginConfiguration
    {
        public string SerialPortName { get; set; }

        /// <summary>
        /// The ids of the ticked product groups, at every depth.
        /// </summary>
        public List<Guid> ProductGroups { get; set; } = new();

        public string PushWooshApiUrl { get; set; } = "https://api.pushwoosh.com/json/1.3/";
        public string PushWooshApplicationCode { get; set; }
        public string PushWooshAccessToken { get; set; }
    }
}
