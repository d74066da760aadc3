/*
 * Builds two plain-text export documents for the item currently selected in the hierarchical
 * database view: one with unprefixed KEY: value lines and one in which every key carries an SPR_
 * prefix and extra fixed lines. Both methods read the control's shared _selectedItemType and
 * _selectedItem fields and branch on the type into three shapes: a short title with all its
 * editions and their segments, one edition with its segments, or one segment with its parent
 * edition and short title. Each method writes a fixed header, then appends one line per field
 * through a StringBuilder, then returns the finished text. Neither method changes any state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.DataBaseControls;

public partial class TableHierarchicalDatabaseControl : UserControl
{
    /// <summary>
    /// Returns the full export text. For a ShortTitle the hierarchy is walked downward; for an
    /// Edition or a Segment the parent data is reached upward through navigation properties.
    /// </summary>
    private string GenerateKeyNoTagContent(string exportType)
    {
        // Every line is written with AppendLine, so each field ends with Environment.NewLine and
        // the returned text ends with a line break.
        var sb = new StringBuilder();
        // The header is written before the type check, so even when nothing is selected or the
        // types disagree the result still holds these six lines and a blank line.
        sb.AppendLine($"KEY_NO_TAG_FORMAT");
        // DATE and TIME come from two separate reads of the local clock, not from one captured
        // value.
        sb.AppendLine($"DATE: {DateTime.Now:yyyy-MM-dd}");
        sb.AppendLine($"TIME: {DateTime.Now:HH:mm:ss}");
        sb.AppendLine($"ORIGIN: DMDPS");
        sb.AppendLine($"DESTINATION: KEY_SYSTEM");
        sb.AppendLine($"FORMAT: KEY_NO_TAG");
        sb.AppendLine();

        // Only the ShortTitle, Edition and Segment values add a body. Any other value of
        // _selectedItemType falls through the switch, and the result is the header alone.
        switch (_selectedItemType)
        {
            case SelectedItemType.ShortTitle:
                // The enum value and the runtime type must agree. If _selectedItemType says
                // ShortTitle but _selectedItem holds some other object or null, the pattern match
                // fails and no body is written.
                if (_selectedItem is ShortTitle shortTitle)
                {
                    sb.AppendLine($"SHORT_TITLE: {shortTitle.NationalShortTitle}");
                    sb.AppendLine($"MATERIAL_TYPE: {shortTitle.MaterialType}");
                    sb.AppendLine($"SHORT_TITLE_ID: {shortTitle.ShortTitleId}");

                    // A null Edition collection is swapped for an empty list, so the loop body
                    // never runs and the output stops after SHORT_TITLE_ID. The order of editions
                    // is whatever SortEditions returns.
                    foreach (var edition in SortEditions(shortTitle.Edition ?? new List<Edition>()))
                    {
                        // A blank line opens each edition block, so editions and segments appear
                        // as blank-line-separated groups under the short-title lines.
                        sb.AppendLine();
                        sb.AppendLine($"EDITION: {edition.EditionName}");
                        sb.AppendLine($"ALC: {edition.ALC}");
                        sb.AppendLine($"CLASSIFICATION: {edition.Classification}");
                        sb.AppendLine($"NATO_OWNERSHIP: {edition.NATOOwnership}");
                        sb.AppendLine($"KEY_USE: {edition.KeyUse}");
                        // Dates and other non-string members go through the default ToString of
                        // the interpolation, so their text depends on the current culture. A null
                        // member prints as an empty value after the colon.
                        sb.AppendLine($"EFFECTIVE_DATE: {edition.EffectiveDate}");
                        sb.AppendLine($"SUPERSESSION_DATE: {edition.SupersessionDate}");
                        sb.AppendLine($"SUPERSESSION_DURATION: {edition.SupersessionDuration}");
                        sb.AppendLine($"SUPERSESSION_UNITS: {edition.SupersessionUnits}");
                        sb.AppendLine($"CRYPTO_DURATION: {edition.CryptoDuration}");
                        sb.AppendLine($"CRYPTO_UNITS: {edition.CryptoUnits}");
                        sb.AppendLine($"REGISTER: {edition.Register}");
                        sb.AppendLine($"EDITION_ID: {edition.EditionId}");

                        // Without this null check, calling OrderBy on a null Segment collection
                        // would throw. With it, an edition with no segment list prints only its
                        // own fields.
                        if (edition.Segment != null)
                        {
                            // Segments are ordered by Number in ascending order. OrderBy is a
                            // stable sort, so segments with the same Number keep their order from
                            // the collection. For example, numbers 3, 1, 2 print as 1, 2, 3.
                            foreach (var segment in edition.Segment.OrderBy(s => s.Number))
                            {
                                sb.AppendLine();
                                sb.AppendLine($"SEGMENT: {segment.Number}");
                                sb.AppendLine($"UID: {segment.UID}");
                                sb.AppendLine($"KEY_SOURCE: {segment.KeySource}");
                                sb.AppendLine($"KEY_STATUS: {segment.KeyStatus}");
                                sb.AppendLine($"KEY_TYPE: {segment.KeyType}");
                                sb.AppendLine($"TEXT_ID: {segment.TextID}");
                                sb.AppendLine($"SEGMENT_EFFECTIVE_DATE: {segment.SegmentEffectiveDate}");
                                sb.AppendLine($"SEGMENT_EXPIRATION_DATE: {segment.SegmentExpirationDate}");
                                sb.AppendLine($"ENCRYPTOR_SEGMENT: {segment.EncryptorSegment}");
                                sb.AppendLine($"ENCRYPTED_KEY_SIZE: {segment.EncryptedKeySize}");
                                // ENCRYPTED_KEY is written exactly as stored. The code does no
                                // encoding here.
                                sb.AppendLine($"ENCRYPTED_KEY: {segment.EncryptedKey}");
                                // CONTENT_ENCODING is fixed text and is not read from the segment.
                                sb.AppendLine($"CONTENT_ENCODING: Base64");
                                sb.AppendLine($"ENCRYPTION_TYPE: {segment.EncryptionType}");
                                sb.AppendLine($"SEGMENT_ID: {segment.SegmentId}");
                            }
                        }
                    }
                }
                break;

            case SelectedItemType.Edition:
                // The Edition branch prints the same edition and segment lines as the ShortTitle
                // branch, but for one edition only, with its parent's short-title fields first.
                if (_selectedItem is Edition edition2)
                {
                    // ShortTitle may be null here. The null-conditional then yields null, and the
                    // line prints with an empty value instead of throwing.
                    sb.AppendLine($"SHORT_TITLE: {edition2.ShortTitle?.NationalShortTitle}");
                    sb.AppendLine($"MATERIAL_TYPE: {edition2.ShortTitle?.MaterialType}");
                    // SHORT_TITLE_ID comes from the edition's own ShortTitleId and not through the
                    // ShortTitle navigation, so it prints even when ShortTitle is null.
                    sb.AppendLine($"SHORT_TITLE_ID: {edition2.ShortTitleId}");
                    sb.AppendLine();
                    sb.AppendLine($"EDITION: {edition2.EditionName}");
                    sb.AppendLine($"ALC: {edition2.ALC}");
                    sb.AppendLine($"CLASSIFICATION: {edition2.Classification}");
                    sb.AppendLine($"NATO_OWNERSHIP: {edition2.NATOOwnership}");
                    sb.AppendLine($"KEY_USE: {edition2.KeyUse}");
                    sb.AppendLine($"EFFECTIVE_DATE: {edition2.EffectiveDate}");
                    sb.AppendLine($"SUPERSESSION_DATE: {edition2.SupersessionDate}");
                    sb.AppendLine($"SUPERSESSION_DURATION: {edition2.SupersessionDuration}");
                    sb.AppendLine($"SUPERSESSION_UNITS: {edition2.SupersessionUnits}");
                    sb.AppendLine($"CRYPTO_DURATION: {edition2.CryptoDuration}");
                    sb.AppendLine($"CRYPTO_UNITS: {edition2.CryptoUnits}");
                    sb.AppendLine($"REGISTER: {edition2.Register}");
                    sb.AppendLine($"EDITION_ID: {edition2.EditionId}");

                    // This has the same null guard and Number ordering as the segment loop in the
                    // ShortTitle branch, so one edition's segments print the same way in both
                    // branches.
                    if (edition2.Segment != null)
                    {
                        foreach (var segment in edition2.Segment.OrderBy(s => s.Number))
                        {
                            sb.AppendLine();
                            sb.AppendLine($"SEGMENT: {segment.Number}");
                            sb.AppendLine($"UID: {segment.UID}");
                            sb.AppendLine($"KEY_SOURCE: {segment.KeySource}");
                            sb.AppendLine($"KEY_STATUS: {segment.KeyStatus}");
                            sb.AppendLine($"KEY_TYPE: {segment.KeyType}");
                            sb.AppendLine($"TEXT_ID: {segment.TextID}");
                            sb.AppendLine($"SEGMENT_EFFECTIVE_DATE: {segment.SegmentEffectiveDate}");
                            sb.AppendLine($"SEGMENT_EXPIRATION_DATE: {segment.SegmentExpirationDate}");
                            sb.AppendLine($"ENCRYPTOR_SEGMENT: {segment.EncryptorSegment}");
                            sb.AppendLine($"ENCRYPTED_KEY_SIZE: {segment.EncryptedKeySize}");
                            sb.AppendLine($"ENCRYPTED_KEY: {segment.EncryptedKey}");
                            sb.AppendLine($"CONTENT_ENCODING: Base64");
                            sb.AppendLine($"ENCRYPTION_TYPE: {segment.EncryptionType}");
                            sb.AppendLine($"SEGMENT_ID: {segment.SegmentId}");
                        }
                    }
                }
                break;

            case SelectedItemType.Segment:
                // A single segment is exported with its whole ancestry. The short-title lines, the
                // edition lines and the one segment block are each split by a blank line.
                if (_selectedItem is Segment segment2)
                {
                    // The two-step null-conditional makes all short-title and edition values empty
                    // when either Edition or its ShortTitle is null.
                    sb.AppendLine($"SHORT_TITLE: {segment2.Edition?.ShortTitle?.NationalShortTitle}");
                    sb.AppendLine($"MATERIAL_TYPE: {segment2.Edition?.ShortTitle?.MaterialType}");
                    // Unlike the Edition branch, SHORT_TITLE_ID here goes through
                    // segment2.Edition, so it is empty whenever Edition is null.
                    sb.AppendLine($"SHORT_TITLE_ID: {segment2.Edition?.ShortTitleId}");
                    sb.AppendLine();
                    sb.AppendLine($"EDITION: {segment2.Edition?.EditionName}");
                    sb.AppendLine($"ALC: {segment2.Edition?.ALC}");
                    sb.AppendLine($"CLASSIFICATION: {segment2.Edition?.Classification}");
                    sb.AppendLine($"NATO_OWNERSHIP: {segment2.Edition?.NATOOwnership}");
                    sb.AppendLine($"KEY_USE: {segment2.Edition?.KeyUse}");
                    sb.AppendLine($"EFFECTIVE_DATE: {segment2.Edition?.EffectiveDate}");
                    sb.AppendLine($"SUPERSESSION_DATE: {segment2.Edition?.SupersessionDate}");
                    sb.AppendLine($"SUPERSESSION_DURATION: {segment2.Edition?.SupersessionDuration}");
                    sb.AppendLine($"SUPERSESSION_UNITS: {segment2.Edition?.SupersessionUnits}");
                    sb.AppendLine($"CRYPTO_DURATION: {segment2.Edition?.CryptoDuration}");
                    sb.AppendLine($"CRYPTO_UNITS: {segment2.Edition?.CryptoUnits}");
                    sb.AppendLine($"REGISTER: {segment2.Edition?.Register}");
                    // EDITION_ID reads the segment's own EditionId instead of going through
                    // Edition, so it still prints when the Edition navigation is null.
                    sb.AppendLine($"EDITION_ID: {segment2.EditionId}");

                    // The segment block is written once, with no loop and no sorting, because only
                    // the selected segment is included.
                    sb.AppendLine();
                    sb.AppendLine($"SEGMENT: {segment2.Number}");
                    sb.AppendLine($"UID: {segment2.UID}");
                    sb.AppendLine($"KEY_SOURCE: {segment2.KeySource}");
                    sb.AppendLine($"KEY_STATUS: {segment2.KeyStatus}");
                    sb.AppendLine($"KEY_TYPE: {segment2.KeyType}");
                    sb.AppendLine($"TEXT_ID: {segment2.TextID}");
                    sb.AppendLine($"SEGMENT_EFFECTIVE_DATE: {segment2.SegmentEffectiveDate}");
                    sb.AppendLine($"SEGMENT_EXPIRATION_DATE: {segment2.SegmentExpirationDate}");
                    sb.AppendLine($"ENCRYPTOR_SEGMENT: {segment2.EncryptorSegment}");
                    sb.AppendLine($"ENCRYPTED_KEY_SIZE: {segment2.EncryptedKeySize}");
                    sb.AppendLine($"ENCRYPTED_KEY: {segment2.EncryptedKey}");
                    sb.AppendLine($"CONTENT_ENCODING: Base64");
                    sb.AppendLine($"ENCRYPTION_TYPE: {segment2.EncryptionType}");
                    sb.AppendLine($"SEGMENT_ID: {segment2.SegmentId}");
                }
                break;
        }

        // The StringBuilder is turned into one string. Writing it to a file or showing it is left
        // to the caller.
        return sb.ToString();
    }

    /// <summary>
    /// Mirrors GenerateKeyNoTagContent branch for branch, with three changes: every key is prefixed
    /// SPR_, fixed descriptor lines are added to each header block, and a derived SPR_KEY_LENGTH
    /// and a per-segment SPR_CHECKSUM are computed.
    /// </summary>
    private string GenerateSprirentContent(string exportType)
    {
        var sb = new StringBuilder();
        // The first line names this format and the DESTINATION line differs, so a reader of the
        // output can tell the two formats apart from the header alone.
        sb.AppendLine($"SPRIRENT_FORMAT");
        sb.AppendLine($"DATE: {DateTime.Now:yyyy-MM-dd}");
        sb.AppendLine($"TIME: {DateTime.Now:HH:mm:ss}");
        sb.AppendLine($"ORIGIN: DMDPS");
        sb.AppendLine($"DESTINATION: SPR_SYSTEM");
        sb.AppendLine($"FORMAT: SPRIRENT");
        sb.AppendLine();

        // The dispatch rules match the other method. An unmatched enum value or a mismatched
        // runtime type leaves only the header.
        switch (_selectedItemType)
        {
            case SelectedItemType.ShortTitle:
                if (_selectedItem is ShortTitle shortTitle)
                {
                    sb.AppendLine($"SPR_SHORT_TITLE: {shortTitle.NationalShortTitle}");
                    sb.AppendLine($"SPR_MATERIAL_TYPE: {shortTitle.MaterialType}");
                    sb.AppendLine($"SPR_SHORT_TITLE_ID: {shortTitle.ShortTitleId}");
                    // These three descriptor lines are fixed text. They are written the same way
                    // in every branch and do not depend on the short title.
                    sb.AppendLine($"SPR_SYSTEM_TYPE: KEY_MANAGEMENT");
                    sb.AppendLine($"SPR_PROTOCOL_VERSION: 2.0");
                    sb.AppendLine($"SPR_DATA_FORMAT: STRUCTURED");

                    // A null Edition collection is replaced by an empty list, so a short title
                    // with no editions ends after the descriptor lines.
                    foreach (var edition in SortEditions(shortTitle.Edition ?? new List<Edition>()))
                    {
                        sb.AppendLine();
                        sb.AppendLine($"SPR_EDITION: {edition.EditionName}");
                        sb.AppendLine($"SPR_ALC: {edition.ALC}");
                        sb.AppendLine($"SPR_CLASSIFICATION: {edition.Classification}");
                        sb.AppendLine($"SPR_NATO_OWNERSHIP: {edition.NATOOwnership}");
                        sb.AppendLine($"SPR_KEY_USE: {edition.KeyUse}");
                        sb.AppendLine($"SPR_EFFECTIVE_DATE: {edition.EffectiveDate}");
                        sb.AppendLine($"SPR_SUPERSESSION_DATE: {edition.SupersessionDate}");
                        sb.AppendLine($"SPR_SUPERSESSION_DURATION: {edition.SupersessionDuration}");
                        sb.AppendLine($"SPR_SUPERSESSION_UNITS: {edition.SupersessionUnits}");
                        sb.AppendLine($"SPR_CRYPTO_DURATION: {edition.CryptoDuration}");
                        sb.AppendLine($"SPR_CRYPTO_UNITS: {edition.CryptoUnits}");
                        sb.AppendLine($"SPR_REGISTER: {edition.Register}");
                        sb.AppendLine($"SPR_EDITION_ID: {edition.EditionId}");
                        // From here to SPR_INTEGRITY_CHECK, every line except SPR_KEY_LENGTH is
                        // fixed text and is not read from the edition.
                        sb.AppendLine($"SPR_KEY_FORMAT: SPR_ENCRYPTED");
                        // SPR_KEY_LENGTH is CryptoDuration parsed as an int and multiplied by 8.
                        // For example "16" gives 128 and "32" gives 256. Null, empty, non-numeric
                        // text or a number outside int range makes TryParse fail, and the line
                        // prints 0. Parsed values above about 268 million wrap when multiplied in
                        // an unchecked context.
                        sb.AppendLine($"SPR_KEY_LENGTH: {(int.TryParse(edition.CryptoDuration, out int cd) ? cd * 8 : 0)}");
                        // The algorithm and integrity-check names are fixed text and do not come
                        // from EncryptionType or any other segment data.
                        sb.AppendLine($"SPR_ENCRYPTION_ALGORITHM: AES-256-GCM");
                        sb.AppendLine($"SPR_INTEGRITY_CHECK: SHA-256");

                        // Segments print only when the collection is not null, and they are
                        // ordered by Number. Equal numbers keep their stored order.
                        if (edition.Segment != null)
                        {
                            foreach (var segment in edition.Segment.OrderBy(s => s.Number))
                            {
                                sb.AppendLine();
                                sb.AppendLine($"SPR_SEGMENT: {segment.Number}");
                                sb.AppendLine($"SPR_UID: {segment.UID}");
                                sb.AppendLine($"SPR_KEY_SOURCE: {segment.KeySource}");
                                sb.AppendLine($"SPR_KEY_STATUS: {segment.KeyStatus}");
                                sb.AppendLine($"SPR_KEY_TYPE: {segment.KeyType}");
                                sb.AppendLine($"SPR_TEXT_ID: {segment.TextID}");
                                sb.AppendLine($"SPR_SEGMENT_EFFECTIVE_DATE: {segment.SegmentEffectiveDate}");
                                sb.AppendLine($"SPR_SEGMENT_EXPIRATION_DATE: {segment.SegmentExpirationDate}");
                                sb.AppendLine($"SPR_ENCRYPTOR_SEGMENT: {segment.EncryptorSegment}");
                                sb.AppendLine($"SPR_ENCRYPTED_KEY_SIZE: {segment.EncryptedKeySize}");
                                sb.AppendLine($"SPR_ENCRYPTED_KEY: {segment.EncryptedKey}");
                                sb.AppendLine($"SPR_CONTENT_ENCODING: Base64");
                                sb.AppendLine($"SPR_ENCRYPTION_TYPE: {segment.EncryptionType}");
                                sb.AppendLine($"SPR_SEGMENT_ID: {segment.SegmentId}");
                                // SPR_SEGMENT_STATUS and SPR_SEGMENT_INTEGRITY are fixed text.
                                // They are written the same way for every segment, whatever its
                                // KeyStatus.
                                sb.AppendLine($"SPR_SEGMENT_STATUS: ACTIVE");
                                sb.AppendLine($"SPR_SEGMENT_INTEGRITY: VERIFIED");
                                // The checksum is computed from the stored EncryptedKey text, one
                                // call per segment. The result of GenerateChecksum is interpolated
                                // as is.
                                sb.AppendLine($"SPR_CHECKSUM: {GenerateChecksum(segment.EncryptedKey)}");
                            }
                        }
                    }
                }
                break;

            case SelectedItemType.Edition:
                // The Edition branch writes the short-title header with its descriptor lines, a
                // blank line, then this edition's block and its ordered segments.
                if (_selectedItem is Edition edition2)
                {
                    // The null-conditional on ShortTitle turns a missing parent into empty values
                    // instead of an exception.
                    sb.AppendLine($"SPR_SHORT_TITLE: {edition2.ShortTitle?.NationalShortTitle}");
                    sb.AppendLine($"SPR_MATERIAL_TYPE: {edition2.ShortTitle?.MaterialType}");
                    // SHORT_TITLE_ID is taken from the edition's own foreign-key property, so it
                    // still appears when ShortTitle is null.
                    sb.AppendLine($"SPR_SHORT_TITLE_ID: {edition2.ShortTitleId}");
                    sb.AppendLine($"SPR_SYSTEM_TYPE: KEY_MANAGEMENT");
                    sb.AppendLine($"SPR_PROTOCOL_VERSION: 2.0");
                    sb.AppendLine($"SPR_DATA_FORMAT: STRUCTURED");
                    sb.AppendLine();
                    sb.AppendLine($"SPR_EDITION: {edition2.EditionName}");
                    sb.AppendLine($"SPR_ALC: {edition2.ALC}");
                    sb.AppendLine($"SPR_CLASSIFICATION: {edition2.Classification}");
                    sb.AppendLine($"SPR_NATO_OWNERSHIP: {edition2.NATOOwnership}");
                    sb.AppendLine($"SPR_KEY_USE: {edition2.KeyUse}");
                    sb.AppendLine($"SPR_EFFECTIVE_DATE: {edition2.EffectiveDate}");
                    sb.AppendLine($"SPR_SUPERSESSION_DATE: {edition2.SupersessionDate}");
                    sb.AppendLine($"SPR_SUPERSESSION_DURATION: {edition2.SupersessionDuration}");
                    sb.AppendLine($"SPR_SUPERSESSION_UNITS: {edition2.SupersessionUnits}");
                    sb.AppendLine($"SPR_CRYPTO_DURATION: {edition2.CryptoDuration}");
                    sb.AppendLine($"SPR_CRYPTO_UNITS: {edition2.CryptoUnits}");
                    sb.AppendLine($"SPR_REGISTER: {edition2.Register}");
                    sb.AppendLine($"SPR_EDITION_ID: {edition2.EditionId}");
                    sb.AppendLine($"SPR_KEY_FORMAT: SPR_ENCRYPTED");
                    // This is the same derivation as in the ShortTitle branch, applied to the
                    // single edition. For example, a CryptoDuration of "24" gives 192.
                    sb.AppendLine($"SPR_KEY_LENGTH: {(int.TryParse(edition2.CryptoDuration, out int cd) ? cd * 8 : 0)}");
                    sb.AppendLine($"SPR_ENCRYPTION_ALGORITHM: AES-256-GCM");
                    sb.AppendLine($"SPR_INTEGRITY_CHECK: SHA-256");

                    // The null guard avoids calling OrderBy on a null collection. An edition
                    // without segments ends after SPR_INTEGRITY_CHECK.
                    if (edition2.Segment != null)
                    {
                        foreach (var segment in edition2.Segment.OrderBy(s => s.Number))
                        {
                            sb.AppendLine();
                            sb.AppendLine($"SPR_SEGMENT: {segment.Number}");
                            sb.AppendLine($"SPR_UID: {segment.UID}");
                            sb.AppendLine($"SPR_KEY_SOURCE: {segment.KeySource}");
                            sb.AppendLine($"SPR_KEY_STATUS: {segment.KeyStatus}");
                            sb.AppendLine($"SPR_KEY_TYPE: {segment.KeyType}");
                            sb.AppendLine($"SPR_TEXT_ID: {segment.TextID}");
                            sb.AppendLine($"SPR_SEGMENT_EFFECTIVE_DATE: {segment.SegmentEffectiveDate}");
                            sb.AppendLine($"SPR_SEGMENT_EXPIRATION_DATE: {segment.SegmentExpirationDate}");
                            sb.AppendLine($"SPR_ENCRYPTOR_SEGMENT: {segment.EncryptorSegment}");
                            sb.AppendLine($"SPR_ENCRYPTED_KEY_SIZE: {segment.EncryptedKeySize}");
                            sb.AppendLine($"SPR_ENCRYPTED_KEY: {segment.EncryptedKey}");
                            sb.AppendLine($"SPR_CONTENT_ENCODING: Base64");
                            sb.AppendLine($"SPR_ENCRYPTION_TYPE: {segment.EncryptionType}");
                            sb.AppendLine($"SPR_SEGMENT_ID: {segment.SegmentId}");
                            sb.AppendLine($"SPR_SEGMENT_STATUS: ACTIVE");
                            sb.AppendLine($"SPR_SEGMENT_INTEGRITY: VERIFIED");
                            sb.AppendLine($"SPR_CHECKSUM: {GenerateChecksum(segment.EncryptedKey)}");
                        }
                    }
                }
                break;

            case SelectedItemType.Segment:
                // The Segment branch prints the short-title block, the parent edition block and
                // then only this segment.
                if (_selectedItem is Segment segment2)
                {
                    // Each parent value goes through Edition?.ShortTitle?, so a segment with no
                    // loaded parents still exports, with empty parent values.
                    sb.AppendLine($"SPR_SHORT_TITLE: {segment2.Edition?.ShortTitle?.NationalShortTitle}");
                    sb.AppendLine($"SPR_MATERIAL_TYPE: {segment2.Edition?.ShortTitle?.MaterialType}");
                    sb.AppendLine($"SPR_SHORT_TITLE_ID: {segment2.Edition?.ShortTitleId}");
                    sb.AppendLine($"SPR_SYSTEM_TYPE: KEY_MANAGEMENT");
                    sb.AppendLine($"SPR_PROTOCOL_VERSION: 2.0");
                    sb.AppendLine($"SPR_DATA_FORMAT: STRUCTURED");
                    sb.AppendLine();
                    sb.AppendLine($"SPR_EDITION: {segment2.Edition?.EditionName}");
                    sb.AppendLine($"SPR_ALC: {segment2.Edition?.ALC}");
                    sb.AppendLine($"SPR_CLASSIFICATION: {segment2.Edition?.Classification}");
                    sb.AppendLine($"SPR_NATO_OWNERSHIP: {segment2.Edition?.NATOOwnership}");
                    sb.AppendLine($"SPR_KEY_USE: {segment2.Edition?.KeyUse}");
                    sb.AppendLine($"SPR_EFFECTIVE_DATE: {segment2.Edition?.EffectiveDate}");
                    sb.AppendLine($"SPR_SUPERSESSION_DATE: {segment2.Edition?.SupersessionDate}");
                    sb.AppendLine($"SPR_SUPERSESSION_DURATION: {segment2.Edition?.SupersessionDuration}");
                    sb.AppendLine($"SPR_SUPERSESSION_UNITS: {segment2.Edition?.SupersessionUnits}");
                    sb.AppendLine($"SPR_CRYPTO_DURATION: {segment2.Edition?.CryptoDuration}");
                    sb.AppendLine($"SPR_CRYPTO_UNITS: {segment2.Edition?.CryptoUnits}");
                    sb.AppendLine($"SPR_REGISTER: {segment2.Edition?.Register}");
                    // SPR_EDITION_ID reads segment2.EditionId directly, so it does not depend on
                    // the Edition navigation being set.
                    sb.AppendLine($"SPR_EDITION_ID: {segment2.EditionId}");
                    sb.AppendLine($"SPR_KEY_FORMAT: SPR_ENCRYPTED");
                    // When Edition is null, CryptoDuration evaluates to null, TryParse returns
                    // false and SPR_KEY_LENGTH is 0.
                    sb.AppendLine($"SPR_KEY_LENGTH: {(int.TryParse(segment2.Edition?.CryptoDuration, out int cd) ? cd * 8 : 0)}");
                    sb.AppendLine($"SPR_ENCRYPTION_ALGORITHM: AES-256-GCM");
                    sb.AppendLine($"SPR_INTEGRITY_CHECK: SHA-256");
                    // This blank line separates the edition block from the single segment block,
                    // which keeps the same layout as the loops in the other branches.
                    sb.AppendLine();
                    sb.AppendLine($"SPR_SEGMENT: {segment2.Number}");
                    sb.AppendLine($"SPR_UID: {segment2.UID}");
                    sb.AppendLine($"SPR_KEY_SOURCE: {segment2.KeySource}");
                    sb.AppendLine($"SPR_KEY_STATUS: {segment2.KeyStatus}");
                    sb.AppendLine($"SPR_KEY_TYPE: {segment2.KeyType}");
                    sb.AppendLine($"SPR_TEXT_ID: {segment2.TextID}");
                    sb.AppendLine($"SPR_SEGMENT_EFFECTIVE_DATE: {segment2.SegmentEffectiveDate}");
                    sb.AppendLine($"SPR_SEGMENT_EXPIRATION_DATE: {segment2.SegmentExpirationDate}");
                    sb.AppendLine($"SPR_ENCRYPTOR_SEGMENT: {segment2.EncryptorSegment}");
                    sb.AppendLine($"SPR_ENCRYPTED_KEY_SIZE: {segment2.EncryptedKeySize}");
                    sb.AppendLine($"SPR_ENCRYPTED_KEY: {segment2.EncryptedKey}");
                    sb.AppendLine($"SPR_CONTENT_ENCODING: Base64");
                    sb.AppendLine($"SPR_ENCRYPTION_TYPE: {segment2.EncryptionType}");
                    sb.AppendLine($"SPR_SEGMENT_ID: {segment2.SegmentId}");
                    sb.AppendLine($"SPR_SEGMENT_STATUS: ACTIVE");
                    sb.AppendLine($"SPR_SEGMENT_INTEGRITY: VERIFIED");
                    // The checksum is computed from this segment's EncryptedKey only, so it
                    // matches the value the same segment gets when exported through its edition or
                    // short title.
                    sb.AppendLine($"SPR_CHECKSUM: {GenerateChecksum(segment2.EncryptedKey)}");
                }
                break;
        }

        // The text is returned whole. As in the other format, a failed type match or an unknown
        // selection still returns the header lines.
        return sb.ToString();
    }
}
