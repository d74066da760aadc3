using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ReceivedKeyProcessorApp.Tests;

/// <summary>A fresh, migrated keys.db in a temp folder, set as KeyContext.CustomDatabasePath.</summary>
public sealed class TestDatabase : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "rkpa-tests", Guid.NewGuid().ToString("N"));
    public string DbPath => Path.Combine(Folder, "keys.db");

    public TestDatabase()
    {
        Directory.CreateDirectory(Folder);
        // CustomDatabasePath is static and shared by all tests, which is why the assembly turns
        // off parallel tests.
        KeyContext.CustomDatabasePath = DbPath;
        using var db = new KeyContext();
        db.Database.Migrate();
    }

    public void Dispose()
    {
        // The path is cleared so that later code does not reach the deleted database.
        KeyContext.CustomDatabasePath = string.Empty;
        // Pooled SQLite connections keep keys.db open, and the folder cannot be deleted until they
        // are cleared.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // A folder still in use is left behind rather than failing the test.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
