// DatabaseCleanupWatcher.exe: the secure delete of the database in use. The app
// (DatabaseManagementService.MarkDatabaseForDeletionAndShutdown) starts it with the database path
// and its own process id, then exits. The watcher waits for that process to end, so the file is no
// longer held, overwrites the database file with zeros three times, and deletes it and its -wal
// and -shm files.
using System.Diagnostics;

if (args.Length != 2 || !int.TryParse(args[1], out int processId))
{
    Console.Error.WriteLine("Usage: DatabaseCleanupWatcher <database path> <process id>");
    return 1;
}

string dbPath = args[0];
try
{
    using var app = Process.GetProcessById(processId);
    app.WaitForExit();
}
catch (ArgumentException)
{
    // The process has already ended.
}

if (File.Exists(dbPath))
{
    using (var stream = new FileStream(dbPath, FileMode.Open, FileAccess.Write))
    {
        var zeros = new byte[65536];
        for (int pass = 0; pass < 3; pass++)
        {
            stream.Seek(0, SeekOrigin.Begin);
            for (long remaining = stream.Length; remaining > 0; remaining -= zeros.Length)
                stream.Write(zeros, 0, (int)Math.Min(zeros.Length, remaining));
            stream.Flush(true);
        }
    }
    File.Delete(dbPath);
}

File.Delete(dbPath + "-wal");
File.Delete(dbPath + "-shm");
Console.WriteLine($"Securely deleted {dbPath}");
return 0;
