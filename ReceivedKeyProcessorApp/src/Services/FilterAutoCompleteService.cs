/*
 * Builds autocomplete suggestions for a filter syntax of "@Attribute:pattern" terms, "!@" negated
 * terms and free text. A fixed catalogue built once in the constructor supplies attribute names,
 * sample patterns and global words. GetSuggestions picks from that catalogue by the last token of
 * the input; for a token holding a colon it also adds stored values read through KeyContext.
 * TokenizeInput serves both public methods, so the token GetSuggestions matched is the token
 * ApplySuggestion replaces. Nothing changes after construction.
 */
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReceivedKeyProcessorApp.Services;

public class FilterAutoCompleteService
{
    /// <summary>
    /// Catalogue order matters: the whitespace case and the global branch both take the first
    /// matches in list order.
    /// </summary>
    private readonly List<AutoCompleteSuggestion> _suggestions;
    
    /// <summary>
    /// Builds the catalogue once and writes each entry's text and type to the debug output.
    /// </summary>
    public FilterAutoCompleteService()
    {
        _suggestions = InitializeSuggestions();
        foreach (var suggestion in _suggestions)
        {
            System.Diagnostics.Debug.WriteLine($"  '{suggestion.Text}' ({suggestion.Type})");
        }
    }

    /// <summary>
    /// Chooses suggestions by checking exact special inputs first, then the last token. Most paths
    /// end in a final cap of ten, but the "!@" and lone "@" paths return their full attribute lists
    /// directly.
    /// </summary>
    public List<AutoCompleteSuggestion> GetSuggestions(string input)
    {
        // Exact "!@" input turns every attribute entry into a negated copy, e.g. "@Edition:"
        // becomes "!@Edition:" with "Negative: " before its description.
        if (input == "!@")
        {
            return _suggestions
                .Where(s => s.Type == SuggestionType.Attribute)
                .ToList()
                .Select(a => new AutoCompleteSuggestion("!" + a.Text, a.Type, "Negative: " + a.Description))
                .ToList();
        }
        
        // A lone "!" has no attribute yet, so nothing is offered until "@" follows.
        if (input == "!")
        {
            return new List<AutoCompleteSuggestion>();
        }
        
        // Take(5) allows up to five, but the catalogue holds three attribute entries, so empty or
        // whitespace input gets all three.
        if (string.IsNullOrWhiteSpace(input))
        {
            return _suggestions
                .Where(s => s.Type == SuggestionType.Attribute)
                .Take(5)
                .ToList();
        }

        var suggestions = new List<AutoCompleteSuggestion>();
        
        var inputTrimmed = input.TrimEnd();
        
        if (inputTrimmed.EndsWith(" ") || string.IsNullOrEmpty(inputTrimmed))
        {
            suggestions.AddRange(_suggestions.Where(s => s.Type == SuggestionType.Attribute));
        }
        else
        {
            // The last token is the one ApplySuggestion will replace, so the matching below looks
            // only at it.
            var tokens = TokenizeInput(inputTrimmed);
            var lastToken = tokens.LastOrDefault() ?? "";
            
            if (!string.IsNullOrEmpty(lastToken))
            {
                // "@" is checked before "!@". A token that starts with "!" goes to the next
                // branch. Tokens containing ':' skip both and reach the ':' branch.
                if (lastToken.StartsWith("@") && !lastToken.Contains(":"))
                {
                    // A bare "@" lists every attribute and returns at once, skipping the ten-item
                    // cap at the end.
                    if (lastToken == "@")
                    {
                        var allAttributeSuggestions = _suggestions
                            .Where(s => s.Type == SuggestionType.Attribute)
                            .ToList();
                        suggestions.AddRange(allAttributeSuggestions);
                        return allAttributeSuggestions;
                    }
                    else
                    {
                        // Case-insensitive prefix match, e.g. "@ed" matches "@Edition:".
                        var matchingAttributes = _suggestions
                            .Where(s => s.Type == SuggestionType.Attribute && 
                                       s.Text.StartsWith(lastToken, StringComparison.OrdinalIgnoreCase))
                            .ToList();
                        suggestions.AddRange(matchingAttributes);
                    }
                }
                else if (lastToken.StartsWith("!@") && !lastToken.Contains(":"))
                {
                    // Mirrors the "@" branch for negated tokens; only a token that is exactly "!@"
                    // gets the full negated list.
                    if (lastToken == "!@")
                    {
                        var attributeSuggestions = _suggestions
                            .Where(s => s.Type == SuggestionType.Attribute)
                            .ToList();
                        
                        var negativeAttributes = attributeSuggestions.Select(a => new AutoCompleteSuggestion("!" + a.Text, a.Type, "Negative: " + a.Description)).ToList();
                        suggestions.AddRange(negativeAttributes);
                        return negativeAttributes;
                    }
                    else if (lastToken == "!")
                    {
                        return new List<AutoCompleteSuggestion>();
                    }
                    else
                    {
                        // Drops the leading "!" before matching and adds it back to each result,
                        // e.g. "!@sh" is compared as "@sh" and yields "!@ShortTitle:".
                        var matchingNegativeAttributes = _suggestions
                            .Where(s => s.Type == SuggestionType.Attribute && 
                                       s.Text.StartsWith(lastToken.Substring(1), StringComparison.OrdinalIgnoreCase))
                            .Select(a => new AutoCompleteSuggestion("!" + a.Text, a.Type, "Negative: " + a.Description));
                        suggestions.AddRange(matchingNegativeAttributes);
                    }
                }
                else if (lastToken.Contains(":"))
                {
                    // Only a token with exactly one colon is handled; "@Edition:A:B" splits into
                    // three parts and yields nothing. For "!@Edition:^A" the parts are "!@Edition"
                    // and "^A".
                    var parts = lastToken.Split(':');
                    if (parts.Length == 2)
                    {
                        var attribute = parts[0];
                        var pattern = parts[1];
                        
                        var isNegative = attribute.StartsWith("!");
                        if (isNegative)
                        {
                            // With the "!" removed the attribute reads "@Edition", the form
                            // GetPatternSuggestions compares against.
                            attribute = attribute.Substring(1);
                        }
                        
                        // Catalogue-style patterns come first and database values after them, so
                        // the pattern entries survive the cap of ten first.
                        var patternSuggestions = GetPatternSuggestions(attribute, pattern);
                        if (isNegative)
                        {
                            // Negated pattern results are rebuilt with "!" in front, so their text
                            // matches what the user is typing.
                            patternSuggestions = patternSuggestions.Select(p => new AutoCompleteSuggestion("!" + p.Text, p.Type, "Negative: " + p.Description)).ToList();
                        }
                        suggestions.AddRange(patternSuggestions);
                        
                        // GetDatabaseSuggestions compares against names without '@'.
                        var databaseSuggestions = GetDatabaseSuggestions(attribute.TrimStart('@'), pattern, isNegative);
                        suggestions.AddRange(databaseSuggestions);
                    }
                }
                else
                {
                    // Free text matches any catalogue entry of any type by substring. "TACT" first
                    // hits "@ShortTitle:TACTICAL", then the other entries containing it, in list
                    // order.
                    suggestions.AddRange(
                        _suggestions
                            .Where(s => s.Text.Contains(lastToken, StringComparison.OrdinalIgnoreCase))
                            .Take(10)
                    );
                }
            }
        }

        // Final cap: pattern and database suggestions together are cut to at most ten.
        return suggestions.Distinct().Take(10).ToList();
    }

