/*
 * Picks the most plausible tag interpretation of a received key buffer by running a fixed set of
 * format parsers and keeping the highest score. DetectAndParse feeds the data to TryParseVariants
 * twice: once as a payload framed by a two-byte header whose second byte gives its length, and
 * once as raw bytes. Each variant runs six parsers and logs any that throw without stopping the
 * others. The composite JMPS guard and the standalone DS-100-1 scorer are implemented here with
 * DS100_1_TagDecoder, and the rest come from BinaryTagParser. A winner scoring below
 * MinConfidenceScore is replaced by a raw-key result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services
{
    public class BinaryTagDetectionEngine
    {
        /// <summary>
        /// A best score of 40.0 or more is reported as its tag; anything lower becomes the raw-key
        /// result.
        /// </summary>
        private const double MinConfidenceScore = 40.0;

        private readonly BinaryTagParser _parser;
        private readonly ILogger<BinaryTagDetectionEngine> _logger;

        public BinaryTagDetectionEngine(BinaryTagParser parser, ILogger<BinaryTagDetectionEngine> logger)
        {
            _parser = parser;
            _logger = logger;
        }

        /// <summary>
        /// Null or empty input returns Score -100 without running any parser. Otherwise results
        /// from the header-framed variant are collected before the raw ones, and only a strictly
        /// higher score replaces the current best, so a tie goes to the earlier result. Example: a
        /// best DS-100-1 score of 35 becomes a raw-key result with Score 35, IsValid true and
        /// ConsumedBytes equal to the whole input length.
        /// </summary>
        public TagParseResult DetectAndParse(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return new TagParseResult
                {
                    TagName = "Unknown",
                    Score = -100,
                    ScoreBreakdown = { "[-100] No data provided" }
                };
            }

            var scoredResults = new List<TagParseResult>();

            // Try with outer 2-byte header
            var results1 = TryParseVariants(data, withOuterHeader: true);
            scoredResults.AddRange(results1);

            // Try without outer header (raw binary)
            var results2 = TryParseVariants(data, withOuterHeader: false);
            scoredResults.AddRange(results2);

            // Find best match
            TagParseResult? best = null;
            foreach (var r in scoredResults)
            {
                if (r != null && (best == null || r.Score > best.Score))
                    best = r;
            }

            // best is null only when every parser returned null or threw, since the DS-100-1
            // scorer returns a result even for short input; in that case the breakdown says
            // "none".
            if (best == null || best.Score < MinConfidenceScore)
            {
                return new TagParseResult
                {
                    TagName = "Raw Key (No Tag)",
                    Model = null,
                    Score = best?.Score ?? 0,
                    IsValid = true,
                    ConsumedBytes = data.Length,
                    Description = $"Raw Key (No Tag) – {data.Length} bytes of key data, no recognized tag",
                    ScoreBreakdown = { $"[0%] No tag format scored >= {MinConfidenceScore:F0}% confidence (best: {(best == null ? "none" : $"{best.TagName} {best.Score:F1}%")})" }
                };
            }

            return best;
        }

        /// <summary>
        /// With the header, data[1] is the payload length and the payload starts at offset 2;
        /// data[0] is not read. Example: a 36-byte buffer with data[1] = 32 yields a 32-byte
        /// payload, while data[1] = 40 would need 42 bytes and returns no results. Each parser has
        /// its own try/catch, so one that throws cannot hide the others' results.
        /// </summary>
        private List<TagParseResult> TryParseVariants(byte[] data, bool withOuterHeader)
        {
            var results = new List<TagParseResult>();

            ReadOnlySpan<byte> payload;
            if (withOuterHeader)
            {
                if (data.Length < 2) return results;
                int length = data[1];
                if (data.Length < 2 + length) return results;
                payload = new ReadOnlySpan<byte>(data, 2, length);
            }
            else
            {
                payload = new ReadOnlySpan<byte>(data);
            }

            // 1. Composite JMPS outer wrapper (DS-100-1 + DS-100-3)
            try { var r = TryParseCompositeJMPS(payload); if (r != null) results.Add(r); }
            catch (Exception ex) { _logger?.LogWarning(ex, "Composite JMPS parser failed: {Message}", ex.Message); }

            // 2. JMPS (IPDS/X9.97)
            try { var r = _parser.ParseJMPS(payload); if (r != null) results.Add(r); }
            catch (Exception ex) { _logger?.LogWarning(ex, "JMPS parser failed: {Message}", ex.Message); }

            // 3. TR (Tactical Receipt) – 48 bytes
            try { var r = _parser.ParseTR(payload); if (r != null) results.Add(r); }
            catch (Exception ex) { _logger?.LogWarning(ex, "TR parser failed: {Message}", ex.Message); }

            // 4. MIDS JTRS
            try { var r = _parser.ParseMIDSJTRS(payload); if (r != null) results.Add(r); }
            catch (Exception ex) { _logger?.LogWarning(ex, "MIDS JTRS parser failed: {Message}", ex.Message); }

            // 5. IFF (Mode S, Mode 5)
            try { var r = _parser.ParseIFF(payload); if (r != null) results.Add(r); }
            catch (Exception ex) { _logger?.LogWarning(ex, "IFF parser failed: {Message}", ex.Message); }

            // 6. DS-100-1 only (32 bytes) – with validation gates
            try { var r = TryParseDS100_1Only(payload); if (r != null) results.Add(r); }
            catch (Exception ex) { _logger?.LogWarning(ex, "DS-100-1 parser failed: {Message}", ex.Message); }

            return results;
        }

        /// <summary>
        /// Needs at least 48 bytes. Bytes 16 to 47 are checked as a DS-100-1 tag, and only when the
        /// first item of Verify's tuple passes does the composite parser run, told whether that
        /// tag's TextPresent flag is set.
        /// </summary>
        private TagParseResult? TryParseCompositeJMPS(ReadOnlySpan<byte> payload)
        {
            if (payload.Length < 48) return null;
            var guard = new byte[32];
            payload.Slice(16, 32).CopyTo(guard);
            var decoder = new DS100_1_TagDecoder();
            if (!decoder.Verify(guard).Item1) return null;
            bool textPresent = decoder.Decode(guard).TextPresent;
            return _parser.ParseCompositeJMPS(payload, textPresent);
        }

        /// <summary>
        /// Adds fixed weights that total 100 when every check passes: 25 for Verify, 10 each for
        /// FormatType, the text indicator bit and an exact 32-byte payload, 20 each for a
        /// well-formed ShortTitle and Edition, and 5 for UseExpansion 0. Example: a fully valid tag
        /// followed by extra bytes scores 90, because only the length check misses. Payloads under
        /// 32 bytes still return a zero-score result, so they take part in the comparison.
        /// </summary>
        private TagParseResult? TryParseDS100_1Only(ReadOnlySpan<byte> payload)
        {
            double score = 0;
            var breakdown = new List<string>();

            if (payload.Length < 32)
            {
                return new TagParseResult
                {
                    TagName = "DS-100-1",
                    Score = 0,
                    ScoreBreakdown = { "[0%] Data too short for DS-100-1" }
                };
            }

            var tag32 = new byte[32];
            // Only the first 32 bytes are decoded; trailing bytes only cost the length points.
            payload.Slice(0, 32).CopyTo(tag32);
            var decoder = new DS100_1_TagDecoder();
            var (valid, msg) = decoder.Verify(tag32);
            var decoded = decoder.Decode(tag32);

            if (valid)
            {
                score += 25;
                breakdown.Add("[+25%] DS-100-1 CRC-8 matches");
            }
            else
            {
                breakdown.Add("[0%] DS-100-1 CRC-8 mismatch");
            }

            if (decoded.FormatType)
            {
                score += 10;
                breakdown.Add("[+10%] FormatType = 1");
            }
            else
            {
                breakdown.Add($"[0%] FormatType = {decoded.FormatType}, expected true");
            }

            if (decoded.TextIndicatorBit119)
            {
                score += 10;
                breakdown.Add("[+10%] TextIndicator = 1");
            }
            else
            {
                breakdown.Add("[0%] TextIndicator = 0, expected 1");
            }

            // Letters, digits and whitespace are accepted; any other character, or a blank value,
            // earns no points.
            if (!string.IsNullOrWhiteSpace(decoded.ShortTitle) &&
                decoded.ShortTitle.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)))
            {
                score += 20;
                breakdown.Add("[+20%] Valid ShortTitle");
            }
            else
            {
                breakdown.Add("[0%] Invalid or empty ShortTitle");
            }

            if (!string.IsNullOrWhiteSpace(decoded.Edition) &&
                decoded.Edition.All(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)))
            {
                score += 20;
                breakdown.Add("[+20%] Valid Edition");
            }
            else
            {
                breakdown.Add("[0%] Invalid or empty Edition");
            }

            if (payload.Length == 32)
            {
                score += 10;
                breakdown.Add("[+10%] Valid length (32 bytes)");
            }
            else
            {
                breakdown.Add($"[0%] Length mismatch (got {payload.Length}, expected 32)");
            }

            if (decoded.UseExpansion == 0)
            {
                score += 5;
                breakdown.Add("[+5%] UseExpansion = 0");
            }
            else
            {
                breakdown.Add($"[0%] UseExpansion = {decoded.UseExpansion}, expected 0");
            }

            // ---- HARD GATES ----
            // If CRC-8 fails, this is definitively NOT a valid DS-100-1 tag
            if (!decoder.VerifyCrc8Only(tag32))
            {
                // A failed VerifyCrc8Only zeroes the score whatever the other checks added, which
                // makes IsValid false below and keeps this result under the confidence threshold.
                breakdown.Add("[GATE] DS-100-1 CRC-8 mismatch - result rejected");
                score = 0;
            }

            var warnings = new List<string>();
            // Warnings carry Verify's message only when Verify failed, even if the gate above left
            // the score intact.
            if (!valid) warnings.Add("DS-100-1 validation failed: " + msg);

            // The decoded tag is exposed as both Model and DS100_1Tag, and ConsumedBytes is 32
            // whatever the payload length.
            return new TagParseResult
            {
                TagName = "DS-100-1",
                ConsumedBytes = 32,
                Score = score,
                ScoreBreakdown = breakdown,
                IsValid = score > 0,
                Description = $"DS-100-1 – ShortTitle='{decoded.ShortTitle}', Edition='{decoded.Edition}'",
                Model = decoded,
                DS100_1Tag = decoded,
                Warnings = warnings
            };
        }
    }
}
