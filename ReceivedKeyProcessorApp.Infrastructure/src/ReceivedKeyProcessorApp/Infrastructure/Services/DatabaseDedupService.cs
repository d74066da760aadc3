/*
 * Merges duplicate rows in the SQLite key database and writes a summary report.
 * DeduplicateDatabase first makes a backup copy, then opens one transaction and works top-down:
 * ShortTitles, then Editions, then Segments. Each step saves before the next one groups its rows,
 * so children moved onto a survivor in one step can be merged in the next. MissionPlanGroup
 * references are moved to the surviving ShortTitle and Edition IDs along the way. Orphan checks
 * decide whether to commit or roll back, and row counts from before and after go into the returned
 * report.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Infrastructure.Services
{
    public static class DatabaseDedupService
    {
        /// <summary>
        /// Reports from every run are appended to this one file in the temp folder.
        /// </summary>
        private static readonly string ReportFilePath = Path.Combine(
            Path.GetTempPath(), "RKPA_Temp", "dedup_report.txt");

        /// <summary>
        /// Returns the report lines joined by newlines. If the orphan check fails, it throws and
        /// writes no report file. The backup made at the start is kept either way.
        /// </summary>
        public static string DeduplicateDatabase()
        {
            var report = new List<string>();
            var dbPath = GetDatabasePath();
            // The backup is taken before the transaction opens, so it holds the database as it was
            // before any merge.
            var backupPath = BackupDatabaseFile(dbPath, report);

            using var db = new KeyContext();
            using var tx = db.Database.BeginTransaction();

            var stBefore = db.ShortTitles.Count();
            var edBefore = db.Editions.Count();
            var seBefore = db.Segments.Count();
            report.Add($"Before: ShortTitle={stBefore}, Edition={edBefore}, Segment={seBefore}");

            // 1) ShortTitle duplicates
            foreach (var group in db.ShortTitles.AsEnumerable()
                         .GroupBy(s => (s.NationalShortTitle ?? "").Trim())
                         .Where(g => g.Key.Length > 0 && g.Count() > 1).ToList())
            {
                // The highest ID survives. For example, with IDs 3, 7 and 9 sharing a name, 9 is
                // kept, and 3 and 7 hand over their Editions and group references before they are
                // removed.
                var survivor = group.OrderByDescending(s => s.ShortTitleId).First();
                foreach (var dup in group.Where(s => s.ShortTitleId != survivor.ShortTitleId))
                {
                    foreach (var edition in db.Editions.Where(e => e.ShortTitleId == dup.ShortTitleId))
                        edition.ShortTitleId = survivor.ShortTitleId;

                    ReassignGroupForeignKeys(db, dup.ShortTitleId, survivor.ShortTitleId, false);
                    db.ShortTitles.Remove(dup);
                    Log($"Merged ShortTitle {dup.ShortTitleId} ('{group.Key}') into survivor {survivor.ShortTitleId}");
                }
            }
            // This save must happen before step 2 groups Editions, because moved Editions now
            // carry the survivor's ShortTitleId and can collide with the survivor's own Editions.
            db.SaveChanges();

            // 2) Edition duplicates within one ShortTitle
            foreach (var group in db.Editions.AsEnumerable()
                         .GroupBy(e => (e.ShortTitleId, Name: (e.EditionName ?? "").Trim()))
                         .Where(g => g.Key.Name.Length > 0 && g.Count() > 1).ToList())
            {
                var survivor = group.OrderByDescending(e => e.EditionId).First();
                foreach (var dup in group.Where(e => e.EditionId != survivor.EditionId))
                {
                    foreach (var segment in db.Segments.Where(s => s.EditionId == dup.EditionId))
                        segment.EditionId = survivor.EditionId;

                    ReassignGroupForeignKeys(db, dup.EditionId, survivor.EditionId, true);
                    db.Editions.Remove(dup);
                    Log($"Merged Edition {dup.EditionId} ('{group.Key.Name}' of ShortTitle {group.Key.ShortTitleId}) into survivor {survivor.EditionId}");
                }
            }
            // Saving here lets step 3 see Segments that were moved onto surviving Editions.
            db.SaveChanges();

            // 3) Segment variants per (EditionId, Number) — keep newest key
            foreach (var group in db.Segments.AsEnumerable()
                         .GroupBy(s => (s.EditionId, s.Number))
                         .Where(g => g.Count() > 1).ToList())
            {
                // The newest row wins whatever its key. A key difference is only logged, and
                // identical variants are removed without a log line.
                var survivor = group.OrderByDescending(s => s.SegmentId).First();
                foreach (var variant in group.Where(s => s.SegmentId != survivor.SegmentId))
                {
                    if (variant.EncryptedKey != survivor.EncryptedKey)
                        Log($"Variant kept for Edition {survivor.EditionId} segment #{survivor.Number}: " +
                            $"newest key '{Prefix(survivor.EncryptedKey)}' kept, older '{Prefix(variant.EncryptedKey)}' dropped");

                    db.Segments.Remove(variant);
                }
            }
            db.SaveChanges();

            // 4) Integrity verification before committing
            var orphanEd = db.Editions.Count(e => !db.ShortTitles.Any(s => s.ShortTitleId == e.ShortTitleId));
            var orphanSe = db.Segments.Count(s => !db.Editions.Any(e => e.EditionId == s.EditionId));
            if (orphanEd > 0 || orphanSe > 0)
            {
                // Rolling back undoes all three saved steps together, leaving the database as it
                // was before the run.
                tx.Rollback();
                throw new InvalidOperationException($"Dedup aborted and rolled back: {orphanEd} orphan Edition(s), {orphanSe} orphan Segment(s) detected.");
            }

            tx.Commit();

            // These counts are taken after the commit, so the Removed line shows the committed
            // difference.
            var stAfter = db.ShortTitles.Count();
            var edAfter = db.Editions.Count();
            var seAfter = db.Segments.Count();
            report.Add($"After:  ShortTitle={stAfter}, Edition={edAfter}, Segment={seAfter}");
            report.Add($"Removed: ShortTitle={stBefore - stAfter}, Edition={edBefore - edAfter}, Segment={seBefore - seAfter}");
            report.Add("Backup: " + (backupPath ?? "<none>"));

            WriteReport(report);
            return string.Join(Environment.NewLine, report);
        }

        /// <summary>
        /// The flag picks which six columns are rewritten: ShortTitle columns when false, Edition
        /// columns when true. Changes are tracked by the context and saved by the caller's next
        /// SaveChanges.
        /// </summary>
        private static void ReassignGroupForeignKeys(KeyContext db, int fromId, int toId, bool editionIds)
        {
            // All groups are reloaded on each call. The context returns its already tracked
            // instances, so reassignments from earlier calls are kept.
            foreach (var group in db.MissionPlanGroups.ToList())
            {
                if (!editionIds)
                {
                    if (group.BTEKShortTitleId == fromId) group.BTEKShortTitleId = toId;
                    if (group.WKEKShortTitleId == fromId) group.WKEKShortTitleId = toId;
                    if (group.KS0ShortTitleId == fromId) group.KS0ShortTitleId = toId;
                    if (group.MKEKShortTitleId == fromId) group.MKEKShortTitleId = toId;
                    if (group.EFEKShortTitleId == fromId) group.EFEKShortTitleId = toId;
                    if (group.GPSShortTitleId == fromId) group.GPSShortTitleId = toId;
                }
                else
                {
                    if (group.BTEKEditionId == fromId) group.BTEKEditionId = toId;
                    if (group.WKEKEditionId == fromId) group.WKEKEditionId = toId;
                    if (group.KS0EditionId == fromId) group.KS0EditionId = toId;
                    if (group.MKEKEditionId == fromId) group.MKEKEditionId = toId;
                    if (group.EFEKEditionId == fromId) group.EFEKEditionId = toId;
                    if (group.GPSEditionId == fromId) group.GPSEditionId = toId;
                }
            }
        }

        private static string GetDatabasePath()
        {
            // A non-empty custom path takes precedence. Otherwise the file lives under the local
            // application data folder.
            if (!string.IsNullOrEmpty(KeyContext.CustomDatabasePath))
                return KeyContext.CustomDatabasePath;
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ReceivedKeyProcessorApp", "keys.db");
        }

        /// <summary>
        /// Copies a database through SQLite's backup API, so the changes still held in its -wal
        /// file are copied too, which a plain file copy misses. An existing target is overwritten.
        /// </summary>
        public static void CopyDatabaseFile(string sourcePath, string targetPath)
        {
            // With pooling off, disposing the connections closes the files. Without that, the
            // backup file would stay held open after the copy.
            using var source = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = sourcePath, Pooling = false }.ToString());
            using var target = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = targetPath, Pooling = false }.ToString());
            source.Open();
            target.Open();
            source.BackupDatabase(target);
        }

        /// <summary>
        /// Returns null when the database file does not exist or the copy fails. A failure only
        /// adds a warning, and the merge still runs.
        /// </summary>
        private static string? BackupDatabaseFile(string dbPath, List<string> report)
        {
            try
            {
                if (!File.Exists(dbPath)) return null;
                var backupDir = Path.Combine(Path.GetDirectoryName(dbPath)!, "Backups");
                Directory.CreateDirectory(backupDir);
                // The name is stamped to the second, so two runs in the same second write to the
                // same file and the second overwrites the first.
                var backupPath = Path.Combine(backupDir, $"keys_backup_{DateTime.Now:yyyyMMdd_HHmmss}.db");
                CopyDatabaseFile(dbPath, backupPath);
                report.Add($"Backup created: {backupPath}");
                return backupPath;
            }
            catch (Exception ex)
            {
                report.Add($"WARNING: backup failed ({ex.Message}) - continuing without backup");
                return null;
            }
        }

        /// <summary>
        /// Shortens a key for the log to its first 16 characters plus "...". Null or empty keys
        /// show as "&lt;empty&gt;".
        /// </summary>
        private static string Prefix(string? value)
        {
            if (string.IsNullOrEmpty(value)) return "<empty>";
            return value.Length <= 16 ? value : value.Substring(0, 16) + "...";
        }

        private static void Log(string message) =>
            Console.WriteLine("[DatabaseDedup] " + message);

        /// <summary>
        /// Each run adds one entry, prefixed with a timestamp. Errors are swallowed so that writing
        /// the report cannot disturb a result that is already committed.
        /// </summary>
        private static void WriteReport(List<string> report)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ReportFilePath)!);
                File.AppendAllText(ReportFilePath,
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {string.Join(Environment.NewLine, report)}{Environment.NewLine}");
            }
            catch { }
        }
    }
}
