/*
 * Translates between Ical.Net recurrence rules and the numeric recurrence fields: frequency codes,
 * pattern type, period, end type, day bitmask, start minutes and an override bitmask that compares
 * a series with one of its exceptions. Most readers look only at the event's first recurrence
 * rule. For occurrence work, a recurrence blob is parsed into a rule and added to the event, and
 * the result is expanded over a fixed window of years. The two reminder helpers walk that
 * expansion to find an occurrence by its start or reminder time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;
using MellaLor.ExtendedMapi.Business;
using DayOfWeek = System.DayOfWeek;
using TimeZoneConverter;

namespace MellaLor.ExtendedMapi.Helpers.Recurrence
{
	public class RecurUtilities
	{
		public enum RecurFrequency
		{
			Daily    = 8202, /* RecurFreq == rfDaily */
			Weekly   = 8203, /* RecurFreq == rfWeekly */
			Monthly  = 8204, /* RecurFreq == rfMonthly */
			Yearly   = 8205, /* RecurFreq == rfYearly */
		}
		
		public enum PatternType
		{
			Day      = 0,
			Week     = 1,
			Month    = 2,
			MonthNth = 3,
			MonthEnd = 4
		}
		
		/// <summary>
		/// GetEndType picks these in priority order: a count, then an until date, then Never.
		/// </summary>
		public enum EndType
		{
			AfterDate         = 0x2021, /* rtEStyleDateTime */
			AfterNOccurrences = 0x2022, /* rtEStyleCount */
			Never             = 0x2023  /* rtEStyleNone */
		}
		
		/// <summary>
		/// Every value is a distinct power of two, so any set of flags sums to a unique int.
		/// GetOverrideFlagsValue builds such a sum and GetOverrideFlags splits it back.
		/// </summary>
		[Flags]
		public enum OverrideFlag
		{
			Subject        =   1, /* ARO_SUBJECT */
			MeetingType    =   2, /* ARO_MEETINGTYPE */
			ReminderDelta  =   4, /* ARO_REMINDERDELTA */
			Reminder       =   8, /* ARO_REMINDER */
			Location       =  16, /* ARO_LOCATION */
			BusyStatus     =  32, /* ARO_BUSYSTATUS */
			Attachment     =  64, /* ARO_ATTACHMENT */
			Subtype        = 128, /* ARO_SUBTYPE */
			ApptColor      = 256, /* ARO_APPTCOLOR */
			ExceptionalBody= 512  /* ARO_EXCEPTIONAL_BODY */
		}

		public static RecurFrequency GetRecurFrequency(FrequencyType frequencyType)
		{
			switch(frequencyType)
			{
				case FrequencyType.Daily:
					return RecurFrequency.Daily;
				case FrequencyType.Weekly:
					return RecurFrequency.Weekly;
				case FrequencyType.Monthly:
					return RecurFrequency.Monthly;
				case FrequencyType.Yearly:
					return RecurFrequency.Yearly;
				// Any other frequency, such as Hourly, is written as the daily code.
				default:
					return RecurFrequency.Daily;
			}
		}

		public static FrequencyType GetFrequencyType(RecurFrequency recurFrequency, PatternType patternType)
		{
			// A daily code paired with the Week pattern reads back as a weekly rule; any other
			// pattern leaves the daily code daily.
			if (recurFrequency.Equals(RecurFrequency.Daily) && patternType.Equals(PatternType.Week))
				return FrequencyType.Weekly;
			
			switch(recurFrequency)
			{
				case RecurFrequency.Daily:
					return FrequencyType.Daily;
				case RecurFrequency.Weekly:
					return FrequencyType.Weekly;
				case RecurFrequency.Monthly:
					return FrequencyType.Monthly;
				case RecurFrequency.Yearly:
					return FrequencyType.Yearly;
				default:
					return FrequencyType.Daily;
			}
		}

		public static PatternType GetPatternType(CalendarOccurrence occurrence)
		{
			// Requires at least one recurrence rule on the event, and only the first rule is read.
			FrequencyType frequencyType = occurrence.Event.RecurrenceRules[0].Frequency;

			switch (frequencyType)
			{
				case FrequencyType.Weekly:
					return PatternType.Week;
				case FrequencyType.Monthly:
				case FrequencyType.Yearly:
					// For monthly and yearly rules the result is MonthNth only when ByMonthDay is
					// empty and BySetPosition has an entry. An example is BYDAY=TU;BYSETPOS=2.
					// Every other combination gives Month.
					return occurrence.Event.RecurrenceRules[0].ByMonthDay.Count > 0 || occurrence.Event.RecurrenceRules[0].BySetPosition.Count == 0
						? PatternType.Month
						: PatternType.MonthNth;
				default:
					return PatternType.Day;
			}
		}

		/// <summary>
		/// Converts the rule's interval into period units: minutes for daily rules, months for
		/// yearly rules, and the raw interval otherwise. For example, daily interval 2 gives 2880,
		/// yearly interval 1 gives 12, and weekly interval 3 gives 3.
		/// </summary>
		public static int GetPeriod(CalendarOccurrence occurrence)
		{
			int interval = occurrence.Event.RecurrenceRules[0].Interval;
			var frequencyType = occurrence.Event.RecurrenceRules[0].Frequency;
			int period;

			switch (frequencyType)
			{
				case FrequencyType.Daily:
					period = interval * 1440;
					break;
				case FrequencyType.Yearly:
					period = interval * 12;
					break;
				default:
					period = interval;
					break;
			}

			return period;
		}

		/// <summary>
		/// Inverse of GetPeriod. Integer division truncates, so a daily period of 2880 gives 2,
		/// while 1000 gives 0.
		/// </summary>
		public static int GetInterval(FrequencyType frequencyType, int period)
		{
			int interval;

			switch (frequencyType)
			{
				case FrequencyType.Daily:
					interval = period / 1440;
					break;
				case FrequencyType.Yearly:
					interval = period / 12;
					break;
				default:
					interval = period;
					break;
			}
			return interval;
		}

		public static EndType GetEndType(CalendarOccurrence occurrence)
		{
			IRecurrencePattern recurrencePattern = occurrence.Event.RecurrenceRules[0];

			// A positive Count wins even when Until is also set. Until equal to DateTime.MinValue
			// is read as "no end date".
			if(recurrencePattern.Count > 0)
				return EndType.AfterNOccurrences;
			if(recurrencePattern.Until != DateTime.MinValue)
				return EndType.AfterDate;

			return EndType.Never;
		}

		/// <summary>
		/// Adds the OverrideFlag bit for each attribute that differs between the series and the
		/// exception. MeetingType, BusyStatus and ApptColor are never added here. For example, a
		/// changed subject plus a changed location gives 1 + 16 = 17.
		/// </summary>
		public static int GetOverrideFlagsValue(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
		{
			int value = 0;

			if (IsSubjectDifferent(parentOccurrence, childOccurrence))
				value++;
			if (IsReminderDeltaDifferent(parentOccurrence, childOccurrence))
				value += 4;
			if (IsReminderSetDifferent(parentOccurrence, childOccurrence))
				value += 8;
			if (IsLocationDifferent(parentOccurrence, childOccurrence))
				value += 16;
			if (IsAttachmentDifferent(parentOccurrence, childOccurrence))
				value += 64;
			if (IsSubTypeDifferent(parentOccurrence, childOccurrence))
				value += 128;
			if (IsBodyDifferent(parentOccurrence, childOccurrence))
				value += 512;

			return value;
		}

		public static List<OverrideFlag> GetOverrideFlags(int value)
		{
			List<OverrideFlag> overrideFlags = new List<OverrideFlag>();

			foreach (OverrideFlag flag in Enum.GetValues(typeof(OverrideFlag)))
			{
				var flagAsInt = (int)flag;
				// A flag counts only if all of its bits are present, and bits outside the defined
				// flags are ignored. For example, 17 yields Subject and Location.
				if ((value & flagAsInt) == flagAsInt)
				{
					overrideFlags.Add(flag);
				}
			}

			return overrideFlags;
		}

		public static bool IsSubjectDifferent(CalendarOccurrence parentOccurrence,CalendarOccurrence childOccurrence)
		{
			// String != compares by value, so null and an empty string count as different.
			return parentOccurrence.Event.Summary != childOccurrence.Event.Summary;
		}

		public static bool IsReminderDeltaDifferent(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
		{
			var parentReminders = parentOccurrence.Event.Alarms;
			var childReminders = childOccurrence.Event.Alarms;

			// When only the parent has alarms the result is false. That case shows up as the
			// Reminder flag through IsReminderSetDifferent, not as a delta change.
			if (parentReminders.Any() == false && childReminders.Any())
				return true;
			if (parentReminders.Any() && childReminders.Any())
			{
				var parentReminderDelta = parentReminders.First().Trigger;
				var childReminderDelta = childReminders.First().Trigger;

				// Only the first alarm on each side is compared, by its trigger duration.
				return !parentReminderDelta.Duration.Equals(childReminderDelta.Duration);
			}

			return false;

		}
		public static bool IsReminderSetDifferent(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
		{
			// True when exactly one side has alarms.
			return parentOccurrence.Event.Alarms.Any() != childOccurrence.Event.Alarms.Any();
		}

		public static bool IsLocationDifferent(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
		{
			return parentOccurrence.Event.Location != childOccurrence.Event.Location;
		}

		public static bool IsAttachmentDifferent(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
		{
			var parentAttachments = parentOccurrence.Event.Attachments;
			var childAttachments = childOccurrence.Event.Attachments;

			// XOR: exactly one side has attachments.
			if (parentAttachments.Any() ^ childAttachments.Any())
				return true;
			if (parentAttachments.Any() && childAttachments.Any())
			{
				// Past this point both sides have the same number of attachments. The URI and data
				// lists are compared as sets through Except, so a reordering alone is not a
				// difference. Data goes through ByteArrayComparer rather than the default, which
				// for arrays is reference equality.
				if (parentAttachments.Count != childAttachments.Count)
					return true;

				var childAttachmentList = childAttachments.Select(x=> x.Uri).ToList();
				var parentAttachmentList = parentAttachments.Select(x => x.Uri).ToList();
				var childDataList = childAttachments.Select(x => x.Data).ToList();
				var parentDataList = parentAttachments.Select(x => x.Data).ToList();

				var differenceUri = childAttachmentList.Except(parentAttachmentList);
				var differenceData = childDataList.Except(parentDataList, new ByteArrayComparer());

				return differenceUri.Any() || differenceData.Any();
			}
			
			return false;
		}

		public static bool IsSubTypeDifferent(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
		{
			// The subtype difference is a change of the all-day flag.
			return parentOccurrence.Event.IsAllDay != childOccurrence.Event.IsAllDay;
		}

		public static bool IsBodyDifferent(CalendarOccurrence parentOccurrence, CalendarOccurrence childOccurrence)
		{
			return parentOccurrence.Event.Description != childOccurrence.Event.Description;
		}

		public static int GetStartDate(CalendarOccurrence occurrence)
		{
			// All-day events use Start.Value; timed events use Start.Date, the start truncated to
			// midnight.
			var startDate = occurrence.Event.IsAllDay ? occurrence.Event.Start.Value : occurrence.Event.Start.Date;

			// FILETIME ticks and TimeSpan ticks are both 100 ns, so wrapping the FILETIME in a
			// TimeSpan gives the elapsed time since the FILETIME epoch. TotalMinutes then converts
			// that to whole minutes.
			var startDateSpan = new TimeSpan(startDate.ToFileTimeUtc());
			var startDateMinutes = (int)startDateSpan.TotalMinutes;
			return startDateMinutes;
		}

		public static IList<DateTime> GetDeletedDates(CalendarOccurrence occurrence)
		{
			if (occurrence.Event.ExceptionDates.Any() == false)
				return new List<DateTime>();

			// Only the first ExceptionDates list is read, and each start is truncated to its day.
			var currentExceptionDates = occurrence.Event.ExceptionDates[0];
            var exceptionDates = currentExceptionDates.Select(x => x.StartTime.Date).ToList();
            return exceptionDates;
		}

		public static IList<DateTime> GetModifiedStartDates(CalendarOccurrence occurrence)
		{
			var recurInstances = GetModifiedInstances(occurrence);
			var startDates = recurInstances.Select(x => x.Event.Start.Date).ToList();

			return startDates;
		}

		public static IList<DateTime> GetModifiedOriginalDates(CalendarOccurrence occurrence)
		{
			var modifiedInstances = GetModifiedInstances(occurrence);

			// This serves as the base event's time zone
			var baseEventTimezoneId = occurrence.Event.Start.TzId;

			// Without a base time zone the recurrence IDs are truncated as they stand. With one,
			// each ID is converted from UTC into the base zone before truncation. For example,
			// 02:00 UTC in a zone at UTC-5 lands on the previous day.
			var startDates = baseEventTimezoneId == null
				? modifiedInstances.Select(x => x.Event.RecurrenceId.Date)
				: modifiedInstances.Select(
					x => TimeZoneInfo.ConvertTimeFromUtc(x.Event.RecurrenceId.AsUtc,
					TZConvert.GetTimeZoneInfo(baseEventTimezoneId)).Date);

			return startDates.ToList();
		}

		public static List<CalendarOccurrence> GetModifiedInstances(CalendarOccurrence occurrence)
		{
			var modifiedInstance = occurrence.ExceptionOccurrences;
			return modifiedInstance;
		}

		public static HashSet<Occurrence> GetOccurrences(CalendarOccurrence occurrence)
		{
			// The window runs from 1 January two years before today's year to 1 January ten years
			// after it. The low bound uses the start's zone and the high bound uses the end's
			// zone. Occurrences outside this window are not returned.
			var lowDt = new CalDateTime(DateTime.Today.AddYears(-2).Year, 1, 1, occurrence.Event.Start.TzId);
			var highDt = new CalDateTime(DateTime.Today.AddYears(10).Year, 1, 1, occurrence.Event.End.TzId);
			return Ical.Net.Utility.RecurrenceUtil.GetOccurrences(occurrence.Event, lowDt, highDt, false);
		}
		
		public static int GetDayValue(DayOfWeek dayOfWeek)
		{
			// Sunday is bit 0, so Sunday gives 1, Monday 2 and Saturday 64.
			return 1 << (int)dayOfWeek;
		}

		/// <summary>
		/// Inverse of GetDayValue, listed from Sunday onward. For example, 42 = 2 + 8 + 32 gives
		/// Monday, Wednesday and Friday.
		/// </summary>
		public static List<IWeekDay> GetDays(int value)
		{
			List<IWeekDay> DayOfWeekList = new List<IWeekDay>();
			foreach(System.DayOfWeek day in Enum.GetValues(typeof(System.DayOfWeek)))
			{
				var flagAsInt = 1 << (int)day;
				if ((value & flagAsInt) == flagAsInt)
				{
					var weekday = new WeekDay(day);
					DayOfWeekList.Add(weekday);
				}
			}
			
			return DayOfWeekList;
		}

		public static DateTime NextReminderStartTimeUTC(byte[] recurValue, Ical.Net.Interfaces.Components.IEvent evt)
		{
			// The property holds a FILETIME, read as local time. The match below compares it with
			// an occurrence's Date, so it must have no time-of-day part.
			var lastDismissedDate = DateTime.FromFileTime(Convert.ToInt64(evt.Properties["X-TRLASTDISMISSEDRECURRENCE"].Value));
			Occurrence previousOccurrenceTime = null;
			var occurrences = GetAllOccurrences(recurValue, evt);
			// Walks the occurrences in the set's enumeration order. It returns the UTC start of
			// the first occurrence, other than the series start, whose predecessor falls on the
			// last-dismissed day.
			foreach (var occurrence in occurrences)
			{
				if (occurrence.Period.StartTime.AsUtc != evt.Start.AsUtc)
					if (previousOccurrenceTime != null && previousOccurrenceTime.Period.StartTime.Date == lastDismissedDate)
						return occurrence.Period.StartTime.AsUtc;
				previousOccurrenceTime = occurrence;
			}
			// no more reminders
			return (new DateTime(4501, 1, 1, 0, 0, 0)); 
		}

		/// <summary>
		/// Finds the occurrence whose reminder time matches the stored signal time, i.e. its local
		/// start minus the reminder delta in minutes. For example, a delta of 15 and a 09:00 start
		/// match a signal of 08:45. It returns the FILETIME of midnight on the day of the
		/// occurrence enumerated just before the match. With no signal property or no match the
		/// result is 0. Any exception gives 0 as well, such as a missing or duplicated property
		/// making SingleOrDefault or .Value throw.
		/// </summary>
		public static long LastDismissedReminderDayUTC(IEnumerable<Property> properties, Ical.Net.Interfaces.Components.IEvent evt)
		{
			try
			{
				// This uses the reminder delta instead of the reminder signal time because 
				// the reminder signal time should only be changing in response to then series or
				// occurrence being dismissed.  Therefore, this is the most reliable.
				var offsetMinutes = Convert.ToInt64(properties.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_REMINDERDELTA).Value);
				var signalProp = properties.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_REMINDERSIGNALTIME);

				if (signalProp != null)
				{
					var signalTime = DateTime.FromFileTime(Convert.ToInt64(signalProp.Value.ToString()));
					Occurrence previousOccurrenceTime = null;
					Property recurProp = properties.SingleOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_APPTRECUR));
					var occurrences = GetAllOccurrences((byte[])recurProp.Value, evt);
					foreach (var occurrence in occurrences)
					{
						if(occurrence.Period.StartTime.AsUtc != evt.Start.AsUtc)
						{ 
							var beforeTime = (previousOccurrenceTime != null) ? previousOccurrenceTime.Period.StartTime.AsSystemLocal : DateTime.MinValue;
							// Signal time comes from FromFileTime as local time, so the occurrence
							// start is compared in system local time too.
							if (signalTime == occurrence.Period.StartTime.AsSystemLocal.AddMinutes(-offsetMinutes))
								return beforeTime.Date.ToFileTimeUtc();
						}
						previousOccurrenceTime = occurrence;
					}
				}
			}
			catch {}

			// Return 0 if not recurring
			return 0;
		}

		public static HashSet<Occurrence> GetAllOccurrences(byte[] recurValue, Ical.Net.Interfaces.Components.IEvent evt)
		{
			// Falls back to the machine's local zone ID when the event start has no zone.
			var tzid = evt.Start.TzId ?? TimeZoneInfo.Local.Id;
			var reader = new RecurrenceParser(recurValue, tzid);
			var rule = reader.GetRecurrencePattern();
			// Adds the parsed rule to the event itself unless Contains already finds it there, so
			// the caller's event keeps the rule after this call.
			if (!(evt.RecurrenceRules.Contains(rule)))
				evt.RecurrenceRules.Add(rule);
			// Wraps the event with no exception occurrences and expands it over GetOccurrences'
			// window.
			var occurrence = new CalendarOccurrence(evt, new CalendarOccurrence[0]);
			return GetOccurrences(occurrence);
		}
	}
}
