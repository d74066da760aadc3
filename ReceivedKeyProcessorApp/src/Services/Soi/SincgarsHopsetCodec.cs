using System;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// Hopset cell-set codec for the SINCGARS VHF-FH radio.
///
/// A cell set is 64 bytes made of four 16-byte cells. The last byte of every cell is a
/// CRC-8 over its first 15 bytes. Cells hold either a channel bitmap or a list of
/// two-byte entries (single lockouts, perfect-length ranges, range pairs, block lockouts).
/// Net cell sets carry the 10-bit net ID and an optional frequency window in their first
/// cell.
/// </summary>
public static class SincgarsHopsetCodec
{
    public const int NumChannels = 2320;
    public const int CellsPerSet = 4;
    public const int CellBytes = 16;
    public const int SetBytes = 64;

    // First entry offset within a 16-byte cell; net cells carry the net header ahead of
    // the first entry.
    private const int CommonRow0EntryStart = 3;
    private const int NetRow0EntryStart = 7;
    private const int OtherRowEntryStart = 3;
    private const int LastEntryStart = 13;

    /// <summary>
    /// One lockout contribution to the arrangement: a run of channels that are locked out.
    /// Encoded with the smallest entry type that covers it exactly, falling back to a
    /// First/Last pair.
    /// </summary>
    public readonly struct LockoutRun(int first, int last)
    {
        public int First { get; } = first;
        public int Last { get; } = last;
    }

    /// <summary>
    /// Decodes a 64-byte cell set. Returns the set of locked-out channels and, for net
    /// sets, the net ID and frequency window.
    /// </summary>
    public static DecodedSet DecodeSet(byte[] set, bool netType)
    {
        if (set == null || set.Length != SetBytes)
            throw new ArgumentException("A cell set is exactly 64 bytes.", nameof(set));

        var result = new DecodedSet();
        // Frequency window (net header): channels outside [First..Last] are locked out.
        if (netType)
        {
            result.NetId = ((set[0] << 8) | set[1]) & 0x3ff;
            // A low nibble of 0Fh reads as 0. For example, set[3]=10h with a low nibble of 2 gives
            // 16 + 2*256 = 528.
            int iWinFirst = set[3] + ((set[4] & 0x0f) == 0x0f ? 0 : (set[4] & 0x0f)) * 256;
            // The last channel is the byte shifted up four bits plus the high nibble of set[4].
            // For example, set[5]=90h and a high nibble of Fh give 144*16 + 15 = 2319.
            int iWinLast = set[5] * 16 + (set[4] >> 4);
            // An all-zero window means no window is set, so WindowFirst and WindowLast stay at -1.
            if (iWinFirst != 0 || iWinLast != 0)
            {
                result.WindowFirst = iWinFirst;
                result.WindowLast = iWinLast;
                // The window locks out every channel below First and above Last. Explicit lockouts
                // below are added on top of it.
                for (int i = 0; i < iWinFirst && i < NumChannels; i++)
                    result.LockedOut[i] = true;
                for (int i = iWinLast + 1; i < NumChannels; i++)
                    result.LockedOut[i] = true;
            }
        }

        for (int iCell = 0; iCell < CellsPerSet; iCell++)
        {
            int iRow = iCell * CellBytes;
            // Bit 0 of a cell's first byte marks a bitmap cell. Net cell 0 always holds the net
            // header, so it is never read as a bitmap.
            if ((set[iRow] & 1) != 0 && (!netType || iCell != 0))
            {
                // Bitmap cell: a cleared bit marks a locked-out channel.
                int iIndex = iCell == 0 ? CommonRow0EntryStart : 2;
                // The start channel is (byte + 256 when the high bit of the byte before it is set)
                // * 8. For example, 0x80 and 0x05 give (5 + 256) * 8 = 2088.
                int iWordStart = (set[iRow + iIndex - 2] & 0x80) != 0 ? 256 : 0;
                int iCh = (set[iRow + iIndex - 1] + iWordStart) * 8;
                for (int iEntry = iIndex; iEntry < 15; iEntry++)
                {
                    for (int iBit = 0; iBit < 8; iBit++)
                    {
                        // Bits past channel 2319 are ignored, so the bitmap cannot index past
                        // LockedOut.
                        if ((set[iRow + iEntry] & (1 << iBit)) == 0 && iCh <= 2319)
                            result.LockedOut[iCh] = true;
                        iCh++;
                    }
                }
            }
            else
            {
                int iEntry = (netType && iCell == 0) ? NetRow0EntryStart : CommonRow0EntryStart;
                // The byte before the first entry is the block length that type 10 uses.
                int iPrev = set[iRow + iEntry - 1];
                int iRangeStart = -1;
                while (iEntry <= LastEntryStart)
                {
                    int iType = (set[iRow + iEntry] & 0xf0) >> 4;
                    int iDatum = set[iRow + iEntry] & 0x0f;
                    if (iDatum == 0x0f)
                        iDatum = 0;
                    // The entry 13h 20h reads as type 1, single lockout, at 3*256 + 32 = 800.
                    int pos = iDatum * 256 + set[iRow + iEntry + 1];
                    switch (iType)
                    {
                        // Type 0 only stores a start for a later type 12, 13 or 14 entry. That
                        // start carries across entries within the cell and is reset for each cell.
                        case 0: iRangeStart = pos; break;
                        case 1: Lock(result.LockedOut, pos, pos); break;
                        case 2: Lock(result.LockedOut, pos - 1, pos + 1); break;
                        case 3: Lock(result.LockedOut, pos - 2, pos + 2); break;
                        case 4: Lock(result.LockedOut, pos - 3, pos + 3); break;
                        case 5: Lock(result.LockedOut, pos - 4, pos + 4); break;
                        case 6: Lock(result.LockedOut, pos - 5, pos + 5); break;
                        case 7: Lock(result.LockedOut, pos - 16, pos + 16); break;
                        case 8: Lock(result.LockedOut, pos - 32, pos + 32); break;
                        case 9: Lock(result.LockedOut, pos - 40, pos + 40); break;
                        case 10: Lock(result.LockedOut, pos, pos + iPrev - 1); break; // bLock
                        case 11: break;
                        case 12:
                            // Range pair: lock [start, end] (inclusive).
                            if (iRangeStart >= 0)
                                Lock(result.LockedOut, iRangeStart, pos);
                            break;
                        case 13:
                            // Perfect range, delta 2.
                            for (int i = iRangeStart; iRangeStart >= 0 && i <= pos; i += 2)
                                Lock(result.LockedOut, i, i);
                            break;
                        case 14:
                            // Perfect range, delta 4.
                            for (int i = iRangeStart; iRangeStart >= 0 && i <= pos; i += 4)
                                Lock(result.LockedOut, i, i);
                            break;
                        default: break;
                    }
                    iEntry += 2;
                }
            }
        }
        return result;
    }

