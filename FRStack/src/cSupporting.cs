/*
 * Provides two display and storage helpers. The first is a Json.NET converter that writes
 * IPAddress values as text and reads them back with IPAddress.Parse. The second is an extension
 * method that renders a FlexLib Memory as one '|'-separated line of "Label: value" fields,
 * returning an empty string if formatting fails.
 */
using System;
using Newtonsoft.Json;
using System.Net;
using Newtonsoft.Json.Linq;
using Flex.Smoothlake.FlexLib;

internal sealed class JsonIPAddressConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        // IPAddress.Loopback and the other static addresses are a subclass on some runtimes.
        return typeof(IPAddress).IsAssignableFrom(objectType);
    }

    public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Writes the address's string form, which ReadJson parses back.
        writer.WriteValue(value.ToString());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        // A non-string token fails the cast, and a null or malformed string makes IPAddress.Parse
        // throw.
        return IPAddress.Parse((string)reader.Value);
    }
}

public static class RadioMemoryFormatter
{
    public static string ToDisplayString(this Memory mem)
    {
        string display;
        try
        {
            // The DX Call field shows mem.Owner and the Repeater ID field shows mem.Name. A Freq
            // of 0 or less leaves Mem Freq empty; otherwise it has six decimals, so 14.25 gives
            // 14.250000. Slot {7} adds a Repeater Offset field only when the direction is not
            // Simplex, and any direction other than Simplex or Down prints Plus. The last two
            // slots print the filter low and high edges joined by '|'.
            string summary = string.Format("Group: {0}|DX Call: {1}|Repeater ID: {2}|" +
                                         "Mem Freq: {3}|Mode: {4}|Tune Step: {5}|Offset Direction: {6}{7}|Tone Mode: {8}|Tone Value: {9}|" +
                                         "Squelch: {10}|Level: {11}|Filter: {12}|{13}",
                                                                    mem.Group, mem.Owner,
                                                                    string.IsNullOrEmpty(mem.Name) ? string.Empty : string.Format("{0}", mem.Name),
                                                                    mem.Freq > 0 ? string.Format("{0:f6}", mem.Freq) : string.Empty,
                                                                    mem.Mode, mem.Step,
                                                                    mem.OffsetDirection == FMTXOffsetDirection.Simplex ? "Simplex" :
                                                                    (mem.OffsetDirection == FMTXOffsetDirection.Down ? "Minus" : "Plus"),
                                                                    mem.OffsetDirection == FMTXOffsetDirection.Simplex ? string.Empty : "|Repeater Offset: " + mem.RepeaterOffset.ToString("f6"),
                                                                    mem.ToneMode, mem.ToneValue,
                                                                    mem.SquelchOn ? "On" : "Off", mem.SquelchLevel, mem.RXFilterLow, mem.RXFilterHigh);
            string modes = string.Empty;
            // Only DIGL, DIGU and RTTY add fields, and the RTTY Offset label shows RTTYShift.
            switch (mem.Mode)
            {
                case "DIGL":
                    modes = string.Format("|DIGL Offset: {0}", mem.DIGLOffset);
                    break;
                case "DIGU":
                    modes = string.Format("|DIGU Offset: {0}", mem.DIGUOffset);
                    break;
                case "RTTY":
                    modes = string.Format("|RTTY Mark: {0}|RTTY Offset: {1}", mem.RTTYMark, mem.RTTYShift);
                    break;
            }
            display = summary + modes;
        }
        catch
        {
            // Any exception while formatting yields an empty string instead of propagating to the
            // caller.
            display = string.Empty;
        }
        return display;
    }
}
