// Stand-in for the install suite's ISuiteExtension (the host program that runs suite actions
// through COM): properties in memory, log lines on the console, string ids resolved to themselves.
using System;
using System.Collections.Generic;
using SetupHelperCommon;

namespace SetupSuiteHost
{
    public class SuiteExtension : ISuiteExtension
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.Ordinal);

        public IDictionary<string, string> Properties => _properties;

        public string get_Attribute(string bstrName)
        {
            throw new NotSupportedException("The suite stand-in holds no attributes.");
        }

        public void LogInfo(string bstr)
        {
            Console.WriteLine("[log] " + bstr);
        }

        /// <summary>An unset property reads as empty, as in the suite.</summary>
        public string get_Property(string bstrName)
        {
            return _properties.TryGetValue(bstrName, out string value) ? value : string.Empty;
        }

        public void set_Property(string bstrName, string bstrValue)
        {
            _properties[bstrName] = bstrValue;
        }

        public string FormatProperty(string bstrValue)
        {
            throw new NotSupportedException("The suite stand-in does not format properties.");
        }

        public string ResolveString(string bstrStringId)
        {
            return bstrStringId;
        }
    }
}
