/*
 * Inserts a fixed, linked set of demonstration rows into the key database once: three Keys, three
 * ShortTitles tied to them, three Editions and three Segments, plus two MissionPlans and two
 * Tier3Payloads that reference none of these. The method runs only if no ShortTitle's
 * NationalShortTitle contains SAMPLE. The linked rows are saved from parent to child, with a
 * separate SaveChangesAsync after each batch, because each child list reads the generated ids of
 * the batch saved just before it. Progress and errors go to sample_data_seeding.log beside the
 * executable, and errors are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp
{
    public static class DatabaseTestDataSeeder
    {
        public static async Task CreateSampleData()
        {
            // Resolved on each call; LogToFile appends to this file and creates it if it is
            // missing.
            var logFile = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "sample_data_seeding.log");
            
            try
            {
                LogToFile(logFile, "=== CREATING SAMPLE DATA STARTED ===");
                
                // One context serves all six batches and is disposed when the method returns or
                // throws.
                using var context = new KeyContext();
                
                // Check if sample data already exists
                var sampleDataExists = await context.ShortTitles
                    .AnyAsync(st => st.NationalShortTitle.Contains("SAMPLE"));
                
                // Any match counts, including titles left by an earlier run that stopped partway,
                // because the ShortTitles are committed before the later batches; existing rows
                // are never removed.
                if (sampleDataExists)
                {
                    LogToFile(logFile, "Sample data already exists. Skipping sample data creation.");
                    return;
                }

                LogToFile(logFile, "No sample data found. Adding sample data alongside existing data.");
                LogToFile(logFile, "Creating sample ShortTitle, Edition, and Segment data...");

                // Create sample Keys FIRST (before anything else)
                // Keys are saved first because the ShortTitles below point at them by KeyId.
                var keys = new List<Key>
                {
                    new Key { IssueDate = DateTime.Now.ToString("yyyy-MM-dd") },
                    new Key { IssueDate = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") },
                    new Key { IssueDate = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd") }
                };
                
                // The ShortTitle KeyIds are taken from these three Keys once SaveChangesAsync has
                // filled in their generated ids.
                context.Keys.AddRange(keys);
                // Each SaveChangesAsync commits on its own with no surrounding transaction, so
                // rows saved before a later failure stay in the database.
                await context.SaveChangesAsync();
                LogToFile(logFile, $"Created {keys.Count} sample Keys");

                // Create sample ShortTitles with proper KeyId references
                var shortTitles = new List<ShortTitle>
                {
                    new ShortTitle 
                    { 
                        // Every title contains SAMPLE, which the check above looks for on later
                        // runs; keys[i].KeyId is read after the save, so each title points to a
                        // stored Key.
                        NationalShortTitle = "SAMPLE COMSEC KEY - NATO",
                        MaterialType = 0,
                        KeyId = keys[0].KeyId
                    },
                    new ShortTitle 
                    { 
                        NationalShortTitle = "SAMPLE TRANSEC KEY - US FORCES",
                        MaterialType = 1,
                        KeyId = keys[1].KeyId
                    },
                    new ShortTitle 
                    { 
                        NationalShortTitle = "SAMPLE CRYPTO KEY - CLASSIFIED",
                        MaterialType = 2,
                        KeyId = keys[2].KeyId
                    }
                };
                
                // The third title gets no Edition below; only the first two titles are referenced.
                context.ShortTitles.AddRange(shortTitles);
                await context.SaveChangesAsync();
                LogToFile(logFile, $"Created {shortTitles.Count} sample ShortTitles");

                // Create sample Editions with proper relationships
                var editions = new List<Edition>
                {
                    new Edition
                    {
                        // ShortTitleId, and EditionId further down, are taken from the rows just
                        // saved, whose generated ids are filled in by SaveChangesAsync.
                        EditionName = "EDITION 1 - DAILY",
                        ShortTitleId = shortTitles[0].ShortTitleId, // References the first ShortTitle
                        Classification = 0,
                        KeyUse = 0,
                        NATOOwnership = 0
                    },
                    new Edition
                    {
                        EditionName = "EDITION 2 - WEEKLY",
                        ShortTitleId = shortTitles[0].ShortTitleId, // Same ShortTitle, different edition
                        Classification = 1,
                        KeyUse = 1,
                        NATOOwnership = 0
                    },
                    new Edition
                    {
                        EditionName = "EDITION 1 - MONTHLY",
                        ShortTitleId = shortTitles[1].ShortTitleId, // References second ShortTitle
                        Classification = 0,
                        KeyUse = 2,
                        NATOOwnership = 1
                    }
                };
                
                // The third Edition, which points to the second title, gets no Segments; only the
                // first two Editions are used below.
                context.Editions.AddRange(editions);
                await context.SaveChangesAsync();
                LogToFile(logFile, $"Created {editions.Count} sample Editions");

                // Create sample Segments with proper relationships
                var segments = new List<Segment>
                {
                    new Segment
                    {
                        // Worked dates: segment 1 runs from yesterday to six days ahead, a
                        // seven-day span; segment 2 runs from today to the same end date; segment
                        // 3 runs from seven days back to seven days ahead. All dates are
                        // yyyy-MM-dd strings taken from local time.
                        EditionId = editions[0].EditionId, // References first Edition
                        Number = 1,
                        SegmentEffectiveDate = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"),
                        SegmentExpirationDate = DateTime.Now.AddDays(6).ToString("yyyy-MM-dd"),
                        TextID = "SEG001",
                        KeySource = 1,
                        KeyType = 1,
                        KeyStatus = 0
                    },
                    new Segment
                    {
                        EditionId = editions[0].EditionId, // Same Edition, different segment
                        Number = 2,
                        SegmentEffectiveDate = DateTime.Now.ToString("yyyy-MM-dd"),
                        SegmentExpirationDate = DateTime.Now.AddDays(6).ToString("yyyy-MM-dd"),
                        TextID = "SEG002",
                        KeySource = 1,
                        KeyType = 2,
                        KeyStatus = 0
                    },
                    new Segment
                    {
                        EditionId = editions[1].EditionId, // References second Edition
                        Number = 1,
                        SegmentEffectiveDate = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd"),
                        SegmentExpirationDate = DateTime.Now.AddDays(7).ToString("yyyy-MM-dd"),
                        TextID = "SEG003",
                        KeySource = 1,
                        KeyType = 3,
                        KeyStatus = 1
                    }
                };
                
                // Numbers here are 1 and 2 under the first Edition and 1 again under the second,
                // so a Segment is told apart by its Edition and Number together.
                context.Segments.AddRange(segments);
                await context.SaveChangesAsync();
                LogToFile(logFile, $"Created {segments.Count} sample Segments");

                // Create sample MissionPlans
                var missionPlans = new List<MissionPlan>
                {
                    new MissionPlan
                    {
                        // Neither MissionPlan sets a reference to the rows saved above.
                        MissionName = "SAMPLE MISSION PLAN ALPHA",
                        EquipmentProfile = "Test mission plan for COMSEC operations"
                    },
                    new MissionPlan
                    {
                        MissionName = "SAMPLE MISSION PLAN BRAVO",
                        EquipmentProfile = "Test mission plan for TRANSEC operations"
                    }
                };
                
                context.MissionPlans.AddRange(missionPlans);
                await context.SaveChangesAsync();
                LogToFile(logFile, $"Created {missionPlans.Count} sample MissionPlans");

                // Create sample Tier3Payloads
                var tier3Payloads = new List<Tier3Payload>
                {
                    new Tier3Payload
                    {
                        // In the Timestamp format the T is not a format specifier, so it is copied
                        // literally between the date and the time.
                        Version = 1.0,
                        Timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                        Origin = "SYSTEM",
                        Destination = "DATABASE",
                        PayloadName = "SAMPLE PAYLOAD 1",
                    },
                    new Tier3Payload
                    {
                        Version = 1.0,
                        Timestamp = DateTime.Now.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss"),
                        Origin = "SYSTEM",
                        Destination = "DATABASE",
                        PayloadName = "SAMPLE PAYLOAD 2",
                    }
                };
                
                context.Tier3Payloads.AddRange(tier3Payloads);
                await context.SaveChangesAsync();
                LogToFile(logFile, $"Created {tier3Payloads.Count} sample Tier3Payloads");

                LogToFile(logFile, "=== SAMPLE DATA CREATION COMPLETED SUCCESSFULLY ===");
                
                return;
            }
            catch (Exception ex)
            {
                // ex.ToString already contains the stack trace, so the next line writes it a
                // second time on its own.
                LogToFile(logFile, $"ERROR creating sample data: {ex}");
                LogToFile(logFile, $"Stack trace: {ex.StackTrace}");
                // A bare throw keeps the original stack trace for the caller; batches already
                // saved are not rolled back.
                throw; // Re-throw for debugging
            }
        }

        /// <summary>
        /// Swallows its own errors, so a logging failure can neither hide the exception being
        /// reported nor stop the seeding.
        /// </summary>
        private static void LogToFile(string logFile, string message)
        {
            try
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                System.IO.File.AppendAllText(logFile, $"[{timestamp}] {message}{Environment.NewLine}");
            }
            catch (Exception)
            {
                // Ignore logging failures
            }
        }
    }
}
