using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace FRStack.OWIN
{
    /// <summary>
    /// Writes a reply object as text/plain: its text form, UTF-8.
    /// </summary>
    public class PlainTextMediaTypeFormatter : MediaTypeFormatter
    {
        public PlainTextMediaTypeFormatter()
        {
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/plain"));
            SupportedEncodings.Add(new UTF8Encoding(false));
        }

        public override bool CanReadType(Type type)
        {
            return false;
        }

        public override bool CanWriteType(Type type)
        {
            return true;
        }

        public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            // The controllers declare object, so the formatter is chosen before the value is known:
            // a reply that is not a string is handed on here as JSON.
            if (value != null && !(value is string))
            {
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                return new JsonMediaTypeFormatter().WriteToStreamAsync(type, value, writeStream, content, transportContext);
            }
            var bytes = SelectCharacterEncoding(content?.Headers).GetBytes(value?.ToString() ?? string.Empty);
            return writeStream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
