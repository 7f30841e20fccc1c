// Stand-in replacing the Ical.Net 2.x library: Ical.Net.Alarm (VALARM, RFC 5545 3.6.6).
// Written from the callers and RFC 5545.
using System;
using Ical.Net.DataTypes;

namespace Ical.Net
{
    public class Alarm : CalendarComponent
    {
        public Alarm() : base("VALARM")
        {
        }

        public AlarmAction Action
        {
            get
            {
                AlarmAction action;
                return Enum.TryParse(GetText("ACTION"), true, out action) ? action : AlarmAction.Display;
            }
            set { Properties.Set("ACTION", value.ToString().ToUpperInvariant()); }
        }

        public string Description
        {
            get { return GetText("DESCRIPTION"); }
            set { Properties.SetOrRemove("DESCRIPTION", value); }
        }

        public Trigger Trigger
        {
            get { return GetValue<Trigger>("TRIGGER"); }
            set { Properties.SetOrRemove("TRIGGER", value); }
        }
    }
}
