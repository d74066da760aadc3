using System;
using System.Collections.Generic;
using System.Text;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Encodes the 16-byte JMPS tag carried by the M07 IFF OTAD, and decides - purely from the
    /// ECU's equipment type and keying location - whether the DS-100 tag is suppressed and/or
    /// the M07 set's classification is forced to Secret.
    /// </summary>
    public static class JmpsTagEncoder
    {
        public const int TagLength = 16;

        /// <summary>
        /// The CM equipment types (exact, case-insensitive) and their tag byte-0 ids.
        /// </summary>
        public static readonly Dictionary<string, int> CmEquipmentTypeIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "CM-SDB2", 198 },       // 0xC6
            { "CM-MALD-N", 204 },     // 0xCC
            { "CM-JSM", 205 },        // 0xCD
            { "CM-SPEAR3", 206 },     // 0xCE
            { "CM-LRASM", 207 },      // 0xCF
            { "CM-JSOW", 208 },       // 0xD0
            { "CM-HARPOON-II", 211 }, // 0xD3
            { "Common CM", 220 },     // 0xDC
        };

        /// <summary>
        /// The tag byte-0 equipment-type id for <paramref name="equipmentType"/> (must start with "CM-",
        /// then exact, case-insensitive match against the names above), or null if it is not recognized.
        /// </summary>
        public static int? EquipmentTypeIdOf(string? equipmentType)
        {
            // The "CM-" prefix check means "Common CM" never resolves, even though it is in the
            // table.
            if (equipmentType == null || !equipmentType.StartsWith("CM-", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return CmEquipmentTypeIds.TryGetValue(equipmentType, out int id) ? id : null;
        }

        /// <summary>
        /// True when <paramref name="equipmentType"/> is CM-LRASM or CM-SPEAR3 AND the ECU's keying location
        /// starts with "W" (weapon-release location) - the DS-100 (BitNum 334) tag set is suppressed in
        /// this case.
        /// </summary>
        public static bool SuppressesDs100Tag(string equipmentType, string location)
        {
            // A location starting with "W" cannot also start with "R", so suppression and forced
            // Secret never both apply. An empty location gives false for both.
            return (string.Equals(equipmentType, "CM-LRASM", StringComparison.OrdinalIgnoreCase)
                || string.Equals(equipmentType, "CM-SPEAR3", StringComparison.OrdinalIgnoreCase))
                && location.StartsWith("W", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when <paramref name="equipmentType"/> is CM-LRASM or CM-SPEAR3 AND the ECU's keying location
        /// starts with "R" (release location) - the M07 keying set's classification is forced to Secret
        /// regardless of the operator's Classification Level setting.
        /// </summary>
        public static bool ForcesSecretClassification(string equipmentType, string location)
        {
            return (string.Equals(equipmentType, "CM-LRASM", StringComparison.OrdinalIgnoreCase)
                || string.Equals(equipmentType, "CM-SPEAR3", StringComparison.OrdinalIgnoreCase))
                && location.StartsWith("R", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the 16-byte JMPS tag for one ECU: byte 0 = equipment-type id (low byte);
        /// bytes 4-7 = the keying location name in ASCII, truncated to 4 and right-padded with spaces
        /// (all spaces when no name); bytes 8-11 = Effective date as day, month, then the year high byte
        /// first; bytes 12-15 = Expiration, same shape; bytes 1-3 = 0x00. A missing date leaves its
        /// bytes at 0x00.
        /// </summary>
        public static byte[] BuildJmpsTag(int equipTypeId, string? locationName, DateTime? effectiveDate, DateTime? expirationDate)
        {
            var tag = new byte[TagLength];
            // Only the low byte is kept, so an id above 255 wraps (for example 300 becomes 0x2C).
            tag[0] = (byte)(equipTypeId & 0xFF);

            if (!string.IsNullOrEmpty(locationName))
            {
                // ASCII encoding turns non-ASCII characters into '?'. Names longer than 4 bytes
                // are cut and shorter ones are padded.
                byte[] asciiBytes = Encoding.ASCII.GetBytes(locationName!);
                for (int i = 0; i < 4; i++)
                {
                    tag[4 + i] = i < asciiBytes.Length ? asciiBytes[i] : (byte)0x20; // pad with spaces
                }
            }
            else
            {
                tag[4] = tag[5] = tag[6] = tag[7] = 0x20;
            }

            if (effectiveDate != null)
            {
                DateTime d = effectiveDate.Value;
                tag[8] = (byte)d.Day;
                tag[9] = (byte)d.Month;
                // The year is stored high byte first. For example, 2024 = 0x07E8 is written as
                // 0x07, 0xE8. Day and month always fit in one byte.
                WriteSwappedWord(tag, 10, (ushort)d.Year);
            }

            if (expirationDate != null)
            {
                DateTime d = expirationDate.Value;
                tag[12] = (byte)d.Day;
                tag[13] = (byte)d.Month;
                WriteSwappedWord(tag, 14, (ushort)d.Year);
            }

            return tag;
        }

        private static void WriteSwappedWord(byte[] target, int offset, ushort value)
        {
            target[offset] = (byte)((value >> 8) & 0xFF);      // swap: high byte first
            target[offset + 1] = (byte)(value & 0xFF);         // then low byte
        }
    }
}
