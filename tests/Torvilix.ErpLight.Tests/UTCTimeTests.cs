/*
 * Checks UTCTime: construction is accepted only with a zero offset, ISO strings ending in Z are
 * parsed, and the arithmetic and comparison operators work. It also covers null ordering, range
 * overlap, day start and end in a time zone, and a JSON round trip through UTCTimeJsonConverter.
 */
using Newtonsoft.Json;
using Torvilix.Connectivity.Common.Timing;

namespace Torvilix.ErpLight.Tests;

public class UTCTimeTests
{
    private static readonly UTCTime T = new(new DateTimeOffset(2024, 3, 1, 12, 30, 0, TimeSpan.Zero));

    [Fact]
    public void RejectsNonUtcOffset() =>
        Assert.Throws<ArgumentException>(() => new UTCTime(new DateTimeOffset(2024, 3, 1, 13, 30, 0, TimeSpan.FromHours(1))));

    [Fact]
    public void ParsesIsoZulu()
    {
        var parsed = UTCTime.Parse("2024-03-01T12:30:00Z");
        Assert.Equal(T, parsed);
        Assert.Equal(TimeSpan.Zero, parsed.ToDateTimeOffset().Offset);
    }

    [Fact]
    public void Arithmetic()
    {
        var later = T + TimeSpan.FromMinutes(90);
        Assert.Equal(new DateTimeOffset(2024, 3, 1, 14, 0, 0, TimeSpan.Zero), later.ToDateTimeOffset());
        Assert.Equal(T, later - TimeSpan.FromMinutes(90));
        Assert.Equal(TimeSpan.FromMinutes(90), later - T);
        var same = UTCTime.FromDateTimeOffset(T.ToDateTimeOffset());
        Assert.True(T < later && later > T && T <= same && T >= same && !(later <= T) && T == same);
        Assert.Equal(T, UTCTime.Min(later, T));
        // IsBetween includes its lower bound, and a time one minute past the upper bound lies
        // outside the range.
        Assert.True(T.IsBetween(T, later) && !later.AddMinutes(1)!.IsBetween(T, later));
    }

    [Fact]
    public void NullIsBelowEveryTime()
    {
        // The test expects a null UTCTime to compare below any value. Two nulls compare false for
        // every operator, including >= and <=.
        UTCTime? none = null, alsoNone = null;
        Assert.True(none < T && T > none && T >= none);
        Assert.False(T < none || none > T || none >= T || T <= none);
        Assert.False(none < alsoNone || none > alsoNone || none >= alsoNone || none <= alsoNone);
    }

    [Fact]
    public void OverlapsRangeWhenTheIntervalsShareTime()
    {
        var later = T + TimeSpan.FromHours(2);
        Assert.True(T.OverlapsRange(later, T - TimeSpan.FromHours(1), T + TimeSpan.FromHours(1)));
        Assert.True((T + TimeSpan.FromMinutes(30)).OverlapsRange(T + TimeSpan.FromHours(1), T, later));
        // The first interval ends at T+1h and the second starts at T+2h, so the hour between them
        // means they do not overlap.
        Assert.False(T.OverlapsRange(T + TimeSpan.FromHours(1), later, later + TimeSpan.FromHours(1)));
    }

    [Fact]
    public void DayStartAndEndTakeTheirOwnOffsetOnADaylightSavingChange()
    {
        // On this day Zurich moves from UTC+1 to UTC+2. The day therefore starts at 23:00 UTC on
        // the previous date (offset +1) and ends at 21:59:59 UTC (offset +2).
        var zurich = TimeZoneInfo.FindSystemTimeZoneById("Europe/Zurich");
        UTCTime? afternoon = UTCTime.Parse("2024-03-31T12:00:00Z"), night = UTCTime.Parse("2024-03-31T00:30:00Z");
        Assert.Equal(UTCTime.Parse("2024-03-30T23:00:00Z"), afternoon.TruncateToDayStart(zurich));
        Assert.Equal(UTCTime.Parse("2024-03-31T21:59:59Z"), night.ToEndOfDay(zurich));
    }

    [Fact]
    public void JsonConverterReadsBackWhatItWrote()
    {
        // The millisecond part is kept in the value, so the round trip also checks that the
        // converter does not truncate sub-second precision.
        var time = UTCTime.Parse("2024-03-01T12:30:00.123Z");
        string json = JsonConvert.SerializeObject(time, new UTCTimeJsonConverter());
        Assert.Equal(time, JsonConvert.DeserializeObject<UTCTime>(json, new UTCTimeJsonConverter()));
    }
}
