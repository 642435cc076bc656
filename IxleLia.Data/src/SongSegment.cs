/*
 * Holds one analyzed time span of a song: its start and end, detected key, key confidence, volume
 * and single-note flag. A private JSON converter serializes the key as its string form and
 * rebuilds it through CamelotKey.FromCamelot.
 */
using System;
using Newtonsoft.Json;

namespace IxleLia.Data
{
	public class SongSegment
	{
		/// <summary>
		/// Only code in this assembly or a subclass can reattach a segment to a different song.
		/// </summary>
		public virtual Song Song { get; protected internal set; }
		public virtual Guid SongSegmentID { get; protected set; }
		public virtual TimeSpan StartTime { get; set; }
		public virtual TimeSpan EndTime { get; set; }

		/// <summary>
		/// JSON holds the key as a string, such as "8A", instead of an object.
		/// </summary>
		[JsonConverter(typeof(CamelotKeyJsonConverter))]
		public virtual CamelotKey KeyResult { get; set; }

		public virtual bool IsSingleNote { get; set; }

		public virtual double KeyConfidence { get; set; }
		public virtual double Volume { get; set; }
	}

	/// <summary>
	/// Handles only the CamelotKey type exactly; derived types are not matched.
	/// </summary>
	class CamelotKeyJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(CamelotKey);
		}
		
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((CamelotKey)value).ToString());
		}
		
		/// <summary>
		/// A JSON null gives a null key. Any other token is turned into a string and parsed by
		/// FromCamelot.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.Value != null)
			{
				return CamelotKey.FromCamelot(reader.Value.ToString());
			}
			
			return null;
		}
	}
}
