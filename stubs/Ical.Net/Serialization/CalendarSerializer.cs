using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ical.Net.Serialization.iCalendar.Serializers
{
    public class CalendarSerializer
    {
        private const int MaxLineOctets = 75;

        /// <summary>
        /// Writes the calendar to the stream in the encoding, without a byte order mark, and leaves
        /// the stream open.
        /// </summary>
        public void Serialize(Calendar calendar, Stream stream, Encoding encoding)
        {
            var text = new StringBuilder();
            Action<string, string> line = (name, value) => Fold(text, name + ":" + value, encoding);
            line("BEGIN", "VCALENDAR");
            line("VERSION", "2.0");
            line("PRODID", Escape(calendar.ProductId));
            if (!string.IsNullOrEmpty(calendar.Method))
            {
                line("METHOD", calendar.Method);
            }
            foreach (Event calendarEvent in calendar.Events)
            {
                line("BEGIN", "VEVENT");
                line("UID", Escape(calendarEvent.Uid));
                line("DTSTAMP", DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
                if (calendarEvent.Start != null)
                {
                    line("DTSTART", calendarEvent.Start.ToString());
                }
                if (calendarEvent.End != null)
                {
                    line("DTEND", calendarEvent.End.ToString());
                }
                line("SUMMARY", Escape(calendarEvent.Summary));
                line("LOCATION", Escape(calendarEvent.Location));
                line("DESCRIPTION", Escape(calendarEvent.Description));
                if (!string.IsNullOrEmpty(calendarEvent.Class))
                {
                    line("CLASS", calendarEvent.Class);
                }
                line("END", "VEVENT");
            }
            line("END", "VCALENDAR");

            byte[] bytes = encoding.GetBytes(text.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// TEXT values: backslash, semicolon and comma escaped, line breaks as \n.
        /// </summary>
        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,")
                .Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        /// <summary>
        /// Ends the content line with CRLF, breaking it before it passes 75 octets; each
        /// continuation starts with a space. A character is never split.
        /// </summary>
        private static void Fold(StringBuilder text, string contentLine, Encoding encoding)
        {
            int octets = 0;
            for (int i = 0; i < contentLine.Length; i++)
            {
                int length = char.IsHighSurrogate(contentLine[i]) && i + 1 < contentLine.Length ? 2 : 1;
                int size = encoding.GetByteCount(contentLine.ToCharArray(i, length));
                if (octets + size > MaxLineOctets)
                {
                    text.Append("\r\n ");
                    octets = 1;
                }
                text.Append(contentLine, i, length);
                octets += size;
                i += length - 1;
            }
            text.Append("\r\n");
        }
    }
}
