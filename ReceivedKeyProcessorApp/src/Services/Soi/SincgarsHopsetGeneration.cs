/*
 * Turns a resource's usable channels into packed 64-byte lockout sets: four 16-byte rows each,
 * whose byte 15 holds a checksum of the other 15. The channels not in use, within the 0-2319 band
 * or a narrower window, become maximal locked runs. Runs of evenly spaced single channels are
 * merged into stride records. The runs are then turned into groups of two-byte words, and
 * WordPacker writes those groups into set rows in slot order. Whatever a tier cannot hold falls
 * through to the next: the net set, L7, L8, then bitmap rows, or common sets L1-L6 one after
 * another. Flags and parity are written last, and unused common slots are filled with canonical
 * sets.
 */
using ReceivedKeyProcessorApp.Services.Soi;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// Generation half of the SINCGARS hopset subsystem (<see cref="SincgarsHopsetCodec"/> is the
/// parse half). Turns a resource's channel set into a lockout hopset: lockout runs are packed
/// into the net set's own words, then spill into L7/L8 and bitmap rows when those fill up; a
/// Common target uses the common sets L1-L6 instead.
/// </summary>
public static class SincgarsHopsetGeneration
{
	/// <summary>
	/// Every per-channel bool array here is indexed directly by channel number, so its length is
	/// this count.
	/// </summary>
	private const int MaxChannels = 2320;
	private const int SetIdL7 = 7;
	private const int SetIdL8 = 8;

	/// <summary>
	/// The complement of the given channels within the 0-2319 SINCGARS band (or the given
	/// window) as maximal inclusive runs — the lockout set for a resource. Channels outside the
	/// band are an error.
	/// </summary>
	public static List<SincgarsHopsetCodec.LockoutRun> DeriveLockouts(IReadOnlyList<int> channels,
		int windowFirst = -1, int windowLast = -1)
	{
		// Example: channels {2, 3} with window 0-5 lock 0, 1, 4 and 5, giving runs (0,1) and
		// (4,5).
		var locked = BuildLockedArray(channels, windowFirst, windowLast);
		int first = windowFirst >= 0 ? windowFirst : 0;
		int last = windowLast >= 0 ? windowLast : MaxChannels - 1;
		return RunsFromLocked(locked, first, last);
	}

	/// <summary>
	/// Starts with every channel locked and unlocks each listed channel that falls inside the
	/// window, so the result marks exactly what must be locked out.
	/// </summary>
	private static bool[] BuildLockedArray(IReadOnlyList<int> channels, int windowFirst, int windowLast)
	{
		var locked = new bool[MaxChannels];
		for (int i = 0; i < MaxChannels; i++)
		{
			locked[i] = true;
		}

		int first = windowFirst >= 0 ? windowFirst : 0;
		int last = windowLast >= 0 ? windowLast : MaxChannels - 1;
		// A negative bound means the default, so only a window past the band end or with first
		// after last is rejected here.
		if (first < 0 || last >= MaxChannels || first > last)
		{
			throw new ArgumentException("Invalid frequency window.", nameof(windowFirst));
		}

		foreach (var channel in channels)
		{
			if (channel < 0 || channel >= MaxChannels)
			{
				throw new ArgumentException($"Channel {channel} is outside the SINCGARS band (0-{MaxChannels - 1}).",
					nameof(channels));
			}

			// A band channel outside the window is accepted but stays locked; RunsFromLocked only
			// scans the window, and EncodeBitmapRow treats it as locked.
			if (channel >= first && channel <= last)
			{
				locked[channel] = false;
			}
		}

		return locked;
	}

	/// <summary>
	/// Walks first..last and records each stretch of consecutive locked channels as one inclusive
	/// run, so adjacent runs are always separated by at least one unlocked channel.
	/// </summary>
	private static List<SincgarsHopsetCodec.LockoutRun> RunsFromLocked(bool[] locked, int first, int last)
	{
		var runs = new List<SincgarsHopsetCodec.LockoutRun>();
		int i = first;
		while (i <= last)
		{
			if (!locked[i])
			{
				i++;
				continue;
			}

			int start = i;
			while (i <= last && locked[i])
			{
				i++;
			}

			runs.Add(new SincgarsHopsetCodec.LockoutRun(start, i - 1));
		}

		return runs;
	}

