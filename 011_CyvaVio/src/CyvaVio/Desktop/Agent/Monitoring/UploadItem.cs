/*
 * Plain data holder for one upload entry: path, added time, failed-attempt count and unread
 * message.
 */
using System;

namespace CyvaVio.Desktop.Agent.Monitoring
{
	public class UploadItem
    {
        public string FullPath { get; set; }
        public DateTime AddedTime { get; set; }
        public int FailedAttempts { get; set; }
        public string UnreadMsg { get; set; }
	}
}
