/*
 * Seeds the lookup tables, generates one fixed test key request through the test key service,
 * saves the result with the same service, and prints follow-up steps for checking it in the UI. A
 * single KeyContext is shared by the seeding step and the service, so both work through the same
 * context instance. Generation must succeed before saving starts. A failure in either step prints
 * its message and returns early, and an unexpected exception prints its message and stack trace.
 * The finally block waits for a key press on every path, so the console window stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp
{
    /// <summary>
    /// Utility to generate TrKEK test data.
    /// Run this to add a TrKEK test segment with DS-100-1 tag to the database.
    /// </summary>
    public class TrKEKDataGenerator
    {
        public static async Task Main()
        {
            // Every early return and every caught exception still passes through the finally
            // block's key-press wait.
            try
            {
                Console.WriteLine("=== TrKEK Test Data Generator ===");
                Console.WriteLine("Generating TrKEK test segment with DS-100-1 tag...");

                // Create database context
                using var context = new KeyContext();
                
                // Seed lookup tables if needed
                await SeedLookupTables(context);

                // Create TrKEK test segment service
                var testKeyService = new TestKeyGenerationService(context);
                
                // Generate the TrKEK test segment
                var request = new TestKeyGenerationRequest
                {
                    ShortTitle = "TRKEK TEST 000001",
                    StartingEdition = "A",
                    EndingEdition = "A",
                    KeyUse = 8,
                    KeyType = 8,
                    StartingEffectiveDate = DateTime.Now,
                    Classification = 1,
                    KeySource = 2, // Test
                    TextId = "TRKEK001",
                    KeyLength = 32, // 256-bit key
                    Caveat = 1,
                    RegisterNumber = 12345,
                    ALC = 1,
                    NATOOwnership = 1,
                    CryptoPeriod = "daily",
                    SupersessionRate = "monthly",
                    MaterialType = 1,
                    GenerationMode = KeyGenerationMode.Random
                };

                Console.WriteLine("Generating TrKEK test keys...");
                // The request uses DateTime.Now, so each run sends a different starting date. The
                // short titles are used only when success is true, and they go unchanged to the
                // save step.
                var (success, message, shortTitles) = await testKeyService.GenerateTestKeys(request);
                
                if (!success)
                {
                    Console.WriteLine($"ERROR: {message}");
                    // Returning here skips the save step entirely, but the finally block still
                    // runs.
                    return;
                }

                Console.WriteLine(message);
                
                // Save to database
                Console.WriteLine("Saving to database...");
                // Saving is a separate call that takes the short titles returned by generation,
                // not the original request.
                var (saveSuccess, saveMessage) = await testKeyService.SaveKeysToDatabase(shortTitles);
                
                if (!saveSuccess)
                {
                    Console.WriteLine($"ERROR saving to database: {saveMessage}");
                    return;
                }

                // The checklist repeats the short title and edition "A" from the request above. If
                // those request values change, these lines must be updated to match.
                Console.WriteLine("✅ SUCCESS: TrKEK test segment added to database!");
                Console.WriteLine();
                Console.WriteLine("What to do next:");
                Console.WriteLine("1. Open the hierarchical database control in the UI");
                Console.WriteLine("2. Find the 'TRKEK TEST 000001' short title");
                Console.WriteLine("3. Expand it to see edition 'A'");
                Console.WriteLine("4. Look for segment #1 in the segments table");
                Console.WriteLine("5. You should see an '[INFO]' indicator in the 'Contents' column");
                Console.WriteLine("6. Click '[INFO]' to open the TrKEK Content Dialog showing the parsed DS-100-1 tag");
                Console.WriteLine("7. The tooltip on '[INFO]' shows a summary of the parsed tag");
                Console.WriteLine();
            }
            catch (Exception ex)
            {
                // Seeding errors never arrive here because SeedLookupTables catches its own
                // exceptions. This block handles failures from context creation, generation and
                // saving.
                Console.WriteLine($"ERROR: {ex.Message}");
                Console.WriteLine($"Stack trace: {ex.StackTrace}");
            }
            finally
            {
                Console.WriteLine("\nPress any key to exit...");
                // Blocks until a key is pressed, so the process does not end on its own.
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Fills each lookup table from its type's GetSeedData only when that table has no rows. A
        /// partly filled table is left untouched, and reruns add nothing to tables that already
        /// have data. Each table is saved on its own. A failure part way through leaves the earlier
        /// tables seeded and stops the later ones, prints a warning, and Main then continues with
        /// key generation.
        /// </summary>
        private static async Task SeedLookupTables(KeyContext context)
        {
            try
            {
                // Seed KeyTypes
                if (!await context.KeyTypes.AnyAsync())
                {
                    var keyTypes = KeyType.GetSeedData();
                    context.KeyTypes.AddRange(keyTypes);
                    // Saving right after each AddRange means a later table's failure cannot undo
                    // the rows already written for this one.
                    await context.SaveChangesAsync();
                }

                // Seed Classifications
                if (!await context.Classifications.AnyAsync())
                {
                    var classifications = Classification.GetSeedData();
                    context.Classifications.AddRange(classifications);
                    await context.SaveChangesAsync();
                }

                // Seed KeyUses
                if (!await context.KeyUses.AnyAsync())
                {
                    var keyUses = KeyUse.GetSeedData();
                    context.KeyUses.AddRange(keyUses);
                    await context.SaveChangesAsync();
                }

                // Seed MaterialTypes
                if (!await context.MaterialTypes.AnyAsync())
                {
                    var materialTypes = MaterialType.GetSeedData();
                    context.MaterialTypes.AddRange(materialTypes);
                    await context.SaveChangesAsync();
                }

                // Seed Ownerships
                if (!await context.Ownerships.AnyAsync())
                {
                    var ownerships = Ownership.GetSeedData();
                    context.Ownerships.AddRange(ownerships);
                    await context.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // The error is only printed, so generation still runs even when a lookup table
                // could not be seeded.
                Console.WriteLine($"Warning: Error seeding lookup tables: {ex.Message}");
            }
        }
    }
}