	/// <summary>
	/// Generate the set(s) for one resource.
	/// </summary>
	public static HopsetGenerationResult Generate(HopsetGenerationInput input)
	{
		if (input == null)
		{
			throw new ArgumentNullException(nameof(input));
		}
		// An empty list would lock the whole window, so it is rejected here before any packing is
		// attempted.
		if (input.Channels.Count == 0)
		{
			throw new InvalidOperationException(
				$"Resource '{input.ResourceName}' contains no frequencies in the SINCGARS band.");
		}

		var locked = BuildLockedArray(input.Channels, input.WindowFirst, input.WindowLast);
		int first = input.WindowFirst >= 0 ? input.WindowFirst : 0;
		int last = input.WindowLast >= 0 ? input.WindowLast : MaxChannels - 1;
		// Packing starts from the coalesced runs, so the stride records can cost two words instead
		// of one word per channel.
		var runs = CoalescePatterns(RunsFromLocked(locked, first, last));

		var result = new HopsetGenerationResult
		{
			Lockouts = runs.Select(r => new SincgarsHopsetCodec.LockoutRun(r.First, r.Last)).ToList(),
		};

		// Only the Common target uses L1-L6; every other target starts from the net set and may
		// spill into L7/L8.
		if (input.Target == HopsetTargetDefinition.Common)
		{
			GenerateCommon(input, runs, locked, result);
		}
		else
		{
			GenerateNet(input, runs, locked, result);
		}

		return result;
	}

	private static void GenerateNet(HopsetGenerationInput input, List<Run> runs, bool[] locked,
		HopsetGenerationResult result)
	{
		// NewNetSet stores bits 8 and 9 of the ID in byte 0 and the low eight bits in byte 1, so
		// the ID must fit in ten bits.
		if (input.NetId < 0 || input.NetId > 1023)
		{
			throw new ArgumentOutOfRangeException(nameof(input), "SINCGARS net ID is a 10-bit value.");
		}

		// Resolve the target set chain: net def, then the optional L7/L8 spill.
		var groups = WordPacker.BuildGroups(runs).Item1;
		var packer = new WordPacker();
		var netSet = NewNetSet(input.NetId, input.WindowFirst, input.WindowLast);
		// Net-set row 0 words start at offset 7, giving 4 slots there plus 18 in rows 1-3, 22 in
		// all.
		var remaining = packer.PackRows(netSet, AllRowSlots(7), groups);
		byte[] l7 = null, l8 = null;
		// L7 is created only when groups are left over and the target is NetDefL7 or higher; L8
		// additionally needs NetDefL7L8.
		if (remaining.Count > 0 && input.Target >= HopsetTargetDefinition.NetDefL7)
		{
			l7 = NewCommonSet(SetIdL7);
			remaining = packer.PackRows(l7, AllRowSlots(3), remaining);
		}
		if (remaining.Count > 0 && input.Target == HopsetTargetDefinition.NetDefL7L8)
		{
			l8 = NewCommonSet(SetIdL8);
			remaining = packer.PackRows(l8, AllRowSlots(3), remaining);
		}
		// Remainder: empty bitmap rows of the net set, then of L7/L8.
		if (remaining.Count > 0)
		{
			// Only rows 1-3 that are still wholly zero can take a bitmap, so rows that already
			// hold words or filler are skipped.
			remaining = WordPacker.PackBitmapRows(
				BitmapRowList(netSet, l7, l8, input.Target).Where(r => IsRowEmpty(r.set, r.row)).ToList(),
				remaining, locked, packer);
		}

		// Fallback: retry with row-0 word slots only. Its sets replace the primary ones, so no
		// L7/L8 from the failed attempt is returned.
		if (remaining.Count > 0 && input.Target != HopsetTargetDefinition.Common)
		{
			packer = new WordPacker();
			netSet = NewNetSet(input.NetId, input.WindowFirst, input.WindowLast);
			// This time words go only in row 0 of each set, so rows 1-3 stay empty and can all be
			// used for bitmap rows.
			remaining = packer.PackRows(netSet, Row0Slots(7), groups);
			l7 = null;
			l8 = null;
			if (remaining.Count > 0 && input.Target >= HopsetTargetDefinition.NetDefL7)
			{
				l7 = NewCommonSet(SetIdL7);
				remaining = packer.PackRows(l7, Row0Slots(3), remaining);
			}
			if (remaining.Count > 0 && input.Target == HopsetTargetDefinition.NetDefL7L8)
			{
				l8 = NewCommonSet(SetIdL8);
				remaining = packer.PackRows(l8, Row0Slots(3), remaining);
			}
			if (remaining.Count > 0)
			{
				remaining = WordPacker.PackBitmapRows(
					BitmapRowList(netSet, l7, l8, input.Target).Where(r => IsRowEmpty(r.set, r.row)).ToList(),
					remaining, locked, packer);
			}
		}

		if (remaining.Count > 0)
		{
			throw new InvalidOperationException(
				$"Resource '{input.ResourceName}': require more lockout words than are available in Net Definition " +
				"plus L7 and L8 (choose a larger target definition or fewer/rounder frequencies).");
		}

		// Usage is judged by content, so an L7 or L8 that was created but received nothing is
		// still returned, with its flag clear.
		result.L7Used = l7 != null && l7.Any(b => b != 0);
		result.L8Used = l8 != null && l8.Any(b => b != 0);
		// Flags and bitmaps must be in place before parity is computed, because the row-0 checksum
		// covers byte 0.
		SetSpillFlags(netSet, result.L7Used, result.L8Used);
		SetRowParity(netSet);
		if (l7 != null)
		{
			SetRowParity(l7);
		}

		if (l8 != null)
		{
			SetRowParity(l8);
		}

		result.NetSet = netSet;
		result.L7 = l7;
		result.L8 = l8;
		// The counts come from whichever packer produced the returned sets, so a failed first
		// attempt adds nothing to them.
		result.LockoutWordCount = packer.WordCount;
		result.UserBandCount = packer.UserBandCount;
		result.BitmapRowCount = packer.BitmapRowCount;
		FillUnusedCommons(result);
	}

