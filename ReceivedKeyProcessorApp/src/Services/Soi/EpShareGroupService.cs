using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services.Soi
{
    /// <summary>A configured EP share group, for the admin list.</summary>
    public sealed class EpShareGroupSummary
    {
        public int Id { get; set; }
        public int EpId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string HopsetName { get; set; } = string.Empty;
        public string TskName { get; set; } = string.Empty;
        public int NetType { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Build components resolved for an EP group: the hopset definition, the TSK record and
    /// the 64-byte sets taken from the definition's cells.
    /// </summary>
    public sealed class EpResolution
    {
        public int EpId { get; set; }
        public SoiHopsetDefinitionEntity? Hopset { get; set; }
        public string TskName { get; set; } = string.Empty;
        public TskRecord? Tsk { get; set; }
        public int NetType { get; set; }

        /// <summary>The six common hopsets, slot order (each 64 bytes).</summary>
        public byte[][] CommonSets { get; } = new byte[6][];
        /// <summary>Net Cell Set.</summary>
        public byte[]? NetCellSet { get; set; }
        /// <summary>L7 / L8 (null when unused).</summary>
        public byte[]? L7 { get; set; }
        public byte[]? L8 { get; set; }
    }

    /// <summary>
    /// Operator-configured EP share groups (EP ID 1 = reserved NULL group). Each group
    /// references a shared SOI hopset definition and a key database TSK by name;
    /// resolution into build components happens on demand so the live definition is used.
    /// </summary>
    public class EpShareGroupService
    {
        public const int NullGroupId = 1;
        public const int MaxEpId = 99;

        private const int SetSizeBytes = 64;
        private const int CommonSetCount = 6;
        private const int CellsSizeBytes = 576;

        private readonly TskService _tskService;

        public EpShareGroupService(TskService tskService)
        {
            _tskService = tskService;
        }

        public async Task<List<EpShareGroupSummary>> ListGroupsAsync()
        {
            await using var db = new KeyContext();
            var rows = await db.SoiEpShareGroups.OrderBy(g => g.EpId).ToListAsync();
            // Hopsets are loaded once into a map so that a group pointing at a deleted definition
            // shows an empty name instead of failing.
            var hopsets = await db.SoiHopsetDefinitions.ToDictionaryAsync(h => h.HopsetDefinitionId, h => h.Name);
            return rows.Select(g => new EpShareGroupSummary
            {
                Id = g.EpShareGroupId,
                EpId = g.EpId,
                Name = g.Name,
                HopsetName = g.HopsetDefinitionId is int hid && hopsets.TryGetValue(hid, out var hn) ? hn : "",
                TskName = g.TskName,
                NetType = g.NetType,
                UpdatedAt = g.UpdatedAt,
            }).ToList();
        }

        public async Task<bool> IsEpIdInUseAsync(int epId, int? excludingId = null)
        {
            await using var db = new KeyContext();
            // excludingId lets an edit of an existing row skip matching itself when checking for a
            // clash.
            return await db.SoiEpShareGroups.AnyAsync(g => g.EpId == epId && (excludingId == null || g.EpShareGroupId != excludingId));
        }

        /// <summary>
        /// Create or update the group holding this EP ID. EP ID 1 is the system NULL group:
        /// it must have no hopset and no key name.
        /// </summary>
        public async Task<int> SaveGroupAsync(int epId, string name, int? hopsetId, string tskName, int netType)
        {
            if (epId < 1 || epId > MaxEpId)
                throw new InvalidOperationException($"EP ID must be between 1 and {MaxEpId}.");
            // The NULL group's hopset and key name are forced empty whatever the caller passes,
            // and its name may be blank.
            if (epId == NullGroupId)
            {
                hopsetId = null;
                tskName = string.Empty;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(name))
                    throw new InvalidOperationException($"EP group {epId} needs a name.");
                if (hopsetId is null)
                    throw new InvalidOperationException($"EP group {epId} must reference a hopset (or use EP ID 1 for no hopset).");
                if (string.IsNullOrWhiteSpace(tskName))
                    throw new InvalidOperationException($"EP group {epId} must reference a TSK key name.");
            }

            await using var db = new KeyContext();
            // Rows are keyed by EP ID, not by primary key, so saving an EP ID that already exists
            // overwrites that group.
            var row = await db.SoiEpShareGroups.FirstOrDefaultAsync(g => g.EpId == epId);
            if (row is null)
            {
                row = new SoiEpShareGroupEntity { EpId = epId };
                db.SoiEpShareGroups.Add(row);
            }
            row.Name = (name ?? string.Empty).Trim();
            row.HopsetDefinitionId = hopsetId;
            row.TskName = (tskName ?? string.Empty).Trim();
            // Only net types 0 and 1 are kept; any other value is stored as 0.
            row.NetType = netType is 0 or 1 ? netType : 0;
            row.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            // The key is read after SaveChangesAsync so that a new row carries its generated ID.
            return row.EpShareGroupId;
        }

        public async Task DeleteGroupAsync(int id)
        {
            await using var db = new KeyContext();
            var row = await db.SoiEpShareGroups.FindAsync(id);
            if (row is not null)
            {
                db.SoiEpShareGroups.Remove(row);
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Resolve an EP ID into its build components: the hopset definition, common sets,
        /// L7/L8, Net Cell Set, and the TSK record. EP ID 1 resolves to an empty NULL group.
        /// </summary>
        public async Task<EpResolution> ResolveAsync(int epId)
        {
            if (epId < 1 || epId > MaxEpId)
                throw new InvalidOperationException($"EP ID must be between 1 and {MaxEpId}.");

            // EP ID 1 returns before any database access, so it resolves even when no row exists
            // for it.
            if (epId == NullGroupId)
                return new EpResolution { EpId = NullGroupId };

            await using var db = new KeyContext();
            var row = await db.SoiEpShareGroups.FirstOrDefaultAsync(g => g.EpId == epId)
                ?? throw new InvalidOperationException($"No EP share group is defined for EP ID {epId}.");
            if (row.HopsetDefinitionId is null)
                throw new InvalidOperationException($"EP group {epId} ('{row.Name}') has no hopset assigned.");

            // The group is checked against the live definition on every call, so a deleted hopset
            // is reported here rather than when the group is saved.
            var hopset = await db.SoiHopsetDefinitions.FindAsync(row.HopsetDefinitionId.Value)
                ?? throw new InvalidOperationException($"EP group {epId} references a hopset that no longer exists.");

            var tsk = await _tskService.FindByNameAsync(row.TskName)
                ?? throw new InvalidOperationException($"EP group {epId} ('{row.Name}') references TSK '{row.TskName}', which is not in the key database.");

            var resolution = new EpResolution
            {
                EpId = epId,
                Hopset = hopset,
                Tsk = tsk,
                TskName = row.TskName,
                NetType = row.NetType,
            };

            // 9 × 64-byte sets: six common sets, then L7, L8 and the Net Cell Set.
            var data = hopset.Cells;
            // 576 = 9 * 64. Cells of any other length leave CommonSets, L7, L8 and NetCellSet all
            // null without raising an error.
            if (data.Length == CellsSizeBytes)
            {
                for (int i = 0; i < CommonSetCount; i++)
                    resolution.CommonSets[i] = data[(i * SetSizeBytes)..((i + 1) * SetSizeBytes)];

                // Offsets: L7 at 384, L8 at 448 and the Net Cell Set at 512.
                int l7Off = CommonSetCount * SetSizeBytes;
                int l8Off = l7Off + SetSizeBytes;
                int netOff = l8Off + SetSizeBytes;
                // L7 and L8 are null when the definition marks them unused, even though their
                // bytes are present.
                resolution.L7 = hopset.L7Used ? data[l7Off..(l7Off + SetSizeBytes)] : null;
                resolution.L8 = hopset.L8Used ? data[l8Off..(l8Off + SetSizeBytes)] : null;
                resolution.NetCellSet = data[netOff..(netOff + SetSizeBytes)];
            }

            return resolution;
        }
    }
}
