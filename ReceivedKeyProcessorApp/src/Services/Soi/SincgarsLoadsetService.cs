using System;
using System.Collections.Generic;
using System.Linq;

namespace ReceivedKeyProcessorApp.Services.Soi
{
    /// <summary>
    /// One SINCGARS net's lockout content within a loadset.
    /// </summary>
    public sealed class SincgarsNetDefinition
    {
        /// <summary>Net identifier.</summary>
        public int NetId { get; set; }

        public string NetName { get; set; } = string.Empty;

        /// <summary>Lockout window, or -1 when not set.</summary>
        public int WindowFirst { get; set; } = -1;

        public int WindowLast { get; set; } = -1;

        /// <summary>
        /// Additional lockout runs beyond the window.
        /// </summary>
        public List<SincgarsHopsetCodec.LockoutRun> Lockouts { get; set; } = new();

        /// <summary>TSK value, written to both TSK records of the net.</summary>
        public byte[] Tsk { get; set; } = new byte[16];

        public string TskName { get; set; } = string.Empty;

        /// <summary>Transec EP identifier.</summary>
        public int EpId { get; set; } = 1;

        /// <summary>
        /// The encoded hopset for this net, 64 bytes (four 16-byte cells). When null it's
        /// encoded from NetId/Window/Lockouts.
        /// </summary>
        public byte[] CellSet { get; set; }

        public string TekDesignator { get; set; } = string.Empty;

        public string KekDesignator { get; set; } = string.Empty;
    }

    /// <summary>
    /// RBECS loadsets for SINCGARS radios, and the CT3 messages that carry their hopsets
    /// and common lockouts (coded by SincgarsHopsetCodec).
    /// </summary>
    public static class SincgarsLoadsetService
    {
        /// <summary>
        /// Build an LST file image from a SINCGARS loadset: the common lockouts, then one
        /// Net Lockout section per net.
        /// </summary>
        public static byte[] BuildLstFile(string filename, string[] keynames,
            IReadOnlyList<SincgarsNetDefinition> nets,
            IReadOnlyList<RbecsCommonLockout>? commonLockouts = null)
        {
            // The six key names are copied, so later changes to the caller's array do not reach
            // the file.
            if (keynames == null || keynames.Length != 6)
                throw new ArgumentException("Exactly six key names are required.", nameof(keynames));

            var lst = new RbecsLstFile
            {
                Filename  = filename ?? string.Empty,
                Keynames  = keynames.ToArray(),
            };

            // Common lockouts go in before any net section, which gives the file its order of
            // common lockouts first, then one Net Lockout section per net.
            if (commonLockouts != null)
                foreach (var common in commonLockouts)
                    lst.CommonLockouts.Add(common);

            foreach (var net in nets ?? Array.Empty<SincgarsNetDefinition>())
            {
                // Use the original coded cell set when present; otherwise encode it
                // from the net definition.
                var codes = net.CellSet
                    ?? SincgarsHopsetCodec.EncodeNetSet(net.NetId, net.WindowFirst,
                                                        net.WindowLast, net.Lockouts);

                // The hopset is carried as a four-cell lockout record.
                var hopsetCommon = new RbecsCommonLockout { Tag = RbecsTag.Generate(RbecsTagType.Hopset, 1) };
                // CellSet or the encoded set has to be at least 64 bytes, since each of the four
                // cells takes 16 bytes at offsets 0, 16, 32 and 48. A shorter array makes
                // Array.Copy throw.
                for (int i = 0; i < 4; i++)
                {
                    var cell = new RbecsCell();
                    Array.Copy(codes, i * 16, cell.Bytes, 0, 16);
                    hopsetCommon.Cells.Add(cell);
                }

                // The net section reuses the hopset record's tag and cell list rather than copying
                // them, so both refer to the same cells.
                var netLockout = new RbecsNetLockout
                {
                    Tag         = hopsetCommon.Tag,
                    Cells       = hopsetCommon.Cells,
                    NetName     = net.NetName ?? string.Empty,
                    Tsk1        = new RbecsTskRecord { Tag = RbecsTag.Generate(RbecsTagType.Transec, 1), Tsk = net.Tsk ?? new byte[16], Footer = 73, Name = net.TskName ?? string.Empty, Version2 = true },
                    Tsk2        = new RbecsTskRecord { Tag = RbecsTag.Generate(RbecsTagType.Transec, 1), Tsk = net.Tsk ?? new byte[16], Footer = 78, Name = net.TskName ?? string.Empty, Version2 = true },
                };

                lst.NetLockouts.Add(netLockout);
            }

            return lst.Build();
        }

        /// <summary>
        /// The CT3 message that loads one net's hopset onto a SINCGARS radio (message C6h,
        /// four 16-byte cells).
        /// </summary>
        public static byte[] BuildHopsetMessage(SincgarsNetDefinition net, string? designator = null,
            byte suffix = 0, byte radioType = 0)
        {
            // This is the same fallback BuildLstFile uses, so a net gives the same cells in the
            // file and in the C6h message.
            var codes = net.CellSet
                ?? SincgarsHopsetCodec.EncodeNetSet(net.NetId, net.WindowFirst, net.WindowLast, net.Lockouts);
            // Take and Skip never throw on a short set. A CellSet under 64 bytes gives a cell
            // shorter than 16 bytes, and BuildEpMessage rejects that.
            var cellSets = new[]
            {
                codes.Take(16).ToArray(),
                codes.Skip(16).Take(16).ToArray(),
                codes.Skip(32).Take(16).ToArray(),
                codes.Skip(48).Take(16).ToArray(),
            };
            // With no designator the message uses "H000". PadAscii pads it or cuts it to four
            // bytes.
            return SoiCt3Transfer.BuildEpMessage(SoiCt3Transfer.MessageIdHopset, net.NetName ?? string.Empty,
                designator ?? "H000", suffix, radioType, cellSets);
        }

