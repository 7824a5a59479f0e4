/*
 * Holds fixed identifiers and names for the GPS code, and the data model for a unit's latest
 * status. GpsConstants exposes Guids and custom event names, and GpsGetUnitStatusListFields gives
 * the column names of the unit status list report. GPSUnitStatus gathers location, acceleration
 * and a list of input readings, where NaN and DateTime.MinValue mark readings not yet received.
 * The inputs are GpsInputStatus subclasses that copy themselves through Clone.
 */
namespace Lantedor.ITS.Common.ITSCommon.GPS
{
    using System;
    using System.Collections.Generic;
    using Lantedor.Sdk;
    using Lantedor.Sdk.Entities;
    
    public class GpsConstants
    {
        /// <summary>
        /// Each Guid property runs Guid.Parse on every read and returns an equal value each time.
        /// </summary>
        public static Guid GPSUnitEntityTypeIdentifier => Guid.Parse("e96520f0-ddd9-4136-852e-328e4c56b161");

        public static Guid GpsPluginIdentifier => Guid.Parse("50170198-4471-4cba-9a5c-439eaae38b73");

        public static Guid GpsGetUnitStatusListReportTypeGuid => Guid.Parse("3D2E64D6-76F9-4BA6-B438-5A86668941B2");

        /// <summary>
        /// EventUtil finds and creates custom events by name, so changing one of these strings
        /// refers to a different event.
        /// </summary>
        public static string GpsWifiConnectedEventName => "Gps wifi connected";

        public static string GpsWifiDisconnectedEventName => "Gps wifi disconnected";

        public static string GpsUnitStatusUpdateEventName => "Gps unit status update";
    }

    /// <summary>
    /// These fields are static but not readonly, so any code can reassign them.
    /// </summary>
    public static class GpsGetUnitStatusListFields
    {
        public static string EntityGuid = "Id";  // built-in field name, cannot be changed by plugin
        public static string LogId = "LogId";  // built-in field name, cannot be changed by plugin
        public static string Timestamp = "Timestamp";
        public static string LocationTimestamp = "LocationTimestamp";
        public static string Lat = "Latitude";  // built-in field name, cannot be changed by plugin
        public static string Lon = "Logitude";  // built-in field name, cannot be changed by plugin
        public static string Heading = "Heading";  // built-in field name, cannot be changed by plugin
        public static string Speed = "Speed";  // built-in field name, cannot be changed by plugin
        public static string Altitude = "Altitude";  // built-in field name, cannot be changed by plugin
        public static string AccelerationTimestamp = "AccelerationTimestamp";
        public static string AccelerationX = "AccelerationX";
        public static string AccelerationY = "AccelerationY";
        public static string AccelerationZ = "AccelerationZ";
    }

    /// <summary>
    /// An InputId of -1 and an InputTimestamp of DateTime.MinValue mean the input has not been set.
    /// InputType lets callers tell the subclass apart without a type test.
    /// </summary>
    public abstract class GpsInputStatus
    {
        public abstract GpsInputType InputType { get; }

        /// <summary>
        /// Subclasses return a new object of their own type with every property copied, so the copy
        /// can be changed without touching the original.
        /// </summary>
        public abstract GpsInputStatus Clone();

        public string InputDescription { get; set; }
        public DateTime InputTimestamp { get; set; } = DateTime.MinValue;
        public int InputId { get; set; } = -1;
    }

    public class GpsDiscreteInputStatus : GpsInputStatus
    {
        public override GpsInputType InputType => GpsInputType.Discrete;

        public override GpsInputStatus Clone()
        {
            return new GpsDiscreteInputStatus
            {
                InputTimestamp = InputTimestamp,
                InputId = InputId,
                InputDescription = InputDescription,
                DiscreteValue = DiscreteValue
            };
        }

        public bool DiscreteValue { get; set; }
    }

    public class GpsAnalogInputStatus : GpsInputStatus
    {
        public override GpsInputType InputType => GpsInputType.Analog;

        public override GpsInputStatus Clone()
        {
            return new GpsAnalogInputStatus
            {
                InputTimestamp = InputTimestamp,
                InputId = InputId,
                InputDescription = InputDescription,
                AnalogValue = AnalogValue
            };
        }

        /// <summary>
        /// Here double.MinValue, not NaN, marks an analog value that has not been read.
        /// </summary>
        public double AnalogValue { get; set; } = double.MinValue;
    }

    /// <summary>
    /// Both lists are created once and exposed without setters, so only their contents change.
    /// </summary>
    public class GpsLocalResources
    {
        public List<Guid> Archivers { get; } = new List<Guid>();
        public List<Guid> Cameras { get; } = new List<Guid>();
    }

    public class GPSUnitStatus
    {
        /// <summary>
        /// Scans Inputs in order and returns the first entry whose InputId matches, so with
        /// duplicate ids the later entries are never found. When nothing matches, including on an
        /// empty list, it returns false with a null status.
        /// </summary>
        public bool TryGetInputStatus(int id, out GpsInputStatus status)
        {
            var foundStatus = false;
            status = null;

            foreach (var inputStatus in Inputs)
            {
                if (inputStatus.InputId != id)
                    continue;

                status = inputStatus;
                foundStatus = true;
                break;
            }

            return foundStatus;
        }

        public GpsWifiStatus WifiStatus { get; set; }
        public System.Windows.Media.Color? ColorHint { get; set; }
        public string ColorHintDesc { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.MinValue;
        public DateTime LocationTimestamp { get; set; } = DateTime.MinValue;
        /// <summary>
        /// NaN marks a reading that has not arrived, and DateTime.MinValue does the same for the
        /// timestamps.
        /// </summary>
        public double Lat { get; set; } = double.NaN;
        public double Lon { get; set; } = double.NaN;
        public double Speed { get; set; } = double.NaN;
        public double Heading { get; set; } = double.NaN;
        public double Altitude { get; set; } = double.NaN;
        public DateTime AccelTimestamp { get; set; } = DateTime.MinValue;
        public float AccelX { get; set; } = float.NaN;
        public float AccelY { get; set; } = float.NaN;
        public float AccelZ { get; set; } = float.NaN;
        /// <summary>
        /// Callers can add to or clear this list but cannot replace it, whereas LocalResources has
        /// a setter.
        /// </summary>
        public List<GpsInputStatus> Inputs { get; } = new List<GpsInputStatus>();
        public GpsLocalResources LocalResources { get; set; } = new GpsLocalResources();
        
    }
}
