/*
 * Newtonsoft converter that writes UTCTime as its DateTimeOffset, or null. When reading, it
 * accepts a value the reader already parsed as DateTimeOffset or DateTime. Otherwise it parses the
 * token text with DateTimeInfoConstants.SwissInfo, and yields null when that fails.
 */
using System;
using Torvilix.ToolChain;
using Newtonsoft.Json;

namespace Torvilix.Connectivity.Common.Timing
{
    public class UTCTimeJsonConverter : JsonConverter<UTCTime?>
    {
        public override bool CanWrite { get; } = true;
        public override bool CanRead { get; } = true;

        public override void WriteJson(JsonWriter writer, UTCTime? value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToDateTimeOffset());
        }

        public override UTCTime? ReadJson(JsonReader reader, Type objectType, UTCTime? existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value is DateTimeOffset offset)
                return UTCTime.FromDateTimeOffset(offset);
            if (reader.Value is DateTime dateTime)
                return UTCTime.FromDateTime(dateTime);

            // Covers string tokens the reader left unparsed, for example when date parsing is
            // turned off in the serializer settings.
            if (UTCTime.TryParse(reader.Value?.ToString(), DateTimeInfoConstants.SwissInfo, out var time))
            {
                return time;
            }

            return default;
        }
    }
}