	private static void GenerateCommon(HopsetGenerationInput input, List<Run> runs, bool[] locked,
		HopsetGenerationResult result)
	{
		var groups = WordPacker.BuildGroups(runs).Item1;
		var packer = new WordPacker();

		// Each set is filled in turn and passes its leftovers on to the next; the loop stops early
		// once nothing remains, so later sets stay null.
		for (int setId = 1; setId <= 6 && groups.Count > 0; setId++)
		{
			var set = NewCommonSet(setId);
			groups = packer.PackRows(set, AllRowSlots(3), groups);
			if (groups.Count > 0)
			{
				// Leftovers first try the set's own rows 1-3, but only rows that received no words
				// or filler.
				groups = WordPacker.PackBitmapRows(
					new List<(byte[] set, int row)> { (set, 1), (set, 2), (set, 3) }.Where(r => IsRowEmpty(set, r.row)).ToList(),
					groups, locked, packer);
			}

			SetRowParity(set);
			result.CommonSets[setId - 1] = set;
			// Ends as the highest set ID that was filled; with no lockout runs the loop never runs
			// and this is left unset.
			result.ActiveCommonCount = setId;
		}

		if (groups.Count > 0)
		{
			throw new InvalidOperationException(
				$"Resource '{input.ResourceName}': lockouts do not fit in the six common lockout sets L1-L6.");
		}

		result.LockoutWordCount = packer.WordCount;
		result.UserBandCount = packer.UserBandCount;
		result.BitmapRowCount = packer.BitmapRowCount;
		FillUnusedCommons(result);
	}

	// Unused common slots L1-L6 get the codec's canonical common set.
	private static void FillUnusedCommons(HopsetGenerationResult result)
	{
		for (int i = 0; i < 6; i++)
		{
			// Only null slots are replaced, so sets built by GenerateCommon are kept, and a net
			// target gets all six canonical sets.
			result.CommonSets[i] ??= SincgarsHopsetCodec.CanonicalCommonSet(i);
		}
	}

