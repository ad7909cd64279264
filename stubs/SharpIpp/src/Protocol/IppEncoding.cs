// Part of the SharpIpp stand-in: the IPP/1.1 message encoding of RFC 8010 (section 3), big-endian throughout.
// A request is version, operation-id, request-id, then attribute groups, each attribute written as value-tag,
// name-length, name, value-length, value; further values of an attribute carry an empty name.
using System.Buffers.Binary;
using System.Text;
using SharpIpp.Protocol.Models;

namespace SharpIpp.Protocol;

static class IppEncoding
{
    // Delimiter tags (RFC 8010, 3.5.1).
    const byte OperationAttributesTag = 0x01;
    const byte EndOfAttributesTag = 0x03;
    const byte PrinterAttributesTag = 0x04;

    // Value tags (RFC 8010, 3.5.2; collections: RFC 8010, 3.1.6).
    const byte Integer = 0x21;
    const byte Boolean = 0x22;
    const byte Enum = 0x23;
    const byte OctetString = 0x30;
    const byte DateTime = 0x31;
    const byte Resolution = 0x32;
    const byte RangeOfInteger = 0x33;
    const byte BegCollection = 0x34;
    const byte TextWithLanguage = 0x35;
    const byte NameWithLanguage = 0x36;
    const byte EndCollection = 0x37;
    const byte NameWithoutLanguage = 0x42;
    const byte Keyword = 0x44;
    const byte Uri = 0x45;
    const byte Charset = 0x47;
    const byte NaturalLanguage = 0x48;
    const byte MemberAttrName = 0x4A;

    internal static byte[] EncodeGetPrinterAttributes(ushort operationId, int requestId, System.Uri printerUri, string? requestingUserName, string[]? requestedAttributes)
    {
        using var stream = new MemoryStream();
        stream.WriteByte(1); // version 1.1
        stream.WriteByte(1);
        WriteUInt16(stream, operationId);
        WriteInt32(stream, requestId);

        stream.WriteByte(OperationAttributesTag);
        // attributes-charset and attributes-natural-language come first, in this order (RFC 8011, 4.1.4).
        WriteAttribute(stream, Charset, "attributes-charset", "utf-8");
        WriteAttribute(stream, NaturalLanguage, "attributes-natural-language", "en");
        WriteAttribute(stream, Uri, "printer-uri", printerUri.AbsoluteUri);
        if (!string.IsNullOrEmpty(requestingUserName))
        {
            WriteAttribute(stream, NameWithoutLanguage, "requesting-user-name", requestingUserName);
        }

        if (requestedAttributes is { Length: > 0 })
        {
            for (var i = 0; i < requestedAttributes.Length; i++)
            {
                WriteAttribute(stream, Keyword, i == 0 ? "requested-attributes" : "", requestedAttributes[i]);
            }
        }

        stream.WriteByte(EndOfAttributesTag);
        return stream.ToArray();
    }

    internal static IppResponseMessage DecodeResponse(byte[] data)
    {
        var offset = 0;
        Need(data, offset, 8);
        // Bytes 0-1 are the version; 4-7 the request-id.
        var statusCode = (IppStatusCode)BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(2));
        offset = 8;

        var sections = new List<IppSection>();
        var printerAttributes = new Dictionary<string, List<IppValue>>();
        IppSection? section = null;
        Dictionary<string, List<IppValue>> group = new();
        List<IppValue>? attribute = null;
        // Open collections, innermost on top, each with the member whose values are being read.
        var open = new Stack<(IppValue collection, List<IppValue>? member)>();

