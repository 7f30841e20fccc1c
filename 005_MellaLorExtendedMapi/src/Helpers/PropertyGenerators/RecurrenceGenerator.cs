/*
 * Turns an iCalendar event occurrence into recurrence and time-zone properties. These are the
 * recurring flag, clip start and end, recurrence type and the start and end time-zone definitions.
 * Recurring events also get the time-zone struct, a recurrence time-zone definition, the
 * recurrence pattern blob and alarm properties. The binary values are built by joining
 * BitConverter byte arrays. The recurrence pattern is a tree of RecurPart objects: each one
 * computes its value and byte size in its constructor and later writes at consecutive offsets into
 * one shared buffer. Wherever a rule is read, only the event's first recurrence rule is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ical.Net;
using Ical.Net.Interfaces.DataTypes;
using MellaLor.ExtendedMapi.Helpers.Recurrence;
using MellaLor.ExtendedMapi.Business;
using TimeZoneConverter;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
    class RecurrenceGenerator : PropertyGenerator
    {

        /// <summary>
        /// Builds the property list for one occurrence. The first six properties are produced for
        /// every event. The rest are added only when the event has at least one recurrence rule, so
        /// a one-off event gets clip values taken from its own start and end, and a recurrence type
        /// of 0.
        /// </summary>
        public override Property[] GeneratePropertyList(CalendarOccurrence occurrence, List<uint> propsToDelete, PersistentNamedPropertyManager propManager, bool getCall, byte[] folderClientId)
        {
            var isRecurringEvent = occurrence.Event.RecurrenceRules.Any();
            var list = new List<Property>
            {
                new Property(PropertyIDs.PR_RECURRING).Clone(isRecurringEvent),
                CreateClipStart(isRecurringEvent, occurrence),
                CreateClipEnd(isRecurringEvent, occurrence),
                CreateRecurrenceType(isRecurringEvent, occurrence),
                CreateAppointmentTimeZoneDefinitionStartDisplay(occurrence),
                CreateAppointmentTimeZoneDefinitionEndDisplay(occurrence)
            };
            if (isRecurringEvent)
            {
                list.AddRange(CreateTimeZoneStruct(occurrence));
                list.Add(CreateAppointmentTimeZoneDefinitionRecur(occurrence));
                list.Add(CreateAppointmentRecurrencePattern(occurrence));
                // Add reminder/alarm properties
                list.AddRange(GeneratorUtilities.GetAlarmProps(occurrence, propManager, getCall, list.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_APPTRECUR))));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns PR_CLIPSTART as a FILETIME. For a recurring event it is the start date with the
        /// time of day dropped; for a single event it is the exact start instant in UTC.
        /// </summary>
        internal Property CreateClipStart(bool isRecurringEvent, CalendarOccurrence occurrence)
        {
            long clipStart;
            if (isRecurringEvent)
            {
                var date = occurrence.Event.Start.Date;
                // The ticks are wrapped in a DateTime of unspecified kind, which ToUniversalTime
                // treats as local time. Midnight of the start day is therefore shifted by the
                // machine's UTC offset before it is converted to FILETIME.
                var utcDate = new DateTime(date.Ticks).ToUniversalTime();
                clipStart = utcDate.ToFileTimeUtc();
            }
            else
            {
                clipStart = occurrence.Event.Start.AsUtc.ToFileTimeUtc();
            }
            return new Property(PropertyIDs.PR_CLIPSTART).Clone(clipStart);
        }

        /// <summary>
        /// Returns PR_CLIPEND as a FILETIME. Single events use their end in UTC. Recurring events
        /// that end by date or by count use the date of the last generated occurrence. Every other
        /// end type gets the fixed date set below.
        /// </summary>
        internal Property CreateClipEnd(bool isRecurringEvent, CalendarOccurrence occurrence)
        {
            DateTime end;
            if (isRecurringEvent)
            {
                var endType = RecurUtilities.GetEndType(occurrence);
                switch (endType)
                {
                    case RecurUtilities.EndType.AfterDate:
                    case RecurUtilities.EndType.AfterNOccurrences:
                        var occurrences = RecurUtilities.GetOccurrences(occurrence);
                        // If the rule produces no occurrences, the event's own end is used, so the
                        // clip still has a valid end.
                        if (!occurrences.Any())
                        {
                            end = occurrence.Event.End.AsUtc;
                        }
                        else
                        {
                            // Only the day part of the last occurrence's start is kept, converted
                            // local-to-UTC in the same way as the clip start.
                            var last = occurrences.Last().Period.StartTime.Date;
                            end = new DateTime(last.Ticks).ToUniversalTime();
                        }
                        break;
                    default:
                        end = new DateTime(4500, 8, 31, 23, 59, 0, DateTimeKind.Utc);
                        break;
                }
            }
            else
            {
                end = occurrence.Event.End.AsUtc;
            }
            var clipEnd = end.ToFileTimeUtc();
            return new Property(PropertyIDs.PR_CLIPEND).Clone(clipEnd);
        }

        /// <summary>
        /// Maps the first rule's frequency to a small integer: Daily 1, Weekly 2, Monthly 3, Yearly
        /// 4. A non-recurring event, or any other frequency such as hourly, leaves the value at 0.
        /// </summary>
        internal Property CreateRecurrenceType(bool isRecurringEvent, CalendarOccurrence occurrence)
        {
            var type = 0;
            if (isRecurringEvent)
            {
                var recurrencePatternFrequency = occurrence.Event.RecurrenceRules[0].Frequency;
                switch (recurrencePatternFrequency)
                {
                    case FrequencyType.Daily:
                        type = 1;
                        break;
                    case FrequencyType.Weekly:
                        type = 2;
                        break;
                    case FrequencyType.Monthly:
                        type = 3;
                        break;
                    case FrequencyType.Yearly:
                        type = 4;
                        break;
                }
            }
            return new Property(PropertyIDs.PR_RECURRENCETYPE).Clone(type);
        }


        /// <summary>
        /// Joins the arrays in argument order into one new array whose length is the sum of their
        /// lengths. Passing no arrays gives an empty array, and a null element throws.
        /// </summary>
        private byte[] Combine(params byte[][] arrays)
        {
            var ret = new byte[arrays.Sum(a => a.Length)];
            var offset = 0;
            foreach (var data in arrays)
            {
                Buffer.BlockCopy(data, 0, ret, offset, data.Length);
                offset += data.Length;
            }
            return ret;
        }


        /// <summary>
        /// Builds PR_TIMEZONESTRUCT and PR_TIMEZONEDESC from the event start's time zone. All-day
        /// events always use the machine's local zone. Other events use the start's TZID, or UTC or
        /// local when the start has no TZID.
        /// </summary>
        internal Property[] CreateTimeZoneStruct(CalendarOccurrence occurrence)
        {
            var daylightBias = 0;

            TimeZoneInfo timeZone;
            var date = occurrence.Event.Start;
            if (occurrence.Event.IsAllDay)
            {
                timeZone = TimeZoneInfo.Local;
            }
            else
            {
                var tzName = !string.IsNullOrEmpty(date.TzId)
                                 ? date.TzId
                                 : (date.IsUniversalTime ? TimeZoneInfo.Utc.Id : TimeZoneInfo.Local.Id);
                // TZConvert accepts both IANA and Windows zone IDs. An unknown ID throws here,
                // which aborts GeneratePropertyList.
                timeZone = TZConvert.GetTimeZoneInfo(tzName);
            }

            // Bias is minutes to add to local time to reach UTC, hence the negation. For UTC+01:00
            // the base offset is 60 minutes and the bias is −60.
            var tzBias = -(int)timeZone.BaseUtcOffset.TotalMinutes;
            var adjustmentRules = timeZone.GetAdjustmentRules();
            // The daylight values come from the adjustment rule that covers the event's start
            // date, not from today's rule. A zone with no covering rule gets a daylight bias of 0
            // and zeroed transition dates.
            daylightBias = GetDaylightBias(date.Date, adjustmentRules);

            var tzBiasBytes = BitConverter.GetBytes(tzBias);
            var unusedStandardBiasBytes = BitConverter.GetBytes(0);
            var tzDaylightBiasBytes = BitConverter.GetBytes(daylightBias);
            var tzUsesDaylightFlagBytes = BitConverter.GetBytes((short)(0));
            var yearFlagsBytes = BitConverter.GetBytes((short)(0));
            var activeRule = GetActualAdjustmentRule(date.Date, adjustmentRules);
            byte[] tzDaylightEndBytes;
            byte[] tzDaylightStartBytes;
            if (activeRule != null)
            {
                tzDaylightEndBytes = GetDateBytes(activeRule.DaylightTransitionEnd);
                tzDaylightStartBytes = GetDateBytes(activeRule.DaylightTransitionStart);
            }
            else
            {
                tzDaylightEndBytes = GetDateBytes(default(TimeZoneInfo.TransitionTime));
                tzDaylightStartBytes = GetDateBytes(default(TimeZoneInfo.TransitionTime));
            }

            // The field order here is the byte layout of the struct: 4-byte bias, 4-byte zero,
            // 4-byte daylight bias, 2-byte zero, 16-byte daylight end, 2-byte zero, 16-byte
            // daylight start. That is 48 bytes in total, and reordering the arguments changes the
            // blob.
            var tzStruct = Combine(tzBiasBytes,
                         unusedStandardBiasBytes,
                         tzDaylightBiasBytes,
                         tzUsesDaylightFlagBytes,
                         tzDaylightEndBytes,
                         yearFlagsBytes,
                         tzDaylightStartBytes);


            return new[]
            {
                new Property(PropertyIDs.PR_TIMEZONESTRUCT).Clone(tzStruct),
                new Property(PropertyIDs.PR_TIMEZONEDESC).Clone(timeZone.DisplayName)
            };
        }

        /// <summary>
        /// Resolves the time zone the same way as CreateTimeZoneStruct. Here the local flag, not
        /// IsAllDay directly, selects the machine's zone. The method then hands the bias, daylight
        /// bias, ID and rules to the byte-level overload below.
        /// </summary>
        private byte[] CreateTimeZoneDefintion(IDateTime date, bool local, int tzRule)
        {
            var daylightBias = 0;
            string tz;
            TimeZoneInfo timeZone;
            if (local)
            {
                timeZone = TimeZoneInfo.Local;
                tz = timeZone.Id;
            }
            else
            {
                tz = !string.IsNullOrEmpty(date.TzId)
                                 ? date.TzId
                                 : (date.IsUniversalTime ? TimeZoneInfo.Utc.Id : TimeZoneInfo.Local.Id);
                timeZone = TZConvert.GetTimeZoneInfo(tz);
            }
            var tzBias = -(int)timeZone.BaseUtcOffset.TotalMinutes;
            var adjustmentRules = timeZone.GetAdjustmentRules();
            // The daylight bias is looked up only for zones that support daylight saving. Other
            // zones keep 0 even if they carry adjustment rules.
            if (timeZone.SupportsDaylightSavingTime)
            {
                daylightBias = GetDaylightBias(date.Date, adjustmentRules);
            }
            // Any "Daylight" in the key name becomes "Standard". The replaced string is both
            // written as the key and used for the size and character-count fields.
            tz = tz.Replace("Daylight", "Standard");
            return CreateTimeZoneDefintion(tzBias, 0, daylightBias, tz, tzRule, adjustmentRules);

           
        }

        /// <summary>
        /// Writes a header followed by one fixed-size record per adjustment rule. The header holds
        /// the tag, size, a 2, the key name's character count, the UTF-16 key name and the rule
        /// count. For key "UTC", tzidBytes is 6 bytes, tzSize is 12 and cchKeyName is 3.
        /// </summary>
        private byte[] CreateTimeZoneDefintion(int bias, int standardBias, int daylightBias, string tzid, int tzRule, TimeZoneInfo.AdjustmentRule[] adjustmentRules)
        {
            var tzidBytes = Encoding.Unicode.GetBytes(tzid);
            var tag = BitConverter.GetBytes((short)258);
            var tzSize = BitConverter.GetBytes((short)(tzidBytes.Length + 6));
            var patternSize = BitConverter.GetBytes((short)2);
            var cbHeaderSize = BitConverter.GetBytes((short)62);
            var cchKeyName = BitConverter.GetBytes((short)tzid.Length);
            // A zone with no adjustment rules still declares one rule, matching the single record
            // the else branch writes.
            var cRules = BitConverter.GetBytes((short)(adjustmentRules.Any() ? adjustmentRules.Length : 1));

            var abFixedLenPad = new byte[14];

            var tzDefinitionBytes = Combine(tag, tzSize, patternSize, cchKeyName, tzidBytes, cRules);

            if (adjustmentRules.Any())
            {
                for (var i = 0; i < adjustmentRules.Length; i++)
                {
                    var rule = adjustmentRules[i];
                    // Only the last rule record carries the caller's tzRule flag; all earlier
                    // records get 0. Callers pass 2 for the display definitions and 3 for the
                    // recurrence definition.
                    var ruleFlag = (i == adjustmentRules.Length - 1) ? (short)tzRule : (short)0;
                    var ruleFlagBytes = BitConverter.GetBytes(ruleFlag);

                    var year = rule.DateStart.Year;
                    var yearBytes = BitConverter.GetBytes((short)year);

                    // Bias, standard bias and daylight bias are the same for every record. They
                    // come from the rule that covers the event date, so only the transition dates
                    // and year differ from record to record.
                    var biasBytes = BitConverter.GetBytes(bias);
                    var standardBiasBytes = BitConverter.GetBytes(standardBias);
                    var daylightBiasBytes = BitConverter.GetBytes(daylightBias);

                    var daylightTransitionEndBytes = GetDateBytes(rule.DaylightTransitionEnd);
                    var daylightTransitionStartBytes = GetDateBytes(rule.DaylightTransitionStart);

                    // Each record is 66 bytes: tag, header size, flag and year at 2 bytes each, 14
                    // pad bytes, three 4-byte biases and two 16-byte transition dates. Each pass
                    // joins them onto the bytes built so far.
                    tzDefinitionBytes = Combine(tzDefinitionBytes,
                                   tag,
                                   cbHeaderSize,
                                   ruleFlagBytes,
                                   yearBytes,
                                   abFixedLenPad,
                                   biasBytes,
                                   standardBiasBytes,
                                   daylightBiasBytes,
                                   daylightTransitionEndBytes,
                                   daylightTransitionStartBytes);
                }
            }
            else
            {
                // With no rules, a single record is written flagged with tzRule, year 1601 and
                // all-zero transition dates.
                var ruleBytes = BitConverter.GetBytes((short)tzRule);
                var yearBytes = BitConverter.GetBytes((short)1601);

                var biasBytes = BitConverter.GetBytes(bias);
                var standardBiasBytes = BitConverter.GetBytes(standardBias);
                var daylightBiasBytes = BitConverter.GetBytes(daylightBias);
                var daylightTransitionEndBytes = GetDateBytes(default(TimeZoneInfo.TransitionTime));
                var daylightTransitionStartBytes = GetDateBytes(default(TimeZoneInfo.TransitionTime));
                tzDefinitionBytes = Combine(tzDefinitionBytes,
                                tag,
                                cbHeaderSize,
                                ruleBytes,
                                yearBytes,
                                abFixedLenPad,
                                biasBytes,
                                standardBiasBytes,
                                daylightBiasBytes,
                                daylightTransitionEndBytes,
                                daylightTransitionStartBytes);
            }
            return tzDefinitionBytes;
        }

        /// <summary>
        /// Returns minus the covering rule's daylight delta in minutes, for example −60 for a
        /// one-hour delta. It returns 0 when no rule covers the date.
        /// </summary>
        internal static int GetDaylightBias(DateTime date, TimeZoneInfo.AdjustmentRule[] adjustmentRules)
        {
            var adjustmentRule = GetActualAdjustmentRule(date, adjustmentRules);
            if (adjustmentRule != null)
            {
                return -(int)adjustmentRule.DaylightDelta.TotalMinutes;
            }
            return 0;
        }

        /// <summary>
        /// Picks the first rule whose start and end dates bracket the given day, inclusive at both
        /// ends, and returns null when none do. Only the date part is compared, so the time of day
        /// does not matter.
        /// </summary>
        internal static TimeZoneInfo.AdjustmentRule GetActualAdjustmentRule(DateTime date, TimeZoneInfo.AdjustmentRule[] adjustmentRules)
        {
            return adjustmentRules.FirstOrDefault(rule => rule.DateStart <= date.Date &&
                    date.Date <= rule.DateEnd);
        }

        /// <summary>
        /// Encodes a transition as eight 16-bit fields, 16 bytes in all: year, month, day of week,
        /// week, hour, minute, second and millisecond. The year is always written as 0, so the date
        /// is relative to whatever year it is applied in. A default TransitionTime gives zero in
        /// every field except the week, which is 0 here too.
        /// </summary>
        private byte[] GetDateBytes(TimeZoneInfo.TransitionTime transitionTime)
        {
            var year = BitConverter.GetBytes((short)0);
            var month = BitConverter.GetBytes((short)transitionTime.Month);
            var dayOfWeek = BitConverter.GetBytes((short)transitionTime.DayOfWeek);
            var week = BitConverter.GetBytes((short)transitionTime.Week);
            var hour = BitConverter.GetBytes((short)transitionTime.TimeOfDay.Hour);
            var minute = BitConverter.GetBytes((short)transitionTime.TimeOfDay.Minute);
            var second = BitConverter.GetBytes((short)transitionTime.TimeOfDay.Second);
            var milliseconds = BitConverter.GetBytes((short)transitionTime.TimeOfDay.Millisecond);
            var bytes = Combine(year, month, dayOfWeek, week, hour, minute, second, milliseconds);
            return bytes;
        }

        /// <summary>
        /// The start display definition carries flag 2 on its last rule. It uses the machine's zone
        /// for all-day events and the start's own zone otherwise.
        /// </summary>
        internal Property CreateAppointmentTimeZoneDefinitionStartDisplay(CalendarOccurrence occurrence)
        {
            var bytes = CreateTimeZoneDefintion(occurrence.Event.Start, occurrence.Event.IsAllDay, 2);
            return new Property(PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONSTARTDISPLAY).Clone(bytes);
        }

        /// <summary>
        /// Same as the start display definition, but the time zone is taken from the event's end,
        /// so a start and end in different zones give different blobs.
        /// </summary>
        internal Property CreateAppointmentTimeZoneDefinitionEndDisplay(CalendarOccurrence occurrence)
        {
            var bytes = CreateTimeZoneDefintion(occurrence.Event.End, occurrence.Event.IsAllDay, 2);
            return new Property(PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONENDDISPLAY).Clone(bytes);
        }

        /// <summary>
        /// The same layout as the start display definition built from the event start. The last
        /// rule's flag is 3 instead of 2.
        /// </summary>
        internal Property CreateAppointmentTimeZoneDefinitionRecur(CalendarOccurrence occurrence)
        {
            var bytes = CreateTimeZoneDefintion(occurrence.Event.Start, occurrence.Event.IsAllDay, 3);
            return new Property(PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONRECUR).Clone(bytes);
        }

        /// <summary>
        /// Allocates one buffer sized to the sum of all parts, then lets each part write at the
        /// running offset it is handed. Every Get must return exactly its own Size: a smaller value
        /// makes the next part overwrite it, and a larger one leaves a gap at the end. The array
        /// order is the byte order of the blob.
        /// </summary>
        internal Property CreateAppointmentRecurrencePattern(CalendarOccurrence occurrence)
        {
            var children = new RecurPart[]
                          {
                              new RecurrencePattern(occurrence),
                              new ReaderVersion2(),
                              new WriterVersion2(),
                              new StartTimeOffset(occurrence),
                              new EndTimeOffset(occurrence),
                              new ExceptionCount(occurrence),
                              new ExceptionInfo(occurrence),
                              new ReservedBlock1Size(),
                              new ExtendedException(occurrence),
                              new ReservedBlock2Size()
                          };

            var totalSize = children.Sum(x => (long)x.Size);
            var buffer = new byte[totalSize];
            // The seed 0u is the first offset, and each step adds what the part reports writing.
            // The final total is discarded because the buffer was already sized from the same Size
            // values.
            children.Aggregate(0u, (offset, part) => offset + part.Get(buffer, offset));
            return new Property(PropertyIDs.PR_APPTRECUR).Clone(buffer);
        }

 



    }


    /// <summary>
    /// Base of the recurrence blob tree. Size is the byte count a part occupies, and Get writes the
    /// part into buffer at offset and returns the number of bytes it took. The base class occupies
    /// and writes nothing.
    /// </summary>
    class RecurPart
    {
        internal uint Size { get; set; }
        internal RecurPart()
        {
            Size = 0;
        }

        internal virtual uint Get(byte[] buffer, uint offset) { return 0; }
    }

    /// <summary>
    /// Composite part for the pattern section. It builds its children up front, and its size is the
    /// sum of theirs, so all values are taken from the occurrence at construction time rather than
    /// when Get runs.
    /// </summary>
    class RecurrencePattern : RecurPart
    {
        private readonly RecurPart[] _children;
        internal RecurrencePattern(CalendarOccurrence occurrence)
        {
            _children = new RecurPart[]
                            {
                                new ReaderWriterVersion(),
                                new ReaderWriterVersion(),
                                new Frequency(occurrence),
                                new PatternType(occurrence),
                                new CalendarType(), // OutlookInternal on MSDN
                                new FirstDateTime(occurrence),
                                new Period(occurrence), // aka generally the distance between occurrences (e.g. every x days/weeks/months)
                                new SlidingFlag(),
                                new PatternTypeSpecific(occurrence),
                                new EndType(occurrence),
                                new OccurrenceCount(occurrence),
                                new FirstDow(occurrence),
                                new DeletedInstanceCount(occurrence),
                                new DeletedInstanceDates(occurrence),
                                new ModifiedInstanceCount(occurrence),
                                new ModifiedInstanceDates(occurrence),
                                new StartDate(occurrence),
                                new EndDate(occurrence)
                            };

            Size = (uint) _children.Sum(child => (long)child.Size);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            // Children write back to back starting at offset, in the order of the array above. The
            // method returns the precomputed Size, not the aggregate, so the two must agree.
            _children.Aggregate(offset, (position, child) => position + child.Get(buffer, position));
            return Size;
        }

    }

    /// <summary>
    /// A fixed two-byte constant. The pattern writes it twice, once per instance in the children
    /// array.
    /// </summary>
    class ReaderWriterVersion : RecurPart
    {
        internal ReaderWriterVersion()
        {
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)12292).CopyTo(buffer, offset);
            return Size;
        }
    }

    class Frequency : RecurPart
    {
        private readonly RecurUtilities.RecurFrequency _recurFrequency;
        /// <summary>
        /// Converts the first rule's Ical.Net frequency through RecurUtilities.GetRecurFrequency
        /// and stores it as a 16-bit value.
        /// </summary>
        internal Frequency(CalendarOccurrence occurrence)
        {
            Size = 2;
            var recurrencePatternFrequency = occurrence.Event.RecurrenceRules[0].Frequency;
            _recurFrequency = RecurUtilities.GetRecurFrequency(recurrencePatternFrequency);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_recurFrequency).CopyTo(buffer, offset);
            return Size;
        }


    }
    class PatternType : RecurPart
    {
        private readonly RecurUtilities.PatternType _patternType;
        /// <summary>
        /// The pattern type comes from RecurUtilities.GetPatternType. The same call also chooses
        /// which pattern-specific part PatternTypeSpecific emits, so both fields always agree.
        /// </summary>
        internal PatternType(CalendarOccurrence occurrence)
        {
            Size = 2;
            _patternType = RecurUtilities.GetPatternType(occurrence);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((short)_patternType).CopyTo(buffer, offset);
            return Size;
        }
    }

    /// <summary>
    /// Reserves two bytes and writes nothing. They stay zero because the buffer is freshly
    /// allocated.
    /// </summary>
    class CalendarType : RecurPart
    {
        internal CalendarType()
        {
            Size = 2;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return Size;
        }
    }

    /// <summary>
    /// Computes the first-date-time field as a minute count, in a different way for each frequency.
    /// Daily, and any frequency not listed, takes the remainder of the start value from
    /// RecurUtilities.GetStartDate divided by the period.
    /// </summary>
    class FirstDateTime : RecurPart
    {
        private readonly int _minutes;
        internal FirstDateTime(CalendarOccurrence occurrence)
        {
            Size = 4;
            var recurrencePatternFrequency = occurrence.Event.RecurrenceRules[0].Frequency;
            var period = RecurUtilities.GetPeriod(occurrence);
            var startDate = RecurUtilities.GetStartDate(occurrence);
            var date = occurrence.Event.Start.Date;
            switch (recurrencePatternFrequency)
            {
                case FrequencyType.Daily:
                default:
                    _minutes = startDate % period;
                    break;
                case FrequencyType.Weekly:
                    var dow = occurrence.Event.RecurrenceRules[0].FirstDayOfWeek;
                    // This moves the start back to the rule's first day of the week. With Monday
                    // as the first day, a Wednesday start shifts −2 days and a Sunday start
                    // shifts −6.
                    var dowDelta = (dow - date.DayOfWeek - 7) % 7;
                    var newStart = date.AddDays(dowDelta);
                    // A FILETIME counts 100-nanosecond units, the same unit as a TimeSpan tick, so
                    // TotalMinutes here is minutes since 1601-01-01.
                    var ts = TimeSpan.FromTicks(newStart.ToFileTimeUtc());
                    var minutes = ts.TotalMinutes;
                    // The remainder is taken over the period length in minutes. A period of 1
                    // gives 1440 × 7 = 10080 minutes, so the result is the week start's minute
                    // offset within its one-week cycle.
                    _minutes = (int)(minutes % (period * 1440 * 7));
                    break;
                case FrequencyType.Monthly:
                case FrequencyType.Yearly:
                    var delta = 1 - date.Day;
                    var firstOfMonth = date.AddDays(delta);
                    var minDate = new DateTime(1601, 1, 1);
                    // Counts whole months from January 1601 to the start's month. For a start of
                    // 2024-03-15 that is 423 × 12 + 2 = 5078.
                    var months = (firstOfMonth.Year - minDate.Year) * 12 + (firstOfMonth.Month - minDate.Month);
                    // With a period of 5, 5078 % 5 = 3. Three months added to 1601-01-01 gives
                    // 1601-04-01, and the minutes up to that date become the field.
                    var mod = months % period;
                    var adjusted = mod + 1;

                    // The offset is added as months, so it may run past December into later years.
                    var adjustedDate = new DateTime(1601, 1, 1).AddMonths(adjusted - 1);
                    var span = TimeSpan.FromTicks(adjustedDate.ToFileTimeUtc());
                    _minutes = (int)span.TotalMinutes;
                    break;
            }

        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_minutes).CopyTo(buffer, offset);
            return Size;
        }
    }
    /// <summary>
    /// The interval between occurrences, as returned by RecurUtilities.GetPeriod, written as a
    /// 4-byte integer. FirstDateTime divides by the same value, so a period of 0 would throw there.
    /// </summary>
    class Period : RecurPart
    {
        private readonly int _period;
        internal Period(CalendarOccurrence occurrence)
        {
            Size = 4;
            _period = RecurUtilities.GetPeriod(occurrence);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_period).CopyTo(buffer, offset);
            return Size;
        }
    }

    /// <summary>
    /// Reserves four bytes that are left as zero.
    /// </summary>
    class SlidingFlag : RecurPart
    {
        internal SlidingFlag()
        {
            Size = 4;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return Size;
        }
    }

    /// <summary>
    /// Wraps the variable-length section chosen by pattern type. Day and any unlisted type use the
    /// empty daily part, so that section adds no bytes to the blob.
    /// </summary>
    class PatternTypeSpecific : RecurPart
    {
        private readonly RecurPart _pattern;
        internal PatternTypeSpecific(CalendarOccurrence occurrence)
        {
            var patternType = RecurUtilities.GetPatternType(occurrence);
            switch (patternType)
            {
                case RecurUtilities.PatternType.Day:
                default:
                    _pattern = new PatternTypeSpecificDaily();
                    break;
                case RecurUtilities.PatternType.Week:
                    _pattern = new PatternTypeSpecificWeekly(occurrence);
                    break;
                case RecurUtilities.PatternType.Month:
                    _pattern = new PatternTypeSpecificMonthly(occurrence);
                    break;
                case RecurUtilities.PatternType.MonthNth:
                    _pattern = new PatternTypeSpecificMonthNth(occurrence);
                    break;
            }
            Size = _pattern.Size;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return _pattern.Get(buffer, offset);
        }
    }

    class PatternTypeSpecificDaily : RecurPart
    {
        internal PatternTypeSpecificDaily()
        {
            Size = 0;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            return Size;
        }
    }

    /// <summary>
    /// Stores the sum of RecurUtilities.GetDayValue over the first rule's BYDAY entries. An empty
    /// BYDAY list gives 0, and a day that is listed twice is added twice.
    /// </summary>
    class PatternTypeSpecificWeekly : RecurPart
    {
        private readonly int _dayTotal;
        internal PatternTypeSpecificWeekly(CalendarOccurrence occurrence)
        {
            Size = 4;
            var rule = occurrence.Event.RecurrenceRules[0].ByDay;

            _dayTotal = rule.Sum(x => RecurUtilities.GetDayValue(x.DayOfWeek));

        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_dayTotal).CopyTo(buffer, offset);
            return Size;
        }
    }

    /// <summary>
    /// Uses the day of month of the event start, for example 15 for a start on the 15th. BYMONTHDAY
    /// values in the rule are not read.
    /// </summary>
    class PatternTypeSpecificMonthly : RecurPart
    {
        private readonly int _dayOfMonth;
        internal PatternTypeSpecificMonthly(CalendarOccurrence occurrence)
        {
            Size = 4;
            _dayOfMonth = occurrence.Event.Start.Day;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_dayOfMonth).CopyTo(buffer, offset);
            return Size;
        }
    }

    /// <summary>
    /// Writes two 4-byte integers: the day total, built like the weekly one, and the set position
    /// four bytes after it.
    /// </summary>
    class PatternTypeSpecificMonthNth : RecurPart
    {
        private readonly int _dayTotal;
        private readonly int _setPosition;
        internal PatternTypeSpecificMonthNth(CalendarOccurrence occurrence)
        {
            Size = 8;
            var rule = occurrence.Event.RecurrenceRules[0].ByDay;

            _dayTotal = rule.Sum(x => RecurUtilities.GetDayValue(x.DayOfWeek));
            // Only the first BySetPosition entry is used, and at least one entry must exist. The
            // last one (-1) is written as 5, the blob's value for "last".
            _setPosition = occurrence.Event.RecurrenceRules[0].BySetPosition[0];
            if (_setPosition == -1)
                _setPosition = 5;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_dayTotal).CopyTo(buffer, offset);
            BitConverter.GetBytes(_setPosition).CopyTo(buffer, offset + 4);
            return Size;
        }
    }

    /// <summary>
    /// Writes the end type reported by RecurUtilities.GetEndType as a 4-byte integer. The same
    /// helper drives both OccurrenceCount and the clip end, so the three fields stay consistent.
    /// </summary>
    class EndType : RecurPart
    {
        private readonly RecurUtilities.EndType _endType;
        internal EndType(CalendarOccurrence occurrence)
        {
            Size = 4;
            _endType = RecurUtilities.GetEndType(occurrence);
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((int)_endType).CopyTo(buffer, offset);
            return Size;
        }
    }

    /// <summary>
    /// The occurrence count depends on the end type. Never-ending rules, and any unlisted type,
    /// store 10. Rules ending on a date store the number of generated occurrences. Count-limited
    /// rules store the rule's COUNT.
    /// </summary>
    class OccurrenceCount : RecurPart
    {
        private readonly int _count;
        internal OccurrenceCount(CalendarOccurrence occurrence)
        {
            Size = 4;
            var endType = RecurUtilities.GetEndType(occurrence);
            switch (endType)
            {
                case RecurUtilities.EndType.Never:
                default:
                    _count = 10;
                    break;
                case RecurUtilities.EndType.AfterDate:
                    var occurrences = RecurUtilities.GetOccurrences(occurrence);
                    _count = occurrences.Count;
                    break;
                case RecurUtilities.EndType.AfterNOccurrences:
                    _count = occurrence.Event.RecurrenceRules[0].Count;
                    break;

            }
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes(_count).CopyTo(buffer, offset);
            return Size;
        }
    }

    /// <summary>
    /// Writes the first rule's week start as the .NET DayOfWeek value, Sunday 0 through Saturday 6,
    /// in four bytes. FirstDateTime uses the same value for its weekly offset.
    /// </summary>
    class FirstDow : RecurPart
    {
        private readonly DayOfWeek _dayOfWeek;
        internal FirstDow(CalendarOccurrence occurrence)
        {
            Size = 4;
            _dayOfWeek = occurrence.Event.RecurrenceRules[0].FirstDayOfWeek;
        }

        internal override uint Get(byte[] buffer, uint offset)
        {
            BitConverter.GetBytes((int)_dayOfWeek).CopyTo(buffer, offset);
            return Size;
        }
    }

}
