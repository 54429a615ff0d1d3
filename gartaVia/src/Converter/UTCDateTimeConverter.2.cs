/*
 * Writes DateTime values as ISO-style text with fixed ".000" milliseconds and the machine's UTC
 * offset appended as literal text; reading goes straight through a stock IsoDateTimeConverter.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace gartaVia.Converter
{
    public class UTCDateTimeConverter : DateTimeConverterBase
    {
        /// <summary>
        /// Stays null until the TimeZoneString getter first runs, which happens while dtConverter
        /// is initialized.
        /// </summary>
        private static string timeZoneString = null;

        /// <summary>
        /// Built once at type load, so the offset is frozen: with local offset +08:00 every value
        /// ends in ".000+0800", whatever its own Kind.
        /// </summary>
        static IsoDateTimeConverter dtConverter = new IsoDateTimeConverter()
        {
            DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss'.000" + TimeZoneString + "'"
        };

        private static string TimeZoneString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(timeZoneString))
                {
                    timeZoneString = DateTime.Now.ToString("zzz").Replace(":", "");
                    return timeZoneString;
                }
                else
                {
                    return timeZoneString;
                }
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return dtConverter.ReadJson(reader, objectType, existingValue, serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Null and year-1 values (the DateTime default) bypass the custom format and get
            // default ISO output.
            if ((value == null) || (((DateTime)value).Year == 1))
            {
                new IsoDateTimeConverter() { DateTimeFormat = null }.WriteJson(writer, value, serializer);
            }
            else
            {
                dtConverter.WriteJson(writer, value, serializer);
            }
        }
    }
}
