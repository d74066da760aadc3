using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.XPath;
using Microsoft.Extensions.Logging;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Filter Engine - Implements T3-K-047 filter specifications for hierarchical data filtering
    /// </summary>
    public class FilterEngine
    {
        private readonly List<string> _allowedAttributes;
        private readonly Dictionary<string, string> _attributeAliases;

        public FilterEngine()
        {
            _allowedAttributes = new List<string> { "ShortTitle", "Edition", "SegmentTextID" };
            _attributeAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "shorttitle", "ShortTitle" },
                { "short_title", "ShortTitle" },
                { "edition", "Edition" },
                { "segmenttextid", "SegmentTextID" },
                { "segment_text_id", "SegmentTextID" }
            };
        }

        private void LogFilterEngine(string operation)
        {
            try
            {
                // Local time with milliseconds. Entries from parallel threads are told apart by
                // thread id, not by ordering in the file.
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                int threadId = Thread.CurrentThread.ManagedThreadId;
                string logEntry = $"[{timestamp}] [Thread:{threadId}] FILTER: {operation}";
                string logFilePath = Path.Combine(Path.GetTempPath(), "ReceivedKeyProcessorApp_Filter.log");
                string? directory = Path.GetDirectoryName(logFilePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // AppendAllText opens and closes the file on every call. Any I/O failure is
                // swallowed, so logging never affects parsing results.
                File.AppendAllText(logFilePath, logEntry + Environment.NewLine);
            }
            catch
            {
                // Ignore logging errors
            }
        }

        /// <summary>
        /// Used the method as described in T3 specification:
        /// Tokenize string: 
        /// - Split by Delimiter: Use space (' ') and tab ('\t') as the delimiters. 
        /// - Attribute Assembly: If a token begins with '@', it forms an attribute filter with the next token. 
        ///   The '@' symbol and the subsequent token are combined to form a single attribute filter string.
        /// </summary>
        private string[] TokenizeFilterString(string filterString)
        {
            var tokensList = new List<string>();
            // StringSplitOptions.RemoveEmptyEntries drops empty entries from repeated spaces or
            // tabs, so the pairing below never sees them.
            var tokens = filterString.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                string current = tokens[i];
                // An "@" or "!@" word takes the next word as its pattern unless that word also
                // starts with "@". A trailing "@" word stands alone.
                if ((current.StartsWith("@") || current.StartsWith("!@")) && i < tokens.Length - 1 && !tokens[i + 1].StartsWith("@"))
                {
                    tokensList.Add(current + " " + tokens[i + 1]);
                    i++; // skip the next token since it's part of the attribute filter
                }
                else if (!string.IsNullOrEmpty(current))
                {
                    tokensList.Add(current);
                }
            }
            return tokensList.ToArray();
        }

        /// <summary>
        /// Parse filter string and return filter tokens with validation
        /// </summary>
        public FilterResult ParseFilter(string filterString)
        {
            // Null, empty or whitespace-only input yields no tokens and no errors, which makes
            // ApplyFilterAsync return every record.
            if (string.IsNullOrWhiteSpace(filterString))
            {
                return new FilterResult(new List<FilterToken>(), new List<FilterError>());
            }

            var tokens = new List<FilterToken>();
            var errors = new List<FilterError>();
            var warnings = new List<FilterWarning>();

            var normalizedTokens = TokenizeFilterString(filterString);

            LogFilterEngine($"Parsing filter: '{filterString}'");
            LogFilterEngine($"Tokenized into {normalizedTokens.Length} raw tokens: [{string.Join(", ", normalizedTokens)}]");

            for (int i = 0; i < normalizedTokens.Length; i++)
            {
                string rawToken = normalizedTokens[i];
                
                        // Position is the index in the tokenized array, not a character offset.
                        // "@edition x foo" gives positions 0 and 1.
                        try
                        {
                            // A failing word adds an error or warning and parsing continues, so
                            // valid words are still returned alongside errors. Callers should
                            // check HasErrors before applying.
                            var token = ParseToken(rawToken, i);
                            if (token != null)
                            {
                                tokens.Add(token);
                            }
                        }
                        catch (T3IcdComplianceException ex)
                {
                    // T3 compliance warning - token is corrected and processing continues
                    LogFilterEngine($"T3IcdComplianceException parsing token '{rawToken}': {ex.Message} | CorrectedValue: {ex.CorrectedValue ?? rawToken}");
                    // Compliance exceptions are recorded as warnings, not errors, and the token
                    // they came from is not added to Tokens.
                    warnings.Add(new FilterWarning
                    {
                        Token = rawToken,
                        Position = i,
                        Message = ex.Message,
                        CorrectedValue = ex.CorrectedValue ?? rawToken
                    });
                }
                catch (ArgumentException ex)
                {
                    LogFilterEngine($"ArgumentException parsing token '{rawToken}': {ex.Message}");
                    errors.Add(new FilterError
                    {
                        Token = rawToken,
                        Position = i,
                        Message = ex.Message
                    });
                }
                catch (RegexParseException ex)
                {
                    LogFilterEngine($"RegexParseException parsing token '{rawToken}': {ex.Message}");
                    errors.Add(new FilterError
                    {
                        Token = rawToken,
                        Position = i,
                        Message = "Invalid regular expression: " + ex.Message
                    });
                }
                catch (System.Exception ex)
                {
                    LogFilterEngine($"Unexpected exception parsing token '{rawToken}': {ex.GetType().Name} - {ex.Message}");
                    errors.Add(new FilterError
                    {
                        Token = rawToken,
                        Position = i,
                        Message = "Unexpected error: " + ex.Message
                    });
                }
            }

            LogFilterEngine($"ParseFilter completed: {tokens.Count} tokens, {errors.Count} errors, {warnings.Count} warnings");
            return new FilterResult(tokens, errors) { Warnings = warnings };
        }

        /// <summary>
        /// Apply filter to hierarchical records
        /// </summary>
        public async Task<List<HierarchicalRecord>> ApplyFilterAsync(List<HierarchicalRecord> records, FilterResult filterResult)
        {
            return await Task.Run(() =>
            {
                // Returns the caller's list instance unsorted, unlike the filtered path, which
                // always builds a new sorted list.
                if (!filterResult.Tokens.Any())
                {
                    return records; // No filter, return all records
                }

                var filteredRecords = new List<HierarchicalRecord>();
                // Duplicate Ids keep the first record. GroupBy is needed because ToDictionary
                // alone throws on duplicate keys.
                var recordLookup = records.GroupBy(r => r.Id).ToDictionary(g => g.Key, g => g.First());

                // Step 1: Apply filtering rules
                foreach (var record in records)
                {
                    if (RecordMatchesFilter(record, filterResult.Tokens))
                    {
                        filteredRecords.Add(record);
                    }
                }

                // Step 2: Add ancestors of each filtered record
                var result = new HashSet<HierarchicalRecord>(filteredRecords);
                foreach (var recordToKeep in filteredRecords)
                {
                    AddAncestors(recordToKeep, recordLookup, result);
                }

                // Step 3: Return records in display order
                return result.OrderBy(r => r.ShortTitle)
                           .ThenBy(r => r.Edition)
                           .ThenBy(r => r.SegmentTextId)
                           .ToList();
            });
        }

        private bool RecordMatchesFilter(HierarchicalRecord record, List<FilterToken> tokens)
        {
            // With no positive tokens, All() is true, so a filter made only of negations keeps
            // everything not excluded.
            var positiveTokens = tokens.Where(t => !t.IsNegative).ToList();
            var negativeTokens = tokens.Where(t => t.IsNegative).ToList();

            // Filter rules 2.1: Record must match ALL positive tokens
            bool matchesPositive = positiveTokens.All(token => TokenMatchesRecord(record, token));

            // Filter rules 2.2: Record must NOT match ANY negative token  
            bool matchesNegative = !negativeTokens.Any(token => TokenMatchesRecord(record, token));

            return matchesPositive && matchesNegative;
        }

        private bool TokenMatchesRecord(HierarchicalRecord record, FilterToken token)
        {
            if (token.IsGlobal)
            {
                // Global filter: Apply regex to all fields
                return Regex.IsMatch(record.ShortTitle, token.Pattern, token.Options) ||
                       Regex.IsMatch(record.Edition, token.Pattern, token.Options) ||
                       Regex.IsMatch(record.SegmentTextId, token.Pattern, token.Options);
            }
            else
            {
                // Attribute filter: Apply regex to specific attribute
                return (token.AttributeName ?? "").ToLower() switch
                {
                    "shorttitle" => Regex.IsMatch(record.ShortTitle, token.Pattern, token.Options),
                    "edition" => Regex.IsMatch(record.Edition, token.Pattern, token.Options),
                    "segmenttextid" => Regex.IsMatch(record.SegmentTextId, token.Pattern, token.Options),
                    _ => false
                };
            }
        }

        private void AddAncestors(HierarchicalRecord record, Dictionary<string, HierarchicalRecord> recordLookup, 
            HashSet<HierarchicalRecord> result)
        {
            // Records carry no hierarchical relationships, so no ancestors are added
        }

        /// <summary>
        /// Parse individual token according to T3-K-047 rules
        /// </summary>
        private FilterToken ParseToken(string rawToken, int position)
        {
            // Check for negation
            bool isNegative = rawToken.StartsWith("!");
            // A lone "!" leaves empty content and is reported as an error rather than matching
            // everything.
            string tokenContent = isNegative ? rawToken.Substring(1) : rawToken;

            if (string.IsNullOrEmpty(tokenContent))
            {
                throw new ArgumentException("Empty pattern is not allowed");
            }

            // Check if it's an attribute filter (starts with @)
            if (tokenContent.StartsWith("@"))
            {
                // A leading "!" must come before "@". "@!edition" is parsed as the attribute name
                // "!edition" and rejected.
                var attributeToken = ParseAttributeToken(tokenContent.Substring(1), position);
                attributeToken.IsNegative = isNegative;
                return attributeToken;
            }
            else
            {
                // Global filter
                var globalToken = ParseGlobalToken(tokenContent, position);
                globalToken.IsNegative = isNegative;
                return globalToken;
            }
        }

        /// <summary>
        /// Parse attribute filter token (Format: @<attribute> <regex> or @AttributeName:RegularExpressionPattern)
        /// </summary>
        private FilterToken ParseAttributeToken(string tokenContent, int position)
        {
            // Backward compatibility: Check for colon syntax first (@attr:pattern)
            var colonIndex = tokenContent.IndexOf(':');
            string attributeName;
            string pattern;
            
            // A colon anywhere in the content selects the colon form, even one inside a
            // space-separated pattern. "edition a:b" yields the attribute name "edition a", which
            // fails validation.
            if (colonIndex == -1)
            {
                // New space-separated format (@attr pattern)
                var parts = tokenContent.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                attributeName = parts[0];
                // With no pattern, ".*" matches every value. A bare "@edition" keeps all records,
                // and "!@edition" removes all.
                pattern = parts.Length > 1 ? parts[1] : ".*";
            }
            else
            {
                // Legacy colon format (@attr:pattern) - deprecated but supported
                attributeName = tokenContent.Substring(0, colonIndex);
                // A trailing colon, as in "edition:", also falls back to ".*".
                pattern = colonIndex < tokenContent.Length - 1 ? tokenContent.Substring(colonIndex + 1) : ".*";
            }

            // Normalize attribute name (support aliases)
            attributeName = NormalizeAttributeName(attributeName);

            // Validate attribute name
            if (!_allowedAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Unknown attribute: {attributeName}. Allowed attributes: {string.Join(", ", _allowedAttributes)}");
            }

            // T3 case-insensitive by default, supports case-sensitive override via (?-i)
            var options = RegexOptions.IgnoreCase;
            var cleanPattern = pattern;
            
            // "(?-i)" anywhere in the pattern makes the whole pattern case-sensitive, not just the
            // part after it.
            if (pattern.Contains("(?-i)"))
            {
                options &= ~RegexOptions.IgnoreCase;
            }
            // Both "(?-i)" and "(?+i)" markers are stripped, so neither reaches the Regex
            // constructor. "(?+i)" changes nothing, because IgnoreCase is already the default.
            cleanPattern = Regex.Replace(pattern, @"\(\?[+-]i\)", "");

            // Validate regex pattern
            try
            {
                // Compiling once here rejects bad patterns at parse time, so matching later never
                // throws for syntax. The compiled instance is discarded, and matching recompiles
                // through the static Regex.IsMatch cache.
                new Regex(cleanPattern, options);
            }
            catch (ArgumentException)
            {
                throw new RegexParseException("Invalid regular expression");
            }

            return new FilterToken
            {
                IsGlobal = false,
                AttributeName = attributeName,
                Pattern = cleanPattern,
                Options = options,
                Position = position
            };
        }

        /// <summary>
        /// Parse global filter token (Format: <regex>)
        /// </summary>
        private FilterToken ParseGlobalToken(string pattern, int position)
        {
            // T3 case-insensitive by default, supports case-sensitive override via (?-i)
            var options = RegexOptions.IgnoreCase;
            var cleanPattern = pattern;
            
            if (pattern.Contains("(?-i)"))
            {
                options &= ~RegexOptions.IgnoreCase;
            }
            cleanPattern = Regex.Replace(pattern, @"\(\?[+-]i\)", "");

            // Validate regex pattern
            try
            {
                new Regex(cleanPattern, options);
            }
            catch (ArgumentException)
            {
                throw new RegexParseException("Invalid regular expression");
            }

            return new FilterToken
            {
                IsGlobal = true,
                AttributeName = null,
                Pattern = cleanPattern,
                Options = options,
                Position = position
            };
        }

        /// <summary>
        /// Normalize attribute name to canonical name (support aliases)
        /// </summary>
        private string NormalizeAttributeName(string attributeName)
        {
            if (_attributeAliases.TryGetValue(attributeName, out var normalized))
            {
                return normalized;
            }

            return attributeName;
        }
    }

    public class FilterToken
    {
        public bool IsGlobal { get; set; }
        public string? AttributeName { get; set; }
        public string Pattern { get; set; } = "";
        public RegexOptions Options { get; set; }
        public int Position { get; set; }
        public bool IsNegative { get; set; } = false;
    }

    public class FilterResult
    {
        public FilterResult(List<FilterToken> tokens, List<FilterError> errors)
        {
            // Null lists become empty ones, so HasErrors and the Tokens checks never see null from
            // this constructor. The setters, however, accept null.
            Tokens = tokens ?? new List<FilterToken>();
            Errors = errors ?? new List<FilterError>();
            Warnings = new List<FilterWarning>();
        }

        public List<FilterToken> Tokens { get; set; }
        public List<FilterError> Errors { get; set; }
        public List<FilterWarning> Warnings { get; set; }
        
        /// <summary>
        /// Indicates whether the filter result contains any compliance errors
        /// </summary>
        public bool HasErrors => Errors.Any();
        
        /// <summary>
        /// Indicates whether the filter result contains any T3 compliance warnings
        /// </summary>
        public bool HasComplianceWarnings => Warnings.Any();
    }

    /// <summary>
    /// Represents an error encountered during filter compilation, containing position and message details.
    /// </summary>
    public class FilterError
    {
        /// <summary>
        /// Gets or sets the raw token string.
        /// </summary>
        public string Token { get; set; } = "";
        
        /// <summary>
        /// Gets or sets the position in the filter string where the error occurred.
        /// </summary>
        public int Position { get; set; }
        
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string Message { get; set; } = "";
    }

    /// <summary>
    /// Represents a T3 compliance warning encountered corrects during filter compilation, containing position and message details.
    /// This indicates the token was corrected according to T3 specifications and processing continues.
    /// </summary>
    public class FilterWarning
    {
        /// <summary>
        /// Gets or sets the raw token string that required correction.
        /// </summary>
        public string Token { get; set; } = "";
        
        /// <summary>
        /// Gets or sets the position in the filter string where the warning occurred.
        /// </summary>
        public int Position { get; set; }
        
        /// <summary>
        /// Gets or sets the warning message describing the compliance correction made.
        /// </summary>
        public string Message { get; set; } = "";
        
        /// <summary>
        /// Gets or sets the corrected token value that was applied.
        /// </summary>
        public string CorrectedValue { get; set; } = "";
    }

    public class HierarchicalRecord
    {
        /// <summary>
        /// Each new instance gets a fresh GUID, so records built without an explicit Id never
        /// collide in the lookup.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string ShortTitle { get; set; } = "";
        public string Edition { get; set; } = "";
        public string SegmentTextId { get; set; } = "";
    }

    public class RegexParseException : Exception
    {
        public RegexParseException(string message) : base(message)
        {
        }
    }
}
