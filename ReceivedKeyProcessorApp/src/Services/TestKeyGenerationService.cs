using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Linq;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Makes test keys: a short title with one edition per name from the starting to the ending
    /// edition, each edition one supersession period long and cut into crypto-period segments,
    /// each segment holding random key bytes. Nothing reaches the database until
    /// SaveKeysToDatabase.
    /// </summary>
    public class TestKeyGenerationService
    {
        private readonly KeyContext _context;

        public TestKeyGenerationService(KeyContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Lays out the editions and dated segments a request makes, without key bytes. Editions
        /// follow each other with no gap: edition N starts N supersession periods after the
        /// starting date. Segment dates come from SegmentDatingService, which marks a segment
        /// that runs past its edition's supersession date as IRREGULAR.
        /// </summary>
        public static (bool Success, string Message, ShortTitle? ShortTitle) CalculateEditions(TestKeyGenerationRequest request)
        {
            int first = EditionSequencing.NameToValue(request.StartingEdition?.Trim());
            int last = EditionSequencing.NameToValue(request.EndingEdition?.Trim());

            if (string.IsNullOrWhiteSpace(request.ShortTitle))
                return (false, "Enter a short title.", null);
            if (first == 0 || last == 0)
                return (false, "Starting and ending editions must be edition letters (A to Z, AA, AB, ...).", null);
            if (last < first)
                return (false, $"Ending edition {request.EndingEdition} comes before starting edition {request.StartingEdition}.", null);
            if (request.KeyLength <= 0)
                return (false, "Key length must be at least one byte.", null);

            var datingService = new SegmentDatingService();
            int cryptoDays = datingService.GetCryptoPeriodDays(request.CryptoPeriod, 0);
            int supersessionDays = datingService.GetSupersessionPeriodDays(request.SupersessionRate, 0);
            // A period that does not divide evenly gets one more, partial segment.
            int segmentCount = (supersessionDays + cryptoDays - 1) / cryptoDays;

            var shortTitle = new ShortTitle
            {
                NationalShortTitle = request.ShortTitle.Trim(),
                MaterialType = request.MaterialType,
                Edition = new List<Edition>()
            };

            for (int value = first; value <= last; value++)
            {
                var start = request.StartingEffectiveDate.Date.AddDays((value - first) * supersessionDays);
                var edition = new Edition
                {
                    EditionName = EditionSequencing.ValueToName(value),
                    ALC = request.ALC,
                    Classification = request.Classification,
                    NATOOwnership = request.NATOOwnership,
                    KeyUse = request.KeyUse,
                    Register = request.RegisterNumber,
                    EffectiveDate = start.ToString("yyyy-MM-dd"),
                    SupersessionDate = start.AddDays(supersessionDays - 1).ToString("yyyy-MM-dd"),
                    SupersessionDuration = request.SupersessionRate,
                    CryptoDuration = request.CryptoPeriod,
                    ShortTitle = shortTitle,
                    EditionCaveats = new List<EditionCaveat> { new() { Caveat = request.Caveat.ToString() } }
                };

                for (int number = 1; number <= segmentCount; number++)
                {
                    edition.Segment.Add(new Segment
                    {
                        UID = number,
                        Number = number,
                        KeySource = request.KeySource,
                        KeyStatus = request.KeyStatus,
                        KeyType = request.KeyType,
                        RegisterNumber = request.RegisterNumber,
                        TextID = request.TextId ?? string.Empty,
                        SegmentName = $"Segment {number}",
                        SegmentData = string.Empty,
                        SegmentHash = Array.Empty<byte>(),
                        EncryptedKey = string.Empty,
                        EncryptedKeySize = request.KeyLength,
                        Size = request.KeyLength,
                        ContentEncoding = "Base64",
                        Edition = edition
                    });
                }

                datingService.CalculateSegmentDates(edition, supersessionStartDate: start);
                shortTitle.Edition.Add(edition);
            }

            return (true, $"{shortTitle.NationalShortTitle}: {shortTitle.Edition.Count} edition(s) {shortTitle.Edition[0].EditionName} to {shortTitle.Edition[^1].EditionName}, {segmentCount} segment(s) each.", shortTitle);
        }

        /// <summary>
        /// Lays out the editions as CalculateEditions does and fills every segment with key bytes
        /// from a cryptographic random generator. Failure comes back through the flag and message,
        /// with an empty list.
        /// </summary>
        public Task<(bool Success, string Message, List<ShortTitle> ShortTitles)> GenerateTestKeys(TestKeyGenerationRequest request)
        {
            // Only random keys can be made: the request carries no known value, repeat pattern or
            // file for the other modes.
            if (request.GenerationMode != KeyGenerationMode.Random)
                return Task.FromResult((false, $"Generation mode {request.GenerationMode} is not supported; use Random.", new List<ShortTitle>()));

            var (success, message, shortTitle) = CalculateEditions(request);
            if (!success)
                return Task.FromResult((false, message, new List<ShortTitle>()));

            var segments = shortTitle!.Edition.SelectMany(e => e.Segment).ToList();
            foreach (var segment in segments)
            {
                segment.EncryptedKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(request.KeyLength));
            }

            return Task.FromResult((true, $"Generated {segments.Count} key(s) of {request.KeyLength} bytes. {message}", new List<ShortTitle> { shortTitle }));
        }

        /// <summary>
        /// Adds the short titles with their editions and segments to the database in one save, so
        /// a failure stores none of them.
        /// </summary>
        public async Task<(bool Success, string Message)> SaveKeysToDatabase(List<ShortTitle> shortTitles)
        {
            try
            {
                _context.ShortTitles.AddRange(shortTitles);
                await _context.SaveChangesAsync();
                var editions = shortTitles.SelectMany(st => st.Edition).ToList();
                return (true, $"Saved {shortTitles.Count} short title(s), {editions.Count} edition(s) and {editions.Sum(e => e.Segment.Count)} segment(s) to the database.");
            }
            catch (Exception ex)
            {
                return (false, ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Writes the short titles as Tier 3 key XML (Tier3Payload, Key, ShortTitle, Edition,
        /// Segment), the form the application imports.
        /// </summary>
        public static void ExportKeysToXml(List<ShortTitle> shortTitles, string filePath)
        {
            var now = DateTime.Now;
            var document = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("Tier3Payload",
                    new XAttribute("version", "1.00"),
                    new XAttribute("timestamp", now.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                    new XAttribute("origin", "RKPA Test Key Generation"),
                    new XAttribute("destination", "SKL"),
                    new XElement("Key",
                        new XAttribute("IssueDate", now.ToString("yyyy-MM-dd")),
                        shortTitles.Select(st => new XElement("ShortTitle",
                            new XAttribute("NationalShortTitle", st.NationalShortTitle),
                            new XAttribute("MaterialType", st.MaterialType),
                            st.Edition.Select(ed => new XElement("Edition",
                                new XAttribute("Edition", ed.EditionName),
                                new XAttribute("ALC", ed.ALC),
                                new XAttribute("Classification", ed.Classification),
                                new XAttribute("NATOOwnership", ed.NATOOwnership),
                                new XAttribute("KeyUse", ed.KeyUse),
                                new XAttribute("EffectiveDate", ed.EffectiveDate),
                                new XAttribute("SupersessionDate", ed.SupersessionDate),
                                new XAttribute("SupersessionDuration", ed.SupersessionDuration),
                                new XAttribute("SupersessionUnits", ed.SupersessionUnits),
                                new XAttribute("CryptoDuration", ed.CryptoDuration),
                                new XAttribute("CryptoUnits", ed.CryptoUnits),
                                new XAttribute("Register", ed.Register),
                                ed.Segment.OrderBy(s => s.Number).Select(s => new XElement("Segment",
                                    new XAttribute("UID", s.UID),
                                    new XAttribute("KeySource", s.KeySource),
                                    new XAttribute("KeyStatus", s.KeyStatus),
                                    new XAttribute("KeyType", s.KeyType),
                                    new XAttribute("Number", s.Number),
                                    new XAttribute("SegmentEffectiveDate", s.SegmentEffectiveDate ?? string.Empty),
                                    new XAttribute("SegmentExpirationDate", s.SegmentExpirationDate ?? string.Empty),
                                    new XAttribute("TextID", s.TextID ?? string.Empty),
                                    new XAttribute("RegisterNumber", s.RegisterNumber),
                                    new XAttribute("EncryptorSegment", s.EncryptorSegment),
                                    new XAttribute("EncryptedKeySize", s.EncryptedKeySize),
                                    new XAttribute("EncryptedKey", s.EncryptedKey),
                                    new XAttribute("Content-Encoding", s.ContentEncoding ?? string.Empty),
                                    new XAttribute("EncryptionType", s.EncryptionType))),
                                ed.EditionCaveats.Select(c => new XElement("EditionCaveat",
                                    new XAttribute("Caveat", c.Caveat))))))))));
            document.Save(filePath);
        }
    }
}