    /// <summary>
    /// Replaces the last token of the input with the suggestion text and keeps everything before
    /// it.
    /// </summary>
    public string ApplySuggestion(string currentInput, AutoCompleteSuggestion suggestion)
    {
        var inputTrimmed = currentInput.TrimEnd();
        var tokens = TokenizeInput(inputTrimmed);
        
        // For empty or whitespace input the trimmed text is "", so the suggestion becomes the
        // whole result.
        if (string.IsNullOrWhiteSpace(inputTrimmed) || inputTrimmed.EndsWith(" "))
        {
            return inputTrimmed + suggestion.Text;
        }
        
        if (tokens.Any())
        {
            var lastToken = tokens.Last();
            // E.g. "@Edition:A @Sh" has the last token "@Sh" of length 3. The result is
            // "@Edition:A " + "@ShortTitle:". A joined token such as "@Edition: A" is replaced as
            // one unit.
            return inputTrimmed.Substring(0, inputTrimmed.Length - lastToken.Length) + suggestion.Text;
        }
        
        return suggestion.Text;
    }

    /// <summary>
    /// Holds three attribute entries ending in ':', single-attribute patterns, global words,
    /// negated patterns and complex multi-term examples.
    /// </summary>
    private List<AutoCompleteSuggestion> InitializeSuggestions()
    {
        System.Diagnostics.Debug.WriteLine("InitializeSuggestions called");
        var suggestions = new List<AutoCompleteSuggestion>
        {
            new AutoCompleteSuggestion("@ShortTitle:", SuggestionType.Attribute, "Search in short title names"),
            new AutoCompleteSuggestion("@Edition:", SuggestionType.Attribute, "Search in edition names"),
            new AutoCompleteSuggestion("@SegmentTextID:", SuggestionType.Attribute, "Search in segment text IDs"),
            
            new AutoCompleteSuggestion("@ShortTitle:TACTICAL", SuggestionType.Pattern, "ShortTitles containing 'TACTICAL'"),
            new AutoCompleteSuggestion("@Edition:A", SuggestionType.Pattern, "Edition equals 'A'"),
            new AutoCompleteSuggestion("@Edition:^A", SuggestionType.Pattern, "Editions starting with 'A'"),
            new AutoCompleteSuggestion("@ShortTitle:.*OPERATIONS.*", SuggestionType.Pattern, "ShortTitles containing 'OPERATIONS'"),
            new AutoCompleteSuggestion("@SegmentTextID:SEG001", SuggestionType.Pattern, "SegmentTextID equals 'SEG001'"),
            
            new AutoCompleteSuggestion("TACTICAL", SuggestionType.Global, "Find 'TACTICAL' in any field"),
            new AutoCompleteSuggestion("SYSTEM", SuggestionType.Global, "Find 'SYSTEM' in any field"),
            new AutoCompleteSuggestion("ABC", SuggestionType.Global, "Find 'ABC' in any field"),
            
            new AutoCompleteSuggestion("@ShortTitle:^(TACTICAL|STRATEGIC)$", SuggestionType.Pattern, "Exactly 'TACTICAL' or 'STRATEGIC'"),
            new AutoCompleteSuggestion("@Edition:A[BC]?", SuggestionType.Pattern, "'A', 'AB', or 'ABC'"),
            new AutoCompleteSuggestion("@ShortTitle:.*", SuggestionType.Pattern, "Any text (wildcard)"),
            new AutoCompleteSuggestion("@Edition:^.*$", SuggestionType.Pattern, "Any edition (wildcard)"),
            
            new AutoCompleteSuggestion("!@ShortTitle:.*Z.*", SuggestionType.Pattern, "ShortTitles NOT containing 'Z'"),
            new AutoCompleteSuggestion("!@Edition:Z", SuggestionType.Pattern, "Editions NOT equal to 'Z'"),
            new AutoCompleteSuggestion("!@SegmentTextID:.*Z.*", SuggestionType.Pattern, "SegmentTextIDs NOT containing 'Z'"),
            new AutoCompleteSuggestion("!@ShortTitle:.*TEST.*", SuggestionType.Pattern, "ShortTitles NOT containing 'TEST'"),
            new AutoCompleteSuggestion("!@Edition:^[ABC]", SuggestionType.Pattern, "Editions NOT starting with A, B, or C"),
            new AutoCompleteSuggestion("!@SegmentTextID:.*TEMP.*", SuggestionType.Pattern, "SegmentTextIDs NOT containing 'TEMP'"),
            
            new AutoCompleteSuggestion("@Edition:A @ShortTitle:TACTICAL", SuggestionType.Complex, "Edition 'A' AND ShortTitle 'TACTICAL'"),
            new AutoCompleteSuggestion("@Edition:^A @ShortTitle:.*SYSTEMS.*", SuggestionType.Complex, "Editions starting with 'A' AND containing 'SYSTEMS'"),
            new AutoCompleteSuggestion("@Edition:A !@ShortTitle:.*Z.*", SuggestionType.Complex, "Edition 'A' BUT ShortTitles NOT containing 'Z'"),
            new AutoCompleteSuggestion("@ShortTitle:TACTICAL !@Edition:Z", SuggestionType.Complex, "'TACTICAL' ShortTitles BUT NOT Edition 'Z'")
        };
        System.Diagnostics.Debug.WriteLine($"Created {suggestions.Count} suggestions");
        return suggestions;
    }

