/*
 * Builds a plain-text export of the currently selected key-material item as "NAME: value" lines
 * and returns it as one string. Generate723Content reads the control's _selectedItem and
 * _selectedItemType fields, which must already be set, then writes a fixed header followed by up
 * to three nested blocks: short title, edition and segment. A selected short title expands
 * downward into all its editions and their segments, while a selected edition or segment walks up
 * through navigation properties to its parents. Blank lines separate the blocks, and the helpers
 * GetClassificationLevel, GetKeyStrength, GetSecurityLevel and SortEditions supply the derived
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Data;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Domain.DTOs;
using ReceivedKeyProcessorApp.Application.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ReceivedKeyProcessorApp.Services.DataBase.ACTA;
using Microsoft.Extensions.Options;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    /// <summary>
    /// Interaction logic for TableHierarchicalDatabaseControl.xaml
    /// </summary>
    public partial class TableHierarchicalDatabaseControl : UserControl
    {
        #region Export Methods
        /// <summary>
        /// The branch is chosen by _selectedItemType, and the object is cast with "as". If the
        /// stored type and the actual object disagree, the cast yields null and only the header is
        /// returned, which is also what any other selection type produces.
        /// </summary>
        private string Generate723Content(string exportType)
        {
            // Every line goes through this builder, and AppendLine ends each one with
            // Environment.NewLine, so line endings follow the platform.
            var sb = new StringBuilder();

            // Standard 723 header
            sb.AppendLine("ICD_GPS_723_FORMAT");
            // Date and time come from the local clock (DateTime.Now), not UTC, and are written as
            // two separate lines with the fixed formats yyyy-MM-dd and HH:mm:ss.
            sb.AppendLine($"DATE: {DateTime.Now:yyyy-MM-dd}");
            sb.AppendLine($"TIME: {DateTime.Now:HH:mm:ss}");
            // These header lines are constant literals and are written the same way for every
            // selection.
            sb.AppendLine("ORIGIN: DMDPS");
            sb.AppendLine("DESTINATION: MIL_SYSTEM");
            sb.AppendLine("FORMAT: ICD-GPS-723");
            sb.AppendLine("STANDARD: ICD-GPS-723E");
            // This blank line ends the header; each later block is likewise preceded by one blank
            // line, which is the only separator between records.
            sb.AppendLine();

            if (_selectedItemType == SelectedItemType.ShortTitle)
            {
                var sTitle = _selectedItem as ShortTitle;
                if (sTitle != null)
                {
                    // The short-title fields are written once at the top, and the constant caveat,
                    // distribution and handling lines follow whatever the data holds.
                    sb.AppendLine($"723_SHORT_TITLE: {sTitle.NationalShortTitle}");
                    sb.AppendLine($"723_MATERIAL_TYPE: {sTitle.MaterialType}");
                    sb.AppendLine($"723_SHORT_TITLE_ID: {sTitle.ShortTitleId}");
                    sb.AppendLine($"723_CLASSIFICATION_LEVEL: {GetClassificationLevel(sTitle.MaterialType)}");
                    sb.AppendLine("723_CAVEAT: NATO");
                    sb.AppendLine("723_DISTRIBUTION: AUTHORIZED");
                    sb.AppendLine("723_HANDLING: PROTECT");

                    // Editions are visited in the order SortEditions returns; when the collection
                    // is null the whole edition section is skipped and the output ends after the
                    // title block.
                    if (sTitle.Edition != null)
                    {
                        foreach (var edition in SortEditions(sTitle.Edition ?? new List<Edition>()))
                        {
                            sb.AppendLine();
                            sb.AppendLine($"723_EDITION: {edition.EditionName}");
                            sb.AppendLine($"723_ALC: {edition.ALC}");
                            sb.AppendLine($"723_CLASSIFICATION: {edition.Classification}");
                            sb.AppendLine($"723_NATO_OWNERSHIP: {edition.NATOOwnership}");
                            sb.AppendLine($"723_KEY_USE: {edition.KeyUse}");
                            sb.AppendLine($"723_EFFECTIVE_DATE: {edition.EffectiveDate}");
                            sb.AppendLine($"723_SUPERSESSION_DATE: {edition.SupersessionDate}");
                            sb.AppendLine($"723_SUPERSESSION_DURATION: {edition.SupersessionDuration}");
                            sb.AppendLine($"723_SUPERSESSION_UNITS: {edition.SupersessionUnits}");
                            sb.AppendLine($"723_CRYPTO_DURATION: {edition.CryptoDuration}");
                            sb.AppendLine($"723_CRYPTO_UNITS: {edition.CryptoUnits}");
                            sb.AppendLine($"723_REGISTER: {edition.Register}");
                            sb.AppendLine($"723_EDITION_ID: {edition.EditionId}");
                            // The literal MILITARY is written for every edition, and the same key
                            // name 723_KEY_TYPE appears again in each segment block with the
                            // segment's own value, so a reader tells them apart only by the block
                            // they follow.
                            sb.AppendLine("723_KEY_TYPE: MILITARY");
                            // CryptoDuration is text, so it is parsed first: "12" gives
                            // GetKeyStrength(12), while null, empty or non-numeric text such as
                            // "12d" fails TryParse and falls back to GetKeyStrength(0).
                            sb.AppendLine($"723_KEY_STRENGTH: {(int.TryParse(edition.CryptoDuration, out var d) ? GetKeyStrength(d) : GetKeyStrength(0))}");
                            sb.AppendLine("723_COMPLIANCE: FIPS-140-2");
                            sb.AppendLine($"723_SECURITY_LEVEL: {GetSecurityLevel(edition.Classification)}");

                            if (edition.Segment != null)
                            {
                                // Segments are written in ascending Number order, and because
                                // OrderBy is stable, segments with equal numbers keep their
                                // collection order. A null Segment collection writes no segment
                                // blocks.
                                foreach (var seg in edition.Segment.OrderBy(s => s.Number))
                                {
                                    sb.AppendLine();
                                    sb.AppendLine($"723_SEGMENT: {seg.Number}");
                                    sb.AppendLine($"723_UID: {seg.UID}");
                                    sb.AppendLine($"723_KEY_SOURCE: {seg.KeySource}");
                                    sb.AppendLine($"723_KEY_STATUS: {seg.KeyStatus}");
                                    sb.AppendLine($"723_KEY_TYPE: {seg.KeyType}");
                                    sb.AppendLine($"723_TEXT_ID: {seg.TextID}");
                                    sb.AppendLine($"723_SEGMENT_EFFECTIVE_DATE: {seg.SegmentEffectiveDate}");
                                    sb.AppendLine($"723_SEGMENT_EXPIRATION_DATE: {seg.SegmentExpirationDate}");
                                    sb.AppendLine($"723_ENCRYPTOR_SEGMENT: {seg.EncryptorSegment}");
                                    sb.AppendLine($"723_ENCRYPTED_KEY_SIZE: {seg.EncryptedKeySize}");
                                    sb.AppendLine($"723_ENCRYPTED_KEY: {seg.EncryptedKey}");
                                    // The encoding line is a constant; EncryptedKey is written
                                    // exactly as stored and is not encoded here.
                                    sb.AppendLine("723_CONTENT_ENCODING: Base64");
                                    sb.AppendLine($"723_ENCRYPTION_TYPE: {seg.EncryptionType}");
                                    sb.AppendLine($"723_SEGMENT_ID: {seg.SegmentId}");
                                    // Segment classification is derived from KeyType through the
                                    // same GetClassificationLevel helper that the title block
                                    // applies to MaterialType.
                                    sb.AppendLine($"723_SEGMENT_CLASSIFICATION: {GetClassificationLevel(seg.KeyType)}");
                                    sb.AppendLine("723_SEGMENT_CAVEAT: NATO");
                                    sb.AppendLine("723_SEGMENT_DISTRIBUTION: AUTHORIZED");
                                    sb.AppendLine("723_SEGMENT_HANDLING: PROTECT");
                                }
                            }
                        }
                    }
                }
            }
            else if (_selectedItemType == SelectedItemType.Edition)
            {
                // For an edition, the title block is rebuilt through the ShortTitle navigation
                // property; if that property is null, the null-conditional results interpolate as
                // empty text after the colons.
                var ed = _selectedItem as Edition;
                if (ed != null)
                {
                    sb.AppendLine($"723_SHORT_TITLE: {ed.ShortTitle?.NationalShortTitle}");
                    sb.AppendLine($"723_MATERIAL_TYPE: {ed.ShortTitle?.MaterialType}");
                    // ShortTitleId is read from the edition itself, so it is printed even when the
                    // ShortTitle navigation is not loaded.
                    sb.AppendLine($"723_SHORT_TITLE_ID: {ed.ShortTitleId}");
                    // The ?? 0 supplies a value when ShortTitle is null, so GetClassificationLevel
                    // is called with 0 instead of a missing material type.
                    sb.AppendLine($"723_CLASSIFICATION_LEVEL: {GetClassificationLevel(ed.ShortTitle?.MaterialType ?? 0)}");
                    sb.AppendLine("723_CAVEAT: NATO");
                    sb.AppendLine("723_DISTRIBUTION: AUTHORIZED");
                    sb.AppendLine("723_HANDLING: PROTECT");

                    sb.AppendLine();
                    sb.AppendLine($"723_EDITION: {ed.EditionName}");
                    sb.AppendLine($"723_ALC: {ed.ALC}");
                    sb.AppendLine($"723_CLASSIFICATION: {ed.Classification}");
                    sb.AppendLine($"723_NATO_OWNERSHIP: {ed.NATOOwnership}");
                    sb.AppendLine($"723_KEY_USE: {ed.KeyUse}");
                    sb.AppendLine($"723_EFFECTIVE_DATE: {ed.EffectiveDate}");
                    sb.AppendLine($"723_SUPERSESSION_DATE: {ed.SupersessionDate}");
                    sb.AppendLine($"723_SUPERSESSION_DURATION: {ed.SupersessionDuration}");
                    sb.AppendLine($"723_SUPERSESSION_UNITS: {ed.SupersessionUnits}");
                    sb.AppendLine($"723_CRYPTO_DURATION: {ed.CryptoDuration}");
                    sb.AppendLine($"723_CRYPTO_UNITS: {ed.CryptoUnits}");
                    sb.AppendLine($"723_REGISTER: {ed.Register}");
                    sb.AppendLine($"723_EDITION_ID: {ed.EditionId}");
                    sb.AppendLine("723_KEY_TYPE: MILITARY");
                    sb.AppendLine($"723_KEY_STRENGTH: {(int.TryParse(ed.CryptoDuration, out var d) ? GetKeyStrength(d) : GetKeyStrength(0))}");
                    sb.AppendLine("723_COMPLIANCE: FIPS-140-2");
                    sb.AppendLine($"723_SECURITY_LEVEL: {GetSecurityLevel(ed.Classification)}");

                    // Unlike the short-title path, this path writes only the selected edition's
                    // own segments.
                    if (ed.Segment != null)
                    {
                        foreach (var seg in ed.Segment.OrderBy(s => s.Number))
                        {
                            sb.AppendLine();
                            sb.AppendLine($"723_SEGMENT: {seg.Number}");
                            sb.AppendLine($"723_UID: {seg.UID}");
                            sb.AppendLine($"723_KEY_SOURCE: {seg.KeySource}");
                            sb.AppendLine($"723_KEY_STATUS: {seg.KeyStatus}");
                            sb.AppendLine($"723_KEY_TYPE: {seg.KeyType}");
                            sb.AppendLine($"723_TEXT_ID: {seg.TextID}");
                            sb.AppendLine($"723_SEGMENT_EFFECTIVE_DATE: {seg.SegmentEffectiveDate}");
                            sb.AppendLine($"723_SEGMENT_EXPIRATION_DATE: {seg.SegmentExpirationDate}");
                            sb.AppendLine($"723_ENCRYPTOR_SEGMENT: {seg.EncryptorSegment}");
                            sb.AppendLine($"723_ENCRYPTED_KEY_SIZE: {seg.EncryptedKeySize}");
                            sb.AppendLine($"723_ENCRYPTED_KEY: {seg.EncryptedKey}");
                            sb.AppendLine("723_CONTENT_ENCODING: Base64");
                            sb.AppendLine($"723_ENCRYPTION_TYPE: {seg.EncryptionType}");
                            sb.AppendLine($"723_SEGMENT_ID: {seg.SegmentId}");
                            sb.AppendLine($"723_SEGMENT_CLASSIFICATION: {GetClassificationLevel(seg.KeyType)}");
                            sb.AppendLine("723_SEGMENT_CAVEAT: NATO");
                            sb.AppendLine("723_SEGMENT_DISTRIBUTION: AUTHORIZED");
                            sb.AppendLine("723_SEGMENT_HANDLING: PROTECT");
                        }
                    }
                }
            }
            else if (_selectedItemType == SelectedItemType.Segment)
            {
                // For a segment, the chain is walked upward through Edition and then
                // Edition.ShortTitle; a null link at either step blanks every field that depends
                // on it rather than throwing.
                var seg = _selectedItem as Segment;
                if (seg != null)
                {
                    sb.AppendLine($"723_SHORT_TITLE: {seg.Edition?.ShortTitle?.NationalShortTitle}");
                    sb.AppendLine($"723_MATERIAL_TYPE: {seg.Edition?.ShortTitle?.MaterialType}");
                    sb.AppendLine($"723_SHORT_TITLE_ID: {seg.Edition?.ShortTitleId}");
                    sb.AppendLine($"723_CLASSIFICATION_LEVEL: {GetClassificationLevel(seg.Edition?.ShortTitle?.MaterialType ?? 0)}");
                    sb.AppendLine("723_CAVEAT: NATO");
                    sb.AppendLine("723_DISTRIBUTION: AUTHORIZED");
                    sb.AppendLine("723_HANDLING: PROTECT");

                    sb.AppendLine();
                    sb.AppendLine($"723_EDITION: {seg.Edition?.EditionName}");
                    sb.AppendLine($"723_ALC: {seg.Edition?.ALC}");
                    sb.AppendLine($"723_CLASSIFICATION: {seg.Edition?.Classification}");
                    sb.AppendLine($"723_NATO_OWNERSHIP: {seg.Edition?.NATOOwnership}");
                    sb.AppendLine($"723_KEY_USE: {seg.Edition?.KeyUse}");
                    sb.AppendLine($"723_EFFECTIVE_DATE: {seg.Edition?.EffectiveDate}");
                    sb.AppendLine($"723_SUPERSESSION_DATE: {seg.Edition?.SupersessionDate}");
                    sb.AppendLine($"723_SUPERSESSION_DURATION: {seg.Edition?.SupersessionDuration}");
                    sb.AppendLine($"723_SUPERSESSION_UNITS: {seg.Edition?.SupersessionUnits}");
                    sb.AppendLine($"723_CRYPTO_DURATION: {seg.Edition?.CryptoDuration}");
                    sb.AppendLine($"723_CRYPTO_UNITS: {seg.Edition?.CryptoUnits}");
                    sb.AppendLine($"723_REGISTER: {seg.Edition?.Register}");
                    // EditionId is read from the segment's own EditionId property, so it stays
                    // filled when the Edition navigation is null.
                    sb.AppendLine($"723_EDITION_ID: {seg.EditionId}");
                    sb.AppendLine("723_KEY_TYPE: MILITARY");
                    // With Edition null the TryParse input is null, which fails, so key strength
                    // falls back to GetKeyStrength(0), just as it does for unparsable text.
                    sb.AppendLine($"723_KEY_STRENGTH: {(int.TryParse(seg.Edition?.CryptoDuration, out var d) ? GetKeyStrength(d) : GetKeyStrength(0))}");
                    sb.AppendLine("723_COMPLIANCE: FIPS-140-2");
                    // Classification defaults to 0 when Edition is null, mirroring the
                    // material-type fallback above.
                    sb.AppendLine($"723_SECURITY_LEVEL: {GetSecurityLevel(seg.Edition?.Classification ?? 0)}");

                    // The selected segment is written last as the only segment block, with the
                    // same fields as in the nested loops.
                    sb.AppendLine();
                    sb.AppendLine($"723_SEGMENT: {seg.Number}");
                    sb.AppendLine($"723_UID: {seg.UID}");
                    sb.AppendLine($"723_KEY_SOURCE: {seg.KeySource}");
                    sb.AppendLine($"723_KEY_STATUS: {seg.KeyStatus}");
                    sb.AppendLine($"723_KEY_TYPE: {seg.KeyType}");
                    sb.AppendLine($"723_TEXT_ID: {seg.TextID}");
                    sb.AppendLine($"723_SEGMENT_EFFECTIVE_DATE: {seg.SegmentEffectiveDate}");
                    sb.AppendLine($"723_SEGMENT_EXPIRATION_DATE: {seg.SegmentExpirationDate}");
                    sb.AppendLine($"723_ENCRYPTOR_SEGMENT: {seg.EncryptorSegment}");
                    sb.AppendLine($"723_ENCRYPTED_KEY_SIZE: {seg.EncryptedKeySize}");
                    sb.AppendLine($"723_ENCRYPTED_KEY: {seg.EncryptedKey}");
                    sb.AppendLine("723_CONTENT_ENCODING: Base64");
                    sb.AppendLine($"723_ENCRYPTION_TYPE: {seg.EncryptionType}");
                    sb.AppendLine($"723_SEGMENT_ID: {seg.SegmentId}");
                    sb.AppendLine($"723_SEGMENT_CLASSIFICATION: {GetClassificationLevel(seg.KeyType)}");
                    sb.AppendLine("723_SEGMENT_CAVEAT: NATO");
                    sb.AppendLine("723_SEGMENT_DISTRIBUTION: AUTHORIZED");
                    sb.AppendLine("723_SEGMENT_HANDLING: PROTECT");
                }
            }

            // Returns the accumulated text; nothing is written to disk or displayed here.
            return sb.ToString();
        }
        #endregion
    }
}
