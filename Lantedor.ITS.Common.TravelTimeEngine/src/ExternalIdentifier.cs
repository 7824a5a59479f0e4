/*
 * Type and value pairs carried by link, node and route extensions; each IsPrivate method looks for
 * a Type of private.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class ExternalIdentifier
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class ExternalIdentifiers
    {
        public List<ExternalIdentifier> ExternalIdentifier { get; set; }
    }
}
