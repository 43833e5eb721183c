using System;
using Newtonsoft.Json.Linq;

namespace Talrafen.Util
{
	/// <summary>
	/// Reads the values of the seller center's JSON rows, whose dates are Unix epoch milliseconds.
	/// </summary>
	public static class webtxt
	{
		public static DateTime FromJsonDateTimeString(string epochMilliseconds)
		{
			return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(epochMilliseconds)).LocalDateTime;
		}

		public static DateTime? tryGetJsonDateTime(JToken token)
		{
			string text = tryGetString(token);
			return string.IsNullOrEmpty(text) ? (DateTime?)null : FromJsonDateTimeString(text);
		}

		public static string tryGetString(JToken token)
		{
			return token == null || token.Type == JTokenType.Null ? null : (string)token;
		}

		public static int tryGetInt(JToken token)
		{
			return int.TryParse(tryGetString(token), out int value) ? value : 0;
		}
	}
}
