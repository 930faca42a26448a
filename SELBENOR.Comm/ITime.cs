/*
 * Fills each message's TimeString in place, labelling only the first message and those that begin
 * a gap of more than five minutes.
 */
using System;
using System.Collections.Generic;
using SELBENOR.Model;

namespace SELBENOR.Comm
{
    /// <summary>
    /// 消息时间标签
    /// </summary>
    public class ITime
    {
        /// <summary>
        /// 第一条和距上一条超过5分钟的消息标上时间，其余为空
        /// </summary>
        public static List<ConversationMessage> GenerateTimeString(List<ConversationMessage> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Each gap is measured from the previous message, not from the last labelled one.
                // For 10:00, 10:03 and 10:09, the labels go on 10:00 and 10:09. A gap of exactly
                // five minutes gets no label.
                items[i].TimeString = i == 0 || items[i].Time - items[i - 1].Time > TimeSpan.FromMinutes(5) ? TimeString(items[i].Time) : string.Empty;
            }
            return items;
        }

        private static string TimeString(DateTime time)
        {
            if (time.Date == DateTime.Today)
            {
                return time.ToString("HH:mm");
            }
            if (time.Date == DateTime.Today.AddDays(-1))
            {
                return "昨天 " + time.ToString("HH:mm");
            }
            // Older messages show the date, and the year is added only when it is not the current
            // year.
            return time.ToString(time.Year == DateTime.Today.Year ? "MM-dd HH:mm" : "yyyy-MM-dd HH:mm");
        }
    }
}
