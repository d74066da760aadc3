using System;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Handles edition name sequencing using base-26 alphabetical ordering
    /// A=1, B=2, ..., Z=26, AA=27, AB=28, ..., AZ=52, BA=53, etc.
    /// </summary>
    public static class EditionSequencing
    {
        /// <summary>
        /// Converts an edition name to its numeric value
        /// A=1, B=2, ..., Z=26, AA=27, AB=28, ..., AZ=52, BA=53, etc.
        /// </summary>
        /// <param name="editionName">The edition name to convert</param>
        /// <returns>The numeric value, or 0 if invalid</returns>
        public static int NameToValue(string? editionName)
        {
            // Null, empty and any name with a non-letter all map to 0, which no valid name
            // produces.
            if (string.IsNullOrEmpty(editionName))
                return 0;

            // Normalize to uppercase
            editionName = editionName.ToUpperInvariant();

            // Base-26 conversion with 1-based counting
            // A=1, B=2, ..., Z=26, AA=27, AB=28, ..., AZ=52, BA=53, etc.
            int result = 0;
            // Bijective base 26 with no zero digit, e.g. "AB" = 1×26 + 2 = 28 and "BA" = 2×26 + 1
            // = 53. Names longer than six letters overflow int silently.
            for (int i = 0; i < editionName.Length; i++)
            {
                char c = editionName[i];
                if (c < 'A' || c > 'Z')
                    return 0; // Invalid character

                result = result * 26 + (c - 'A' + 1);
            }

            return result;
        }

        /// <summary>
        /// Converts a numeric value to its edition name
        /// 1=A, 2=B, ..., 26=Z, 27=AA, 28=AB, ..., 52=AZ, 53=BA, etc.
        /// </summary>
        /// <param name="value">The numeric value to convert</param>
        /// <returns>The edition name</returns>
        public static string ValueToName(int value)
        {
            // Zero and negative values, including the 0 that NameToValue returns for invalid
            // input, all give "A".
            if (value < 1)
                return "A"; // Handle edge case

            var result = new System.Text.StringBuilder();
            
            // Convert to 0-based indexing for the algorithm, then back to 1-based for names
            value--;

            while (value >= 0)
            {
                int remainder = value % 26;
                result.Insert(0, (char)('A' + remainder));
                // The −1 removes the missing zero digit, so 26 gives "Z" and not "AZ".
                value = value / 26 - 1;
                
                // If value becomes negative, we're done
                if (value < 0)
                    break;
            }

            return result.ToString();
        }

        /// <summary>
        /// Gets the next edition name in sequence
        /// </summary>
        /// <param name="currentEditionName">The current edition name</param>
        /// <returns>The next edition name (e.g., A→B, Z→AA, AZ→BA)</returns>
        public static string GetNextName(string? currentEditionName)
        {
            int currentValue = NameToValue(currentEditionName);
            // An invalid or empty name counts as 0, so the next name is "A".
            return ValueToName(currentValue + 1);
        }

        /// <summary>
        /// Checks if an edition name follows the sequence from another
        /// </summary>
        /// <param name="current">The current edition name</param>
        /// <param name="next">The potential next edition name to check</param>
        /// <returns>True if next follows current in sequence</returns>
        public static bool IsNextInSequence(string? current, string? next)
        {
            // Checked before converting so that two empty names, both 0, never count as a pair; an
            // invalid current name still gives 0, making "A" its successor.
            if (string.IsNullOrEmpty(current) || string.IsNullOrEmpty(next))
                return false;

            int currentValue = NameToValue(current);
            int nextValue = NameToValue(next);

            return nextValue == currentValue + 1;
        }
    }
}
