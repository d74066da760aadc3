/*
 * Supplies EF Core design-time tools, such as migrations, with a KeyContext backed by a local
 * SQLite file, because the tools call CreateDbContext directly rather than going through
 * application startup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace ReceivedKeyProcessorApp.Infrastructure.Data
{
    public class KeyContextFactory : IDesignTimeDbContextFactory<KeyContext>
    {
        public KeyContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<KeyContext>();
            // The relative file path resolves against the process's current working directory.
            optionsBuilder.UseSqlite("Data Source=keys.db", options =>
            {
                options.MigrationsAssembly("ReceivedKeyProcessorApp.Infrastructure");
            });

            return new KeyContext(optionsBuilder.Options);
        }
    }
}
