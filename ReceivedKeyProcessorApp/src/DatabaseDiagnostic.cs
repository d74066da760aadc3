/*
 * Checks that the application's SQLite database can be reached and read, logs each step to a
 * timestamped file and reports the outcome as a boolean. RunDiagnostic runs four stages in a fixed
 * order: the connection, a raw schema query, one EF Core count on MaterialTypes, then counts on
 * four main tables. It returns false at the first stage that fails, so later stages run only when
 * the earlier ones pass. The other public methods create lookup tables with raw SQL and seed them
 * with fixed rows, and one of them chains all the others. All of them share the single LogToFile
 * helper and its log path.
 */
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Domain.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ReceivedKeyProcessorApp;

/// <summary>
/// Holds no instance state. The only shared field is the log path, so every call appends to the
/// same file.
/// </summary>
public static class DatabaseDiagnostic
{
    /// <summary>
    /// Resolved once from the application's base directory, so the log sits beside the executable
    /// rather than in the working directory. The file is only appended to, so entries from
    /// successive runs accumulate.
    /// </summary>
    private static string _logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database_diagnostic.log");

    /// <summary>
    /// Returns true only after every stage has logged a result. Each inner try returns false on its
    /// own stage's failure with its own message. The outer catch covers anything thrown outside
    /// those blocks, such as constructing KeyContext or calling CanConnect, and logs the full
    /// exception text.
    /// </summary>
    public static async Task<bool> RunDiagnostic()
    {
        try
        {
            LogToFile("=== DATABASE DIAGNOSTIC STARTED ===");

            using KeyContext context = new KeyContext();

            // 1. Test basic database connection
            LogToFile("1. Testing database connection...");
            // The result is checked explicitly because a failed connection comes back as false
            // here and would otherwise fall through to the queries.
            var canConnect = context.Database.CanConnect();
            LogToFile($"Can connect: {canConnect}");

            if (!canConnect)
            {
                LogToFile("FATAL: Cannot connect to database");
                return false;
            }

            // 2. Test raw SQL to see if tables exist
            LogToFile("2. Testing basic query...");
            try
            {
                var connection = context.Database.GetDbConnection();
                // Reaches past EF Core to the underlying ADO.NET connection, which is opened here
                // and closed after the query. EF Core opens the connection again by itself for the
                // later CountAsync calls.
                connection.Open();

                using var command = connection.CreateCommand();
                // sqlite_master is SQLite's own schema catalog, so this counts every table in the
                // file whether or not EF Core maps it. A count of 0 still passes this stage,
                // because only an exception fails it.
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table'";
                // ExecuteScalar returns the single value as an object, which is logged as-is
                // without conversion.
                var tableCount = command.ExecuteScalar();
                LogToFile($"Tables found: {tableCount}");

                connection.Close();
            }
            catch (Exception ex)
            {
                LogToFile($"Basic query failed: {ex.Message}");
                // When InnerException is null, the null-conditional yields null, which
                // interpolates as an empty string instead of throwing.
                LogToFile($"Inner exception: {ex.InnerException?.Message}");
                return false;
            }

            // 3. Test EF Core query on simple table
            LogToFile("3. Testing EF Core context...");
            try
            {
                // The first query through the EF model. It fails if the MaterialTypes table or its
                // mapped columns are absent, which tells a reachable but unprepared database apart
                // from the raw-connection failure caught in stage 2.
                var count = await context.MaterialTypes.CountAsync();
                LogToFile($"MaterialTypes count: {count}");
            }
            catch (Exception ex)
            {
                LogToFile($"EF Core MaterialTypes query failed: {ex.Message}");
                LogToFile($"Inner exception: {ex.InnerException?.Message}");
                // Points whoever reads the log to the startup schema check as the remedy; nothing
                // is created here.
                LogToFile("Database schema should be ensured at startup via CheckForDatabase()");
                return false;
            }

            // 4. Test other main tables
            LogToFile("4. Testing main data tables...");
            try
            {
                // The counts run one after another inside one try, so the first failing table ends
                // the stage and the tables after it are not counted. The last count line written
                // shows how far it got.
                var shortTitleCount = await context.ShortTitles.CountAsync();
                LogToFile($"ShortTitles count: {shortTitleCount}");

                var keyCount = await context.Keys.CountAsync();
                LogToFile($"Keys count: {keyCount}");

                var editionCount = await context.Editions.CountAsync();
                LogToFile($"Editions count: {editionCount}");

                var segmentCount = await context.Segments.CountAsync();
                LogToFile($"Segments count: {segmentCount}");
            }
            catch (Exception ex)
            {
                LogToFile($"Main data tables query failed: {ex.Message}");
                LogToFile($"Inner exception: {ex.InnerException?.Message}");
                return false;
            }

            LogToFile("=== DATABASE DIAGNOSTIC COMPLETED SUCCESSFULLY ===");
            return true;
        }
        catch (Exception ex)
        {
            LogToFile($"DIAGNOSTIC FAILED: {ex.Message}");
            // Interpolating the exception itself includes its type, inner exceptions and stack
            // trace, unlike the Message-only lines in the stage handlers.
            LogToFile($"Full error: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Every statement uses IF NOT EXISTS or INSERT OR IGNORE, so calling this on a database that
    /// already has the table is harmless. The create and index steps do nothing, and each seed row
    /// whose id or Name already exists is skipped. Existing rows whose descriptions were edited are
    /// therefore left unchanged by these values.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateMaterialTypesTableManually(KeyContext context)
    {
        // The id is declared INTEGER PRIMARY KEY and supplied explicitly in the seed, so each Name
        // keeps a fixed numeric id that other tables can store.
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE TABLE IF NOT EXISTS ""MaterialTypes"" (
                    ""MaterialTypeId"" INTEGER NOT NULL PRIMARY KEY,
                    ""Name"" TEXT NOT NULL,
                    ""Description"" TEXT NOT NULL
                )");

        // The unique index on Name makes INSERT OR IGNORE skip rows that clash by name as well as
        // by id. For example, a later row with id 9 named 'Aid' would be dropped, because id 0
        // already holds that name.
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE UNIQUE INDEX IF NOT EXISTS ""IX_MaterialTypes_Name"" ON ""MaterialTypes"" (""Name"")");

        // Insert default data
        await context.Database.ExecuteSqlRawAsync(@"
                INSERT OR IGNORE INTO ""MaterialTypes"" (""MaterialTypeId"", ""Name"", ""Description"") VALUES
                (0, 'Aid', 'Educational aid materials'),
                (1, 'Equipment', 'Equipment and hardware materials'),
                (2, 'Modern', 'Modern educational materials'),
                (3, 'Traditional', 'Traditional educational materials')");
    }

    /// <summary>
    /// Order matters: the eight lookup tables are created first and the Editions column last, and
    /// each await finishes before the next starts. An exception from any Create call propagates out
    /// and skips the remaining calls, whereas the final column step swallows its own errors.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateAllLookupTablesManually(KeyContext context)
    {
        await CreateMaterialTypesTableManually(context);
        await CreateKeyTypesTableManually(context);
        await CreateClassificationsTableManually(context);
        await CreateKeyUsesTableManually(context);
        await CreateKeyStatusesTableManually(context);
        await CreateOwnershipsTableManually(context);
        await CreateAccountingLegendCodesTableManually(context);
        await CreateCaveatsTableManually(context);

        // Requires the Editions table to exist already. If it does not, the ALTER TABLE fails and
        // the error is only logged inside that method.
        await AddMissingCaveatIdColumnToEditionsTable(context);
    }

    /// <summary>
    /// Same create, index and seed pattern as for material types. The ids here are not contiguous,
    /// jumping from 22 to 86, and the seed keeps those exact values.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateKeyTypesTableManually(KeyContext context)
    {
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE TABLE IF NOT EXISTS ""KeyTypes"" (
                    ""KeyTypeId"" INTEGER NOT NULL PRIMARY KEY,
                    ""Name"" TEXT NOT NULL,
                    ""Description"" TEXT NOT NULL
                )");

        await context.Database.ExecuteSqlRawAsync(@"
                CREATE UNIQUE INDEX IF NOT EXISTS ""IX_KeyTypes_Name"" ON ""KeyTypes"" (""Name"")");

        await context.Database.ExecuteSqlRawAsync(@"
                INSERT OR IGNORE INTO ""KeyTypes"" (""KeyTypeId"", ""Name"", ""Description"") VALUES
                (0, 'N A', 'Not Applicable'),
                (1, 'FFK (Firefly)', 'Firefly Key'),
                (2, 'KEK', 'Key Encryption Key'),
                (3, 'KPK', 'Key Protection Key'),
                (4, 'MSK', 'Master Session Key'),
                (5, 'QKEK', 'Quarterly Key Encryption Key'),
                (6, 'TEK', 'Traffic Encryption Key'),
                (7, 'TSK', 'Transmission Security Key'),
                (8, 'TRKEK', 'Transient Key Encryption Key'),
                (9, 'IKEK', 'Initial Key Encryption Key'),
                (10, 'SEED', 'Seed Key'),
                (11, 'ICOM TSK', 'ICOM Transmission Security Key'),
                (12, 'NON ICOM TSK', 'Non-ICOM Transmission Security Key'),
                (13, 'WOD', 'Word of the Day'),
                (14, 'MWOD', 'Monthly Word of the Day'),
                (15, 'TRAINING WOD', 'Training Word of the Day'),
                (16, 'THORNTON OTAR KEK', 'Thornton One-Time Authentication Request Key Encryption Key'),
                (17, 'THORNTON KEK PAPER TAPE', 'Thornton Key Encryption Key Paper Tape'),
                (18, 'DTD GOE-2 TEK', 'DTD GOE-2 Traffic Encryption Key'),
                (19, 'DTD GOE-2 KEK', 'DTD GOE-2 Key Encryption Key'),
                (20, 'USABLE GOE-2 TEK', 'Usable GOE-2 Traffic Encryption Key'),
                (21, 'USABLE GOE-2 KEK', 'Usable GOE-2 Key Encryption Key'),
                (22, 'AEK', 'Authentication Encryption Key'),
                (86, 'ICOM HOPSET', 'ICOM Hopset'),
                (87, 'NON-ICOM HOPSET', 'Non-ICOM Hopset'),
                (88, 'Lockout', 'Lockout Key'),
                (99, 'CUE-FREQ', 'Cue Frequency Key'),
                (100, 'SC-FREQ', 'SC Frequency Key')");
    }

    /// <summary>
    /// Same idempotent pattern, seeding six rows with ids 0 through 5.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateClassificationsTableManually(KeyContext context)
    {
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE TABLE IF NOT EXISTS ""Classifications"" (
                    ""ClassificationId"" INTEGER NOT NULL PRIMARY KEY,
                    ""Name"" TEXT NOT NULL,
                    ""Description"" TEXT NOT NULL
                )");

        await context.Database.ExecuteSqlRawAsync(@"
                CREATE UNIQUE INDEX IF NOT EXISTS ""IX_Classifications_Name"" ON ""Classifications"" (""Name"")");

        await context.Database.ExecuteSqlRawAsync(@"
                INSERT OR IGNORE INTO ""Classifications"" (""ClassificationId"", ""Name"", ""Description"") VALUES
                (0, 'NA', 'NA'),
                (1, 'Unclassified', 'Unclassified information'),
                (2, 'Confidential', 'Confidential information'),
                (3, 'Secret', 'Secret information'),
                (4, 'Top Secret', 'Top Secret information'),
                (5, 'Restricted', 'Restricted information')");
    }

    /// <summary>
    /// Same pattern, seeding twelve rows with ids 0 through 11.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateKeyUsesTableManually(KeyContext context)
    {
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE TABLE IF NOT EXISTS ""KeyUses"" (
                    ""KeyUseId"" INTEGER NOT NULL PRIMARY KEY,
                    ""Name"" TEXT NOT NULL,
                    ""Description"" TEXT NOT NULL
                )");

        await context.Database.ExecuteSqlRawAsync(@"
                CREATE UNIQUE INDEX IF NOT EXISTS ""IX_KeyUses_Name"" ON ""KeyUses"" (""Name"")");

        await context.Database.ExecuteSqlRawAsync(@"
                INSERT OR IGNORE INTO ""KeyUses"" (""KeyUseId"", ""Name"", ""Description"") VALUES
                (0, 'NA', 'Not Applicable'),
                (1, 'FFK', 'Firefly Key'),
                (2, 'KEK', 'Key Encryption Key'),
                (3, 'KPK', 'Key Protection Key'),
                (4, 'MSK', 'Master Session Key'),
                (5, 'QKEK', 'Quarterly Key Encryption Key'),
                (6, 'TEK', 'Traffic Encryption Key'),
                (7, 'TSK', 'Transmission Security Key'),
                (8, 'TrKEK', 'Transient Key Encryption Key'),
                (9, 'EFK', 'Emergency Firefly Key'),
                (10, 'EBFK', 'Emergency Backup Firefly Key'),
                (11, 'AEK', 'Authentication Encryption Key')");
    }

    /// <summary>
    /// Same pattern with only two rows, ids 0 and 1.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateKeyStatusesTableManually(KeyContext context)
    {
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE TABLE IF NOT EXISTS ""KeyStatuses"" (
                    ""KeyStatusId"" INTEGER NOT NULL PRIMARY KEY,
                    ""Name"" TEXT NOT NULL,
                    ""Description"" TEXT NOT NULL
                )");

        await context.Database.ExecuteSqlRawAsync(@"
                CREATE UNIQUE INDEX IF NOT EXISTS ""IX_KeyStatuses_Name"" ON ""KeyStatuses"" (""Name"")");

        await context.Database.ExecuteSqlRawAsync(@"
                INSERT OR IGNORE INTO ""KeyStatuses"" (""KeyStatusId"", ""Name"", ""Description"") VALUES
                (0, 'FILLED', 'Key slot is filled'),
                (1, 'ISSUED', 'Key has been issued')");
    }

    /// <summary>
    /// Same pattern, seeding five rows with ids 0 through 4.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateOwnershipsTableManually(KeyContext context)
    {
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE TABLE IF NOT EXISTS ""Ownerships"" (
                    ""OwnershipId"" INTEGER NOT NULL PRIMARY KEY,
                    ""Name"" TEXT NOT NULL,
                    ""Description"" TEXT NOT NULL
                )");

        await context.Database.ExecuteSqlRawAsync(@"
                CREATE UNIQUE INDEX IF NOT EXISTS ""IX_Ownerships_Name"" ON ""Ownerships"" (""Name"")");

        await context.Database.ExecuteSqlRawAsync(@"
                INSERT OR IGNORE INTO ""Ownerships"" (""OwnershipId"", ""Name"", ""Description"") VALUES
                (0, 'NA', 'Not Applicable'),
                (1, 'NATO', 'NATO owned'),
                (2, 'NATO REL', 'NATO Releasable'),
                (3, 'COSMIC', 'COSMIC owned'),
                (4, 'COSMIC REL', 'COSMIC Releasable')");
    }

    /// <summary>
    /// Same pattern, but this seed has no row with id 0 and skips 3 and 5, so after it runs the
    /// only ids are 1, 2, 4, 6 and 7.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateAccountingLegendCodesTableManually(KeyContext context)
    {
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE TABLE IF NOT EXISTS ""AccountingLegendCodes"" (
                    ""AccountingLegendCodeId"" INTEGER NOT NULL PRIMARY KEY,
                    ""Name"" TEXT NOT NULL,
                    ""Description"" TEXT NOT NULL
                )");

        await context.Database.ExecuteSqlRawAsync(@"
                CREATE UNIQUE INDEX IF NOT EXISTS ""IX_AccountingLegendCodes_Name"" ON ""AccountingLegendCodes"" (""Name"")");

        await context.Database.ExecuteSqlRawAsync(@"
                INSERT OR IGNORE INTO ""AccountingLegendCodes"" (""AccountingLegendCodeId"", ""Name"", ""Description"") VALUES
                (1, 'ALC 1', 'Accounting Legend Code 1'),
                (2, 'ALC 2', 'Accounting Legend Code 2'),
                (4, 'ALC 4', 'Accounting Legend Code 4'),
                (6, 'ALC 6', 'Accounting Legend Code 6'),
                (7, 'ALC 7', 'Accounting Legend Code 7')");
    }

    /// <summary>
    /// Same pattern, seeding four rows with ids 0 through 3. Each description carries a two-bit
    /// label equal to its id in binary; for example, id 2 is labelled bits 10.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task CreateCaveatsTableManually(KeyContext context)
    {
        await context.Database.ExecuteSqlRawAsync(@"
                CREATE TABLE IF NOT EXISTS ""Caveats"" (
                    ""CaveatId"" INTEGER NOT NULL PRIMARY KEY,
                    ""Name"" TEXT NOT NULL,
                    ""Description"" TEXT NOT NULL
                )");

        await context.Database.ExecuteSqlRawAsync(@"
                CREATE UNIQUE INDEX IF NOT EXISTS ""IX_Caveats_Name"" ON ""Caveats"" (""Name"")");

        await context.Database.ExecuteSqlRawAsync(@"
                INSERT OR IGNORE INTO ""Caveats"" (""CaveatId"", ""Name"", ""Description"") VALUES
                (0, 'N/A - Backward Compatibility', 'N/A - Backward Compatibility (bits: 00)'),
                (1, 'CRYPTO', 'CRYPTO (bits: 01)'),
                (2, 'NON-CRYPTO', 'NON-CRYPTO (bits: 10)'),
                (3, 'RESERVED', 'RESERVED (bits: 11)')");
    }

    /// <summary>
    /// SQLite's ADD COLUMN has no IF NOT EXISTS form, so on a second call the ALTER throws for the
    /// duplicate column. That exception is caught and logged as a note rather than rethrown, so the
    /// caller does not fail.
    /// </summary>
    [Obsolete("Migration handles all lookup table creation. This method is no longer called.")]
    public static async Task AddMissingCaveatIdColumnToEditionsTable(KeyContext context)
    {
        try
        {
            // Existing Editions rows receive CaveatId 1 through the DEFAULT, and 1 is an id seeded
            // by CreateCaveatsTableManually. CreateAllLookupTablesManually runs the Caveats step
            // first, so that row is already present when the column appears.
            await context.Database.ExecuteSqlRawAsync(@"
                    ALTER TABLE ""Editions"" ADD COLUMN ""CaveatId"" INTEGER DEFAULT 1");

            LogToFile("Successfully added CaveatId column to Editions table");

            // Create the index if it doesn't exist
            try
            {
                // Runs only when the column was just added. On a repeat call the ALTER throws
                // first, so this index step is skipped.
                await context.Database.ExecuteSqlRawAsync(@"
                        CREATE INDEX IF NOT EXISTS ""IX_Editions_CaveatId"" ON ""Editions"" (""CaveatId"")");

                LogToFile("Successfully created IX_Editions_CaveatId index");
            }
            catch (Exception indexEx)
            {
                // Logged separately from the outer catch, so the added column stays in place even
                // when its index could not be created.
                LogToFile($"Note: Index creation may have failed (might already exist): {indexEx.Message}");
            }
        }
        catch (Exception ex)
        {
            LogToFile($"Note: CaveatId column might already exist in Editions table: {ex.Message}");
        }
    }

    /// <summary>
    /// Swallows its own exceptions so that a locked or unwritable log file does not abort the
    /// diagnostic or the schema steps. The logging error and the original message go to the console
    /// instead.
    /// </summary>
    private static void LogToFile(string message)
    {
        try
        {
            // Local time with millisecond precision in the pattern yyyy-MM-dd HH:mm:ss.fff, so
            // entries close together within one run can still be ordered.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // AppendAllText opens, writes and closes the file on each call, creating it if it is
            // missing. Nothing is held open between entries.
            File.AppendAllText(_logFile, $"[{timestamp}] {message}{Environment.NewLine}");
        }
        catch (Exception logEx)
        {
            Console.WriteLine($"LOG ERROR: {logEx.Message}");
            Console.WriteLine($"ORIGINAL MESSAGE: {message}");
        }
    }
}
