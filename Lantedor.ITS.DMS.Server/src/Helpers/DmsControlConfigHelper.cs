using System;
using System.IO;
using System.Xml.Serialization;
using Common.Logging;
using Lantedor.ITS.DMS.Common;

namespace Lantedor.ITS.DMS.Server.Helpers
{
    /// <summary>
    /// Reads the sign control settings file (DmsControl.gconfig), an XML DmsControlConfig, e.g.
    /// &lt;DmsControlConfig&gt;&lt;IsDirectControlAllowed&gt;false&lt;/IsDirectControlAllowed&gt;&lt;/DmsControlConfig&gt;.
    /// </summary>
    public static class DmsControlConfigHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DmsControlConfigHelper));

        /// <summary>
        /// Null when the file cannot be read.
        /// </summary>
        public static DmsControlConfig ReadConfig(string configFile)
        {
            try
            {
                using (var reader = File.OpenText(configFile))
                {
                    return (DmsControlConfig)new XmlSerializer(typeof(DmsControlConfig)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the DMS control configuration " + configFile, ex);
                return null;
            }
        }
    }
}
