/*
 * Holds an activity entry: its type, message text and creation time.
 */
using System;

namespace SELBENOR.Model
{
    public class ActivityMessage
    {
        public ActivityType Type { get; set; } = ActivityType.TextViewName;
        public string Message { get; set; } = string.Empty;
        /// <summary>
        /// Uses the local clock, set when the object is constructed.
        /// </summary>
        public DateTime AddTime { get; set; } = DateTime.Now;
    }
}
