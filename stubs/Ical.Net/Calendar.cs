// A small replacement of the Ical.Net members SydaTia calls: the registry serves Ical.Net only as
// 5.x, which neither restores for net48 nor has this (2.x) layout. CalendarSerializer writes a
// real iCalendar file (RFC 5545): VCALENDAR with METHOD and PRODID, and its VEVENTs with DTSTART,
// DTEND, SUMMARY, LOCATION, DESCRIPTION and CLASS, text escaped and long lines folded.
using System;
using System.Collections.Generic;
using Ical.Net.DataTypes;

namespace Ical.Net
{
    public enum FrequencyType
    {
        Daily
    }

    public class Calendar
    {
        public Calendar()
        {
            Events = new List<Event>();
        }

        public string Method { get; set; }

        public string ProductId { get; set; }

        public IList<Event> Events { get; private set; }
    }

    public class Event
    {
        public Event()
        {
            Uid = Guid.NewGuid().ToString();
        }

        public string Uid { get; set; }

        public CalDateTime Start { get; set; }

        public CalDateTime End { get; set; }

        public string Summary { get; set; }

        public string Location { get; set; }

        public string Description { get; set; }

        public string Class { get; set; }
    }
}

namespace Ical.Net.DataTypes
{
    public class RecurrencePattern
    {
        public RecurrencePattern(FrequencyType frequency, int interval)
        {
            Frequency = frequency;
            Interval = interval;
        }

        public FrequencyType Frequency { get; set; }

        public int Interval { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// A date and time: a UTC or local time is written in UTC, an unspecified one as floating
    /// local time.
    /// </summary>
    public class CalDateTime
    {
        public CalDateTime(DateTime value)
        {
            Value = value;
        }

        public DateTime Value { get; set; }

        public override string ToString()
        {
            if (Value.Kind == DateTimeKind.Unspecified)
            {
                return Value.ToString("yyyyMMdd'T'HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            }
            return Value.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
