/*
 * Converts an IPEndPoint to a JSON object with Address and Port properties for Newtonsoft.Json,
 * and reads that shape back. The address goes through the given serializer, so any IPAddress
 * converter registered there decides its JSON form.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Net;

/// <summary>
/// Convenience class for conversion
/// </summary>
internal sealed class IPEndPointJsonConverter : JsonConverter
{
    /// <inheritdoc/>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(IPEndPoint);
    }

    /// <inheritdoc/>
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        var endpoint = (IPEndPoint)value!;
        var obj = new JObject();
        obj.Add("Address", JToken.FromObject(endpoint.Address, serializer));
        obj.Add("Port", endpoint.Port);
        obj.WriteTo(writer);
    }

    /// <inheritdoc/>
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var obj = JObject.Load(reader);
        var address = obj["Address"]!.ToObject<IPAddress>(serializer);
        var port = (int)obj["Port"]!;
        // A port outside 0 to 65535 makes the IPEndPoint constructor throw.
        var endpoint = new IPEndPoint(address!, port);
        return endpoint;
    }
}