    private static void Lock(bool[] locked, int first, int last)
    {
        // The loop clamps to 0..2319, so centred blocks near either band edge are cut short and
        // never throw.
        for (int ch = Math.Max(0, first); ch <= Math.Min(NumChannels - 1, last); ch++)
            locked[ch] = true;
    }

    /// <summary>
    /// Encodes one net cell set (64 bytes) carrying the net ID, the optional frequency
    /// window and the lockout arrangement.
    /// </summary>
    /// <param name="netId">10-bit SINCGARS net ID.</param>
    /// <param name="windowFirst">Optional optimized-window first channel (remainder is locked out); -1 when unoptimized.</param>
    /// <param name="windowLast">Optional optimized-window last channel; -1 when unoptimized.</param>
    /// <param name="lockouts">Runs of locked-out channels from the platform.</param>
    public static byte[] EncodeNetSet(int netId, int windowFirst, int windowLast,
                                      IReadOnlyList<LockoutRun> lockouts)
    {
        if (netId < 0 || netId > 0x3ff)
            throw new ArgumentOutOfRangeException(nameof(netId), "SINCGARS net ID is a 10-bit value.");
        byte[] set = new byte[SetBytes];

        // Cell 0 row header: net ID bits 8 and 9, then the low byte.
        set[0] = (byte)((netId >= 256 && netId < 512) || netId >= 768 ? 1 : 0);
        set[0] |= (byte)(netId >= 512 ? 0x02 : 0);
        set[1] = (byte)(netId & 0xff);

        // Frequency window, written only when an optimized window is in use.
        if (windowFirst >= 0)
        {
            if (windowFirst < 0 || windowLast > NumChannels - 1 || windowFirst > windowLast)
                throw new ArgumentOutOfRangeException(nameof(windowFirst), "Invalid frequency window.");
            set[3] = (byte)(windowFirst & 0xff);
            // The low nibble holds bits 8-11 of First and the high nibble holds bits 0-3 of Last.
            // For example, 528..2319 gives bytes 10h, F2h, 90h.
            set[4] = (byte)(((windowFirst >> 8) & 0x0f) | ((windowLast & 0x0f) << 4));
            set[5] = (byte)(windowLast >> 4);
        }

        WriteEntries(set, NetRow0EntryStart, lockouts, isNetRow0: true);
        FinishSet(set);
        return set;
    }

    /// <summary>
    /// Encodes one common cell set (64 bytes) with header byte 0Eh and the lockout
    /// arrangement.
    /// </summary>
    public static byte[] EncodeCommonSet(IReadOnlyList<LockoutRun> lockouts)
    {
        byte[] set = new byte[SetBytes];
        set[0] = 0x0e;
        WriteEntries(set, CommonRow0EntryStart, lockouts, isNetRow0: false);
        FinishSet(set);
        return set;
    }

