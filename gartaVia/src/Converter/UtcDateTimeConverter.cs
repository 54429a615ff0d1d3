/*
 * Json.NET date converter that reads through one shared ISO converter and writes each value
 * through a converter built for that value. Reading uses a format whose offset text is the local
 * offset fixed when the type initializes. Writing embeds the offset that the value's own zzz
 * format gives. Year-1 values and null go to an IsoDateTimeConverter with no format set.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace gartaVia.Converter
{
    public class UtcDateTimeConverter : DateTimeConverterBase
    {
        /// <summary>
        /// The format quotes ".000" and the offset together, so a local offset of +08:00 appears as
        /// the literal text ".000+0800".
        /// </summary>
        public static readonly IsoDateTimeConverter DtConverter = new IsoDateTimeConverter
        {
            DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000" + TimeZoneString + "'"
        };

        private static string _timeZoneString;

        private static string TimeZoneString
        {
            get
            {
                // Computed on first use and then kept, so DtConverter holds the offset from its
                // initialization time.
                if (string.IsNullOrWhiteSpace(_timeZoneString))
                    _timeZoneString = DateTime.Now.ToString("zzz").Replace(":", "");
                return _timeZoneString;
            }
        }

        public static string GetConverterValue(DateTime date)
        {
            var offset = date.ToString("zzz").Replace(":", "");
            // For an offset of -05:00 the format ends in ss'-0500', which prints whole seconds
            // followed by that literal text.
            return "yyyy'-'MM'-'dd'T'HH':'mm':'ss'" + offset + "'";
        }

        private static IsoDateTimeConverter GetConverter(DateTime date)
        {
            var converter = new IsoDateTimeConverter
            {
                DateTimeFormat = GetConverterValue(date)
            };
            return converter;
        }

        public override object ReadJson(JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            return DtConverter.ReadJson(reader, objectType, existingValue, serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Year 1 covers default(DateTime); such values skip the per-value format.
            if (value != null)
                if (((DateTime) value).Year != 1)
                {
                    GetConverter((DateTime) value).WriteJson(writer, value, serializer);
                    return;
                }

            try
            {
                new IsoDateTimeConverter
                {
                    DateTimeFormat = null
                }.WriteJson(writer, value, serializer);
            }
            catch (Exception e)
            {
                // Rethrows any failure with the offending value in the message.
                throw new Exception("value = " + value, e);
            }
        }
    }
}
