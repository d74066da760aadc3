/*
 * Deletes every row from five main tables through a fresh KeyContext, then counts them again,
 * passing only when all five are empty. Initial counts decide which tables need clearing.
 * Deletions run in a fixed order, each saved separately, and the final counts decide the result.
 * Progress goes to the console only, and any exception is reported and turned into false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp
{
    public static class DatabaseClearingTest
    {
        /// <summary>
        /// On success the five tables hold no rows. The method returns false both when rows remain
        /// and when something throws, so the result alone does not tell the two apart.
        /// </summary>
        public static async Task<bool> TestDatabaseClearing()
        {
            try
            {
                Console.WriteLine("=== DATABASE CLEARING TEST STARTED ===");

                using var context = new KeyContext();

                // Check initial state
                Console.WriteLine("1. Checking initial database state...");
                var initialShortTitles = await context.ShortTitles.CountAsync();
                var initialKeys = await context.Keys.CountAsync();
                var initialEditions = await context.Editions.CountAsync();
                var initialSegments = await context.Segments.CountAsync();
                var initialTier3Payloads = await context.Tier3Payloads.CountAsync();

                Console.WriteLine($"Initial state - ShortTitles: {initialShortTitles}, Keys: {initialKeys}, Editions: {initialEditions}, Segments: {initialSegments}, Tier3Payloads: {initialTier3Payloads}");

                // Any one non-zero count enters this branch, and inside it each table is still
                // skipped if its own count was zero. For example, counts 2, 0, 0, 0, 0 delete only
                // ShortTitles.
                if (initialShortTitles > 0 || initialKeys > 0 || initialEditions > 0 || initialSegments > 0 || initialTier3Payloads > 0)
                {
                    Console.WriteLine("2. Testing database clearing...");

                    // Test clearing tables in correct order
                    int totalRemoved = 0;

                    if (initialSegments > 0)
                    {
                        // Passing the DbSet to RemoveRange enumerates it, loading every row into
                        // the change tracker before marking each one deleted. Saving right after
                        // commits this table before the next is touched, so a rejected delete
                        // jumps to the catch block with earlier tables already cleared.
                        context.Segments.RemoveRange(context.Segments);
                        // The returned value is the number of entries this SaveChanges wrote,
                        // which feeds the totalRemoved figure in the summary line.
                        var removedSegments = context.SaveChanges();
                        Console.WriteLine($"✓ Deleted {removedSegments} Segments");
                        totalRemoved += Math.Abs(removedSegments);
                    }

                    if (initialEditions > 0)
                    {
                        context.Editions.RemoveRange(context.Editions);
                        var removedEditions = context.SaveChanges();
                        Console.WriteLine($"✓ Deleted {removedEditions} Editions");
                        totalRemoved += Math.Abs(removedEditions);
                    }

                    if (initialShortTitles > 0)
                    {
                        context.ShortTitles.RemoveRange(context.ShortTitles);
                        var removedShortTitles = context.SaveChanges();
                        Console.WriteLine($"✓ Deleted {removedShortTitles} ShortTitles");
                        totalRemoved += Math.Abs(removedShortTitles);
                    }

                    if (initialKeys > 0)
                    {
                        context.Keys.RemoveRange(context.Keys);
                        var removedKeys = context.SaveChanges();
                        Console.WriteLine($"✓ Deleted {removedKeys} Keys");
                        totalRemoved += Math.Abs(removedKeys);
                    }

                    if (initialTier3Payloads > 0)
                    {
                        context.Tier3Payloads.RemoveRange(context.Tier3Payloads);
                        var removedTier3Payloads = context.SaveChanges();
                        Console.WriteLine($"✓ Deleted {removedTier3Payloads} Tier3Payloads");
                        totalRemoved += Math.Abs(removedTier3Payloads);
                    }

                    Console.WriteLine($"✓ Successfully cleared {totalRemoved} records from database");
                }
                else
                {
                    Console.WriteLine("2. No data to clear - database is already empty");
                }

                // Verify database is empty
                Console.WriteLine("3. Verifying database is empty...");
                var finalShortTitles = await context.ShortTitles.CountAsync();
                var finalKeys = await context.Keys.CountAsync();
                var finalEditions = await context.Editions.CountAsync();
                var finalSegments = await context.Segments.CountAsync();
                var finalTier3Payloads = await context.Tier3Payloads.CountAsync();

                Console.WriteLine($"Final state - ShortTitles: {finalShortTitles}, Keys: {finalKeys}, Editions: {finalEditions}, Segments: {finalSegments}, Tier3Payloads: {finalTier3Payloads}");

                // The pass condition reads the database again instead of trusting the SaveChanges
                // totals, so any rows still present fail the test however they got there.
                bool testPassed = finalShortTitles == 0 && finalKeys == 0 && finalEditions == 0 && finalSegments == 0 && finalTier3Payloads == 0;

                if (testPassed)
                {
                    Console.WriteLine("✓ DATABASE CLEARING TEST PASSED - All tables are empty");
                }
                else
                {
                    Console.WriteLine("✗ DATABASE CLEARING TEST FAILED - Some tables still have data");
                }

                Console.WriteLine("=== DATABASE CLEARING TEST COMPLETED ===");
                return testPassed;
            }
            catch (Exception ex)
            {
                // Any exception, including one from a delete the database refuses, is printed here
                // with its inner message and turned into false instead of propagating.
                Console.WriteLine($"✗ DATABASE CLEARING TEST FAILED: {ex.Message}");
                Console.WriteLine($"Full error: {ex}");
                if (ex.InnerException != null)
                {
                    Console.WriteLine($"Inner exception: {ex.InnerException.Message}");
                }
                return false;
            }
        }
    }
}
