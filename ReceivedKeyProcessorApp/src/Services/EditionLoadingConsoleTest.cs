/*
 * Runs a fixed sequence of four self-checks against the local database and the short-title data
 * service, printing a tick line for each step that passes. The first check clears and reseeds the
 * data, and the later checks read that seeded data through ShortTitleDataService. Every check
 * reports failure by throwing, and RunAllTests catches it. Each check creates its own service or
 * context, so the only state they share is what is in the database.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Console-based test runner for edition loading functionality
    /// Run this to verify database seeding and edition loading work correctly
    /// </summary>
    public static class EditionLoadingConsoleTest
    {
        /// <summary>
        /// Run all edition loading tests
        /// </summary>
        public static void RunAllTests()
        {
            Console.WriteLine("=== Edition Loading Test Suite ===");
            Console.WriteLine();

            // The checks run in order and share one try block, so the first exception skips every
            // later check. Because of that, test 3 only runs once seeding and summary loading have
            // already passed.
            try
            {
                // Test 1: Database seeding
                TestDatabaseSeeding();
                
                // Test 2: ShortTitle data service loading
                TestShortTitleDataServiceLoading();
                
                // Test 3: Edition loading for specific short title
                TestEditionLoadingForShortTitle();
                
                // Test 4: Edition loading with non-existent short title
                TestEditionLoadingWithNonExistentShortTitle();

                // Reached only when all four checks return without throwing.
                Console.WriteLine("=== All Tests Passed! ===");
            }
            catch (Exception ex)
            {
                // The exception is printed and not rethrown, so a caller of RunAllTests gets no
                // return value or exception either way and can only tell pass from fail by the
                // console output.
                Console.WriteLine($"=== Test Failed: {ex.Message} ===");
                Console.WriteLine($"Stack Trace: {ex.StackTrace}");
            }
        }

        private static void TestDatabaseSeeding()
        {
            Console.WriteLine("Test 1: Database Seeding");
            
            // Clear and reseed database
            DatabaseSeedService.ClearDatabase();
            // ClearDatabase runs before SeedDatabaseIfEmpty. The checks below do not compare exact
            // counts; they only require each of the three tables to hold at least one row
            // afterwards.
            DatabaseSeedService.SeedDatabaseIfEmpty();
            
            // Verify database has data
            using (var context = new KeyContext())
            {
                var shortTitleCount = context.ShortTitles.Count();
                var editionCount = context.Editions.Count();
                var keyCount = context.Keys.Count();
                
                // Each count is checked separately, so the exception message names the first table
                // that was empty after seeding.
                if (shortTitleCount <= 0)
                    throw new Exception("Database should contain short titles after seeding");
                    
                if (editionCount <= 0)
                    throw new Exception("Database should contain editions after seeding");
                    
                if (keyCount <= 0)
                    throw new Exception("Database should contain keys after seeding");
                
                Console.WriteLine($"  ✓ Database contains {shortTitleCount} short titles, {editionCount} editions, and {keyCount} keys");
            }
            Console.WriteLine("  ✓ Test 1 Passed");
            Console.WriteLine();
        }

        private static void TestShortTitleDataServiceLoading()
        {
            Console.WriteLine("Test 2: ShortTitle Data Service Loading");
            
            var dataService = new ShortTitleDataService();
            var summaries = dataService.GetShortTitleSummaries();
            
            if (!summaries.Any())
                throw new Exception("Should load at least one short title");
                
            foreach (var summary in summaries)
            {
                if (string.IsNullOrEmpty(summary.ShortTitle))
                    throw new Exception("Short title should not be null or empty");
                
                // Zero editions passes this check; only a negative count fails here.
                if (summary.NumberOfEditions < 0)
                    throw new Exception("Number of editions should be non-negative");
                
                Console.WriteLine($"  ✓ Loaded short title: {summary.ShortTitle} with {summary.NumberOfEditions} editions");
            }
            
            Console.WriteLine("  ✓ Test 2 Passed");
            Console.WriteLine();
        }

        private static void TestEditionLoadingForShortTitle()
        {
            Console.WriteLine("Test 3: Edition Loading for Short Title");
            
            var dataService = new ShortTitleDataService();
            // The summaries are loaded again here rather than passed from test 2, so this check
            // depends only on the current database contents.
            var summaries = dataService.GetShortTitleSummaries();
            
            // Test with first available short title
            var firstShortTitle = summaries.First();
            // First() throws InvalidOperationException when there are no summaries, and
            // RunAllTests reports that as a failure. A first summary with zero editions passes
            // test 2 but fails the Any() check below.
            var editions = dataService.GetEditionsForShortTitle(firstShortTitle.ShortTitle);
            
            if (!editions.Any())
                throw new Exception($"Should load at least one edition for short title: {firstShortTitle.ShortTitle}");
                
            foreach (var edition in editions)
            {
                if (string.IsNullOrEmpty(edition.EditionName))
                    throw new Exception("Edition name should not be null or empty");
                
                // Both the name and the classification must be non-empty for every returned
                // edition, not just the first.
                if (string.IsNullOrEmpty(edition.Classification))
                    throw new Exception("Classification should not be null or empty");
                
                Console.WriteLine($"  ✓ Loaded edition: {edition.EditionName} with classification {edition.Classification}");
            }
            
            Console.WriteLine("  ✓ Test 3 Passed");
            Console.WriteLine();
        }

        private static void TestEditionLoadingWithNonExistentShortTitle()
        {
            Console.WriteLine("Test 4: Edition Loading with Non-existent Short Title");
            
            var dataService = new ShortTitleDataService();
            // The title is chosen so that no seeded short title should match it.
            var editions = dataService.GetEditionsForShortTitle("NON_EXISTENT_SHORT_TITLE");
            
            // The result is expected to be an empty collection, not null. A null result would make
            // Count throw NullReferenceException, which RunAllTests reports as a failure.
            if (editions.Count != 0)
                throw new Exception("Should return empty list for non-existent short title");
                
            Console.WriteLine("  ✓ Correctly returned empty list for non-existent short title");
            Console.WriteLine("  ✓ Test 4 Passed");
            Console.WriteLine();
        }

    }
}
