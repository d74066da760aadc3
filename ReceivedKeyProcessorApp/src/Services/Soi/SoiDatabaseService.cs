/*
 * Stores and retrieves SOI editions, loadsets and hopset definitions in the SQLite file through a
 * fresh KeyContext that each method opens and disposes, so no tracked state carries over between
 * calls. An edition is saved by turning SoiEditionData into an RdsSoiImage, building its bytes and
 * imploding them, and loading runs the same chain backwards. Loadsets are stored as raw bytes, and
 * hopset definitions are stored as entities. Every save looks up an existing row by its trimmed
 * name and overwrites it, so names act as unique keys here.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// Persistence for SOI editions in the shared SQLite file, stored as native RDS images. The
/// image bytes are compressed with <see cref="PkwareDcl"/> before they are stored.
/// </summary>
public class SoiDatabaseService
{
	/// <summary>
	/// Only the row columns are projected, so listing never explodes or parses the stored image.
	/// </summary>
	public async Task<List<SoiEditionSummary>> ListEditionsAsync()
	{
		await using KeyContext db = new KeyContext();
		List<SoiEditionEntity> rows = await db.SoiEditions.OrderBy(e => e.Name).ToListAsync();
		return rows.Select(e => new SoiEditionSummary
		{
			Id = e.SoiEditionId,
			Name = e.Name,
			Edition = e.Edition,
			TpStart = e.TpStart,
			TpEnd = e.TpEnd,
			Classification = e.Classification,
			UpdatedAt = e.UpdatedAt
		}).ToList();
	}

	/// <summary>Saves an edition under <paramref name="name"/>, replacing an existing one with that name.</summary>
	public async Task<int> SaveEditionAsync(string name, SoiEditionData data)
	{
		if (string.IsNullOrWhiteSpace(name))
			throw new InvalidOperationException("A name is required to store a SOI edition.");

		// Trimming before the lookup makes "Alpha " and "Alpha" hit the same row.
		name = name.Trim();
		byte[] image = data.ToImage().Build();
		// The compressed bytes are what the Data column holds, and LoadEditionAsync relies on
		// Explode returning the exact built image.
		byte[] compressed = PkwareDcl.Implode(image, 6);

		await using KeyContext db = new KeyContext();
		SoiEditionEntity? existing = await db.SoiEditions.FirstOrDefaultAsync(e => e.Name == name);
		// Replacing in place keeps the row id and sets UpdatedAt; the insert branch below leaves
		// UpdatedAt to whatever the entity or database supplies.
		if (existing != null)
		{
			existing.Edition = data.Edition;
			existing.TpStart = data.TpStart;
			existing.TpEnd = data.TpEnd;
			existing.Classification = data.Classification;
			existing.Data = compressed;
			existing.UpdatedAt = DateTime.UtcNow;
		}
		else
		{
			db.SoiEditions.Add(new SoiEditionEntity
			{
				Name = name,
				Edition = data.Edition,
				TpStart = data.TpStart,
				TpEnd = data.TpEnd,
				Classification = data.Classification,
				Data = compressed
			});
		}

		await db.SaveChangesAsync();
		// Returns the id of the replaced row, or 0 when a new row was added, since the added
		// entity is never read back here.
		return existing?.SoiEditionId ?? 0;
	}

	public async Task<SoiEditionData> LoadEditionAsync(int id)
	{
		await using KeyContext db = new KeyContext();
		// FirstAsync throws InvalidOperationException when no row has this id, so an unknown id
		// surfaces as an exception rather than null.
		SoiEditionEntity row = await db.SoiEditions.FirstAsync(e => e.SoiEditionId == id);
		byte[] image = PkwareDcl.Explode(row.Data);
		// The period range comes from the row, and FromImage numbers the image's blocks from
		// TpStart upward.
		SoiEditionData data = SoiEditionData.FromImage(RdsSoiImage.Parse(image), row.TpStart, row.TpEnd);

		// Edition and classification are not taken from the image, so restore them from the row.
		data.Edition = row.Edition;
		data.Classification = row.Classification;
		return data;
	}

	public async Task DeleteEditionAsync(int id)
	{
		await using KeyContext db = new KeyContext();
		// As in the loader, a missing id throws before Remove is reached.
		SoiEditionEntity row = await db.SoiEditions.FirstAsync(e => e.SoiEditionId == id);
		db.SoiEditions.Remove(row);
		await db.SaveChangesAsync();
	}

	public async Task<List<SoiLoadsetSummary>> ListLoadsetsAsync()
	{
		await using KeyContext db = new KeyContext();
		List<SoiLoadsetEntity> rows = await db.SoiLoadsets.OrderBy(e => e.Name).ToListAsync();
		return rows.Select(e => new SoiLoadsetSummary
		{
			Id = e.SoiLoadsetId,
			Name = e.Name,
			UpdatedAt = e.UpdatedAt
		}).ToList();
	}

	/// <summary>
	/// Unlike editions, loadset bytes are stored exactly as given, without compression.
	/// </summary>
	public async Task<int> SaveLoadsetAsync(string name, byte[] lstBytes)
	{
		if (string.IsNullOrWhiteSpace(name))
			throw new InvalidOperationException("A name is required to store a loadset.");
		// A null or empty array is rejected so an empty loadset can never replace a stored one.
		if (lstBytes == null || lstBytes.Length == 0)
			throw new InvalidOperationException("Nothing to store - generate the loadset first.");

		name = name.Trim();
		await using KeyContext db = new KeyContext();
		SoiLoadsetEntity? existing = await db.SoiLoadsets.FirstOrDefaultAsync(e => e.Name == name);
		if (existing != null)
		{
			existing.Data = lstBytes;
			existing.UpdatedAt = DateTime.UtcNow;
		}
		else
		{
			db.SoiLoadsets.Add(new SoiLoadsetEntity { Name = name, Data = lstBytes });
		}

		await db.SaveChangesAsync();
		// Same return rule as SaveEditionAsync: the existing id, or 0 for an insert.
		return existing?.SoiLoadsetId ?? 0;
	}

	public async Task<byte[]> LoadLoadsetAsync(int id)
	{
		await using KeyContext db = new KeyContext();
		SoiLoadsetEntity row = await db.SoiLoadsets.FirstAsync(e => e.SoiLoadsetId == id);
		return row.Data;
	}

	public async Task DeleteLoadsetAsync(int id)
	{
		await using KeyContext db = new KeyContext();
		SoiLoadsetEntity row = await db.SoiLoadsets.FirstAsync(e => e.SoiLoadsetId == id);
		db.SoiLoadsets.Remove(row);
		await db.SaveChangesAsync();
	}

    /// <summary>
    /// Hopsets are listed with the loadset summary type, filled from the definition's id, name and
    /// UpdatedAt.
    /// </summary>
    public async Task<List<SoiLoadsetSummary>> ListHopsetsAsync()
    {
        await using KeyContext db = new KeyContext();
        List<SoiHopsetDefinitionEntity> rows = await db.SoiHopsetDefinitions.OrderBy(e => e.Name).ToListAsync();
        return rows.Select(e => new SoiLoadsetSummary { Id = e.HopsetDefinitionId, Name = e.Name, UpdatedAt = e.UpdatedAt }).ToList();
    }

    public async Task<int> SaveHopsetAsync(SoiHopsetDefinitionEntity definition)
    {
        if (definition == null) throw new InvalidOperationException("No hopset definition to store.");
        if (string.IsNullOrWhiteSpace(definition.Name)) throw new InvalidOperationException("A name is required to store a hopset definition.");
        definition.Name = definition.Name.Trim();

        await using KeyContext db = new KeyContext();
        SoiHopsetDefinitionEntity? existing = await db.SoiHopsetDefinitions.FirstOrDefaultAsync(e => e.Name == definition.Name);
        if (existing != null)
        {
            // Copying the stored key and creation time onto the incoming object first means
            // SetValues writes them back unchanged instead of overwriting them with the caller's
            // values.
            definition.HopsetDefinitionId = existing.HopsetDefinitionId;
            definition.CreatedAt = existing.CreatedAt;
            // SetValues copies every scalar property of the definition onto the tracked row, so
            // the caller's object fully replaces the stored values apart from the two just
            // preserved.
            db.Entry(existing).CurrentValues.SetValues(definition);
        }
        else
        {
            db.SoiHopsetDefinitions.Add(definition);
        }

        await db.SaveChangesAsync();
        // For an update this is the existing id; for an insert it is whatever EF Core holds in the
        // key after SaveChangesAsync.
        return definition.HopsetDefinitionId;
    }

    public async Task<SoiHopsetDefinitionEntity> LoadHopsetAsync(int id)
    {
        await using KeyContext db = new KeyContext();
        // Unlike the edition and loadset loaders, a missing id yields null here instead of an
        // exception.
        return await db.SoiHopsetDefinitions.FirstOrDefaultAsync(e => e.HopsetDefinitionId == id);
    }

    public async Task<SoiHopsetDefinitionEntity> FindHopsetByNameAsync(string name)
    {
        // Blank or null names short-circuit to null without opening a context.
        if (string.IsNullOrWhiteSpace(name)) return null;
        await using KeyContext db = new KeyContext();
        return await db.SoiHopsetDefinitions.FirstOrDefaultAsync(e => e.Name == name.Trim());
    }

    public async Task DeleteHopsetAsync(int id)
    {
        await using KeyContext db = new KeyContext();
        SoiHopsetDefinitionEntity row = await db.SoiHopsetDefinitions.FirstAsync(e => e.HopsetDefinitionId == id);
        db.SoiHopsetDefinitions.Remove(row);
        await db.SaveChangesAsync();
    }
}

/// <summary>
/// Plain data model for a SOI edition that converts to and from an <see cref="RdsSoiImage"/>.
/// </summary>
public sealed class SoiEditionData
{
	public string Edition { get; set; } = "AA";
	public int TpStart { get; set; } = 1;
	public int TpEnd { get; set; } = 1;
	public int Classification { get; set; } = 1;
	public byte[] SmokePyroMeanings { get; set; } = new byte[17];
	public List<string> Suffixes { get; set; } = new List<string>();
	public List<string> Expanders { get; set; } = new List<string>();
	public List<SoiNetEntry> Nets { get; set; } = new List<SoiNetEntry>();
	public List<SoiGroupEntry> Groups { get; set; } = new List<SoiGroupEntry>();
	public List<SoiTimePeriodEntry> TimePeriods { get; set; } = new List<SoiTimePeriodEntry>();

	/// <summary>
	/// Builds an editable copy of an image, cloning arrays and lists so later edits do not change
	/// the image.
	/// </summary>
	public static SoiEditionData FromImage(RdsSoiImage image, int tpStart, int tpEnd)
	{
		SoiEditionData data = new SoiEditionData
		{
			TpStart = tpStart,
			TpEnd = tpEnd,
			SmokePyroMeanings = (byte[])image.SmokePyroMeanings.Clone(),
			Suffixes = image.SuffixDescriptions.ToList(),
			Expanders = image.ExpanderDescriptions.ToList(),
			Nets = image.Nets.Select(n => new SoiNetEntry { NetId = n.NetId, Name = n.Name, NetClass = n.NetClass }).ToList(),
			Groups = image.Groups.Select(g => new SoiGroupEntry { Name = g.Name, NetPointers = g.NetPointers.ToList() }).ToList(),
			// The image holds no period numbers: its blocks run from tpStart on.
			TimePeriods = image.TimePeriods.Select((tp, i) => new SoiTimePeriodEntry
			{
				TimePeriod = tpStart + i,
				Sign = tp.Sign,
				Countersign = tp.Countersign,
				SuffixIds = tp.SuffixIds.ToList(),
				ExpanderIds = tp.ExpanderIds.ToList(),
				Callsigns = tp.Callsigns.ToList(),
				RandomCallwords = tp.RandomCallwords.ToList(),
				FixedCallwords = image.FixedCallwords.ToList(),
				Frequencies = tp.Frequencies.Select(f => new SoiFrequencyEntry { Manual = f.Manual, Cue = f.Cue }).ToList()
			}).ToList()
		};
		return data;
	}

	/// <summary>
	/// Reverses FromImage; SoiNetEntry.Callword has no counterpart in SoiNetRecord and is not
	/// carried over.
	/// </summary>
	public RdsSoiImage ToImage()
	{
		RdsSoiImage image = new RdsSoiImage
		{
			SmokePyroMeanings = (byte[])this.SmokePyroMeanings.Clone(),
			SuffixDescriptions = Suffixes.ToArray(),
			ExpanderDescriptions = Expanders.ToArray(),
			Nets = Nets.Select(n => new SoiNetRecord { NetId = n.NetId, Name = n.Name, NetClass = n.NetClass }).ToList(),
			Groups = Groups.Select(g => new SoiGroupRecord { Name = g.Name, NetPointers = g.NetPointers.ToArray() }).ToList(),
			FixedCallwords = TimePeriods.Count > 0 ? TimePeriods[0].FixedCallwords.ToArray() : Array.Empty<string>()
		};

		foreach (SoiTimePeriodEntry tp in TimePeriods)
		{
			image.TimePeriods.Add(new SoiTimePeriodBlock
			{
				TimePeriod = tp.TimePeriod,
				Sign = tp.Sign,
				Countersign = tp.Countersign,
				SuffixIds = tp.SuffixIds.ToArray(),
				ExpanderIds = tp.ExpanderIds.ToArray(),
				Callsigns = tp.Callsigns.ToArray(),
				RandomCallwords = tp.RandomCallwords.ToArray(),
				Frequencies = tp.Frequencies.Select(f => new SincgarsFrequencyCodec.FrequencyPair(f.Manual, f.Cue)).ToList()
			});
		}

		return image;
	}
}

public sealed class SoiNetEntry
{
	public ushort NetId { get; set; }
	public string Name { get; set; } = string.Empty;
	public SoiNetClass NetClass { get; set; }
	/// <summary>
	/// Held only in this model; neither conversion reads or writes it.
	/// </summary>
	public string Callword { get; set; } = string.Empty;
}

public sealed class SoiGroupEntry
{
	public string Name { get; set; } = string.Empty;
	public List<ushort> NetPointers { get; set; } = new List<ushort>();
}

public sealed class SoiTimePeriodEntry
{
	public int TimePeriod { get; set; }
	public string Sign { get; set; } = string.Empty;
	public string Countersign { get; set; } = string.Empty;
	public List<byte> SuffixIds { get; set; } = new List<byte>();
	public List<byte> ExpanderIds { get; set; } = new List<byte>();
	public List<string> Callsigns { get; set; } = new List<string>();
	public List<string> RandomCallwords { get; set; } = new List<string>();
	public List<SoiFrequencyEntry> Frequencies { get; set; } = new List<SoiFrequencyEntry>();
	/// <summary>
	/// Filled per period on load, but only the first period's list is written back by ToImage.
	/// </summary>
	public List<string> FixedCallwords { get; set; } = new List<string>();
}

public sealed class SoiFrequencyEntry
{
	public uint Manual { get; set; }
	public uint Cue { get; set; }
}
