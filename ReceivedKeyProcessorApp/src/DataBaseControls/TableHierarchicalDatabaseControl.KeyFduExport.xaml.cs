/*
 * Builds two plain-text export documents, one per method, from whichever item of the short title,
 * edition and segment hierarchy is currently selected in the control. Each method writes a fixed
 * header stamped with the local date and time, then picks one of three branches by checking both
 * the _selectedItemType tag and the runtime type of _selectedItem, so the two must agree for any
 * body to be written. A short title expands to all its editions and each edition's segments, an
 * edition expands to its segments, and a segment is written below its parent edition and short
 * title details. Every value becomes a KEY: value line in a StringBuilder, returned as one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class TableHierarchicalDatabaseControl : UserControl
    {
        /// <summary>
        /// Returns the FDU-format text for the current selection. If nothing is selected, or the
        /// selection tag and the item's runtime type match none of the three branches, the result
        /// holds only the six header lines and a blank line.
        /// </summary>
        private string GenerateKeyFDUContent(string exportType)
        {
            // One builder collects every line. AppendLine ends each line with Environment.NewLine,
            // so the line endings follow the platform the export runs on.
            var content = new StringBuilder();

            // FDU-specific header
            content.AppendLine($"FDU_KEY_FORMAT");
            // DATE and TIME each read the local clock. HH is the 24-hour clock, so an afternoon
            // export shows 15:04:09 rather than 03:04:09. The colon in the TIME format is the
            // culture's time separator, so the current culture decides that character.
            content.AppendLine($"DATE: {DateTime.Now:yyyy-MM-dd}");
            content.AppendLine($"TIME: {DateTime.Now:HH:mm:ss}");
            content.AppendLine($"ORIGIN: DMDPS");
            content.AppendLine($"DESTINATION: FDU");
            content.AppendLine($"FORMAT: KEY_FDU");
            // This blank line ends the header; everything after it depends on the selection.
            content.AppendLine();

            // Dynamic content based on selection
            if (_selectedItemType == SelectedItemType.ShortTitle && _selectedItem is ShortTitle st)
            {
                // Short title selection: the title's own fields come first, then one block per
                // edition, each followed by its segments. The nesting is shown only by the order
                // of blocks and the blank lines between them, not by indentation.
                content.AppendLine($"SHORT_TITLE: {st.NationalShortTitle}");
                content.AppendLine($"MATERIAL_TYPE: {st.MaterialType}");
                content.AppendLine($"SHORT_TITLE_ID: {st.ShortTitleId}");

                // FDU-specific metadata
                content.AppendLine($"FDU_CLASSIFICATION: {st.MaterialType}");
                // FDU_PRIORITY and FDU_STATUS are fixed literals, written the same for every item.
                // FDU_CLASSIFICATION on the line above repeats MaterialType rather than reading
                // any classification field.
                content.AppendLine($"FDU_PRIORITY: HIGH");
                content.AppendLine($"FDU_STATUS: ACTIVE");

                // A null Edition collection is replaced with an empty list, so the loop runs zero
                // times and the output stops after the short title fields. Editions appear in the
                // order SortEditions returns.
                foreach (var edition in SortEditions(st.Edition ?? new List<Edition>()))
                {
                    // Each edition block, and each segment block below it, starts with a blank
                    // line that separates it from the previous block.
                    content.AppendLine();
                    content.AppendLine($"EDITION: {edition.EditionName}");
                    content.AppendLine($"ALC: {edition.ALC}");
                    content.AppendLine($"CLASSIFICATION: {edition.Classification}");
                    content.AppendLine($"NATO_OWNERSHIP: {edition.NATOOwnership}");
                    content.AppendLine($"KEY_USE: {edition.KeyUse}");
                    content.AppendLine($"EFFECTIVE_DATE: {edition.EffectiveDate}");
                    content.AppendLine($"SUPERSESSION_DATE: {edition.SupersessionDate}");
                    content.AppendLine($"SUPERSESSION_DURATION: {edition.SupersessionDuration}");
                    content.AppendLine($"SUPERSESSION_UNITS: {edition.SupersessionUnits}");
                    content.AppendLine($"CRYPTO_DURATION: {edition.CryptoDuration}");
                    content.AppendLine($"CRYPTO_UNITS: {edition.CryptoUnits}");
                    content.AppendLine($"REGISTER: {edition.Register}");
                    content.AppendLine($"EDITION_ID: {edition.EditionId}");

                    // FDU-specific key information
                    content.AppendLine($"FDU_KEY_TYPE: FDU_ENCRYPTED");
                    // The key length comes from the CryptoDuration text: int.TryParse must
                    // succeed, and the number is then multiplied by 8. For "32" that gives 256 and
                    // for "-2" it gives -16. For null, "", "12.5", other text, or a number outside
                    // the int range, TryParse fails and 0 is written. The default integer parse
                    // accepts leading and trailing spaces, so " 32 " still gives 256.
                    content.AppendLine($"FDU_KEY_LENGTH: {(int.TryParse(edition.CryptoDuration, out int duration) ? duration * 8 : 0)}");
                    // FDU_KEY_TYPE and FDU_KEY_ALGORITHM are constants and read nothing from the
                    // edition.
                    content.AppendLine($"FDU_KEY_ALGORITHM: AES-256");

                    // A null segment list skips the segment blocks; an empty list produces the
                    // same output.
                    if (edition.Segment != null)
                    {
                        // OrderBy sorts segments ascending by Number and is stable, so segments
                        // with equal numbers keep their order from the collection.
                        foreach (var s in edition.Segment.OrderBy(s => s.Number))
                        {
                            content.AppendLine();
                            content.AppendLine($"SEGMENT: {s.Number}");
                            content.AppendLine($"UID: {s.UID}");
                            content.AppendLine($"KEY_SOURCE: {s.KeySource}");
                            content.AppendLine($"KEY_STATUS: {s.KeyStatus}");
                            content.AppendLine($"KEY_TYPE: {s.KeyType}");
                            content.AppendLine($"TEXT_ID: {s.TextID}");
                            content.AppendLine($"SEGMENT_EFFECTIVE_DATE: {s.SegmentEffectiveDate}");
                            content.AppendLine($"SEGMENT_EXPIRATION_DATE: {s.SegmentExpirationDate}");
                            content.AppendLine($"ENCRYPTOR_SEGMENT: {s.EncryptorSegment}");
                            content.AppendLine($"ENCRYPTED_KEY_SIZE: {s.EncryptedKeySize}");
                            content.AppendLine($"ENCRYPTED_KEY: {s.EncryptedKey}");
                            // CONTENT_ENCODING is a fixed label. EncryptedKey on the line above is
                            // interpolated as it is, with no encoding step in this method.
                            content.AppendLine($"CONTENT_ENCODING: Base64");
                            content.AppendLine($"ENCRYPTION_TYPE: {s.EncryptionType}");
                            content.AppendLine($"SEGMENT_ID: {s.SegmentId}");

                            // FDU-specific segment metadata
                            content.AppendLine($"FDU_SEGMENT_STATUS: READY");
                            // FDU_SEGMENT_STATUS and FDU_SEGMENT_INTEGRITY are literals, written
                            // for every segment whatever its KeyStatus or other fields hold.
                            content.AppendLine($"FDU_SEGMENT_INTEGRITY: VERIFIED");
                        }
                    }
                }
            }
            else if (_selectedItemType == SelectedItemType.Edition && _selectedItem is Edition edition2)
            {
                // Edition selection: the parent short title fields are read through the ShortTitle
                // navigation property. A null parent leaves those values empty, because a null
                // interpolated value renders as an empty string. SHORT_TITLE_ID still comes from
                // the edition's own ShortTitleId, so it can be filled while the name is blank.
                content.AppendLine($"SHORT_TITLE: {edition2.ShortTitle?.NationalShortTitle}");
                content.AppendLine($"MATERIAL_TYPE: {edition2.ShortTitle?.MaterialType}");
                content.AppendLine($"SHORT_TITLE_ID: {edition2.ShortTitleId}");

                // FDU-specific metadata
                content.AppendLine($"FDU_CLASSIFICATION: {edition2.ShortTitle?.MaterialType}");
                content.AppendLine($"FDU_PRIORITY: HIGH");
                content.AppendLine($"FDU_STATUS: ACTIVE");

                // Unlike the short title branch, exactly one edition block is written here,
                // followed by its segments.
                content.AppendLine();
                content.AppendLine($"EDITION: {edition2.EditionName}");
                content.AppendLine($"ALC: {edition2.ALC}");
                content.AppendLine($"CLASSIFICATION: {edition2.Classification}");
                content.AppendLine($"NATO_OWNERSHIP: {edition2.NATOOwnership}");
                content.AppendLine($"KEY_USE: {edition2.KeyUse}");
                content.AppendLine($"EFFECTIVE_DATE: {edition2.EffectiveDate}");
                content.AppendLine($"SUPERSESSION_DATE: {edition2.SupersessionDate}");
                content.AppendLine($"SUPERSESSION_DURATION: {edition2.SupersessionDuration}");
                content.AppendLine($"SUPERSESSION_UNITS: {edition2.SupersessionUnits}");
                content.AppendLine($"CRYPTO_DURATION: {edition2.CryptoDuration}");
                content.AppendLine($"CRYPTO_UNITS: {edition2.CryptoUnits}");
                content.AppendLine($"REGISTER: {edition2.Register}");
                content.AppendLine($"EDITION_ID: {edition2.EditionId}");

                // FDU-specific key information
                content.AppendLine($"FDU_KEY_TYPE: FDU_ENCRYPTED");
                // Same derivation as in the short title branch: "32" becomes 256, and missing or
                // unparsable text becomes 0.
                content.AppendLine($"FDU_KEY_LENGTH: {(int.TryParse(edition2.CryptoDuration, out int duration2) ? duration2 * 8 : 0)}");
                content.AppendLine($"FDU_KEY_ALGORITHM: AES-256");

                // As before, a null or empty segment list ends the output after the edition block.
                if (edition2.Segment != null)
                {
                    foreach (var s in edition2.Segment.OrderBy(s => s.Number))
                    {
                        content.AppendLine();
                        content.AppendLine($"SEGMENT: {s.Number}");
                        content.AppendLine($"UID: {s.UID}");
                        content.AppendLine($"KEY_SOURCE: {s.KeySource}");
                        content.AppendLine($"KEY_STATUS: {s.KeyStatus}");
                        content.AppendLine($"KEY_TYPE: {s.KeyType}");
                        content.AppendLine($"TEXT_ID: {s.TextID}");
                        content.AppendLine($"SEGMENT_EFFECTIVE_DATE: {s.SegmentEffectiveDate}");
                        content.AppendLine($"SEGMENT_EXPIRATION_DATE: {s.SegmentExpirationDate}");
                        content.AppendLine($"ENCRYPTOR_SEGMENT: {s.EncryptorSegment}");
                        content.AppendLine($"ENCRYPTED_KEY_SIZE: {s.EncryptedKeySize}");
                        content.AppendLine($"ENCRYPTED_KEY: {s.EncryptedKey}");
                        content.AppendLine($"CONTENT_ENCODING: Base64");
                        content.AppendLine($"ENCRYPTION_TYPE: {s.EncryptionType}");
                        content.AppendLine($"SEGMENT_ID: {s.SegmentId}");

                        // FDU-specific segment metadata
                        content.AppendLine($"FDU_SEGMENT_STATUS: READY");
                        content.AppendLine($"FDU_SEGMENT_INTEGRITY: VERIFIED");
                    }
                }
            }
            else if (_selectedItemType == SelectedItemType.Segment && _selectedItem is Segment segment)
            {
                // Segment selection: every edition and short title value goes through
                // segment.Edition with null-conditional access. A segment whose Edition is not
                // loaded still exports all its own fields, while every parent value, including
                // SHORT_TITLE_ID and EDITION_ID, is written empty.
                content.AppendLine($"SHORT_TITLE: {segment.Edition?.ShortTitle?.NationalShortTitle}");
                content.AppendLine($"MATERIAL_TYPE: {segment.Edition?.ShortTitle?.MaterialType}");
                content.AppendLine($"SHORT_TITLE_ID: {segment.Edition?.ShortTitleId}");

                // FDU-specific metadata
                content.AppendLine($"FDU_CLASSIFICATION: {segment.Edition?.ShortTitle?.MaterialType}");
                content.AppendLine($"FDU_PRIORITY: HIGH");
                content.AppendLine($"FDU_STATUS: ACTIVE");

                content.AppendLine();
                content.AppendLine($"EDITION: {segment.Edition?.EditionName}");
                content.AppendLine($"ALC: {segment.Edition?.ALC}");
                content.AppendLine($"CLASSIFICATION: {segment.Edition?.Classification}");
                content.AppendLine($"NATO_OWNERSHIP: {segment.Edition?.NATOOwnership}");
                content.AppendLine($"KEY_USE: {segment.Edition?.KeyUse}");
                content.AppendLine($"EFFECTIVE_DATE: {segment.Edition?.EffectiveDate}");
                content.AppendLine($"SUPERSESSION_DATE: {segment.Edition?.SupersessionDate}");
                content.AppendLine($"SUPERSESSION_DURATION: {segment.Edition?.SupersessionDuration}");
                content.AppendLine($"SUPERSESSION_UNITS: {segment.Edition?.SupersessionUnits}");
                content.AppendLine($"CRYPTO_DURATION: {segment.Edition?.CryptoDuration}");
                content.AppendLine($"CRYPTO_UNITS: {segment.Edition?.CryptoUnits}");
                content.AppendLine($"REGISTER: {segment.Edition?.Register}");
                content.AppendLine($"EDITION_ID: {segment.Edition?.EditionId}");

                // FDU-specific key information
                content.AppendLine($"FDU_KEY_TYPE: FDU_ENCRYPTED");
                // When segment.Edition is null, TryParse receives null, returns false, and
                // FDU_KEY_LENGTH becomes 0.
                content.AppendLine($"FDU_KEY_LENGTH: {(int.TryParse(segment.Edition?.CryptoDuration, out int duration3) ? duration3 * 8 : 0)}");
                content.AppendLine($"FDU_KEY_ALGORITHM: AES-256");

                // Only the selected segment is written here, not the other segments of the same
                // edition.
                content.AppendLine();
                content.AppendLine($"SEGMENT: {segment.Number}");
                content.AppendLine($"UID: {segment.UID}");
                content.AppendLine($"KEY_SOURCE: {segment.KeySource}");
                content.AppendLine($"KEY_STATUS: {segment.KeyStatus}");
                content.AppendLine($"KEY_TYPE: {segment.KeyType}");
                content.AppendLine($"TEXT_ID: {segment.TextID}");
                content.AppendLine($"SEGMENT_EFFECTIVE_DATE: {segment.SegmentEffectiveDate}");
                content.AppendLine($"SEGMENT_EXPIRATION_DATE: {segment.SegmentExpirationDate}");
                content.AppendLine($"ENCRYPTOR_SEGMENT: {segment.EncryptorSegment}");
                content.AppendLine($"ENCRYPTED_KEY_SIZE: {segment.EncryptedKeySize}");
                content.AppendLine($"ENCRYPTED_KEY: {segment.EncryptedKey}");
                content.AppendLine($"CONTENT_ENCODING: Base64");
                content.AppendLine($"ENCRYPTION_TYPE: {segment.EncryptionType}");
                content.AppendLine($"SEGMENT_ID: {segment.SegmentId}");

                // FDU-specific segment metadata
                content.AppendLine($"FDU_SEGMENT_STATUS: READY");
                content.AppendLine($"FDU_SEGMENT_INTEGRITY: VERIFIED");
            }

            // The returned string always begins with the header, whether or not a body was
            // written.
            return content.ToString();
        }

        /// <summary>
        /// Returns the tagged text for the current selection. Each block opens with a TAG line
        /// built from a prefix and an id, such as SHORT_TITLE_7, EDITION_12 or SEGMENT_40. Each
        /// edition and segment block closes with a PARENT_TAG naming the block above it, so a
        /// reader can rebuild the tree from the tags alone. With no matching selection, only the
        /// header is returned.
        /// </summary>
        private string GenerateKeyWithTagContent(string exportType)
        {
            var content = new StringBuilder();

            // The header layout matches the FDU method line for line; only the first line and the
            // DESTINATION and FORMAT values differ.
            content.AppendLine($"KEY_WITH_TAG_FORMAT");
            content.AppendLine($"DATE: {DateTime.Now:yyyy-MM-dd}");
            content.AppendLine($"TIME: {DateTime.Now:HH:mm:ss}");
            content.AppendLine($"ORIGIN: DMDPS");
            content.AppendLine($"DESTINATION: KEY_SYSTEM");
            content.AppendLine($"FORMAT: KEY_WITH_TAG");
            content.AppendLine();

            // Dynamic content based on selection
            if (_selectedItemType == SelectedItemType.ShortTitle && _selectedItem is ShortTitle st)
            {
                // The top block opens with the short title's tag. TAG_TYPE HIERARCHICAL and
                // TAG_VERSION 1.0 below are fixed literals.
                content.AppendLine($"TAG: SHORT_TITLE_{st.ShortTitleId}");
                content.AppendLine($"SHORT_TITLE: {st.NationalShortTitle}");
                content.AppendLine($"MATERIAL_TYPE: {st.MaterialType}");
                content.AppendLine($"SHORT_TITLE_ID: {st.ShortTitleId}");
                content.AppendLine($"TAG_TYPE: HIERARCHICAL");
                content.AppendLine($"TAG_VERSION: 1.0");

                // Same null-to-empty handling and SortEditions order as the FDU export, so both
                // formats list editions in the same sequence.
                foreach (var edition in SortEditions(st.Edition ?? new List<Edition>()))
                {
                    content.AppendLine();
                    content.AppendLine($"TAG: EDITION_{edition.EditionId}");
                    content.AppendLine($"EDITION: {edition.EditionName}");
                    content.AppendLine($"ALC: {edition.ALC}");
                    content.AppendLine($"CLASSIFICATION: {edition.Classification}");
                    content.AppendLine($"NATO_OWNERSHIP: {edition.NATOOwnership}");
                    content.AppendLine($"KEY_USE: {edition.KeyUse}");
                    content.AppendLine($"EFFECTIVE_DATE: {edition.EffectiveDate}");
                    content.AppendLine($"SUPERSESSION_DATE: {edition.SupersessionDate}");
                    content.AppendLine($"SUPERSESSION_DURATION: {edition.SupersessionDuration}");
                    content.AppendLine($"SUPERSESSION_UNITS: {edition.SupersessionUnits}");
                    content.AppendLine($"CRYPTO_DURATION: {edition.CryptoDuration}");
                    content.AppendLine($"CRYPTO_UNITS: {edition.CryptoUnits}");
                    content.AppendLine($"REGISTER: {edition.Register}");
                    content.AppendLine($"EDITION_ID: {edition.EditionId}");
                    content.AppendLine($"TAG_TYPE: EDITION_LEVEL");
                    // PARENT_TAG repeats the short title tag written at the top, for example
                    // SHORT_TITLE_7, linking every edition back to it.
                    content.AppendLine($"PARENT_TAG: SHORT_TITLE_{st.ShortTitleId}");

                    if (edition.Segment != null)
                    {
                        // Segments are ordered by Number, but their tags use SegmentId, so
                        // SEGMENT_ tags need not appear in rising order.
                        foreach (var s in edition.Segment.OrderBy(s => s.Number))
                        {
                            content.AppendLine();
                            content.AppendLine($"TAG: SEGMENT_{s.SegmentId}");
                            content.AppendLine($"SEGMENT: {s.Number}");
                            content.AppendLine($"UID: {s.UID}");
                            content.AppendLine($"KEY_SOURCE: {s.KeySource}");
                            content.AppendLine($"KEY_STATUS: {s.KeyStatus}");
                            content.AppendLine($"KEY_TYPE: {s.KeyType}");
                            content.AppendLine($"TEXT_ID: {s.TextID}");
                            content.AppendLine($"SEGMENT_EFFECTIVE_DATE: {s.SegmentEffectiveDate}");
                            content.AppendLine($"SEGMENT_EXPIRATION_DATE: {s.SegmentExpirationDate}");
                            content.AppendLine($"ENCRYPTOR_SEGMENT: {s.EncryptorSegment}");
                            content.AppendLine($"ENCRYPTED_KEY_SIZE: {s.EncryptedKeySize}");
                            content.AppendLine($"ENCRYPTED_KEY: {s.EncryptedKey}");
                            content.AppendLine($"CONTENT_ENCODING: Base64");
                            content.AppendLine($"ENCRYPTION_TYPE: {s.EncryptionType}");
                            content.AppendLine($"SEGMENT_ID: {s.SegmentId}");
                            content.AppendLine($"TAG_TYPE: SEGMENT_LEVEL");
                            // Uses the loop's current edition, so each segment points to the
                            // edition block it was written under.
                            content.AppendLine($"PARENT_TAG: EDITION_{edition.EditionId}");
                        }
                    }
                }
            }
            else if (_selectedItemType == SelectedItemType.Edition && _selectedItem is Edition edition2)
            {
                // Edition branch: the short title tag uses the edition's own ShortTitleId. It is
                // still filled when the ShortTitle navigation is null, even though the name and
                // material type lines then come out empty.
                content.AppendLine($"TAG: SHORT_TITLE_{edition2.ShortTitleId}");
                content.AppendLine($"SHORT_TITLE: {edition2.ShortTitle?.NationalShortTitle}");
                content.AppendLine($"MATERIAL_TYPE: {edition2.ShortTitle?.MaterialType}");
                content.AppendLine($"SHORT_TITLE_ID: {edition2.ShortTitleId}");
                content.AppendLine($"TAG_TYPE: HIERARCHICAL");
                content.AppendLine($"TAG_VERSION: 1.0");

                content.AppendLine();
                content.AppendLine($"TAG: EDITION_{edition2.EditionId}");
                content.AppendLine($"EDITION: {edition2.EditionName}");
                content.AppendLine($"ALC: {edition2.ALC}");
                content.AppendLine($"CLASSIFICATION: {edition2.Classification}");
                content.AppendLine($"NATO_OWNERSHIP: {edition2.NATOOwnership}");
                content.AppendLine($"KEY_USE: {edition2.KeyUse}");
                content.AppendLine($"EFFECTIVE_DATE: {edition2.EffectiveDate}");
                content.AppendLine($"SUPERSESSION_DATE: {edition2.SupersessionDate}");
                content.AppendLine($"SUPERSESSION_DURATION: {edition2.SupersessionDuration}");
                content.AppendLine($"SUPERSESSION_UNITS: {edition2.SupersessionUnits}");
                content.AppendLine($"CRYPTO_DURATION: {edition2.CryptoDuration}");
                content.AppendLine($"CRYPTO_UNITS: {edition2.CryptoUnits}");
                content.AppendLine($"REGISTER: {edition2.Register}");
                content.AppendLine($"EDITION_ID: {edition2.EditionId}");
                content.AppendLine($"TAG_TYPE: EDITION_LEVEL");
                // The edition's PARENT_TAG is built from the same ShortTitleId as the top tag, so
                // the two always match.
                content.AppendLine($"PARENT_TAG: SHORT_TITLE_{edition2.ShortTitleId}");

                if (edition2.Segment != null)
                {
                    foreach (var s in edition2.Segment.OrderBy(s => s.Number))
                    {
                        content.AppendLine();
                        content.AppendLine($"TAG: SEGMENT_{s.SegmentId}");
                        content.AppendLine($"SEGMENT: {s.Number}");
                        content.AppendLine($"UID: {s.UID}");
                        content.AppendLine($"KEY_SOURCE: {s.KeySource}");
                        content.AppendLine($"KEY_STATUS: {s.KeyStatus}");
                        content.AppendLine($"KEY_TYPE: {s.KeyType}");
                        content.AppendLine($"TEXT_ID: {s.TextID}");
                        content.AppendLine($"SEGMENT_EFFECTIVE_DATE: {s.SegmentEffectiveDate}");
                        content.AppendLine($"SEGMENT_EXPIRATION_DATE: {s.SegmentExpirationDate}");
                        content.AppendLine($"ENCRYPTOR_SEGMENT: {s.EncryptorSegment}");
                        content.AppendLine($"ENCRYPTED_KEY_SIZE: {s.EncryptedKeySize}");
                        content.AppendLine($"ENCRYPTED_KEY: {s.EncryptedKey}");
                        content.AppendLine($"CONTENT_ENCODING: Base64");
                        content.AppendLine($"ENCRYPTION_TYPE: {s.EncryptionType}");
                        content.AppendLine($"SEGMENT_ID: {s.SegmentId}");
                        content.AppendLine($"TAG_TYPE: SEGMENT_LEVEL");
                        content.AppendLine($"PARENT_TAG: EDITION_{edition2.EditionId}");
                    }
                }
            }
            else if (_selectedItemType == SelectedItemType.Segment && _selectedItem is Segment segment)
            {
                // Segment branch: this tag and the edition's PARENT_TAG go through
                // segment.Edition. With no loaded edition, both become the bare prefix
                // SHORT_TITLE_ with no id.
                content.AppendLine($"TAG: SHORT_TITLE_{segment.Edition?.ShortTitleId}");
                content.AppendLine($"SHORT_TITLE: {segment.Edition?.ShortTitle?.NationalShortTitle}");
                content.AppendLine($"MATERIAL_TYPE: {segment.Edition?.ShortTitle?.MaterialType}");
                content.AppendLine($"SHORT_TITLE_ID: {segment.Edition?.ShortTitleId}");
                content.AppendLine($"TAG_TYPE: HIERARCHICAL");
                content.AppendLine($"TAG_VERSION: 1.0");

                content.AppendLine();
                // The edition tag uses segment.EditionId directly rather than going through
                // segment.Edition. EDITION_ tags and the segment's PARENT_TAG therefore keep their
                // id even when the edition's other fields are empty.
                content.AppendLine($"TAG: EDITION_{segment.EditionId}");
                content.AppendLine($"EDITION: {segment.Edition?.EditionName}");
                content.AppendLine($"ALC: {segment.Edition?.ALC}");
                content.AppendLine($"CLASSIFICATION: {segment.Edition?.Classification}");
                content.AppendLine($"NATO_OWNERSHIP: {segment.Edition?.NATOOwnership}");
                content.AppendLine($"KEY_USE: {segment.Edition?.KeyUse}");
                content.AppendLine($"EFFECTIVE_DATE: {segment.Edition?.EffectiveDate}");
                content.AppendLine($"SUPERSESSION_DATE: {segment.Edition?.SupersessionDate}");
                content.AppendLine($"SUPERSESSION_DURATION: {segment.Edition?.SupersessionDuration}");
                content.AppendLine($"SUPERSESSION_UNITS: {segment.Edition?.SupersessionUnits}");
                content.AppendLine($"CRYPTO_DURATION: {segment.Edition?.CryptoDuration}");
                content.AppendLine($"CRYPTO_UNITS: {segment.Edition?.CryptoUnits}");
                content.AppendLine($"REGISTER: {segment.Edition?.Register}");
                // EDITION_ID here reads segment.EditionId, while the FDU export reads
                // segment.Edition?.EditionId, so only this format keeps the id when the edition is
                // not loaded.
                content.AppendLine($"EDITION_ID: {segment.EditionId}");
                content.AppendLine($"TAG_TYPE: EDITION_LEVEL");
                content.AppendLine($"PARENT_TAG: SHORT_TITLE_{segment.Edition?.ShortTitleId}");

                content.AppendLine();
                // Only the selected segment is written, tagged by its SegmentId. Its PARENT_TAG at
                // the end points to the edition block above.
                content.AppendLine($"TAG: SEGMENT_{segment.SegmentId}");
                content.AppendLine($"SEGMENT: {segment.Number}");
                content.AppendLine($"UID: {segment.UID}");
                content.AppendLine($"KEY_SOURCE: {segment.KeySource}");
                content.AppendLine($"KEY_STATUS: {segment.KeyStatus}");
                content.AppendLine($"KEY_TYPE: {segment.KeyType}");
                content.AppendLine($"TEXT_ID: {segment.TextID}");
                content.AppendLine($"SEGMENT_EFFECTIVE_DATE: {segment.SegmentEffectiveDate}");
                content.AppendLine($"SEGMENT_EXPIRATION_DATE: {segment.SegmentExpirationDate}");
                content.AppendLine($"ENCRYPTOR_SEGMENT: {segment.EncryptorSegment}");
                content.AppendLine($"ENCRYPTED_KEY_SIZE: {segment.EncryptedKeySize}");
                content.AppendLine($"ENCRYPTED_KEY: {segment.EncryptedKey}");
                content.AppendLine($"CONTENT_ENCODING: Base64");
                content.AppendLine($"ENCRYPTION_TYPE: {segment.EncryptionType}");
                content.AppendLine($"SEGMENT_ID: {segment.SegmentId}");
                content.AppendLine($"TAG_TYPE: SEGMENT_LEVEL");
                content.AppendLine($"PARENT_TAG: EDITION_{segment.EditionId}");
            }

            // As in the FDU method, the header is always present and the body may be empty.
            return content.ToString();
        }
    }
}
