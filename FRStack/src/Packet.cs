using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// One frame of the TCP command server: a header of four little-endian uint32 (flLength counts the
/// whole frame including the 16-byte header, then flSeq, flSource, flCode) and UTF-16LE text.
/// </summary>
public sealed class Packet
{
    private static int lastSeq;

    public uint flLength;
    public uint flSeq;
    public uint flSource;
    public uint flCode;
    public byte[] plContent;

    /// <summary>
    /// A reply frame carrying text, numbered with the next sequence number.
    /// </summary>
    public static Packet SequencedResponse(string text)
    {
        byte[] content = Encoding.Unicode.GetBytes(text ?? string.Empty);
        return new Packet
        {
            flLength = (uint)(16 + content.Length),
            flSeq = (uint)Interlocked.Increment(ref lastSeq),
            plContent = content
        };
    }

    public byte[] ToBuffer()
    {
        byte[] content = plContent ?? new byte[0];
        using (var stream = new MemoryStream())
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write((uint)(16 + content.Length));
            writer.Write(flSeq);
            writer.Write(flSource);
            writer.Write(flCode);
            writer.Write(content);
            writer.Flush();
            return stream.ToArray();
        }
    }
}
