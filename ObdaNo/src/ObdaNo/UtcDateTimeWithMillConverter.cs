using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaNo;

public class UtcDateTimeWithMillConverter : DateTimeConverterBase
{
	private static string _timeZoneString;

	private static string TimeZoneString
	{
		get
		{
			if (string.IsNullOrWhiteSpace(_timeZoneString))
			{
				_timeZoneString = DateTime.Now.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
			}

			return _timeZoneString;
		}
	}

	public static string GetConverterValue(DateTime date)
	{
		var timeZone = date.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
		var final =
			$"yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'{timeZone}'";
		return final;
	}

	private static IsoDateTimeConverter GetConverter(DateTime date)
	{
		var converterValue = GetConverterValue(date);
		return new IsoDateTimeConverter() { DateTimeFormat = converterValue, Culture = CultureInfo.InvariantCulture };
	}

	public static readonly IsoDateTimeConverter DtConverter = new()
	{
		DateTimeFormat = $"yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'{TimeZoneString}'"
	};

	public override object ReadJson(
		JsonReader reader,
		System.Type objectType,
		object existingValue,
		JsonSerializer serializer)
	{
		// This converter required date time settings from API so it should format datetime not following backend
		System.Threading.Thread.CurrentThread.CurrentCulture = GaldeTo.GlobalSettings.Ci;
		System.Threading.Thread.CurrentThread.CurrentUICulture = GaldeTo.GlobalSettings.Ci;
		return DtConverter.ReadJson(reader, objectType, existingValue, serializer);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		try
		{
			// This converter required date time settings from API so it should format datetime not following backend
			System.Threading.Thread.CurrentThread.CurrentCulture = GaldeTo.GlobalSettings.Ci;
			System.Threading.Thread.CurrentThread.CurrentUICulture = GaldeTo.GlobalSettings.Ci;
			// serialize as string with predefined format because too much variant of iso format in Microsoft
			if (value != null && ((DateTime)value).Year != 1)
			{
				GetConverter((DateTime)value).WriteJson(writer, value, serializer);
			}
			else
			{
				new IsoDateTimeConverter() { DateTimeFormat = null }.WriteJson(writer, value, serializer);
			}
		}
		catch (Exception e)
		{
			throw new Exception("value = " + value, e);
		}
	}
}
