using System.Globalization;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Date and CRC helpers for the mission plan's MIDS JTRS tags. Times count whole seconds since
/// 2000-01-01 00:00, the epoch of the tag's Start Time field.
/// </summary>
public static class MissionAssist
{
    private static readonly DateTime Y2k = new(2000, 1, 1);

    /// <summary>
    /// Seconds from 2000-01-01 to the given date, written MM/dd/yyyy as the current culture writes
    /// that pattern; 0 (operator controlled) when the text is no date.
    /// </summary>
    public static long DateSinceY2k(string date)
    {
        return DateTime.TryParseExact(date, "MM/dd/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsed)
            ? (long)(parsed.Date - Y2k).TotalSeconds
            : 0;
    }

    /// <summary>
    /// The start of a daily segment: segment n begins on day n of the start date's month.
    /// </summary>
    public static long AddSegToMonth(string? startDate, int segmentNumber)
    {
        if (!DateTime.TryParse(startDate, out var start))
            return 0;
        var day = new DateTime(start.Year, start.Month, 1).AddDays(Math.Max(segmentNumber, 1) - 1);
        return DateSinceY2k(day.ToString("MM/dd/yyyy"));
    }

    /// <summary>The control tag CRC (CRC-16/CCITT-FALSE) over the tag bytes, high byte first.</summary>
    public static byte[] CRC16Calc(MIDSJTRSTag tag, int offset, int length)
    {
        ushort crc = CrcUtilities.CalculateCRC16CCITTFalse(ToBytes(tag), offset, length);
        return new[] { (byte)(crc >> 8), (byte)crc };
    }

    /// <summary>The overall tag CRC (CRC-32) over the tag bytes, high byte first.</summary>
    public static byte[] CRC32Calc(MIDSJTRSTag tag, int offset, int length)
    {
        uint crc = CrcUtilities.CalculateCRC32IEEE8023(ToBytes(tag), offset, length);
        return new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
    }

    /// <summary>The tag's fields in wire order, as the mission plan writes them.</summary>
    private static byte[] ToBytes(MIDSJTRSTag tag)
    {
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(tag.InternalJTRSKeyId);
            writer.Write(new[] { tag.KeyFunction, tag.Classification, tag.Compartment, tag.CEAAffiliation });
            writer.Write(tag.WaveFormInstance);
            writer.Write(tag.KeySlotReferenceId);
            writer.Write(tag.StartTime);
            writer.Write(new[] { tag.CryptoControlMethod, tag.WaveFormAffiliation, tag.UpdateControlMethod, tag.UpdateCount });
            writer.Write(tag.ControlTagCRC);
            writer.Write(tag.JTRSKeyId);
            writer.Write(tag.DataSource);
            writer.Write(tag.ECUKekId);
            writer.Write(tag.ShortTitle);
            writer.Write(tag.Edition);
            writer.Write(tag.Register);
            writer.Write(tag.SegmentNumber);
            writer.Write(tag.TextField);
            writer.Write(tag.OverallCRC);
        }
        return stream.ToArray();
    }
}
