/*
 * Decodes a binary recurrence blob into typed fields and turns them into Ical.Net structures. The
 * constructor consumes the bytes front to back through GetAndRemoveProperty, filling the
 * properties in the blob's fixed field order, and every later method works from the state it
 * leaves behind. GetRecurrencePattern builds the rule from the frequency, pattern and end fields.
 * GetExceptionDates lists deleted dates that have no ExceptionInfo, while GetExceptionOccurrences
 * turns each ExceptionInfo into a separate event copied from a parent event. Dates in the blob are
 * 32-bit minute counts since 1601-01-01 UTC, decoded by ParseDate and ParseLocalDate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.Components;
using Ical.Net.Interfaces.DataTypes;
using Ical.Net.Serialization.iCalendar.Serializers.Components;
using MellaLor.ExtendedMapi.Helpers.PropertyMerge;
using TimeZoneConverter;
namespace MellaLor.ExtendedMapi.Helpers.Recurrence
{
    public class RecurrenceParser
    {
        internal RecurUtilities.RecurFrequency RecurFrequency { get; private set; }
        internal RecurUtilities.PatternType PatternType { get; private set; }
        internal int Period { get; private set; }
        internal int PatternTypeSpecific { get; private set; }
        internal long PatternTypeSpecificMonthNth { get; private set; }
        internal RecurUtilities.EndType EndType { get; private set; }
        internal int OccurrenceCount { get; private set; }
        internal DayOfWeek FirstDayOfWeek { get; private set; }
        internal int DeletedInstanceCount { get; private set; }
        /// <summary>
        /// Stays null, not empty, when DeletedInstanceCount is zero or negative; GetExceptionDates
        /// relies on that null check.
        /// </summary>
        internal List<DateTime> DeletedInstanceDates { get; private set; }
        internal int ModifiedInstanceCount { get; private set; }
        /// <summary>
        /// Stays null unless ModifiedInstanceCount is positive; whenever it is set, ExceptionInfos
        /// is set too, with one entry per modified instance.
        /// </summary>
        internal List<DateTime> ModifiedInstanceDates { get; private set; }
        internal DateTime StartDate { get; private set; }
        internal DateTime EndDate { get; private set; }
        /// <summary>
        /// Minutes after midnight; GetExceptionDates splits it into hours and minutes, so 570 means
        /// 09:30.
        /// </summary>
        internal int StartTimeOffset { get; private set; }
        internal int EndTimeOffset { get; private set; }
        internal List<ExceptionInfo> ExceptionInfos { get; set; }
        /// <summary>
        /// Zone id used for exception dates and for the Until conversion, resolved through
        /// TZConvert.
        /// </summary>
        internal string TimeZoneId { get; private set; }
        /// <summary>
        /// One modified occurrence. Its three times come from ParseLocalDate (Kind Unspecified),
        /// and each nullable field stays null unless its flag is present in OverrideFlags.
        /// </summary>
        internal class ExceptionInfo
        {
            internal DateTime StartDateTime { get; set; }
            internal DateTime EndDateTime { get; set; }
            internal DateTime OriginalStartDate { get; set; }
            internal List<RecurUtilities.OverrideFlag> OverrideFlags { get; set; }
            internal string Subject { get; set; }
            internal int? MeetingType { get; set; }
            internal int? ReminderDelta { get; set; }
            internal bool? ReminderSet { get; set; }
            internal string Location { get; set; }
            internal int? BusyStatus { get; set; }
            internal bool? Attachment { get; set; }
            internal int? SubType { get; set; }
        }
        /// <summary>
        /// Falls back to the machine's local zone id from TimeZoneInfo.Local.
        /// </summary>
        public RecurrenceParser(IEnumerable<byte> recurBytes)
            : this(recurBytes, TimeZoneInfo.Local.Id)
        {
        }
        /// <summary>
        /// Reads the blob strictly in order. Any read past the end throws
        /// ArgumentOutOfRangeException from GetAndRemoveProperty, so a truncated blob fails during
        /// construction.
        /// </summary>
        public RecurrenceParser(IEnumerable<byte> recurBytes, 
					string timeZoneId)
        {
            TimeZoneId = timeZoneId;
            // Works on a new list, so the removals below don't touch the caller's sequence.
            List<byte> bytes = recurBytes.ToList();
            // Discards a field this parser does not use; this skip and those below exist only to
            // keep later reads on the right offsets.
            GetAndRemoveProperty(bytes, 4);
            RecurFrequency = ParseRecurFrequency(GetAndRemoveProperty(bytes, 2).ToArray());
            PatternType = ParsePatternType(GetAndRemoveProperty(bytes, 2).ToArray());
            GetAndRemoveProperty(bytes, 6);
            Period = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
            GetAndRemoveProperty(bytes, 4);
            // Only Week, Month and MonthEnd carry a 4-byte value and only MonthNth an 8-byte one.
            // Any other pattern type reads no specific value, and the next field starts right
            // after the skipped 4 bytes.
            switch (PatternType)
            {
                case RecurUtilities.PatternType.Week:
                case RecurUtilities.PatternType.Month:
                case RecurUtilities.PatternType.MonthEnd:
                    PatternTypeSpecific = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
                    break;
                case RecurUtilities.PatternType.MonthNth:
                    PatternTypeSpecificMonthNth = Parse8Bytes(GetAndRemoveProperty(bytes, 8).ToArray());
                    break;
            }
            // Four bytes are consumed, but ParseEndType reads only the first two.
            EndType = ParseEndType(GetAndRemoveProperty(bytes, 4).ToArray());
            OccurrenceCount = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
            FirstDayOfWeek = ParseFirstDow(GetAndRemoveProperty(bytes, 4).ToArray());
            DeletedInstanceCount = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
            if (DeletedInstanceCount > 0)
            {
                // Compares against the bytes still left before multiplying, so count*4 can neither
                // overflow nor exceed the remainder; for example, 3 dates need at least 12 bytes.
                if (DeletedInstanceCount > bytes.Count / 4)
                {
                    throw new ArgumentOutOfRangeException("recurBytes");
                }
                int deletedCountSize = DeletedInstanceCount * 4;
                byte[] deletedBytes = GetAndRemoveProperty(bytes, deletedCountSize).ToArray();
                DeletedInstanceDates = ParseDates(deletedBytes, DeletedInstanceCount);
            }
            // Same bound and null rule as the deleted list.
            ModifiedInstanceCount = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
            if (ModifiedInstanceCount > 0)
            {
                if (ModifiedInstanceCount > bytes.Count / 4)
                {
                    throw new ArgumentOutOfRangeException("recurBytes");
                }
                int modifiedCountSize = ModifiedInstanceCount * 4;
                byte[] modifiedBytes = GetAndRemoveProperty(bytes, modifiedCountSize).ToArray();
                ModifiedInstanceDates = ParseDates(modifiedBytes, ModifiedInstanceCount);
            }
            // Series start and end as UTC dates; EndDate plus EndTimeOffset later forms the Until
            // value.
            StartDate = ParseDate(GetAndRemoveProperty(bytes, 4).ToArray());
            EndDate = ParseDate(GetAndRemoveProperty(bytes, 4).ToArray());
            GetAndRemoveProperty(bytes, 8);
            StartTimeOffset = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
            EndTimeOffset = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
            GetAndRemoveProperty(bytes, 2);
            // One exception block follows for each modified instance.
            if (ModifiedInstanceCount > 0)
            {
                ExceptionInfos = new List<ExceptionInfo>();
                for (int i = 0; i < ModifiedInstanceCount; i++)
                {
                    // Each block begins with three 4-byte minute times and a 2-byte flag word.
                    // Only fields whose flag is set follow, in the fixed order tested below, so
                    // changing that order would misread the rest of the blob.
                    var exceptionInfo = new ExceptionInfo
                    {
                        StartDateTime = ParseLocalDate(GetAndRemoveProperty(bytes, 4).ToArray()),
                        EndDateTime = ParseLocalDate(GetAndRemoveProperty(bytes, 4).ToArray()),
                        OriginalStartDate = ParseLocalDate(GetAndRemoveProperty(bytes, 4).ToArray()),
                        OverrideFlags = RecurUtilities.GetOverrideFlags(Parse2Bytes(GetAndRemoveProperty(bytes, 2).ToArray()))
                    };
                    int size;
                    var overrideFlags = exceptionInfo.OverrideFlags;
                    if (overrideFlags.Contains(RecurUtilities.OverrideFlag.Subject))
                    {
                        // Skips two bytes, then reads a signed 16-bit byte length and that many
                        // UTF-8 bytes. A length of 0x8000 or more comes out negative, and
                        // GetAndRemoveProperty then throws.
                        GetAndRemoveProperty(bytes, 2);
                        size = Parse2Bytes(GetAndRemoveProperty(bytes, 2).ToArray());
                        exceptionInfo.Subject = ParseUtf8String(GetAndRemoveProperty(bytes, size).ToArray());
                    }
                    if (overrideFlags.Contains(RecurUtilities.OverrideFlag.MeetingType))
                    {
                        exceptionInfo.MeetingType = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
                    }
                    if (overrideFlags.Contains(RecurUtilities.OverrideFlag.ReminderDelta))
                    {
                        exceptionInfo.ReminderDelta = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
                    }
                    if (overrideFlags.Contains(RecurUtilities.OverrideFlag.Reminder))
                    {
                        // Any nonzero 4-byte value counts as true.
                        exceptionInfo.ReminderSet = Convert.ToBoolean(Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray()));
                    }
                    if (overrideFlags.Contains(RecurUtilities.OverrideFlag.Location))
                    {
                        // Same layout as the subject field.
                        GetAndRemoveProperty(bytes, 2);
                        size = Parse2Bytes(GetAndRemoveProperty(bytes, 2).ToArray());
                        exceptionInfo.Location = ParseUtf8String(GetAndRemoveProperty(bytes, size).ToArray());
                    }
                    if (overrideFlags.Contains(RecurUtilities.OverrideFlag.BusyStatus))
                    {
                        exceptionInfo.BusyStatus = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
                    }
                    if (overrideFlags.Contains(RecurUtilities.OverrideFlag.Attachment))
                    {
                        exceptionInfo.Attachment = Convert.ToBoolean(Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray()));
                    }
                    if (overrideFlags.Contains(RecurUtilities.OverrideFlag.Subtype))
                    {
                        exceptionInfo.SubType = Parse4Bytes(GetAndRemoveProperty(bytes, 4).ToArray());
                    }
                    ExceptionInfos.Add(exceptionInfo);
                }
            }
        }
        /// <summary>
        /// Returns a copy of the first propertySize bytes and removes them from the list, so
        /// consecutive calls walk the blob. A size of zero returns an empty sequence; a negative
        /// size, or one larger than what remains, throws.
        /// </summary>
        private IEnumerable<byte> GetAndRemoveProperty(List<byte> propertyList, int propertySize)
        {
            if (propertySize < 0 || propertySize > propertyList.Count)
            {
                throw new ArgumentOutOfRangeException("propertySize");
            }
            List<byte> take = propertyList.Take(propertySize).ToList();
            propertyList.RemoveRange(0, propertySize);
            return take;
        }
        /// <summary>
        /// Builds the rule from the parsed fields on each call; frequency and interval come from
        /// RecurUtilities.
        /// </summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            var frequency = RecurUtilities.GetFrequencyType(RecurFrequency, PatternType);
            var calRecurrencePattern = new RecurrencePattern
            {
                FirstDayOfWeek = FirstDayOfWeek,
                Frequency = frequency,
                Interval = RecurUtilities.GetInterval(frequency, Period)
            };

            // Pattern types not listed add no BYDAY, BYMONTHDAY or BYSETPOS parts.
            switch (PatternType)
            {
                case RecurUtilities.PatternType.Week:
                    List<IWeekDay> weekDays = RecurUtilities.GetDays(PatternTypeSpecific);
                    // The 4-byte weekday mask becomes BYDAY entries.
                    calRecurrencePattern.ByDay.AddRange(weekDays);
                    break;
                case RecurUtilities.PatternType.MonthNth:
                    // The low 32 bits hold the weekday mask and the high 32 bits hold the
                    // position. For example, a position of 2 with a Tuesday mask means the second
                    // Tuesday. A position of 5 stands for the last one and becomes -1.
                    int first4Bytes = (int)PatternTypeSpecificMonthNth;
                    int last4Bytes = (int)(PatternTypeSpecificMonthNth >> 32);
                    List<IWeekDay> singleDay = RecurUtilities.GetDays(first4Bytes);
                    calRecurrencePattern.ByDay.AddRange(singleDay);
                    calRecurrencePattern.BySetPosition.Add(last4Bytes == 5 ? -1 : last4Bytes);
                    break;
                case RecurUtilities.PatternType.Month:
                case RecurUtilities.PatternType.MonthEnd:
                    // A day from 28 to 31 means that day, or the month's last day if the month is
                    // shorter. For 31 the rule gets days 28, 29, 30 and 31 with BYSETPOS -1, which
                    // picks 28 in a 28-day February and 30 in April. Yearly rules keep the single
                    // day.
                    var offsetMonthDays = new List<int> { 28, 29, 30, 31 };
                    if (offsetMonthDays.Contains(PatternTypeSpecific) && 
						!RecurFrequency.Equals(RecurUtilities.RecurFrequency.Yearly))
                    {
                        calRecurrencePattern.ByMonthDay.AddRange(
                            offsetMonthDays.FindAll(d => d <= PatternTypeSpecific));
                        calRecurrencePattern.BySetPosition.Add(-1);
                    }
                    else
                    {
                        calRecurrencePattern.ByMonthDay.Add(PatternTypeSpecific);
                    }
                    break;
            }

            // Any other end type sets neither Count nor Until.
            switch (EndType)
            {
                case RecurUtilities.EndType.AfterNOccurrences:
                    calRecurrencePattern.Count = OccurrenceCount;
                    break;
                case RecurUtilities.EndType.AfterDate:
                    // Turns the end date plus the end-time offset from wall-clock time into UTC.
                    // With EndTimeOffset 600 and a zone offset of +60 minutes at EndDate, Until is
                    // 09:00 UTC on the end date.
                    var timeSpan =
                        TZConvert.GetTimeZoneInfo(TimeZoneId).GetUtcOffset(EndDate);
                    DateTime finalDateTime = EndDate.AddMinutes((EndTimeOffset) - (timeSpan).TotalMinutes);
                    calRecurrencePattern.Until = finalDateTime;
                    break;
            }

            return calRecurrencePattern;
        }

        /// <summary>
        /// Returns the deleted dates that are not the original date of a modified instance, each
        /// placed at the series start time in TimeZoneId. When nothing was deleted, the list is
        /// empty but still carries TzId.
        /// </summary>
        public IPeriodList GetExceptionDates()
        {
            var exceptionDates = new PeriodList { TzId = TimeZoneId };

            if (DeletedInstanceDates != null)
            {
                var exceptionDateTimes = DeletedInstanceDates;
                if (ModifiedInstanceDates != null)
                {
                    // Drops dates whose occurrence has an ExceptionInfo, since
                    // GetExceptionOccurrences emits those as their own events; Except also drops
                    // duplicate dates.
                    var originalModifiedInstanceDates = GetOriginalDatesOfModifiedInstanceDates(ModifiedInstanceDates);
                    exceptionDateTimes = DeletedInstanceDates.Except(originalModifiedInstanceDates).ToList();
                }

                if (exceptionDateTimes.Count > 0)
                {
                    foreach (var exceptionDate in exceptionDateTimes)
                    {
                        // Keeps only the date part; for a StartTimeOffset of 570 the exception
                        // falls at 09:30 in TimeZoneId.
                        var newException = new CalDateTime(exceptionDate.Year, exceptionDate.Month, exceptionDate.Day,
                            StartTimeOffset / 60,  StartTimeOffset % 60, 0, TimeZoneId);
                        exceptionDates.Add(newException);
                    }
                }
            }

            return exceptionDates;
        }

        /// <summary>
        /// Wraps each period's start in a DayPeriod with no end. The returned list has no TzId,
        /// unlike the result of GetExceptionDates.
        /// </summary>
        public IPeriodList AdjustAllDayExceptionDates(IPeriodList exceptionDates)
        {
            var adjustedExceptionDates = new PeriodList();
            foreach (var exceptionDate in exceptionDates)
            {
                adjustedExceptionDates.Add(new DayPeriod(exceptionDate.StartTime));
            }

            return adjustedExceptionDates;
        }

        /// <summary>
        /// Maps each modified date to the OriginalStartDate date of the one ExceptionInfo starting
        /// on that date. DateTime.Equals compares ticks and ignores Kind, so the UTC modified date
        /// matches the unspecified start date. Single throws InvalidOperationException if no info,
        /// or more than one, starts on that date, and ExceptionInfos must be set, which holds
        /// whenever modified dates exist.
        /// </summary>
        internal IList<DateTime> GetOriginalDatesOfModifiedInstanceDates(IList<DateTime> modifiedInstanceDates)
        {
            var originalModifiedInstanceDates = new List<DateTime>();
            foreach (var modifiedDate in modifiedInstanceDates)
            {
                var exceptionInfo =
                    ExceptionInfos.Single(x => x.StartDateTime.Date.Equals(modifiedDate));
                originalModifiedInstanceDates.Add(exceptionInfo.OriginalStartDate.Date);
            }
            return originalModifiedInstanceDates;
        }

        /// <summary>
        /// A Period whose EndTime always reads null and ignores assignments, so only the start is
        /// kept; the start's Kind is forced to Local.
        /// </summary>
        private class DayPeriod : Period
        {
            public DayPeriod(IDateTime occurs)
                : base(new CalDateTime(DateTime.SpecifyKind(occurs.Value, DateTimeKind.Local)))
            {
            }

            public override IDateTime EndTime
            {
                get { return null; }
                set { }
            }
        }

        /// <summary>
        /// Builds one event per ExceptionInfo from a stripped copy of the parent, and returns an
        /// empty list when there are no modified instances.
        /// </summary>
        public IList<IEvent> GetExceptionOccurrences(IEvent parentEvent)
        {
            var exceptions = new List<IEvent>();
            if (ExceptionInfos != null)
            {
                foreach (var exceptionInfo in ExceptionInfos)
                {
                    IEvent exceptionEvent = GetCopyOfEvent(parentEvent);
                    // Times take the parent's zone. A parent with no start or no TzId gives
                    // zone-less times and a RecurrenceId taken as stored.
                    string timeZoneId = parentEvent.Start != null ? parentEvent.Start.TzId : null;
                    DateTime exceptionStartDateTime = exceptionInfo.OriginalStartDate;

                    if (timeZoneId != null)
                    {
                        // OriginalStartDate has Kind Unspecified, so ConvertTimeToUtc reads it as
                        // wall-clock time in the parent's zone.
                        exceptionStartDateTime = 
							TimeZoneInfo.ConvertTimeToUtc(exceptionInfo.OriginalStartDate, 
							TZConvert.GetTimeZoneInfo(timeZoneId));
                    }

                    exceptionEvent.RecurrenceId = new CalDateTime(exceptionStartDateTime);
                    exceptionEvent.Start = new CalDateTime(exceptionInfo.StartDateTime, timeZoneId);
                    exceptionEvent.End = new CalDateTime(exceptionInfo.EndDateTime, timeZoneId);


                    // Fix the incorrect midnight events
                    PropertyMerger.FixMidnightBug(exceptionEvent);

                    // Location and subject replace the copied values only when the exception
                    // overrides them.
                    if (exceptionInfo.Location != null)
                    {
                        exceptionEvent.Location = exceptionInfo.Location;
                    }

                    if (exceptionInfo.Subject != null)
                    {
                        exceptionEvent.Summary = exceptionInfo.Subject;
                    }

                    if (exceptionInfo.ReminderDelta != null)
                    {
                        // A reminder delta of 15 replaces all alarms with one display alarm that
                        // triggers 15 minutes before the start.
                        exceptionEvent.Alarms.Clear();
                        TimeSpan triggerTimeSpan;
                        triggerTimeSpan = new TimeSpan(0, (int)exceptionInfo.ReminderDelta, 0);
                        triggerTimeSpan = triggerTimeSpan.Negate();
                        var alarm = new Alarm
                        {
                            Action = AlarmAction.Display,
                            Description = "Reminder",
                            Trigger = new Trigger(triggerTimeSpan)
                        };
                        exceptionEvent.Alarms.Add(alarm);
                    }

                    // This runs after the delta step, so a reminder that is switched off removes
                    // even the alarm just added.
                    if (exceptionInfo.ReminderSet != null)
                    {
                        if (!(bool)exceptionInfo.ReminderSet)
                        {
                            exceptionEvent.Alarms.Clear();
                        }
                    }

                    exceptions.Add(exceptionEvent);
                }
            }

            return exceptions;
        }

        /// <summary>
        /// Round-trips the event through its text form to get an independent copy. It then clears
        /// exception dates, recurrence rules, attachments and attendees, so the copy stands as a
        /// single instance.
        /// </summary>
        internal static IEvent GetCopyOfEvent(IEvent parentEvent)
        {
            var serializer = new EventSerializer();
            var copyEvent = (IEvent)serializer.Deserialize(new StringReader(serializer.SerializeToString(parentEvent)));

            copyEvent.ExceptionDates.Clear();
			copyEvent.RecurrenceRules.Clear();
			copyEvent.Attachments.Clear();
			copyEvent.Attendees.Clear();

            return copyEvent;
        }

        /// <summary>
        /// BitConverter uses the machine's byte order, and the value is signed, so bytes FF FF give
        /// -1.
        /// </summary>
        internal static int Parse2Bytes(byte[] bytes)
        {
            return BitConverter.ToInt16(bytes, 0);
        }

        internal static int Parse4Bytes(byte[] bytes)
        {
            return BitConverter.ToInt32(bytes, 0);
        }

        internal static long Parse8Bytes(byte[] bytes)
        {
            return BitConverter.ToInt64(bytes, 0);
        }

        internal static string ParseUtf8String(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Reads the first two bytes as a signed number and parses its text into the enum. The
        /// TryParse result is not checked, so a failed parse returns the enum's default value.
        /// </summary>
        internal static RecurUtilities.RecurFrequency ParseRecurFrequency(byte[] bytes)
        {
            RecurUtilities.RecurFrequency frequency;
            var result = BitConverter.ToInt16(bytes, 0)
                .ToString(CultureInfo.InvariantCulture);
            Enum.TryParse(result, true, out frequency);
            return frequency;
        }

        /// <summary>
        /// Same scheme as ParseRecurFrequency.
        /// </summary>
        internal static RecurUtilities.PatternType ParsePatternType(byte[] bytes)
        {
            RecurUtilities.PatternType type;
            var result = BitConverter.ToInt16(bytes, 0)
                .ToString(CultureInfo.InvariantCulture);
            Enum.TryParse(result, true, out type);
            return type;
        }

        /// <summary>
        /// Same scheme as ParseRecurFrequency, reading only the first two bytes.
        /// </summary>
        internal static RecurUtilities.EndType ParseEndType(byte[] bytes)
        {
            RecurUtilities.EndType type;
            var result = BitConverter.ToInt16(bytes, 0)
                .ToString(CultureInfo.InvariantCulture);
            Enum.TryParse(result, true, out type);
            return type;
        }

        /// <summary>
        /// Like ParseRecurFrequency, but reads all four bytes.
        /// </summary>
        internal static DayOfWeek ParseFirstDow(byte[] bytes)
        {
            DayOfWeek dayOfWeek;
            var result = BitConverter.ToInt32(bytes, 0)
                .ToString(CultureInfo.InvariantCulture);
            Enum.TryParse(result, true, out dayOfWeek);
            return dayOfWeek;
        }

        /// <summary>
        /// Decodes count consecutive 4-byte dates; bytes must hold at least count*4 bytes, which
        /// the constructor checks before calling.
        /// </summary>
        internal static List<DateTime> ParseDates(byte[] bytes, int count)
        {
            var result = new List<DateTime>();
            for (int i = 0; i < count; i++)
            {
                var date = ParseDate(bytes.Skip(i * 4).Take(4).ToArray());
                result.Add(date);
            }

            return result;
        }

        /// <summary>
        /// The value is minutes since 1601-01-01 UTC: 600000000 ticks of 100 ns make one minute, so
        /// 1440 gives 1601-01-02 00:00 UTC. The product is computed as long, and a negative value
        /// makes FromFileTimeUtc throw.
        /// </summary>
        internal static DateTime ParseDate(byte[] bytes)
        {
            var result = DateTime.FromFileTimeUtc(BitConverter.ToInt32(bytes, 0) * 600000000L);
            return result;
        }

        /// <summary>
        /// Same instant as ParseDate but with Kind Unspecified, so later zone conversions treat it
        /// as wall-clock time.
        /// </summary>
        internal static DateTime ParseLocalDate(byte[] bytes)
        {
            return new DateTime(DateTime.FromFileTimeUtc(BitConverter.ToInt32(bytes, 0) * 600000000L).Ticks);
        }
    }
}