	/// <summary>
	/// Checks the row's first 15 bytes and ignores the checksum byte at offset 15.
	/// </summary>
	private static bool IsRowEmpty(byte[] set, int row)
	{
		int start = row * 16;
		for (int i = 0; i < 15; i++)
		{
			if (set[start + i] != 0)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// RowBase is the byte offset of the row in the set (0, 16, 32, 48); Offset is the word's first
	/// byte in that row; HasSizeByte marks a slot whose preceding byte can hold a user-band size.
	/// </summary>
	private readonly record struct Slot(int RowBase, int Offset, bool HasSizeByte);

	private static List<Slot> AllRowSlots(int netRow0Start) => Row0Slots(netRow0Start).Concat(OtherRowSlots()).ToList();

	private static List<Slot> Row0Slots(int netRow0Start)
	{
		var slots = new List<Slot>();
		int start = netRow0Start;
		slots.Add(new Slot(0, start, true));
		// With start 7 the slots are 7, 9, 11 and 13; with start 3 they are 3 through 13, six
		// slots. Each two-byte word ends by byte 14.
		for (int offset = start + 2; offset <= 13; offset += 2)
		{
			slots.Add(new Slot(0, offset, false));
		}
		return slots;
	}

	private static List<Slot> OtherRowSlots()
	{
		var slots = new List<Slot>();
		for (int row = 1; row < 4; row++)
		{
			// Each of rows 1-3 has six slots at offsets 3-13, and only the first one, at offset 3,
			// has a size byte at offset 2.
			for (int offset = 3; offset <= 13; offset += 2)
			{
				slots.Add(new Slot(row * 16, offset, offset == 3));
			}
		}
		return slots;
	}

	private static List<(byte[] set, int row)> BitmapRowList(byte[] netSet, byte[] l7, byte[] l8,
		HopsetTargetDefinition target)
	{
		var rows = new List<(byte[], int)>();
		// Net-set rows come first, then L7 and then L8, so bitmap rows fill the net set before
		// spilling.
		for (int r = 1; r < 4; r++)
		{
			rows.Add((netSet, r));
		}

		if (target >= HopsetTargetDefinition.NetDefL7 && l7 != null)
		{
			for (int r = 1; r < 4; r++)
			{
				rows.Add((l7, r));
			}
		}

		if (target == HopsetTargetDefinition.NetDefL7L8 && l8 != null)
		{
			for (int r = 1; r < 4; r++)
			{
				rows.Add((l8, r));
			}
		}

		return rows;
	}

	/// <summary>
	/// Maps the run lengths that one word can encode to the type code written in that word's upper
	/// nibble; any other length returns false with type 0.
	/// </summary>
	private static bool IsPerfectLength(int length, out int type)
	{
		switch (length)
		{
			case 3:
				type = 2;
				return true;
			case 5:
				type = 3;
				return true;
			case 7:
				type = 4;
				return true;
			case 9:
				type = 5;
				return true;
			case 11:
				type = 6;
				return true;
			case 33:
				type = 7;
				return true;
			case 65:
				type = 8;
				return true;
			case 81:
				type = 9;
				return true;
			default:
				type = 0;
				return false;
		}
	}

	private sealed class Run
	{
		public int First;
		public int Last;
		public int AlternateStride; // 0 (none), 2 or 4 when part of a structured locator record.
	}

	/// <summary>
	/// Example: single-channel runs at 10, 12, 14 and 16 become one Run 10..16 with stride 2; only
	/// three such singles stay separate runs.
	/// </summary>
	private static List<Run> CoalescePatterns(List<SincgarsHopsetCodec.LockoutRun> runs)
	{
		var packed = new List<Run>();
		int i = 0;
		while (i < runs.Count)
		{
			var run = runs[i];
			bool isSingle = run.Last - run.First == 0;
			if (isSingle && i + 1 < runs.Count)
			{
				int gap = runs[i + 1].First - runs[i].First;
				// The spacing is set by the first pair and must hold for every later single in the
				// chain.
				if ((gap == 2 || gap == 4) && runs[i + 1].Last == runs[i + 1].First)
				{
					int j = i + 1;
					while (j < runs.Count && runs[j].Last == runs[j].First && runs[j].First - runs[j - 1].First == gap)
					{
						j++;
					}
					// Fewer than four singles gain nothing, so only run i is emitted and the scan
					// retries from i+1.
					if (j - i >= 4)
					{
						packed.Add(new Run { First = runs[i].First, Last = runs[j - 1].First, AlternateStride = gap });
						i = j;
						continue;
					}
				}
			}
			packed.Add(new Run { First = run.First, Last = run.Last });
			i++;
		}
		return packed;
	}

	private static byte[] NewNetSet(int netId, int windowFirst, int windowLast)
	{
		var set = new byte[64];
		// Example: net ID 700 (0x2BC) gives byte 0 = 2, because bit 9 is set and bit 8 is clear,
		// and byte 1 = 0xBC.
		set[0] = (byte)(((netId >= 256 && netId < 512) || netId >= 768 ? 1 : 0));
		set[0] |= (byte)(netId >= 512 ? 2 : 0);
		set[1] = (byte)(netId & 0xFF);
		if (windowFirst >= 0)
		{
			// Arbitrary frequency block: 12-bit first and last channels packed into bytes 3-5. With
			// no last channel the block runs to the band end, as for the lockouts.
			windowLast = windowLast >= 0 ? windowLast : MaxChannels - 1;
			set[3] = (byte)(windowFirst & 0xFF);
			// Example: window 100-2000 gives byte 3 = 0x64, byte 4 = 0x00 (high nibble of 100 and
			// low nibble of 2000) and byte 5 = 0x7D.
			set[4] = (byte)((windowFirst >> 8) & 0x0F | (windowLast & 0x0F) << 4);
			set[5] = (byte)(windowLast >> 4);
		}
		return set;
	}

	private static byte[] NewCommonSet(int setId)
	{
		var set = new byte[64];
		if (setId <= 6)
		{
			// IDs 1-6 give byte 0 values 0x0E, 0x1E and so on up to 0x5E; L7 and L8 take fixed
			// values instead.
			set[0] = (byte)(0x0E + (setId - 1) * 0x10);
			set[1] = 0x10;
		}
		else
		{
			set[0] = (byte)(setId == SetIdL7 ? 0x68 : 0x78);
			set[1] = 0x10;
		}

		return set;
	}

	private static void SetSpillFlags(byte[] netSet, bool l7Used, bool l8Used)
	{
		if (l7Used)
		{
			netSet[0] |= 0x40;
		}
		if (l8Used)
		{
			netSet[0] |= 0x20;
		}
	}

	private static void SetRowParity(byte[] set)
	{
		for (int row = 0; row < 4; row++)
		{
			// For each row, the result of RbecsCrc8.ChecksumBlock over the row start with length
			// 15 is stored in byte 15.
			set[row * 16 + 15] = RbecsCrc8.ChecksumBlock(set, row * 16, 15);
		}
	}

	/// <summary>
	/// A unit of lockout words packed together: a word list, or a user band of equal-length runs
	/// when <see cref="UserBandSize"/> is set.
	/// </summary>
	private sealed class Group
	{
		/// <summary>
		/// A band group's words are type 10 holding each run's first channel. Its run length is
		/// carried here and written once as the row's size byte.
		/// </summary>
		public int UserBandSize;     // 0 = word-list group
		public List<(int type, int channel)> Words = new();
		public int Cost;
	}

	private sealed class WordPacker
	{
		public int WordCount;
		public int UserBandCount;
		public int BitmapRowCount;

		/// <summary>
		/// Callers only use Groups; the word and band counts are reported separately.
		/// </summary>
		public static (List<Group> Groups, int WordCost, int UserBandWords) BuildGroups(List<Run> runs)
		{
			// Plain run lengths of 2-255 that occur at least three times (and are not perfect
			// lengths) are packed as user bands.
			var bandSizes = runs
				.Where(r => r.AlternateStride == 0)
				.Select(r => r.Last - r.First + 1)
				.Where(len => len >= 2 && len <= 255 && !IsPerfectLength(len, out _))
				.GroupBy(len => len)
				.Where(g => g.Count() >= 3)
				.Select(g => g.Key)
				.ToHashSet();

			// Example: three runs of length 6 at 100, 300 and 500 become one band group of three
			// words instead of six start/end words.
			var groups = new List<Group>();
			int totalWordCost = 0, userBandWords = 0;
			var usedQuantities = new HashSet<int>();

			foreach (var run in runs)
			{
				int len = run.Last - run.First + 1;
				if (run.AlternateStride == 0 && len >= 2 && len <= 255
					&& bandSizes.Contains(len))
				{
					// One band group per distinct length, holding every run of that length.
					if (usedQuantities.Add(len))
					{
						// The group is built when its length is first met, so its place in the
						// order follows the first run of that length.
						var bandGroup = new Group { UserBandSize = len };
						foreach (var r2 in runs)
						{
							if (r2.AlternateStride == 0 && r2.Last - r2.First + 1 == len)
							{
								bandGroup.Words.Add((10, r2.First));
							}
						}
						bandGroup.Cost = bandGroup.Words.Count;
						userBandWords += bandGroup.Words.Count;
						groups.Add(bandGroup);
					}
					continue;
				}

				if (run.AlternateStride == 2)
				{
					AddGroup(groups, ref totalWordCost,
						(0, run.First), (13, run.Last));
				}
				else if (run.AlternateStride == 4)
				{
					AddGroup(groups, ref totalWordCost,
						(0, run.First), (14, run.Last));
				}
				else if (len == 1)
				{
					AddGroup(groups, ref totalWordCost, (1, run.First));
				}
				// Perfect lengths take one word centred on the run.
				else if (IsPerfectLength(len, out int type))
				{
					// Example: run 100..104 (length 5) becomes a single type-3 word at channel
					// 102.
					AddGroup(groups, ref totalWordCost, (type, (run.First + run.Last) / 2));
				}
				else
				{
					// Any other run takes a start word (type 0) and an end word (type 12); stride
					// records use type 13 or 14 as their end word.
					AddGroup(groups, ref totalWordCost,
						(0, run.First), (12, run.Last));
				}
			}

			return (groups, totalWordCost, userBandWords);
		}

		private static void AddGroup(List<Group> groups, ref int wordCost, params (int type, int channel)[] words)
		{
			groups.Add(new Group { Words = words.ToList(), Cost = words.Length });
			wordCost += words.Length;
		}

		/// <summary>
		/// Places groups greedily in order through the slots and returns, in order, whatever did
		/// not fit. Slots that a group passes over are not revisited by later groups.
		/// </summary>
		public List<Group> PackRows(byte[] set, List<Slot> slots, List<Group> groups)
		{
			var remaining = new List<Group>();
			var usedSlots = new HashSet<(int row, int offset)>();
			int gi = 0, si = 0;

			while (gi < groups.Count && si < slots.Count)
			{
				var group = groups[gi];
				var slot = slots[si];

				if (group.UserBandSize > 0)
				{
					// A user band starts only at the size-byte slot that opens a row.
					bool canStart = (si == 0 || slots[si - 1].RowBase != slot.RowBase) && slot.HasSizeByte;
					// Slots before the next row opening are passed over and later get filler if
					// their row holds words.
					if (!canStart)
					{
						si++;
						continue;
					}

					// Take as many words as the row has slots; the rest goes back as a tail group.
					int rowCount = CountRowSlots(slots, si);
					// Example: a 9-word band on a 6-slot row writes 6 words here and sends a
					// 3-word tail onward.
					int splitAt = Math.Min(group.Words.Count, rowCount);

					if (splitAt == group.Words.Count)
					{
						WriteUserBandRow(set, slot, group, usedSlots);
						WordCount += group.Cost;
						UserBandCount += group.Words.Count;
						gi++;
						si += splitAt;
					}
					else
					{
						// Split into user-band head on this row + remainder words after.
						var head = new Group { UserBandSize = group.UserBandSize, Cost = splitAt };
						var tail = new Group { UserBandSize = group.UserBandSize, Cost = group.Words.Count - splitAt };
						for (int i = 0; i < splitAt; i++)
						{
							head.Words.Add(group.Words[i]);
						}

						for (int i = splitAt; i < group.Words.Count; i++)
						{
							tail.Words.Add(group.Words[i]);
						}

						WriteUserBandRow(set, slot, head, usedSlots);
						WordCount += head.Cost;
						UserBandCount += head.Words.Count;
						// The tail is not retried in this set; it goes to the next tier ahead of
						// the groups that were never tried.
						remaining.Add(tail);
						gi++;
						si += splitAt;
					}
					continue;
				}

				// A word-list group never runs past the end of its row.
				if (slot.Offset + group.Words.Count * 2 - 1 > 14)
				{
					// Example: two words at offset 13 would end at byte 16, so the group moves on;
					// at offset 11 they end exactly at byte 14.
					si++;
					continue;
				}

				foreach (var (type, channel) in group.Words)
				{
					WriteWord(set, slot.RowBase, slot.Offset, type, channel);
					usedSlots.Add((slot.RowBase, slot.Offset));
					slot = slot with { Offset = slot.Offset + 2 };
				}

				WordCount += group.Cost;
				// FindSlotIndex gives the first slot at or after the advanced one, so a row filled
				// to its end (offset 15) goes on with the next row's slots.
				si = FindSlotIndex(slots, slot);
				gi++;
			}

			// Split tails come first in the result, followed by every group from the first one
			// that was not placed.
			remaining.AddRange(groups.Skip(gi));

			// Unused slots on rows that hold words get the filler word 0xFF00.
			FillRowRemainders(set, slots, usedSlots);

			return remaining;
		}

		private static void FillRowRemainders(byte[] set, List<Slot> slots, HashSet<(int, int)> usedSlots)
		{
			// Rows with no words stay all zero, which lets IsRowEmpty offer them to the bitmap
			// tier.
			if (usedSlots.Count == 0)
			{
				return;
			}

			foreach (int rowBase in usedSlots.Select(s => s.Item1).Distinct())
			{
				foreach (var slot in slots.Where(s => s.RowBase == rowBase))
				{
					if (!usedSlots.Contains((rowBase, slot.Offset)))
					{
						set[rowBase + slot.Offset] = 0xFF;
						set[rowBase + slot.Offset + 1] = 0x00;
					}
				}
			}
		}

		private static int CountRowSlots(List<Slot> slots, int si)
		{
			// Counts the slots from si to the end of its row; a user band can fill at most this
			// many.
			int rowBase = slots[si].RowBase, count = 0;
			while (si < slots.Count && slots[si].RowBase == rowBase)
			{
				count++;
				si++;
			}
			return count;
		}

		private static int FindSlotIndex(List<Slot> slots, Slot slot)
		{
			// Returns the first slot at or after the given position, or the slot count when none
			// is left, which ends the PackRows loop.
			for (int i = 0; i < slots.Count; i++)
			{
				if (slots[i].RowBase > slot.RowBase || (slots[i].RowBase == slot.RowBase && slots[i].Offset >= slot.Offset))
				{
					return i;
				}
			}
			return slots.Count;
		}

		private static void WriteWord(byte[] set, int rowBase, int offset, int type, int channel)
		{
			// Type goes in the high nibble and channel bits 8-11 in the low nibble. Example: type
			// 12 with channel 2000 (0x7D0) gives 0xC7, 0xD0.
			set[rowBase + offset] = (byte)((type << 4 & 0xF0) | (channel >> 8 & 0x0F));
			set[rowBase + offset + 1] = (byte)(channel & 0xFF);
		}

		private static void WriteUserBandRow(byte[] set, Slot startSlot, Group block,
			HashSet<(int, int)> usedSlots)
		{
			// The size byte sits just before the first word: byte 2 for offset 3, byte 6 for
			// net-set offset 7.
			set[startSlot.RowBase + startSlot.Offset - 1] = (byte)block.UserBandSize;
			int offset = startSlot.Offset;
			foreach (var (type, channel) in block.Words)
			{
				WriteWord(set, startSlot.RowBase, offset, type, channel);
				usedSlots.Add((startSlot.RowBase, offset));
				offset += 2;
			}
		}

		/// <summary>
		/// Bitmap-row tier: covers the leftover groups' channels with bitmap rows in channel
		/// order, and returns what no row could hold as consecutive-run groups.
		/// </summary>
		public static List<Group> PackBitmapRows(
			List<(byte[] set, int row)> rows,
			List<Group> leftover,
			bool[] locked,
			WordPacker packer)
		{
			// Leftover groups are expanded back into channels, so a band, a stride or a start/end
			// pair all become plain channel marks.
			var remaining = new bool[MaxChannels];
			foreach (int channel in CollectLockedChannels(leftover))
			{
				remaining[channel] = true;
			}

			int rowIndex = 0;
			int c = 0;
			while (c < MaxChannels && rowIndex < rows.Count)
			{
				if (!remaining[c])
				{
					c++;
					continue;
				}

				var (set, row) = rows[rowIndex++];
				if (set == null)
				{
					break;
				}

				// Spans start on an 8-channel boundary.
				int spanStart = c / 8 * 8;
				// Example: first uncovered channel 1005 gives span start 1000, so a row 1-3 covers
				// 1000-1103 and the scan resumes at 1104.
				EncodeBitmapRow(set, row, spanStart, remaining, locked);
				packer.BitmapRowCount++;

				// Row 0 spans 96 channels, rows 1-3 span 104.
				int spanBytes = row == 0 ? 12 : 13;
				int step = spanBytes * 8;
				for (int ch = spanStart; ch < Math.Min(spanStart + step, MaxChannels); ch++)
				{
					remaining[ch] = false;
				}

				// Any uncovered channel in this span was handled by it, so the scan jumps past the
				// whole span.
				c = Math.Min(spanStart + step, MaxChannels);
			}

			// Channels no row covered go back as consecutive-run groups.
			var leftRuns = new List<SincgarsHopsetCodec.LockoutRun>();
			int i = 0;
			while (i < MaxChannels)
			{
				if (!remaining[i])
				{
					i++;
					continue;
				}
				int start = i;
				while (i < MaxChannels && remaining[i])
				{
					i++;
				}

				leftRuns.Add(new SincgarsHopsetCodec.LockoutRun(start, i - 1));
			}

			// Uncovered channels go back only as start/end pairs, even if they came from bands or
			// strides.
			return leftRuns.Select(r => new Group { Words = { (0, r.First), (12, r.Last) }, Cost = 2 }).ToList();
		}

		private static List<int> CollectLockedChannels(List<Group> groups)
		{
			var channels = new List<int>();
			foreach (var group in groups)
			{
				if (group.UserBandSize > 0)
				{
					foreach (var (_, first) in group.Words)
					{
						for (int c = first; c < first + group.UserBandSize && c < MaxChannels; c++)
						{
							channels.Add(c);
						}
					}
					continue;
				}

				// A type-0 word opens a range that the following type 12, 13 or 14 word closes
				// with step 1, 2 or 4; type-10 band words are handled above.
				int pendingMarkerStart = -1;
				foreach (var (type, channel) in group.Words)
				{
					switch (type)
					{
						case 0:
							pendingMarkerStart = channel;
							break;
						case 1:
							channels.Add(channel);
							break;
						case 12:
							if (pendingMarkerStart >= 0)
							{
								for (int c = pendingMarkerStart; c <= channel; c++)
								{
									channels.Add(c);
								}
							}
							pendingMarkerStart = -1;
							break;
						case 13:
							if (pendingMarkerStart >= 0)
							{
								for (int c = pendingMarkerStart; c <= channel; c += 2)
								{
									channels.Add(c);
								}
							}
							pendingMarkerStart = -1;
							break;
						case 14:
							if (pendingMarkerStart >= 0)
							{
								for (int c = pendingMarkerStart; c <= channel; c += 4)
								{
									channels.Add(c);
								}
							}
							pendingMarkerStart = -1;
							break;
					}
				}
			}

			return channels;
		}

		private static void EncodeBitmapRow(byte[] set, int row, int spanStart,
			bool[] remaining, bool[] locked)
		{
			int rowStart = row * 16;
			// Row 0 bitmaps start at byte 3 (12 bytes), rows 1-3 at byte 2 (13 bytes); both end at
			// byte 14.
			int byteCountOffset = row == 0 ? 0x03 : 0x02;
			int spanBytes = row == 0 ? 12 : 13;
			int spanUnits = spanStart / 8;

			// The span start is stored in 8-channel units; bit 8 goes in as 0x80, which for rows
			// 1-3 lands in byte 0 with the 0x01 marker. Example: start 2080 is 260 units, so 0x80
			// is set and the low byte is 4.
			int highUsage = spanUnits > 0xFF ? 0x80 : 0x00;
			set[rowStart + byteCountOffset - 2] |= (byte)highUsage;
			set[rowStart + byteCountOffset - 1] = (byte)(spanUnits & 0xFF);
			set[rowStart] |= 0x01;

			for (int i = 0; i < spanBytes; i++)
			{
				int packed = 0;
				for (int bit = 0; bit < 8; bit++)
				{
					int ch = spanStart + i * 8 + bit;
					// Channels past 2319 and every locked or still-uncovered channel keep a zero
					// bit.
					bool isLocked = ch < MaxChannels && (locked[ch] || remaining[ch]);
					if (ch < MaxChannels && !isLocked)
					{
						// Bit = 1 means hopping.
						packed |= 1 << bit;
					}
				}
				set[rowStart + byteCountOffset + i] = (byte)packed;
			}
		}
	}
}
