/*
 * Builds and parses the bytes a workstation exchanges over the CT3 substream: whole SOI file
 * transfers and single SINCGARS EP messages. Every framed message goes through AppendMessage. Text
 * fields are space-padded by PadAscii and read back by PadAsciiToString. BuildSoiTransfer writes a
 * 37-byte header message, then the compressed image in data messages of at most 250 bytes, then
 * the four-byte EOF request. ParseSoiTransferStream walks the same framing back into one
 * SoiTransferData per header/EOF pair, and it requires each header to be closed by an EOF before
 * the next header starts.
 */
using System;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Services.Soi
{
    /// <summary>
    /// One SOI file as read back by the parser. The scalar fields come from the 37-byte header
    /// payload, and CompressedImage is the concatenation of that file's data message payloads.
    /// </summary>
    public sealed class SoiTransferData
    {
        public string FileName { get; set; } = string.Empty;
        public int TpStart { get; set; }
        public int TpEnd { get; set; }
        public string Edition { get; set; } = string.Empty;
        /// <summary>
        /// Holds the five 4-byte image sizes carried in the header, in header order.
        /// </summary>
        public int[] TpSizes { get; set; } = new int[5];
        public byte Classification { get; set; }
        public byte[] CompressedImage { get; set; } = Array.Empty<byte>();
    }

    /// <summary>
    /// The CT3 substream that moves SOI data and SINCGARS EP messages into a radio. Every
    /// message is 03 FF, a two-byte length (source ID + message ID + payload), the source
    /// ID, the message ID and the payload. An SOI file is a header message, data messages
    /// and the EOF request 02 98 00 00.
    /// </summary>
    public static class SoiCt3Transfer
    {
        /// <summary>
        /// The framing code writes and checks 03 FF as literal bytes rather than through this
        /// value.
        /// </summary>
        public const ushort CommandRequest = 0x03FF;
        public const byte SourceIdWorkstation = 0x82;
        public const byte SourceIdCt3 = 0x07;
        public const byte MessageIdSoiHeader = 0xD8;
        public const byte MessageIdSoiData = 0xD9;
        public const ushort EofRequest = 0x0298;               // 02 98 00 00
        public const byte MessageIdHopset = 0xC6;
        public const byte MessageIdLockout = 0xC7;
        public const byte MessageIdScFrequency = 0xDA;
        public const byte MessageIdCueFrequency = 0xDB;
        /// <summary>
        /// An image is cut into chunks of this size, so a 600-byte image goes out as data messages
        /// of 250, 250 and 100 bytes.
        /// </summary>
        public const int MaxSoiDataChunk = 250;                // message data max 250 octets

        /// <summary>Edition(2)+TPS(3)+TPE(3): "BA021001.SOI".</summary>
        public static string BuildSoiFileName(string edition, int tpStart, int tpEnd)
            => $"{edition}{tpStart:D3}{tpEnd:D3}.SOI";

        /// <summary>
        /// The bytes a workstation writes to the CT3 substream: the SOI header message, the
        /// SOI data messages and the EOF request.
        /// </summary>
        public static byte[] BuildSoiTransfer(string edition, int tpStart, int tpEnd, int[] headerTpSizes, byte classification, byte[] compressedImage, byte sourceId = SourceIdWorkstation)
        {
            // Both checks run before any output is built, so a bad argument yields no partial
            // stream.
            if (compressedImage == null) throw new ArgumentNullException(nameof(compressedImage));
            if (headerTpSizes == null || headerTpSizes.Length != 5) throw new ArgumentException("Five time-period sizes are required.", nameof(headerTpSizes));

            // The extra 128 bytes are only a capacity hint for the header, the framing bytes and
            // the EOF; the list still grows past it if needed.
            var output = new List<byte>(compressedImage.Length + 128);
            var fileName = BuildSoiFileName(edition, tpStart, tpEnd);

            // SOI header payload
            var header = new List<byte>(37);
            // Header layout is name(12), TP start(1), TP end(1), edition(2), five sizes(20) and
            // classification(1), which is 37 bytes, the exact size the parser demands. The name is
            // cut to 12 characters, so an edition longer than two characters pushes the ".SOI"
            // suffix out of it.
            header.AddRange(PadAscii(fileName, 12));               // file name
            // Only the low byte is kept, so TP values above 255 wrap.
            header.Add((byte)tpStart);
            header.Add((byte)tpEnd);
            header.AddRange(PadAscii(edition, 2));
            // 5 x 4-byte little-endian TP image sizes
            foreach (var size in headerTpSizes)
            {
                // Little-endian order, so a size of 0x00012345 is written as 45 23 01 00.
                header.Add((byte)(size & 0xFF));
                header.Add((byte)((size >> 8) & 0xFF));
                header.Add((byte)((size >> 16) & 0xFF));
                header.Add((byte)((size >> 24) & 0xFF));
            }
            header.Add(classification);

            // The header message gets a length field of 2 + 37 = 39 (00 27).
            AppendMessage(output, MessageIdSoiHeader, header, sourceId);

            // SOI data: up to 250 octets per message
            for (int offset = 0; offset < compressedImage.Length; offset += MaxSoiDataChunk)
            {
                // Only the last chunk can be shorter than 250 bytes. An empty image produces no
                // data messages at all, and the parser refuses such a stream at the EOF check.
                int count = Math.Min(MaxSoiDataChunk, compressedImage.Length - offset);
                var payload = new byte[count];
                Array.Copy(compressedImage, offset, payload, 0, count);
                AppendMessage(output, MessageIdSoiData, payload, sourceId);
            }

            // SOI EOF request ends the file
            output.Add(0x02);
            output.Add(0x98);
            output.Add(0x00);
            output.Add(0x00);

            return output.ToArray();
        }

        /// <summary>
        /// Whether a byte stream looks like a SOI transfer: it starts with a 03 FF CT3
        /// message carrying the SOI header message.
        /// </summary>
        public static bool LooksLikeSoiTransfer(byte[] data)
            => data != null && data.Length >= 6
               && data[0] == 0x03 && data[1] == 0xFF && data[5] == MessageIdSoiHeader;

        /// <summary>
        /// Parse an SOI transfer byte stream (as written to the CT3 substream): each file is
        /// an SOI header message, SOI data messages and the 02 98 00 00 EOF request; 00 00 00 00
        /// ends the stream. Messages with other IDs are skipped by their length.
        /// </summary>
        public static List<SoiTransferData> ParseSoiTransferStream(byte[] stream)
        {
            // Ten bytes is the smallest accepted input; anything shorter is rejected before
            // parsing starts.
            if (stream == null || stream.Length < 10)
                throw new ArgumentException("Not a SOI transfer stream.", nameof(stream));

            var result = new List<SoiTransferData>();
            // current is null between files. imageData gathers the data payloads of the open file
            // and is replaced after each EOF.
            SoiTransferData? current = null;
            var imageData = new List<byte>();

            int offset = 0;
            while (offset < stream.Length)
            {
                // This test must come before the 03 FF test because the EOF carries no message
                // framing. Only 02 98 is matched, and the following two bytes are skipped unread.
                if (offset + 4 <= stream.Length && stream[offset] == 0x02 && stream[offset + 1] == 0x98)
                {
                    if (current == null || imageData.Count == 0)
                        throw new ArgumentException("SOI EOF request with no file data before it.", nameof(stream));
                    current.CompressedImage = imageData.ToArray();
                    result.Add(current);
                    current = null;
                    imageData = new List<byte>();
                    offset += 4;
                    continue;
                }
                // Four zero bytes end parsing, and any bytes after them are ignored.
                if (offset + 4 <= stream.Length
                    && stream[offset] == 0x00 && stream[offset + 1] == 0x00
                    && stream[offset + 2] == 0x00 && stream[offset + 3] == 0x00)
                    break; // end-of-data

                // At least six bytes are needed to read the length, source ID and message ID.
                if (offset + 6 > stream.Length || stream[offset] != 0x03 || stream[offset + 1] != 0xFF)
                    throw new ArgumentException($"Not a CT3 message at offset {offset} (expected the 0x03FF command request).", nameof(stream));

                // The length is big-endian and covers the source ID, the message ID and the
                // payload. For example, 00 27 means 39, so the whole message spans 4 + 39 = 43
                // bytes. A value below 2 could not even hold the two ID bytes.
                int length = (stream[offset + 2] << 8) | stream[offset + 3];
                if (length < 2 || offset + 4 + length > stream.Length)
                    throw new ArgumentException($"Invalid message length at offset {offset} (truncated?).", nameof(stream));
                // The source ID at offset + 4 is read past without any check.
                byte messageId = stream[offset + 5];
                // The range yields length − 2 payload bytes, from just after the message ID to the
                // end of the message.
                var payload = stream[(offset + 6)..(offset + 4 + length)];

                // Messages with any other ID match no case and are stepped over by their length.
                switch (messageId)
                {
                    case MessageIdSoiHeader:
                        if (current != null)
                            throw new ArgumentException("A new SOI header starts before the previous file's EOF request.", nameof(stream));
                        if (payload.Length != 37)
                            throw new ArgumentException($"SOI header payload is {payload.Length} bytes (expected 37).", nameof(stream));
                        current = new SoiTransferData
                        {
                            FileName = PadAsciiToString(payload, 0, 12),
                            TpStart = payload[12],
                            TpEnd = payload[13],
                            Edition = PadAsciiToString(payload, 14, 2),
                            Classification = payload[36]
                        };
                        for (int i = 0; i < 5; i++)
                        {
                            // The five sizes occupy payload bytes 16 to 35, mirroring the
                            // builder's layout.
                            int p = 16 + i * 4;
                            current.TpSizes[i] = payload[p] | (payload[p + 1] << 8) | (payload[p + 2] << 16) | (payload[p + 3] << 24);
                        }
                        break;
                    case MessageIdSoiData:
                        if (current == null)
                            throw new ArgumentException("SOI data message before the SOI header.", nameof(stream));
                        imageData.AddRange(payload);
                        break;
                }
                offset += 4 + length;
            }
            // An open file at the end means the last header never received its EOF request.
            if (current != null)
                throw new ArgumentException("The stream ends inside a SOI file (no EOF request) - truncated?", nameof(stream));
            if (result.Count == 0)
                throw new ArgumentException("The stream carries no SOI files.", nameof(stream));
            return result;
        }

        /// <summary>Parse a stream carrying exactly one SOI file (the common case).</summary>
        public static SoiTransferData ParseSoiTransfer(byte[] stream)
        {
            // All validation happens in the stream parser; this wrapper only adds the single-file
            // check.
            var files = ParseSoiTransferStream(stream);
            if (files.Count != 1)
                throw new ArgumentException($"The stream carries {files.Count} SOI files - use ParseSoiTransferStream.", nameof(stream));
            return files[0];
        }

        /// <summary>
        /// Stops at the first space or NUL, so the padding is dropped but so is anything after an
        /// embedded space. For example, "BA 1" reads back as "BA". Each byte becomes a char by its
        /// numeric value.
        /// </summary>
        private static string PadAsciiToString(byte[] source, int offset, int length)
        {
            var sb = new System.Text.StringBuilder(length);
            for (int i = 0; i < length && offset + i < source.Length; i++)
            {
                char c = (char)source[offset + i];
                if (c == ' ' || c == '\0') break;
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One EP CT3 message (hopset, common lockout, SC frequency or cue frequency):
        /// text ID(16)+designator(4)+suffix(1)+radio type(1)+count(1)+cells(16 each).
        /// </summary>
        public static byte[] BuildEpMessage(byte messageId, string textId, string designator, byte suffix, byte radioType,
            IReadOnlyList<byte[]> cells, byte sourceId = SourceIdWorkstation)
        {
            // Only the four EP message IDs are accepted; the SOI header and data IDs are rejected
            // here.
            if (messageId != MessageIdHopset && messageId != MessageIdLockout
                && messageId != MessageIdScFrequency && messageId != MessageIdCueFrequency)
                throw new ArgumentOutOfRangeException(nameof(messageId));
            if (cells == null || cells.Count < 1 || cells.Count > 4)
                throw new ArgumentException("One to four cells are required.", nameof(cells));
            foreach (var cell in cells)
                if (cell.Length != 16) throw new ArgumentException("Every cell must be 16 bytes.", nameof(cells));

            // The fixed part is 16 + 4 + 1 + 1 + 1 = 23 bytes. With four cells the payload is 23 +
            // 64 = 87 bytes, and the length field is 89 (00 59).
            var payload = new List<byte>(64);
            payload.AddRange(PadAscii(textId, 16));
            payload.AddRange(PadAscii(designator, 4));
            payload.Add(suffix);
            payload.Add(radioType);
            // The cell count is written so a reader knows how many 16-byte cells follow, from one
            // to four.
            payload.Add((byte)cells.Count);
            foreach (var cell in cells)
                payload.AddRange(cell);

            var output = new List<byte>(payload.Count + 8);
            AppendMessage(output, messageId, payload, sourceId);
            return output.ToArray();
        }

        /// <summary>
        /// Fills with spaces, then copies as many ASCII bytes as fit, so longer text is truncated
        /// and null text becomes all spaces. Encoding.ASCII turns characters outside ASCII into
        /// '?'.
        /// </summary>
        private static byte[] PadAscii(string text, int length)
        {
            byte[] output = new byte[length];
            Array.Fill(output, (byte)' ');
            var ascii = System.Text.Encoding.ASCII.GetBytes(text ?? string.Empty);
            Array.Copy(ascii, output, Math.Min(ascii.Length, length));
            return output;
        }

        /// <summary>
        /// Appends one message: 03 FF + MSG_LENGTH + SOURCE_ID + MSG_ID + payload, where
        /// MSG_LENGTH counts SOURCE_ID, MSG_ID and the payload.
        /// </summary>
        private static void AppendMessage(List<byte> output, byte messageId, IReadOnlyList<byte> payload, byte sourceId)
        {
            // The length counts the source ID and message ID bytes in addition to the payload.
            int lenValue = 2 + payload.Count;
            output.Add(0x03);
            output.Add(0xFF);
            // Big-endian, high byte first, matching how the parser reads it.
            output.Add((byte)(lenValue >> 8));
            output.Add((byte)(lenValue & 0xFF));
            output.Add(sourceId);
            output.Add(messageId);
            output.AddRange(payload);
        }
    }
}