    private List<AutoCompleteSuggestion> GetPatternSuggestions(string attribute, string currentPattern)
    {
        var suggestions = new List<AutoCompleteSuggestion>();
        
        if (attribute.Equals("@ShortTitle", StringComparison.OrdinalIgnoreCase))
        {
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":TACTICAL", SuggestionType.Pattern, "ShortTitles containing 'TACTICAL'"));
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":.*OPERATIONS.*", SuggestionType.Pattern, "ShortTitles containing 'OPERATIONS'"));
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":^(TACTICAL|STRATEGIC)$", SuggestionType.Pattern, "Exactly 'TACTICAL' or 'STRATEGIC'"));
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":.*", SuggestionType.Pattern, "Any text (wildcard)"));
        }
        else if (attribute.Equals("@Edition", StringComparison.OrdinalIgnoreCase))
        {
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":A", SuggestionType.Pattern, "Edition equals 'A'"));
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":^A", SuggestionType.Pattern, "Editions starting with 'A'"));
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":A[BC]?", SuggestionType.Pattern, "'A', 'AB', or 'ABC'"));
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":^.*$", SuggestionType.Pattern, "Any edition (wildcard)"));
        }
        else if (attribute.Equals("@SegmentTextID", StringComparison.OrdinalIgnoreCase))
        {
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":SEG001", SuggestionType.Pattern, "SegmentTextID equals 'SEG001'"));
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":^SEG", SuggestionType.Pattern, "SegmentTextIDs starting with 'SEG'"));
            suggestions.Add(new AutoCompleteSuggestion(attribute + ":.*", SuggestionType.Pattern, "Any segment (wildcard)"));
        }
        
        // The filter runs on the full text, attribute included. An empty pattern keeps every
        // entry, and "e" keeps all "@Edition" entries because "Edition" contains it. "A[" keeps
        // only "@Edition:A[BC]?".
        return suggestions.Where(s => s.Text.Contains(currentPattern, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    private List<string> TokenizeInput(string input)
    {
        var tokens = new List<string>();
        // StringSplitOptions.None keeps empty parts from doubled separators; the emptiness check
        // below drops the ones not consumed by a join.
        var parts = input.Split(new[] { ' ', '\t' }, StringSplitOptions.None);
        
        for (int i = 0; i < parts.Length; i++)
        {
            var currentPart = parts[i];
            
            if (currentPart.StartsWith("@") || currentPart.StartsWith("!@"))
            {
                // Joins only when the next word is not itself an attribute. "@Edition:A
                // @ShortTitle:X" stays two tokens, while "@Edition: A" becomes one.
                if (i + 1 < parts.Length && !parts[i + 1].StartsWith("@") && !parts[i + 1].StartsWith("!@"))
                {
                    var combined = currentPart + " " + parts[i + 1];
                    tokens.Add(combined);
                    i++;
                    continue;
                }
            }
            
            // Skipping empty parts means doubled spaces produce no blank tokens.
            if (!string.IsNullOrEmpty(currentPart))
            {
                tokens.Add(currentPart);
            }
        }
        
        return tokens;
    }
    
    private List<AutoCompleteSuggestion> GetDatabaseSuggestions(string attribute, string pattern, bool isNegative)
    {
        var suggestions = new List<AutoCompleteSuggestion>();
        
        try
        {
            // Each call opens its own context, and the using declaration disposes it when the
            // method returns.
            using var context = new KeyContext();
            
            if (attribute.Equals("ShortTitle", StringComparison.OrdinalIgnoreCase))
            {
                // An empty pattern matches every name through StartsWith, so "@ShortTitle:" lists
                // the first ten distinct short titles the query returns.
                var shortTitles = context.ShortTitles
                    .Where(st => st.NationalShortTitle.StartsWith(pattern))
                    .Select(st => st.NationalShortTitle)
                    .Distinct()
                    .Take(10)
                    .ToList();
                
                foreach (var name in shortTitles)
                {
                    // A value "X" with isNegative set becomes "!@ShortTitle:X" with a "Negative: "
                    // description.
                    var suggestionText = isNegative ? "!@ShortTitle:" + name : "@ShortTitle:" + name;
                    suggestions.Add(new AutoCompleteSuggestion(suggestionText, SuggestionType.Pattern, isNegative ? "Negative: ShortTitle '" + name + "'" : "ShortTitle '" + name + "'"));
                }
            }
            else if (attribute.Equals("Edition", StringComparison.OrdinalIgnoreCase))
            {
                var editions = context.Editions
                    .Where(e => e.EditionName.StartsWith(pattern))
                    .Select(e => e.EditionName)
                    .Distinct()
                    .Take(10)
                    .ToList();
                
                foreach (var name in editions)
                {
                    var suggestionText = isNegative ? "!@Edition:" + name : "@Edition:" + name;
                    suggestions.Add(new AutoCompleteSuggestion(suggestionText, SuggestionType.Pattern, isNegative ? "Negative: Edition '" + name + "'" : "Edition '" + name + "'"));
                }
            }
            else if (attribute.Equals("SegmentTextID", StringComparison.OrdinalIgnoreCase))
            {
                var segments = context.Segments
                    .Where(s => s.TextID.StartsWith(pattern))
                    .Select(s => s.TextID)
                    .Distinct()
                    .Take(10)
                    .ToList();
                
                foreach (var name in segments)
                {
                    var suggestionText = isNegative ? "!@SegmentTextID:" + name : "@SegmentTextID:" + name;
                    suggestions.Add(new AutoCompleteSuggestion(suggestionText, SuggestionType.Pattern, isNegative ? "Negative: SegmentTextID '" + name + "'" : "SegmentTextID '" + name + "'"));
                }
            }
        }
        catch (Exception)
        {
        }
        
        // Entries are added only after a query has finished, so any exception caught above leaves
        // this list empty. The pattern suggestions from the caller still show.
        return suggestions;
    }
}

/// <summary>
/// Plain holder of the text inserted into the input, its category and a description for display.
/// </summary>
public class AutoCompleteSuggestion
{
    public string Text { get; set; }
    public SuggestionType Type { get; set; }
    public string Description { get; set; }

    public AutoCompleteSuggestion(string text, SuggestionType type, string description)
    {
        Text = text;
        Type = type;
        Description = description;
    }

    public override string ToString()
    {
        return $"{Text} - {Description}";
    }
}