        while (true)
        {
            Need(data, offset, 1);
            var tag = data[offset++];
            if (tag == EndOfAttributesTag)
            {
                break;
            }

            if (tag <= 0x0F)
            {
                // A delimiter tag starts the next attribute group.
                section = new IppSection();
                sections.Add(section);
                group = tag == PrinterAttributesTag ? printerAttributes : new();
                attribute = null;
                open.Clear();
                continue;
            }

            var name = Encoding.UTF8.GetString(ReadField(data, ref offset));
            var raw = ReadField(data, ref offset);
            if (section is null)
            {
                throw new InvalidDataException("IPP response has an attribute outside any attribute group");
            }

            var value = DecodeValue(tag, raw);
            section.Attributes.Add(new IppAttribute(name, value));

            if (open.Count == 0)
            {
                if (name.Length > 0)
                {
                    attribute = new List<IppValue>();
                    group[name] = attribute;
                }

                if (attribute is null)
                {
                    continue;
                }

                var item = new IppValue(value);
                attribute.Add(item);
                if (tag == BegCollection)
                {
                    item.Members = new();
                    open.Push((item, null));
                }

                continue;
            }

            var (collection, member) = open.Pop();
            if (tag == EndCollection)
            {
                continue;
            }

            if (tag == MemberAttrName)
            {
                member = new List<IppValue>();
                collection.Members![value as string ?? ""] = member;
                open.Push((collection, member));
                continue;
            }

            var memberValue = new IppValue(value);
            member?.Add(memberValue);
            open.Push((collection, member));
            if (tag == BegCollection)
            {
                memberValue.Members = new();
                open.Push((memberValue, null));
            }
        }

        return new IppResponseMessage(statusCode, sections, printerAttributes);
    }

    static object? DecodeValue(byte tag, byte[] raw)
    {
        switch (tag)
        {
            case Integer:
            case Enum:
                return raw.Length == 4 ? BinaryPrimitives.ReadInt32BigEndian(raw) : null;
            case Boolean:
                return raw.Length == 1 ? raw[0] != 0 : null;
            case DateTime when raw.Length == 11:
            {
                // year, month, day, hour, minutes, seconds, deci-seconds, direction from UTC, hours, minutes (RFC 2579).
                var offset = new TimeSpan(raw[9], raw[10], 0);
                return new DateTimeOffset(BinaryPrimitives.ReadUInt16BigEndian(raw), raw[2], raw[3], raw[4], raw[5], raw[6], raw[7] * 100,
                    raw[8] == (byte)'-' ? -offset : offset);
            }
            // Resolution and rangeOfInteger become text here, such as 600x600dpi or 1-99, where
            // SharpIpp's own decoder gives its Resolution and Range values.
            case Resolution when raw.Length == 9:
                return $"{BinaryPrimitives.ReadInt32BigEndian(raw)}x{BinaryPrimitives.ReadInt32BigEndian(raw.AsSpan(4))}{(raw[8] == 3 ? "dpi" : "dpcm")}";
            case RangeOfInteger when raw.Length == 8:
                return $"{BinaryPrimitives.ReadInt32BigEndian(raw)}-{BinaryPrimitives.ReadInt32BigEndian(raw.AsSpan(4))}";
            // The natural-language part is dropped here; SharpIpp keeps it together with the text.
            case TextWithLanguage:
            case NameWithLanguage:
            {
                // natural-language length and text, then the string's length and text.
                var at = 0;
                ReadField(raw, ref at);
                return Encoding.UTF8.GetString(ReadField(raw, ref at));
            }
            case OctetString:
            case >= 0x41 and <= 0x4A:
                return Encoding.UTF8.GetString(raw);
            default:
                // Out-of-band values (unsupported, unknown, no-value), collection delimiters, types not decoded.
                return null;
        }
    }

    static byte[] ReadField(byte[] data, ref int offset)
    {
        Need(data, offset, 2);
        var length = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(offset));
        offset += 2;
        Need(data, offset, length);
        var field = data.AsSpan(offset, length).ToArray();
        offset += length;
        return field;
    }

    static void Need(byte[] data, int offset, int count)
    {
        if (offset + count > data.Length)
        {
            throw new InvalidDataException("IPP response ends early");
        }
    }

    static void WriteAttribute(Stream stream, byte tag, string name, string value)
    {
        stream.WriteByte(tag);
        WriteField(stream, Encoding.UTF8.GetBytes(name));
        WriteField(stream, Encoding.UTF8.GetBytes(value));
    }

    static void WriteField(Stream stream, byte[] bytes)
    {
        WriteUInt16(stream, (ushort)bytes.Length);
        stream.Write(bytes);
    }

    static void WriteUInt16(Stream stream, ushort value)
    {
        Span<byte> buffer = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(buffer, value);
        stream.Write(buffer);
    }

    static void WriteInt32(Stream stream, int value)
    {
        Span<byte> buffer = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(buffer, value);
        stream.Write(buffer);
    }
}
