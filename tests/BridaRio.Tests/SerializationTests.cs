/*
 * Tests the shared CalrezoJsonContext directly, without a server. It covers snake_case names and
 * enum values, the date and empty-array converters, the differences between the Default, Strict
 * and Performance modes, and the error and call statistics the context keeps.
 */
using System.Collections;
using BridaRio.Converters;
using BridaRio.Exceptions;
using BridaRio.Serialization;
using Newtonsoft.Json;

namespace BridaRio.Tests;

public sealed class SerializationTests
{
    public enum Stock { InStock, OutOfStock }

    public sealed class Item
    {
        public string? RequestId { get; set; }
        public Stock Status { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }

        [JsonConverter(typeof(CalrezoDateTimeConverter))]
        public DateTime Created { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        [JsonConverter(typeof(EmptyArrayForNullConverter))]
        public List<string>? Tags { get; set; }

        [JsonConverter(typeof(EmptyArrayForNullConverter))]
        public ArrayList? Extras { get; set; }

        [JsonConverter(typeof(EmptyArrayForNullConverter))]
        public List<Part>? Parts { get; set; }
    }

    public sealed class Part
    {
        public bool Broken { get; set; }
        /// <summary>
        /// Reading Name on a broken part throws, so serializing a list that holds one fails partway
        /// through.
        /// </summary>
        public string Name => Broken ? throw new InvalidOperationException("no name") : "part";
    }

    private static readonly CalrezoJsonContext Json = CalrezoJsonContext.Instance;

    [Fact]
    public void Default_mode_writes_snake_case_dates_and_empty_arrays_and_reads_them_back()
    {
        var created = new DateTime(2024, 5, 1, 10, 20, 30, 123, DateTimeKind.Utc);

        // The expected text below writes the date with a space, milliseconds and a Z. Quantity 0
        // is still written in default mode, while the null Extras and Parts are left out.
        var json = Json.Serialize(new Item { RequestId = "r1", Status = Stock.OutOfStock, Price = 12.5m, Created = created, Tags = ["a"] });
        // The price arrives as a string with two decimals and the tags as null, which the
        // converter turns into an empty list.
        var back = Json.Deserialize<Item>(
            "{\"request_id\":\"r1\",\"status\":\"out_of_stock\",\"price\":\"12.50\",\"created\":\"2024-05-01 10:20:30.123Z\",\"tags\":null}");

        Assert.Equal(
            "{\"request_id\":\"r1\",\"status\":\"out_of_stock\",\"price\":12.5,\"quantity\":0,\"created\":\"2024-05-01 10:20:30.123Z\",\"tags\":[\"a\"]}",
            json);
        Assert.Equal(("r1", Stock.OutOfStock, 12.50m, created), (back.RequestId, back.Status, back.Price, back.Created));
        Assert.Equal(DateTimeKind.Utc, back.Created.Kind);
        Assert.Empty(back.Tags!);
    }

    [Fact]
    public void Empty_array_converter_fills_array_lists_and_falls_back_to_an_empty_array_after_a_failed_item()
    {
        // The object inside tags cannot become a string, so the converter yields an empty list,
        // and reading still continues to the request_id after it.
        var back = Json.Deserialize<Item>("{\"extras\":[1,\"b\"],\"tags\":[\"a\",{\"x\":1}],\"request_id\":\"r3\"}");
        // The broken second part makes the parts list fail, so it is written as an empty array;
        // the null Tags is still written as null because of its NullValueHandling.Include setting.
        var json = Json.Serialize(new Item { RequestId = "r4", Parts = [new Part(), new Part { Broken = true }] });

        // JSON integers in an ArrayList come back as long, as Newtonsoft reads them.
        Assert.Equal(new object[] { 1L, "b" }, back.Extras!.Cast<object>());
        Assert.Equal(("r3", 0), (back.RequestId, back.Tags!.Count));
        Assert.EndsWith(",\"tags\":null,\"parts\":[]}", json);
    }

    [Fact]
    public void A_validation_error_reads_back_its_field_and_code()
    {
        var error = Json.Deserialize<ValidationError>("{\"field\":\"email\",\"message\":\"is invalid\",\"code\":\"format\"}");

        Assert.Equal(("email", "is invalid", "format"), (error.Field, error.Message, error.Code));
    }

    [Fact]
    public void Strict_mode_rejects_unknown_fields_and_performance_mode_omits_defaults()
    {
        const string withUnknown = "{\"request_id\":\"r2\",\"colour\":\"red\"}";

        Assert.Equal("r2", Json.Deserialize<Item>(withUnknown).RequestId);
        Assert.Throws<CalrezoSerializationException>(() => Json.Deserialize<Item>(withUnknown, SerializationMode.Strict));
        // Performance mode drops every member at its default value: zero quantity and price, the
        // first enum value, the default date and the null lists.
        Assert.Equal("{\"request_id\":\"r2\"}", Json.Serialize(new Item { RequestId = "r2" }, SerializationMode.Performance));
    }

    [Fact]
    public void A_failed_strict_call_counts_as_one_error()
    {
        var before = Json.GetStatistics();

        Assert.Throws<CalrezoSerializationException>(() => Json.Deserialize<Item>("{\"request_id\":\"r2\",\"colour\":\"red\"}", SerializationMode.Strict));
        var after = Json.GetStatistics();

        // Uses differences rather than totals, so earlier calls don't matter: one failed strict
        // read adds one deserialization and one error.
        Assert.Equal((1L, 1L), (after.TotalErrors - before.TotalErrors, after.TotalDeserializations - before.TotalDeserializations));
    }

    [Fact]
    public void Converters_read_iso_offsets_and_go_zero_time_and_reject_non_numbers()
    {
        // 12:20:30 at +02:00 is 10:20:30 UTC, and the converter returns it with Utc kind.
        var iso = Json.Deserialize<Item>("{\"created\":\"2024-05-01T12:20:30+02:00\"}");

        Assert.Equal(new DateTime(2024, 5, 1, 10, 20, 30, DateTimeKind.Utc), iso.Created);
        Assert.Equal(DateTimeKind.Utc, iso.Created.Kind);
        // An empty date string reads as DateTime.MinValue, and a default date is written as an
        // empty string.
        Assert.Equal(DateTime.MinValue, Json.Deserialize<Item>("{\"created\":\"\"}").Created);
        Assert.Contains("\"created\":\"\"", Json.Serialize(new Item()));
        // A boolean where a decimal is expected comes back wrapped in
        // CalrezoSerializationException.
        Assert.Throws<CalrezoSerializationException>(() => Json.Deserialize<Item>("{\"price\":true}"));
    }

    [Fact]
    public void Default_mode_reads_a_date_with_an_offset_at_the_utc_instant_it_names()
    {
        // No converter attribute here, yet default mode still reads the plain DateTime at the UTC
        // instant its offset names.
        var at = Json.Deserialize<Dictionary<string, DateTime>>("{\"at\":\"2024-05-01T12:20:30+02:00\"}")["at"];

        Assert.Equal((new DateTime(2024, 5, 1, 10, 20, 30), DateTimeKind.Utc), (at, at.Kind));
    }
}
