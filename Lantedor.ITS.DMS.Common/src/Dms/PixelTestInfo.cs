/*
 * Tracks one pixel test: its Guid, when it was requested and completed, whether it finished and
 * whether it passed. Outside code gets instances from GetPixelTestInfo, which maps a
 * PixelTestResults value onto the fields. Update later copies progress from a newer snapshot onto
 * an existing one. Status turns the two flags into a readable phrase.
 */
using System;
using Newtonsoft.Json;
using DMSComms;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class PixelTestInfo
    {
        private PixelTestInfo() { }
        private PixelTestInfo(Guid id)
        {
            Guid = id;
        }

        /// <summary>
        /// With null results the test gets Guid.Empty, counts as incomplete and unsuccessful, and
        /// records the current UTC time as its request time. Its completion time is
        /// DateTime.MinValue, so Status reads In progress.
        /// </summary>
        public static PixelTestInfo GetPixelTestInfo(PixelTestResults results = null)
        {
            return new PixelTestInfo(results?.Guid ?? Guid.Empty)
            {
                IsComplete = results?.IsComplete ?? false,
                TestRequestedTimeUtc = results?.TestRequestedTimeUtc ?? DateTime.UtcNow,
                TestCompletionTimeUtc = results?.TestCompletionTimeUtc ?? DateTime.MinValue,
                Success = results?.Success ?? false
            };
        }

        public bool Success { get; set; }
        public DateTime TestCompletionTimeUtc { get; set; }
        public DateTime TestRequestedTimeUtc { get; set; }
        public bool IsComplete { get; set; }

        /// <summary>
        /// JsonProperty lets Json.NET set the Guid through the private setter when deserializing.
        /// </summary>
        [JsonProperty]
        public Guid Guid { get; private set; }

        public string Status
        {
            get
            {
                // IsComplete is checked first, so while it is false the phrase is In progress
                // whatever Success says.
                return IsComplete ? Success ? "Successfully completed" : "Unsuccessfully completed" : "In progress";
            }
        }

        /// <summary>
        /// Two snapshots match when Guid and IsComplete agree; Success and both timestamps are
        /// ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            var pixelInfo = obj as PixelTestInfo;
            if (pixelInfo == null)
            {
                return false;
            }

            if (Guid != pixelInfo.Guid)
            {
                return false;
            }

            if (IsComplete != pixelInfo.IsComplete)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Guid and TestRequestedTimeUtc stay as they are; only the outcome fields come from info.
        /// </summary>
        public void Update(PixelTestInfo info)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            Success = info.Success;
            TestCompletionTimeUtc = info.TestCompletionTimeUtc;
            IsComplete = info.IsComplete;
        }

        /// <summary>
        /// Hashes only Guid, which Equals also compares, so equal instances always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -737073652;
            hashCode = hashCode + Guid.GetHashCode();
            return hashCode;
        }

    }
}
