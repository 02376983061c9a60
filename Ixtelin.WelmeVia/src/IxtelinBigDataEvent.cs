/*
 * Data-contract record for one analytics event, which the Kinesis client fills in and serializes
 * to JSON as a single stream record. Its string members start empty and its dimensions start as an
 * empty dictionary, so an untouched event serializes without nulls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    [DataContract]
    public class IxtelinBigDataEvent
    {
        [DataMember]
        public string EventID { get; set; } = string.Empty;

        [DataMember]
        public string SessionID { get; set; } = string.Empty;

        [DataMember]
        public string UUID { get; set; } = string.Empty;

        [DataMember]
        public string IP { get; set; } = string.Empty;

        [DataMember]
        public string AppVersion { get; set; } = string.Empty;

        [DataMember]
        public string DeviceFingerprint { get; set; } = string.Empty;

        /// <summary>
        /// 0 means "not set"; the send methods replace 0 with the current time.
        /// </summary>
        [DataMember]
        public double UnixTimestamp { get; set; }

        [DataMember]
        public string EventCategory { get; set; } = string.Empty;

        [DataMember]
        public string EventAction { get; set; } = string.Empty;

        [DataMember]
        public string EventLabel { get; set; } = string.Empty;

        [DataMember]
        public long EventValue { get; set; } = 0;

        /// <summary>
        /// Values are typed object, so anything the JSON serializer can write may be stored.
        /// </summary>
        [DataMember]
        public Dictionary<string, object> EventDimensions { get; set; } = new Dictionary<string, object>();

        public IxtelinBigDataEvent() { }

        /// <summary>
        /// Only the category, action, label, value and timestamp are set; ids, UUID and fingerprint
        /// keep their empty defaults for the sender to fill.
        /// </summary>
        public IxtelinBigDataEvent(string category, string action, string label, long value, double unixTimestamp = 0)
        {
            this.UnixTimestamp = unixTimestamp;
            this.EventCategory = category;
            this.EventAction = action;
            this.EventLabel = label;
            this.EventValue = value;
        }

        /// <summary>
        /// Example: category "Download", action "Start", label "Auto", value 0 gives
        /// "Download:Start:Auto:0".
        /// </summary>
        public override string ToString()
        {
            return $"{EventCategory}:{EventAction}:{EventLabel}:{EventValue}";
        }
    }
}