    /// <summary>
    /// Canonical common cell set for a key slot that is not loaded in this hopset:
    /// slots 0-5 get a header row of alternating 00h/FFh bytes, slot 6 is 0x60/0x7E and
    /// slot 7 is 0x70/0xE0.
    /// </summary>
    public static byte[] CanonicalCommonSet(int index)
    {
        if (index is < 0 or > 7)
            throw new ArgumentOutOfRangeException(nameof(index));
        byte[] set = new byte[SetBytes];
        if (index < 6)
        {
            // The header steps by 16 per slot, so slot 2 gets 2Eh.
            set[0] = (byte)(0x0e + (CellBytes * index));
            set[1] = 0x10;
            for (int i = 2; i < 15; i++)
                set[i] = (byte)(i % 2 == 1 ? 0xff : 0x00);
            set[15] = RbecsCrc8.ChecksumBlock(set, 0, 15);
        }
        else
        {
            set[0] = index == 6 ? (byte)0x60 : (byte)0x70;
            set[15] = index == 6 ? (byte)0x7e : (byte)0xe0;
        }
        // Cells 1-3 end in FFh instead of a CRC, because the set is not passed through FinishSet.
        for (int cell = 1; cell < CellsPerSet; cell++)
            set[cell * CellBytes + 15] = 0xff;
        return set;
    }

    // Greedy lockout-arrangement encoder: each run takes the smallest entry type that
    // covers it exactly, falling back to a First/Last pair.
    private static void WriteEntries(byte[] set, int row0Start, IReadOnlyList<LockoutRun> lockouts,
                                     bool isNetRow0)
    {
        var runs = new List<List<(int type, int value)>>();
        if (lockouts != null)
        {
            foreach (var run in lockouts)
            {
                int iLen = run.Last - run.First + 1;
                if (iLen < 1)
                    throw new ArgumentException("Lockout run must cover at least one channel.");
                if (iLen == 1)
                    runs.Add(new() { (1, run.First) });  // bLock single
                else if (IsPerfectLength(iLen, out int iType))
                    runs.Add(new() { (iType, (run.First + run.Last) / 2) });  // bLock perfect range
                else
                    runs.Add(new() { (0, run.First), (12, run.Last) });  // range pair
            }
        }

        var cells = new List<(int iRowStart, int iFirst, int iLast)>();
        cells.Add((0, row0Start, LastEntryStart));
        for (int iCell = 1; iCell < CellsPerSet; iCell++)
            cells.Add((iCell * CellBytes, 5, LastEntryStart));

        int nextRun = 0;
        foreach (var (iRowStart, iFirst, iLast) in cells)
        {
            int iEntry = iFirst;
            if (iRowStart != 0)
            {
                // Cells after the first carry a pad entry at bytes 3-4.
                set[iRowStart + 3] = 0xb0;
                set[iRowStart + 3 + 1] = 0x00;
            }
            while (nextRun < runs.Count)
            {
                var run = runs[nextRun];
                // A run's entries must end by byte 14 so that byte 15 stays free for the CRC. Runs
                // are never split: one that does not fit moves whole to the next cell, and input
                // order is kept.
                if (iEntry + run.Count * 2 - 1 > iLast + 1)
                    break; // try the next cell
                foreach (var (type, value) in run)
                {
                    set[iRowStart + iEntry] = (byte)(((type & 0x0f) << 4) | ((value >> 8) & 0x0f));
                    set[iRowStart + iEntry + 1] = (byte)(value & 0xff);
                    iEntry += 2;
                }
                nextRun++;
            }
        }
        // This throws only after all four cells are filled. The buffer is left partly written and
        // is not returned.
        if (nextRun < runs.Count)
            throw new InvalidOperationException(
                "Require fewer lockout words than are available in the cell set (ACES: "
                + "\"require more lockout words than are available in Net Definition plus L7 and L8\").");
    }

    /// <summary>
    /// Each odd length 2k+1 maps to the entry type whose decode spans centre ± k. Any other length
    /// returns false with type 0.
    /// </summary>
    private static bool IsPerfectLength(int length, out int type) => length switch
    {
        3 => (type = 2) == 2, 5 => (type = 3) == 3, 7 => (type = 4) == 4, 9 => (type = 5) == 5,
        11 => (type = 6) == 6, 33 => (type = 7) == 7, 65 => (type = 8) == 8, 81 => (type = 9) == 9,
        _ => (type = 0) != 0
    };

    // Write each cell's CRC-8 over its first 15 bytes into its last byte.
    private static void FinishSet(byte[] set)
    {
        // This must run after every data byte is written, because later writes would make the
        // checksum stale.
        for (int cell = 0; cell < CellsPerSet; cell++)
            set[cell * CellBytes + 15] = RbecsCrc8.ChecksumBlock(set, cell * CellBytes, 15);
    }

    /// <summary>Decoded form of a cell set: locked-out channels and the optional net ID/window.</summary>
    public sealed class DecodedSet
    {
        public int NetId { get; set; }
        public bool[] LockedOut { get; } = new bool[NumChannels];
        public int WindowFirst { get; set; } = -1;
        public int WindowLast { get; set; } = -1;
    }
}