        /// <summary>The CT3 message for one 64-byte common-lockout cell set (C7h).</summary>
        public static byte[] BuildLockoutMessage(string textId, byte[] commonCellSet,
            string? designator = null, byte suffix = 0, byte radioType = 0)
        {
            // The 64-byte check means the four slices below are always exactly 16 bytes each.
            if (commonCellSet == null || commonCellSet.Length != 64)
                throw new ArgumentException("A common lockout is one 64-byte cell set.", nameof(commonCellSet));
            var cellSets = new[]
            {
                commonCellSet.Take(16).ToArray(),
                commonCellSet.Skip(16).Take(16).ToArray(),
                commonCellSet.Skip(32).Take(16).ToArray(),
                commonCellSet.Skip(48).Take(16).ToArray(),
            };
            return SoiCt3Transfer.BuildEpMessage(SoiCt3Transfer.MessageIdLockout, textId ?? string.Empty,
                designator ?? "L000", suffix, radioType, cellSets);
        }

        /// <summary>
        /// Build the common lockout records from the 64-byte cell sets (four 16-byte cells
        /// each) of the active sets, plus optional standalone records from the L7 and L8 keys.
        /// </summary>
        public static IReadOnlyList<RbecsCommonLockout> BuildCommonSection(byte[][] commonSets, int activeCount,
            byte[]? l7, byte[]? l8)
        {
            var result = new List<RbecsCommonLockout>();

            // One record per active 64-byte cell set
            for (int i = 0; i < Math.Min(activeCount, commonSets.Length); i++)
            {
                var common = new RbecsCommonLockout
                {
                    Tag = RbecsTag.Generate(RbecsTagType.Lockout, (byte)(i + 1))
                };

                // Extract 4 cells from the 64-byte set
                for (int j = 0; j < 4; j++)
                {
                    var cell = new RbecsCell();
                    Array.Copy(commonSets[i], j * 16, cell.Bytes, 0, 16);
                    common.Cells.Add(cell);
                }

                result.Add(common);
            }

            // Add standalone common records
            byte seq = (byte)(Math.Min(activeCount, commonSets.Length) + 1);

            if (l7 != null)
            {
                result.Add(BuildSingleCommon(l7, seq));
            }

            if (l8 != null)
            {
                result.Add(BuildSingleCommon(l8, (byte)(seq + 1)));
            }

            return result;
        }

        /// <summary>
        /// The set has to hold at least 64 bytes for the four 16-byte cells, or Array.Copy throws.
        /// </summary>
        private static RbecsCommonLockout BuildSingleCommon(byte[] set, byte sequence)
        {
            var common = new RbecsCommonLockout
            {
                Tag = RbecsTag.Generate(RbecsTagType.Lockout, sequence)
            };

            for (int j = 0; j < 4; j++)
            {
                var cell = new RbecsCell();
                Array.Copy(set, j * 16, cell.Bytes, 0, 16);
                common.Cells.Add(cell);
            }

            return common;
        }

        /// <summary>
        /// Parse an LST file and rebuild SINCGARS net definitions from its Net Lockout
        /// sections (each a 64-byte cell set = hopset).
        /// </summary>
        public static (string filename, string[] keynames, List<SincgarsNetDefinition> nets) ParseLstFile(byte[] lst)
        {
            var parsed = RbecsLstFile.Parse(lst);
            var nets = new List<SincgarsNetDefinition>();

            foreach (var netLockout in parsed.NetLockouts)
            {
                // Net Lockout section holds the full 64-byte cell set (4 cells x 16 bytes)
                var cellSet = new byte[64];
                // A section with fewer than four cells leaves the rest of the 64 bytes zero before
                // decoding.
                for (int i = 0; i < 4 && i < netLockout.Cells.Count; i++)
                {
                    Array.Copy(netLockout.Cells[i].Bytes, 0, cellSet, i * 16, 16);
                }

                var decoded = SincgarsHopsetCodec.DecodeSet(cellSet, true);

                // The rebuilt definition leaves CellSet null, so building again re-encodes from
                // NetId and the window. Lockouts, EpId and the designators are not restored, and
                // only Tsk1 is read back.
                nets.Add(new SincgarsNetDefinition
                {
                    NetId       = decoded.NetId,
                    NetName     = netLockout.NetName,
                    WindowFirst = decoded.WindowFirst,
                    WindowLast  = decoded.WindowLast,
                    Tsk         = (byte[])netLockout.Tsk1.Tsk.Clone(),
                    TskName     = netLockout.Tsk1.Name
                });
            }

            return (parsed.Filename, parsed.Keynames, nets);
        }
    }
}
