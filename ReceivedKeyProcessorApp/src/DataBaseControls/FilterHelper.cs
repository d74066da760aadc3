/*
 * Turns short titles into a flat list of records that a text filter can match, then maps the
 * filtered records back onto the hierarchy. Titles are first filled with their editions and
 * segments. They are then flattened to one record per title, edition and segment, and after
 * filtering they are rebuilt as new objects holding only what survived. The round trip depends on
 * each record's Id being the numeric id as a string, and on which name fields are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public static class FilterHelper
    {
        /// <summary>
        /// Copies the given short titles with their editions and segments loaded from the
        /// database (names and text ids only, no key material), so a filter can match them.
        /// </summary>
        public static List<ShortTitle> LoadEditionsAndSegments(List<ShortTitle> shortTitles)
        {
            var ids = shortTitles.Select(st => st.ShortTitleId).ToList();
            // The context is disposed when the method returns; ToLookup runs the query before
            // that, so nothing is read lazily afterwards.
            using var db = new KeyContext();
            // The projection with AsNoTracking loads only ids, names and segment text ids; every
            // other Edition and Segment property stays at its default in the copies.
            var editions = db.Editions.AsNoTracking()
                .Where(e => ids.Contains(e.ShortTitleId))
                .Select(e => new Edition
                {
                    EditionId = e.EditionId,
                    EditionName = e.EditionName,
                    ShortTitleId = e.ShortTitleId,
                    Segment = e.Segment.Select(s => new Segment { SegmentId = s.SegmentId, TextID = s.TextID }).ToList()
                })
                .ToLookup(e => e.ShortTitleId);

            // A lookup yields an empty sequence for a missing key, so a title with no editions
            // gets an empty list rather than null.
            return shortTitles.Select(st => new ShortTitle
            {
                ShortTitleId = st.ShortTitleId,
                NationalShortTitle = st.NationalShortTitle,
                MaterialType = st.MaterialType,
                Edition = editions[st.ShortTitleId].ToList()
            }).ToList();
        }

        /// <summary>
        /// Records come out depth-first: a title, then each edition followed by its segments. Lower
        /// levels repeat their parents' names, so a filter on a title or edition name also matches
        /// their children.
        /// </summary>
        public static List<HierarchicalRecord> BuildHierarchicalRecords(List<ShortTitle> shortTitles)
        {
            var records = new List<HierarchicalRecord>();

            foreach (var shortTitle in shortTitles)
            {
                // The title record leaves Edition and SegmentTextId empty, which is how
                // ToShortTitles recognises it.
                records.Add(new HierarchicalRecord
                {
                    Id = shortTitle.ShortTitleId.ToString(),
                    ShortTitle = shortTitle.NationalShortTitle ?? string.Empty,
                    Edition = string.Empty,
                    SegmentTextId = string.Empty
                });

                if (shortTitle.Edition != null)
                {
                    foreach (var edition in shortTitle.Edition)
                    {
                        records.Add(new HierarchicalRecord
                        {
                            Id = edition.EditionId.ToString(),
                            ShortTitle = shortTitle.NationalShortTitle ?? string.Empty,
                            Edition = edition.EditionName ?? string.Empty,
                            SegmentTextId = string.Empty
                        });

                        if (edition.Segment != null)
                        {
                            foreach (var segment in edition.Segment)
                            {
                                records.Add(new HierarchicalRecord
                                {
                                    Id = segment.SegmentId.ToString(),
                                    ShortTitle = shortTitle.NationalShortTitle ?? string.Empty,
                                    Edition = edition.EditionName ?? string.Empty,
                                    SegmentTextId = segment.TextID ?? string.Empty
                                });
                            }
                        }
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// Rebuilds the hierarchy from the records that passed the filter and keeps a parent
        /// whenever any child matched. For example, title 5 holds edition 7 with segments 9 and 10;
        /// if only segment 10's record is kept, the result is title 5 with edition 7 holding just
        /// segment 10.
        /// </summary>
        public static List<ShortTitle> ToShortTitles(List<HierarchicalRecord> filteredRecords, List<ShortTitle> originalShortTitles)
        {
            var filteredShortTitleIds = new HashSet<int>();
            var filteredEditionIds = new HashSet<int>();
            var filteredSegmentIds = new HashSet<int>();

            foreach (var record in filteredRecords)
            {
                // Records whose Id is not an integer are ignored.
                if (int.TryParse(record.Id, out int id))
                {
                    // The level comes from the filled fields: Edition and SegmentTextId both
                    // filled means a segment, Edition alone means an edition, and neither means a
                    // title. Each level has its own id set, so equal numbers from different tables
                    // do not collide.
                    if (!string.IsNullOrEmpty(record.SegmentTextId) && !string.IsNullOrEmpty(record.Edition))
                    {
                        filteredSegmentIds.Add(id);
                    }
                    else if (!string.IsNullOrEmpty(record.Edition))
                    {
                        filteredEditionIds.Add(id);
                    }
                    else
                    {
                        filteredShortTitleIds.Add(id);
                    }
                }
            }

            var result = new List<ShortTitle>();

            foreach (var shortTitle in originalShortTitles)
            {
                bool includeShortTitle = filteredShortTitleIds.Contains(shortTitle.ShortTitleId);
                var filteredEditions = new List<Edition>();

                if (includeShortTitle)
                {
                    // A matched title keeps every edition, with its segments as they are, in a new
                    // list.
                    filteredEditions = shortTitle.Edition?.ToList() ?? new List<Edition>();
                }
                else if (shortTitle.Edition != null)
                {
                    foreach (var edition in shortTitle.Edition)
                    {
                        bool includeEdition = filteredEditionIds.Contains(edition.EditionId);
                        var filteredSegments = new List<Segment>();

                        if (includeEdition)
                        {
                            filteredSegments = edition.Segment?.ToList() ?? new List<Segment>();
                        }
                        else if (edition.Segment != null)
                        {
                            // Otherwise only the segments whose own ids matched are kept.
                            filteredSegments.AddRange(edition.Segment.Where(s => filteredSegmentIds.Contains(s.SegmentId)));
                        }

                        // An edition survives if it matched itself or still has a matching
                        // segment; the copy carries the listed fields and the narrowed segment
                        // list.
                        if (includeEdition || filteredSegments.Count > 0)
                        {
                            filteredEditions.Add(new Edition
                            {
                                EditionId = edition.EditionId,
                                EditionName = edition.EditionName,
                                ALC = edition.ALC,
                                Classification = edition.Classification,
                                NATOOwnership = edition.NATOOwnership,
                                KeyUse = edition.KeyUse,
                                EffectiveDate = edition.EffectiveDate,
                                SupersessionDate = edition.SupersessionDate,
                                Register = edition.Register,
                                Segment = filteredSegments
                            });
                        }
                    }
                }

                // Likewise a title survives if it matched or kept any edition, and titles with
                // nothing left are dropped; the original objects are not modified here.
                if (includeShortTitle || filteredEditions.Count > 0)
                {
                    result.Add(new ShortTitle
                    {
                        ShortTitleId = shortTitle.ShortTitleId,
                        NationalShortTitle = shortTitle.NationalShortTitle,
                        MaterialType = shortTitle.MaterialType,
                        Edition = filteredEditions
                    });
                }
            }

            return result;
        }
    }
}
