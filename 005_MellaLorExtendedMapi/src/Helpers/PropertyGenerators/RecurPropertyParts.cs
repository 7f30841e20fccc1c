/*
 * Builds a binary recurrence record for a calendar occurrence from small RecurPart pieces. Each
 * constructor reads the occurrence, mostly through RecurUtilities, and fixes both its value and
 * its byte Size up front. Get later copies those bytes into a shared buffer at an offset and
 * returns Size, so a writer can chain parts by adding each return value to the offset.
 * ExceptionInfo, ExtendedException and ChangeHighlight are composites that write their child parts
 * back to back in list order, so the byte layout is purely positional. Dates are stored as int
 * minutes since the 1601 file-time epoch, and numbers use BitConverter's machine byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ical.Net.DataTypes;
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers.Recurrence;
using TimeZoneConverter;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
    /// <summary>
    /// Four-byte count written ahead of the list from DeletedInstanceDates. Both take the same
    /// union, so the count matches the entries; for example, deleted {A, B} and modified originals
    /// {B, C} give 3.
    /// </summary>
    internal class DeletedInstanceCount : RecurPart
    {
        private readonly int _deletedInstanceCount;

        internal DeletedInstanceCount(CalendarOccurrence occurrence)
        {
            // Modified occurrences are added to the deleted count because each one also has its
            // original date listed in DeletedInstanceDates; the same union is counted here.
            int deletedCount = RecurUtilities.GetDeletedDates(occurrence).Union(RecurUtilities.GetModifiedOriginalDates(occurrence)).Count();
            _deletedInstanceCount = deletedCount;
            Size = 4;
        }

        /// <summary>
        /// Writes all four bytes of the int at offset; CopyTo throws if fewer than four bytes
        /// remain in the buffer.
        /// </summary>
        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_deletedInstanceCount).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Variable-length list of the deleted dates and modified original dates, 4 bytes each, sorted
    /// ascending by day.
    /// </summary>
    internal class DeletedInstanceDates : RecurPart
    {
        private readonly byte[] _deletedInstanceDates;

        internal DeletedInstanceDates(CalendarOccurrence occurrence)
        {
            #region Split deleted and modified occurrences

            var deletedDatesList = new List<byte>();

            IList<DateTime> deletedDates = RecurUtilities.GetDeletedDates(occurrence);
            IList<DateTime> modifiedOccurrencesDates = RecurUtilities.GetModifiedOriginalDates(occurrence);

            // Union removes a date that is both deleted and modified; DeletedInstanceCount counts
            // the same union.
            var allOriginalDates = deletedDates.Union(modifiedOccurrencesDates).OrderBy(x=>x.Date).ToList();

            // The sort keys on the date part only, and OrderBy is stable, so two entries on the
            // same day keep their union order.
            foreach (DateTime date in allOriginalDates)
            {
                // ToFileTimeUtc yields 100 ns ticks since 1601; reading them as TimeSpan ticks and
                // taking TotalMinutes gives minutes since that epoch, and the int cast drops any
                // seconds, so a time 30 seconds past a minute stores that minute.
                long time = date.ToFileTimeUtc();
                int minutes = (int)TimeSpan.FromTicks(time).TotalMinutes;
                byte[] converted = BitConverter.GetBytes(minutes);
                deletedDatesList.AddRange(converted);
            }
            #endregion

            _deletedInstanceDates = deletedDatesList.ToArray();
            // Size is four bytes per date, so an empty union gives Size 0 and Get copies nothing.
            Size = (uint)(allOriginalDates.Count * 4);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            _deletedInstanceDates.CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte number of modified instances. ExceptionCount writes the same count as two bytes,
    /// and ExceptionInfo emits one block per instance from the same list.
    /// </summary>
    internal class ModifiedInstanceCount : RecurPart
    {
        private readonly int _modifiedInstanceCount;

        internal ModifiedInstanceCount(CalendarOccurrence occurrence)
        {
            _modifiedInstanceCount = RecurUtilities.GetModifiedInstances(occurrence).Count;
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_modifiedInstanceCount).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte minute values for each modified instance's new start date, in the order
    /// GetModifiedStartDates returns them; unlike DeletedInstanceDates, nothing is sorted or merged
    /// here.
    /// </summary>
    internal class ModifiedInstanceDates : RecurPart
    {
        private readonly byte[] _modifiedInstanceDates;

        internal ModifiedInstanceDates(CalendarOccurrence occurrence)
        {
            var modifiedInstanceDates = new List<byte>();
            IList<DateTime> dates = RecurUtilities.GetModifiedStartDates(occurrence);

            // Uses the same tick-to-minute conversion as DeletedInstanceDates; Size is four bytes
            // per returned date.
            foreach (DateTime date in dates)
            {
                long time = date.ToFileTimeUtc();
                int minutes = (int)TimeSpan.FromTicks(time).TotalMinutes;
                byte[] converted = BitConverter.GetBytes(minutes);
                modifiedInstanceDates.AddRange(converted);
            }

            _modifiedInstanceDates = modifiedInstanceDates.ToArray();
            Size = (uint)(dates.Count * 4);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            _modifiedInstanceDates.CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte start value taken ready-made from RecurUtilities.GetStartDate; this class does no
    /// conversion of its own.
    /// </summary>
    internal class StartDate : RecurPart
    {
        private readonly int _start;

        internal StartDate(CalendarOccurrence occurrence)
        {
            Size = 4;
            _start = RecurUtilities.GetStartDate(occurrence);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_start).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte end value in minutes since 1601, chosen by the recurrence's end type.
    /// </summary>
    internal class EndDate : RecurPart
    {
        private readonly int _end;

        internal EndDate(CalendarOccurrence occurrence)
        {
            Size = 4;

            DateTime endDate;
            var endType = RecurUtilities.GetEndType(occurrence);
            // For a range ending on a date or after N occurrences, the end is the calendar day of
            // the last generated occurrence's start, so its time of day is dropped.
            switch (endType)
            {
                case RecurUtilities.EndType.AfterDate:
                case RecurUtilities.EndType.AfterNOccurrences:
                    var occurrences = RecurUtilities.GetOccurrences(occurrence);
                        // With no generated occurrences, it falls back to the day of the event's
                        // own end.
                        if (occurrences.Count == 0)
                            endDate = occurrence.Event.End.Date;
                        else
                            endDate = occurrences.Last().Period.StartTime.Date;
                    break;
                // Any other end type writes the fixed late date below instead of a computed one.
                default:
                    endDate = new DateTime(4500, 12, 31, 23, 59, 00);
                    break;
            }
            // Converted like the other dates: file-time ticks read as TimeSpan ticks, then whole
            // minutes since 1601.
            _end = (int)TimeSpan.FromTicks(endDate.ToFileTimeUtc()).TotalMinutes;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_end).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Fixed 4-byte constant written regardless of the occurrence.
    /// </summary>
    internal class ReaderVersion2 : RecurPart
    {
        internal ReaderVersion2()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(0x3006).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Fixed 4-byte constant; its value does not depend on the occurrence.
    /// </summary>
    internal class WriterVersion2 : RecurPart
    {
        internal WriterVersion2()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(0x3009).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Start time of day in minutes after midnight, so 09:30 gives 570; all-day events store 0.
    /// </summary>
    internal class StartTimeOffset : RecurPart
    {
        private readonly int _startTime;

        internal StartTimeOffset(CalendarOccurrence occurrence)
        {
            Size = 4;
            if (occurrence.Event.IsAllDay)
                _startTime = 0;
            else
                _startTime = (int)((CalDateTime)occurrence.Event.Start).TimeOfDay.TotalMinutes;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_startTime).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// End time of day in minutes after the start's midnight, measured in the start's time zone, so
    /// it can exceed 1440 when the event spans days.
    /// </summary>
    internal class EndTimeOffset : RecurPart
    {
        private readonly int _endTime;

        internal EndTimeOffset(CalendarOccurrence occurrence)
        {
            Size = 4;

            var eventStartDateTime = (CalDateTime)occurrence.Event.Start;
            var eventEndDateTime = (CalDateTime)occurrence.Event.End;

            // When start and end carry different TZIDs, the end is re-expressed in the start's
            // zone so both offsets share one clock.
            if (eventEndDateTime.TzId != eventStartDateTime.TzId)
            {
                // A start without a TZID is taken as UTC if marked universal, otherwise as the
                // machine's local zone.
                string startDateTimeTzId =
                    string.IsNullOrEmpty(eventStartDateTime.TzId)
                        ? eventStartDateTime.IsUniversalTime ? TimeZoneInfo.Utc.Id : TimeZoneInfo.Local.Id
                        : eventStartDateTime.TzId;

                // TZConvert resolves the ID from either Windows or IANA names, and the end's UTC
                // instant becomes wall-clock time in that zone.
                eventEndDateTime = new CalDateTime(TimeZoneInfo.ConvertTimeFromUtc(eventEndDateTime.AsUtc, TZConvert.GetTimeZoneInfo(startDateTimeTzId)), startDateTimeTzId);
            }

            // All-day events start from 0 here, but the day span below is still added.
            if (occurrence.Event.IsAllDay)
                _endTime = 0;
            else
                _endTime = (int)eventEndDateTime.TimeOfDay.TotalMinutes;

            // Each whole day between the start and end dates adds 1440. For example, 22:00 to
            // 01:30 the next day gives 90 + 1440 = 1530, and a one-day all-day event gives 1440.
            if (eventStartDateTime.Date != eventEndDateTime.Date)
            {
                int numberOfMultidays = (int)(eventEndDateTime.Date - eventStartDateTime.Date).TotalDays;
                _endTime += (numberOfMultidays * 1440);
            }
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_endTime).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Two-byte count of modified instances, equal to the number of blocks ExceptionInfo writes.
    /// </summary>
    internal class ExceptionCount : RecurPart
    {
        private readonly int _modifiedInstanceCount;

        internal ExceptionCount(CalendarOccurrence occurrence)
        {
            _modifiedInstanceCount = RecurUtilities.GetModifiedInstances(occurrence).Count;
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            // The short cast keeps only the low 16 bits of the count.
            BitConverter.GetBytes((short)_modifiedInstanceCount).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// One variable-length block per modified instance: fixed fields, followed by those optional
    /// fields whose value differs from the parent series.
    /// </summary>
    internal class ExceptionInfo : RecurPart
    {
        private readonly RecurPart[] _children;

        internal ExceptionInfo(CalendarOccurrence parentOccurrence)
        {
            var modifiedInstances = RecurUtilities.GetModifiedInstances(parentOccurrence);
            var recurPartList = new List<RecurPart>();
            // Every block shares the same four leading fields. StartDateTime, EndDateTime and
            // OriginalStartDate take 4 bytes each and OverrideFlags takes 2, so an unchanged
            // instance takes 14 bytes.
            foreach (CalendarOccurrence childOccurrence in modifiedInstances)
            {
                var fieldList = new List<RecurPart>
                                    {
                                        new StartDateTime(childOccurrence),
                                        new EndDateTime(childOccurrence),
                                        new OriginalStartDate(parentOccurrence, childOccurrence),
                                        new OverrideFlags(parentOccurrence, childOccurrence)
                                    };

                // Optional fields are appended in this fixed order: subject, reminder delta,
                // reminder set, location, attachment, sub type; a reader depends on that order. A
                // changed subject "Lunch" adds 2 + 2 + 5 bytes, making a 23-byte block.
                if (RecurUtilities.IsSubjectDifferent(parentOccurrence, childOccurrence))
                {
                    fieldList.Add(new SubjectLength(childOccurrence));
                    fieldList.Add(new SubjectLength2(childOccurrence));
                    fieldList.Add(new ExtendedMapi.Helpers.PropertyGenerators.Subject(childOccurrence));
                }

                if (RecurUtilities.IsReminderDeltaDifferent(parentOccurrence, childOccurrence))
                {
                    fieldList.Add(new ReminderDelta(childOccurrence));
                }

                if (RecurUtilities.IsReminderSetDifferent(parentOccurrence, childOccurrence))
                {
                    fieldList.Add(new ReminderSet(childOccurrence));
                }

                if (RecurUtilities.IsLocationDifferent(parentOccurrence, childOccurrence))
                {
                    fieldList.Add(new LocationLength(childOccurrence));
                    fieldList.Add(new LocationLength2(childOccurrence));
                    fieldList.Add(new ExtendedMapi.Helpers.PropertyGenerators.Location(childOccurrence));
                }

                if (RecurUtilities.IsAttachmentDifferent(parentOccurrence, childOccurrence))
                {
                    fieldList.Add(new ExtendedMapi.Helpers.PropertyGenerators.Attachment(childOccurrence));
                }

                if (RecurUtilities.IsSubTypeDifferent(parentOccurrence, childOccurrence))
                {
                    fieldList.Add(new SubType(childOccurrence));
                }

                // Blocks follow one another with no separator, in the order GetModifiedInstances
                // returns the instances.
                recurPartList.AddRange(fieldList);
            }
            _children = recurPartList.ToArray();
            // Size is fixed at construction as the sum of every child's Size, so Get must write
            // exactly the children built here.
            Size = (uint)_children.Sum(child => child.Size);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            // Aggregate passes each child the running offset and adds the bytes it reports; every
            // child returns its own Size, so the total advanced equals Size.
            _children.Aggregate(offset, (position, child) => position + child.Get(buffer, position));
            return Size;
        }
    }

    internal class StartDateTime : RecurPart
    {
        private readonly int _startDateTime;

        internal StartDateTime(CalendarOccurrence occurrence)
        {
            // All-day instances use the start's date at midnight; timed ones keep the full start
            // value.
            DateTime dt = occurrence.Event.IsAllDay ? occurrence.Event.Start.Date : occurrence.Event.Start.Value;
            // ToFileTimeUtc keeps an Unspecified value's wall-clock time, as OriginalStartDate
            // does, giving minutes since 1601.
            _startDateTime = (int)TimeSpan.FromTicks(dt.ToFileTimeUtc()).TotalMinutes;
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_startDateTime).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    internal class EndDateTime : RecurPart
    {
        private readonly int _endDateTime;

        internal EndDateTime(CalendarOccurrence occurrence)
        {
            // Mirrors StartDateTime for the instance's end: the date at midnight for all-day
            // events, the full value otherwise, in minutes since 1601.
            DateTime dt = occurrence.Event.IsAllDay ? occurrence.Event.End.Date : occurrence.Event.End.Value;
            _endDateTime = (int)TimeSpan.FromTicks(dt.ToFileTimeUtc()).TotalMinutes;
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_endDateTime).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte original start of a modified instance, taken from its RECURRENCE-ID as wall-clock
    /// time before conversion to minutes.
    /// </summary>
    internal class OriginalStartDate : RecurPart
    {
        private readonly int _originalStartDate;

        internal OriginalStartDate(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
        {
            var recurrenceDate = childOccurrence.Event.RecurrenceId;
            DateTime dt;
            if (childOccurrence.Event.IsAllDay)
            {
                // All-day instances combine the RECURRENCE-ID's day with the parent series' start
                // time of day.
                dt = recurrenceDate.Date + ((CalDateTime)parentOccurrence.Event.Start).TimeOfDay;
            }
            else
            {
                // A RECURRENCE-ID in UTC or without a TZID is read as a UTC instant, then moved
                // into the child's start zone when that start has a TZID, so it lines up with
                // StartDateTime.
                if (recurrenceDate.IsUniversalTime || string.IsNullOrEmpty(recurrenceDate.TzId))
                {
                    dt = recurrenceDate.AsUtc;

                    if (childOccurrence.Event.Start.TzId != null)
                        dt = TimeZoneInfo.ConvertTimeFromUtc(dt, TZConvert.GetTimeZoneInfo(childOccurrence.Event.Start.TzId));
                }
                else
                {
                    // A RECURRENCE-ID with its own TZID is used as its wall-clock value unchanged.
                    dt = recurrenceDate.Value;
                }
            }
            _originalStartDate = (int)TimeSpan.FromTicks(dt.ToFileTimeUtc()).TotalMinutes;
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_originalStartDate).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Two-byte flags computed by RecurUtilities from how the child differs from the parent; the
    /// short cast keeps the low 16 bits.
    /// </summary>
    internal class OverrideFlags : RecurPart
    {
        private readonly int _overrideFlags;

        internal OverrideFlags(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
        {
            _overrideFlags = RecurUtilities.GetOverrideFlagsValue(parentOccurrence, childOccurrence);
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_overrideFlags).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// For example, subject "Lunch" stores 6 here, SubjectLength2 stores 5, and Subject writes 5
    /// bytes.
    /// </summary>
    internal class SubjectLength : RecurPart
    {
        private readonly int _subjectLength;

        internal SubjectLength(CalendarOccurrence occurrence)
        {
            var subject = occurrence.Event.Summary;
            // Stored as the UTF-8 byte count of the Subject field plus one; a null subject gives 1
            // and an empty subject also gives 1.
            _subjectLength = subject == null ? 1 : System.Text.Encoding.UTF8.GetByteCount(subject) + 1;
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_subjectLength).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    internal class SubjectLength2 : RecurPart
    {
        private readonly int _subjectLength2;

        internal SubjectLength2(CalendarOccurrence occurrence)
        {
            var subject = occurrence.Event.Summary;
            // The UTF-8 byte count of the Subject field, without the extra one stored by
            // SubjectLength.
            _subjectLength2 = subject == null ? 0 : System.Text.Encoding.UTF8.GetByteCount(subject);
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_subjectLength2).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Raw UTF-8 subject bytes with no terminator or padding; Size varies, and an empty or null
    /// subject writes nothing.
    /// </summary>
    internal class Subject : RecurPart
    {
        private readonly byte[] _subject;

        internal Subject(CalendarOccurrence occurrence)
        {
            var subject = occurrence.Event.Summary;
            // Written as UTF-8, as the reader decodes it; the lengths above count these bytes.
            _subject = subject == null ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(subject);
            Size = (uint)_subject.Count();
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            _subject.CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte reminder offset taken from the first alarm only, negated so a trigger 15 minutes
    /// before the start stores 15.
    /// </summary>
    internal class ReminderDelta : RecurPart
    {
        private readonly int _reminderDelta;

        internal ReminderDelta(CalendarOccurrence occurrence)
        {
            var alarms = occurrence.Event.Alarms;
            // A trigger with no Duration, such as an absolute time, yields 0.
            _reminderDelta = -(int)(alarms[0].Trigger.Duration.GetValueOrDefault().TotalMinutes);
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_reminderDelta).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte flag that is true when the instance has any alarm.
    /// </summary>
    internal class ReminderSet : RecurPart
    {
        private readonly bool _reminderSet;

        internal ReminderSet(CalendarOccurrence occurrence)
        {
            _reminderSet = occurrence.Event.Alarms.Any();
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            // BitConverter.GetBytes on a bool gives one byte, 1 or 0. Only the first of the four
            // bytes is written, and the other three keep whatever the buffer holds; Attachment and
            // SubType behave the same way.
            BitConverter.GetBytes(_reminderSet).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Location counterpart of SubjectLength: the UTF-8 byte count plus one, or 1 for null, so
    /// "Room 5" gives 7.
    /// </summary>
    internal class LocationLength : RecurPart
    {
        private readonly int _locationLength;

        internal LocationLength(CalendarOccurrence occurrence)
        {
            var location = occurrence.Event.Location;
            _locationLength = location == null ? 1 : System.Text.Encoding.UTF8.GetByteCount(location) + 1;
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_locationLength).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// UTF-8 byte count without the extra one, or 0 for null, so "Room 5" gives 6.
    /// </summary>
    internal class LocationLength2 : RecurPart
    {
        private readonly int _locationLength2;

        internal LocationLength2(CalendarOccurrence occurrence)
        {
            var location = occurrence.Event.Location;
            _locationLength2 = location == null ? 0 : System.Text.Encoding.UTF8.GetByteCount(location);
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_locationLength2).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Raw UTF-8 location bytes with no terminator; the length matches LocationLength2.
    /// </summary>
    internal class Location : RecurPart
    {
        private readonly byte[] _location;

        internal Location(CalendarOccurrence occurrence)
        {
            var location = occurrence.Event.Location;
            _location = location == null ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(location);
            Size = (uint)_location.Count();
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            _location.CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte flag that is true when the instance has any attachment; only its first byte is
    /// written.
    /// </summary>
    internal class Attachment : RecurPart
    {
        private readonly bool _attachment;

        internal Attachment(CalendarOccurrence occurrence)
        {
            _attachment = occurrence.Event.Attachments.Any();
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_attachment).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four-byte flag holding the instance's all-day state; only its first byte is written.
    /// </summary>
    internal class SubType : RecurPart
    {
        private readonly bool _isAllDayEvent;

        internal SubType(CalendarOccurrence occurrence)
        {
            _isAllDayEvent = occurrence.Event.IsAllDay;
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_isAllDayEvent).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four bytes that Get skips without writing, so they keep the buffer's existing content, which
    /// is zero in a freshly allocated array.
    /// </summary>
    internal class ReservedBlock1Size : RecurPart
    {
        internal ReservedBlock1Size()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return Size;
        }
    }

    /// <summary>
    /// Second per-instance section, parallel to ExceptionInfo and in the same instance order,
    /// carrying UTF-16 subject and location text.
    /// </summary>
    internal class ExtendedException : RecurPart
    {
        private readonly RecurPart[] _children;
        internal ExtendedException(CalendarOccurrence parentOccurrence)
        {
            var modifiedInstances = RecurUtilities.GetModifiedInstances(parentOccurrence);
            var recurPartList = new List<RecurPart>();
            foreach (CalendarOccurrence childOccurrence in modifiedInstances)
            {
                // Every instance starts with the 8-byte ChangeHighlight and a 4-byte reserved
                // field, so an instance with neither subject nor location changed takes 12 bytes.
                var fieldList = new List<RecurPart>
                                    {
                                        new ChangeHighlight(),
                                        new ReservedBlockEe1Size(),
                                    };

                bool subjectIsDifferent =RecurUtilities.IsSubjectDifferent(parentOccurrence, childOccurrence);
                bool locationIsDifferent =RecurUtilities.IsLocationDifferent(parentOccurrence, childOccurrence);

                // Date fields appear only when the subject or location changed, using the same
                // three classes as ExceptionInfo.
                if (subjectIsDifferent || locationIsDifferent)
                {
                    fieldList.Add(new StartDateTime(childOccurrence));
                    fieldList.Add(new EndDateTime(childOccurrence));
                    fieldList.Add(new OriginalStartDate(parentOccurrence, childOccurrence));
                }

                if (subjectIsDifferent)
                {
                    fieldList.Add(new WideCharSubjectLength(childOccurrence));
                    fieldList.Add(new WideCharSubject(childOccurrence));
                }

                if (locationIsDifferent)
                {
                    fieldList.Add(new WideCharLocationLength(childOccurrence));
                    fieldList.Add(new WideCharLocation(childOccurrence));
                }

                // The closing reserved field is added only alongside the date fields. A changed
                // subject "Lunch" gives 8 + 4 + 12 + 2 + 10 + 4 = 40 bytes.
                if (subjectIsDifferent || locationIsDifferent)
                {
                    fieldList.Add(new ReservedBlockEe2Size());
                }

                recurPartList.AddRange(fieldList);
            }
            _children = recurPartList.ToArray();
            // As in ExceptionInfo, Size is the children's sum fixed here, and Get walks the
            // children with a running offset.
            Size = (uint)_children.Sum(child => child.Size);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            _children.Aggregate(offset, (position, child) => position + child.Get(buffer, position));
            return Size;
        }
    }

    /// <summary>
    /// Four reserved bytes that Get advances past without writing.
    /// </summary>
    internal class ReservedBlockEe1Size : RecurPart
    {
        internal ReservedBlockEe1Size()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return Size;
        }
    }

    /// <summary>
    /// Two-byte length in UTF-16 code units, not bytes; "Lunch" gives 5 while WideCharSubject
    /// writes 10 bytes.
    /// </summary>
    internal class WideCharSubjectLength : RecurPart
    {
        private readonly int _wideCharSubjectLength;

        internal WideCharSubjectLength(CalendarOccurrence occurrence)
        {
            var subject = occurrence.Event.Summary;
            _wideCharSubjectLength = subject == null ? 0 : subject.Length;
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_wideCharSubjectLength).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Subject as UTF-16 little-endian bytes from Encoding.Unicode, two bytes per code unit, with
    /// no terminator.
    /// </summary>
    internal class WideCharSubject : RecurPart
    {
        private readonly byte[] _wideCharSubject;

        internal WideCharSubject(CalendarOccurrence occurrence)
        {
            var subject = occurrence.Event.Summary;
            _wideCharSubject = subject == null ? new byte[0] : System.Text.Encoding.Unicode.GetBytes(subject);
            Size = (uint)_wideCharSubject.Count();
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            _wideCharSubject.CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Location length in UTF-16 code units, or 0 for null.
    /// </summary>
    internal class WideCharLocationLength : RecurPart
    {
        private readonly int _wideCharLocationLength;

        internal WideCharLocationLength(CalendarOccurrence occurrence)
        {
            var location = occurrence.Event.Location;
            _wideCharLocationLength = location == null ? 0 : location.Length;
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_wideCharLocationLength).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Location as UTF-16 little-endian bytes; Size is always twice WideCharLocationLength.
    /// </summary>
    internal class WideCharLocation : RecurPart
    {
        private readonly byte[] _wideCharLocation;

        internal WideCharLocation(CalendarOccurrence occurrence)
        {
            var location = occurrence.Event.Location;
            _wideCharLocation = location == null ? new byte[0] : System.Text.Encoding.Unicode.GetBytes(location);
            Size = (uint)_wideCharLocation.Count();
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            _wideCharLocation.CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four reserved bytes that close a changed instance; Get advances past them without writing.
    /// </summary>
    internal class ReservedBlockEe2Size : RecurPart
    {
        internal ReservedBlockEe2Size()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return Size;
        }
    }

    /// <summary>
    /// Fixed 8-byte group: a 4-byte size field followed by a 4-byte value.
    /// </summary>
    internal class ChangeHighlight : RecurPart
    {
        private readonly RecurPart[] _children;

        internal ChangeHighlight()
        {
            _children = new RecurPart[]
                            {
                                new ChangeHighlightSize(),
                                new ChangeHighlightValue(),
                            };
            Size = (uint)_children.Sum(child => child.Size);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            _children.Aggregate(offset, (position, child) => position + child.Get(buffer, position));
            return Size;
        }
    }

    /// <summary>
    /// Writes the constant 4, the byte size of the ChangeHighlightValue that follows.
    /// </summary>
    internal class ChangeHighlightSize : RecurPart
    {
        internal ChangeHighlightSize()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(4).CopyTo(buffer, (int)offset);
            return Size;
        }
    }

    /// <summary>
    /// Four bytes that Get skips, so the value stays as the buffer holds it, which is zero in a
    /// fresh array.
    /// </summary>
    internal class ChangeHighlightValue : RecurPart
    {
        internal ChangeHighlightValue()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return Size;
        }
    }

    /// <summary>
    /// Four reserved bytes that Get advances past without writing.
    /// </summary>
    internal class ReservedBlock2Size : RecurPart
    {
        internal ReservedBlock2Size()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return Size;
        }
    }
}
