using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Import-time deduplication of a parsed payload graph.
    ///
    /// The same product (same NationalShortTitle) is often exported again with a changed KMID,
    /// edition metadata, or a new edition release. This service walks the parsed graph and,
    /// when a ShortTitle already exists for the same NST, grafts the rows onto the EXISTING entity:
    ///   - ShortTitle is reused (it replaces the incoming instance in the payload list),
    ///   - the existing KMID row is updated with the newest import data, or the incoming KMID is
    ///     attached when the product has none yet,
    ///   - Editions merge by EditionName (reuse + refresh metadata when it already exists,
    ///     otherwise add to the existing ShortTitle),
    ///   - Segments merge by Number inside an edition: an existing Segment is updated from the
    ///     newest import when its key data differs, a new Number adds a new Segment.
    /// </summary>
    public static class PayloadImportDedupService
    {
        private static readonly string LogFilePath = System.IO.Path.Combine(
            System.IO.Path.GetTempPath(), "RKPA_Temp", "import_dedup.log");

        /// <summary>
        /// Walk the parsed graph (Key -> ShortTitle[] -> Edition[] -> Segment[]) and rewire duplicates.
        /// Must be called after the graph is assembled and BEFORE AddRange/SaveChanges so that EF
        /// cascades the merged companions under the existing parents.
        /// </summary>
        public static void DeduplicatePayload(Tier3Payload payload, KeyContext db)
        {
            // A payload without a Key or ShortTitle list has nothing to merge and is left
            // untouched.
            if (payload?.Key?.ShortTitle == null)
            {
                return;
            }

            // ToList() copy because we replace entries in the list as we iterate the graph.
            foreach (var incoming in payload.Key.ShortTitle.ToList())
            {
                // Without a NationalShortTitle there is no matching key, so such entries always
                // take the normal insert path.
                if (incoming == null || string.IsNullOrWhiteSpace(incoming.NationalShortTitle))
                {
                    continue;
                }

                // Edition and Segment are loaded eagerly because MergeEditions and MergeSegments
                // match against these in-memory collections.
                var existing = db.ShortTitles
                    .Include(s => s.Edition)
                    .ThenInclude(e => e.Segment)
                    .FirstOrDefault(s => s.NationalShortTitle == incoming.NationalShortTitle.Trim());

                if (existing == null)
                {
                    continue; // genuinely new product - left for the normal insert path
                }

                // Swap the incoming ShortTitle instance for its existing counterpart in the graph,
                // matched by object reference.
                ReplaceShortTitleInGraph(payload.Key.ShortTitle, incoming, existing);
                // From here on the graph points at the tracked entity, so edits to existing are
                // saved as updates instead of new rows.
                Log($"Reusing existing ShortTitle '{existing.NationalShortTitle}' (id={existing.ShortTitleId}) instead of inserting a duplicate");

                // MaterialType follows the newest import.
                existing.MaterialType = incoming.MaterialType;

                // KMID goes first; MergeEditions only reads the Edition collections and does not
                // depend on the order.
                MergeKmid(existing, incoming, db);
                MergeEditions(existing, incoming, db);
            }
        }

        /// <summary>
        /// Only the first reference-equal entry is replaced. If the same instance appears twice,
        /// the second copy stays in the list.
        /// </summary>
        private static void ReplaceShortTitleInGraph(List<ShortTitle> graphList, ShortTitle incoming, ShortTitle existing)
        {
            for (var i = 0; i < graphList.Count; i++)
            {
                if (ReferenceEquals(graphList[i], incoming))
                {
                    graphList[i] = existing;
                    return;
                }
            }
        }

        /// <summary>
        /// KMID is a 1:1 optional dependant of ShortTitle. When the database already holds a KMID
        /// for this product, update its scalar columns from the newest import instead of
        /// inserting a second KMID row. When the product has none, attach the incoming one.
        /// </summary>
        private static void MergeKmid(ShortTitle existingSt, ShortTitle incomingSt, KeyContext db)
        {
            if (incomingSt.KMID == null)
            {
                return;
            }

            // Queried from the database rather than through existingSt.KMID because KMID was not
            // included when ShortTitle was loaded.
            var existingKmid = db.KMIDs.FirstOrDefault(k => k.ShortTitleId == existingSt.ShortTitleId);

            if (existingKmid != null)
            {
                Log($"Reusing existing KMID (id={existingKmid.KMIDId}) for ShortTitle '{existingSt.NationalShortTitle}' - updating with newest import");

                UpdateKmidData(existingKmid, incomingSt.KMID);

                // The incoming KMID row must NOT be inserted as a duplicate FK to the same ShortTitle,
                // so it is detached from the graph.
                incomingSt.KMID.ShortTitle = null;
                // Both sides of the navigation are cleared so that no path in the graph leads EF
                // back to the discarded KMID.
                incomingSt.KMID = null;
            }
            else
            {
                incomingSt.KMID.ShortTitle = existingSt;
                existingSt.KMID = incomingSt.KMID;
                Log($"Adopted incoming KMID for ShortTitle '{existingSt.NationalShortTitle}' (id={existingSt.ShortTitleId})");
            }
        }

        /// <summary>
        /// Every listed column, nulls included, is overwritten, so the newest import wins even
        /// where it carries less data.
        /// </summary>
        private static void UpdateKmidData(KMID existing, KMID incoming)
        {
            existing.UID = incoming.UID;
            existing.KMIDValue = incoming.KMIDValue;
            existing.CurrentUniversal = incoming.CurrentUniversal;
            existing.NextUniversal = incoming.NextUniversal;
            existing.PartitionCode = incoming.PartitionCode;
            existing.DAOCode = incoming.DAOCode;
            existing.Class6Code = incoming.Class6Code;
            existing.OperationalClass = incoming.OperationalClass;
            existing.KeyTypeLevel = incoming.KeyTypeLevel;
            existing.KeySeedOpAttr = incoming.KeySeedOpAttr;
            existing.Releaseable = incoming.Releaseable;
            existing.Release = incoming.Release;
            existing.ExpirationDate = incoming.ExpirationDate;
            existing.TestKey = incoming.TestKey;
            existing.ALC = incoming.ALC;
            existing.IssueFillControl = incoming.IssueFillControl;
            existing.KeyUse = incoming.KeyUse;
            existing.KeyPurpose = incoming.KeyPurpose;
            existing.HandlingRestriction = incoming.HandlingRestriction;
            existing.EquipmentType = incoming.EquipmentType;
            existing.AddInfoLine1 = incoming.AddInfoLine1;
            existing.AddInfoLine2 = incoming.AddInfoLine2;
            existing.FreeFormID = incoming.FreeFormID;
            existing.SystemData = incoming.SystemData;
            existing.TextID = incoming.TextID;
            existing.EncryptedKeySize = incoming.EncryptedKeySize;
            existing.KeySource = incoming.KeySource;
            existing.KeyStatus = incoming.KeyStatus;
            existing.KeyType = incoming.KeyType;
            existing.EncryptionType = incoming.EncryptionType;
            existing.EncryptedKey = incoming.EncryptedKey;
            existing.ContentEncoding = incoming.ContentEncoding;
        }

        /// <summary>
        /// Editions merge by EditionName. Existing -> refresh metadata. New Edition on an
        /// existing ShortTitle -> attach. Segments merge by Number inside an existing edition.
        /// </summary>
        private static void MergeEditions(ShortTitle existingSt, ShortTitle incomingSt, KeyContext db)
        {
            if (incomingSt.Edition == null)
            {
                return;
            }

            // A tracked product with no editions still needs a list to receive the adopted ones.
            existingSt.Edition ??= new List<Edition>();

            foreach (var incomingEd in incomingSt.Edition.ToList())
            {
                if (incomingEd == null || string.IsNullOrWhiteSpace(incomingEd.EditionName))
                {
                    continue;
                }

                // The stored name is compared untrimmed against the trimmed incoming name, the
                // same rule as for ShortTitle.
                var existingEd = existingSt.Edition.FirstOrDefault(e => e.EditionName == incomingEd.EditionName.Trim());

                if (existingEd == null)
                {
                    incomingEd.ShortTitle = existingSt;
                    // The foreign key is set next to the navigation so the new edition is tied to
                    // the existing parent even before EF fixes up relationships.
                    incomingEd.ShortTitleId = existingSt.ShortTitleId;
                    existingSt.Edition.Add(incomingEd);
                    Log($"Adopted new Edition '{incomingEd.EditionName}' under existing ShortTitle '{existingSt.NationalShortTitle}' (id={existingSt.ShortTitleId})");
                    continue;
                }

                Log($"Reusing existing Edition '{existingEd.EditionName}' (id={existingEd.EditionId}) for ShortTitle '{existingSt.NationalShortTitle}'");

                UpdateEditionMetadata(existingEd, incomingEd);
                MergeSegments(existingEd, incomingEd);
            }
        }

        /// <summary>
        /// Segments merge by Number within the edition:
        ///  - a matching Number REUSES the existing row, which is updated from the newest import
        ///    when its key data differs;
        ///  - a Number that does not exist in the edition yet ADDS a new Segment.
        /// </summary>
        private static void MergeSegments(Edition existingEd, Edition incomingEd)
        {
            if (incomingEd.Segment == null)
            {
                return;
            }

            existingEd.Segment ??= new List<Segment>();

            // A segment is refreshed only when its EncryptedKey differs. Changes limited to other
            // columns with an equal key are ignored.
            foreach (var incomingSeg in incomingEd.Segment.ToList())
            {
                if (incomingSeg == null)
                {
                    continue;
                }

                // If the incoming edition repeats a Number, the first copy is merged; later copies
                // then match it and can overwrite it again.
                var existingSeg = existingEd.Segment.FirstOrDefault(s => s.Number == incomingSeg.Number);

                if (existingSeg == null)
                {
                    incomingSeg.Edition = existingEd;
                    incomingSeg.EditionId = existingEd.EditionId;
                    existingEd.Segment.Add(incomingSeg);
                    Log($"Adopted new Segment #{incomingSeg.Number} for Edition '{existingEd.EditionName}' (id={existingEd.EditionId})");
                    continue;
                }

                // Plain string comparison, so null and empty count as different and trigger an
                // update.
                if (existingSeg.EncryptedKey != incomingSeg.EncryptedKey)
                {
                    Log($"Segment #{existingSeg.Number} of Edition '{existingEd.EditionName}' (id={existingEd.EditionId}) has different key data - updating with newest import (old key prefix '{Prefix(existingSeg.EncryptedKey)}' -> new '{Prefix(incomingSeg.EncryptedKey)}')");
                    UpdateSegmentData(existingSeg, incomingSeg);
                }
            }
        }

        private static void UpdateEditionMetadata(Edition existing, Edition incoming)
        {
            existing.EffectiveDate = incoming.EffectiveDate;
            existing.SupersessionDate = incoming.SupersessionDate;
            existing.SupersessionDuration = incoming.SupersessionDuration;
            existing.SupersessionUnits = incoming.SupersessionUnits;
            existing.CryptoDuration = incoming.CryptoDuration;
            existing.CryptoUnits = incoming.CryptoUnits;
            existing.Register = incoming.Register;
            existing.Classification = incoming.Classification;
            existing.KeyUse = incoming.KeyUse;
            existing.NATOOwnership = incoming.NATOOwnership;
            existing.ALC = incoming.ALC;
            existing.KeyPurpose = incoming.KeyPurpose;
            existing.HandlingRestriction = incoming.HandlingRestriction;
            existing.IsForeignReleaseable = incoming.IsForeignReleaseable;
            existing.IssueFillControl = incoming.IssueFillControl;
            existing.EquipType = incoming.EquipType;
            existing.Release = incoming.Release;
        }

        private static void UpdateSegmentData(Segment existing, Segment incoming)
        {
            existing.EncryptedKey = incoming.EncryptedKey;
            existing.EncryptedKeySize = incoming.EncryptedKeySize;
            existing.TextID = incoming.TextID;
            existing.SegmentEffectiveDate = incoming.SegmentEffectiveDate;
            existing.SegmentExpirationDate = incoming.SegmentExpirationDate;
            existing.KeyType = incoming.KeyType;
            existing.KeySource = incoming.KeySource;
            existing.KeyStatus = incoming.KeyStatus;
            existing.RegisterNumber = incoming.RegisterNumber;
            existing.EncryptorSegment = incoming.EncryptorSegment;
            existing.ContentEncoding = incoming.ContentEncoding;
            existing.EncryptionType = incoming.EncryptionType;
            existing.EncryptorShortTitle = incoming.EncryptorShortTitle;
            existing.EncryptorEdition = incoming.EncryptorEdition;
            existing.EncryptorRegister = incoming.EncryptorRegister;
            existing.EncryptorTextID = incoming.EncryptorTextID;
            existing.ContentType = incoming.ContentType;
            existing.SystemInfoBind = incoming.SystemInfoBind;
            existing.Size = incoming.Size;
            existing.SegmentName = incoming.SegmentName;
            existing.SegmentData = incoming.SegmentData;
            existing.SegmentType = incoming.SegmentType;
            existing.SegmentHash = incoming.SegmentHash;
        }

        /// <summary>
        /// Keeps only the first 16 characters of key material in the log. Example: a 40-character
        /// value becomes its first 16 characters plus "...".
        /// </summary>
        private static string Prefix(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "<empty>";
            }

            return value.Length <= 16 ? value : value.Substring(0, 16) + "...";
        }

        private static void Log(string message)
        {
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}";
            Console.WriteLine(line);

            // Mirror the trace to a log file. Best-effort, never breaks the import.
            try
            {
                // The RKPA_Temp subfolder may not exist yet; CreateDirectory does nothing when it
                // already does.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LogFilePath) ?? ".");
                System.IO.File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
            catch
            {
                // Logging failure must never propagate into the import path.
            }
        }
    }
}
