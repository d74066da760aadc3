/*
 * Turns the control's current selection of short titles, editions and segments into export text,
 * either XML or JSON. BuildHierarchyExportTree merges the three selection sets
 * (_selectedShortTitleIds, _selectedEditions, _selectedSegments) into one list of
 * ShortTitleExportNode entries. Each entry holds EditionExportNode children with their segments,
 * so an item picked at a lower level still sits under its parents and is not repeated. The first
 * GenerateShortTitleXml overload writes one such node as a ShortTitle element, while the second
 * writes straight from an entity with optional edition and segment filters. GenerateJsonContent
 * ignores the tree and writes one payload from the single _selectedItem, chosen by
 * _selectedItemType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    /// <summary>
    /// Interaction logic for TableHierarchicalDatabaseControl.xaml
    /// </summary>
    public partial class TableHierarchicalDatabaseControl : UserControl
    {
        #region Export and Selection Methods

        #region Export Helpers
        /// <summary>
        /// Build hierarchy export tree that preserves complete parent-child relationships
        /// Since User Interaction 'Selected Item Type' is being carried along with the currently selected entity
        /// to be exported, we need to ensure integrity between its parents and children.
        /// </summary>
        private List<ShortTitleExportNode> BuildHierarchyExportTree()
        {
            // This list will hold the top-level items for export
            var exportTree = new List<ShortTitleExportNode>();
            // Records every short title id that has gained a node, because
            // GetOrCreateShortTitleNode adds to it. The short title loop checks it so that an id
            // listed twice in _selectedShortTitleIds does not add its editions a second time.
            var processedShortTitleIds = new HashSet<int>();

            // Process all selected ShortTitles
            if (_selectedShortTitleIds.Any())
            {
                // Runs first, so a selected short title brings in all of its editions and all of
                // their segments. The later edition and segment passes then find those nodes
                // already present and skip or merge into them.
                foreach (var shortTitleId in _selectedShortTitleIds)
                {
                    // Looks the id up in the loaded _shortTitles list. An id with no match there
                    // is skipped without creating a node.
                    var shortTitle = _shortTitles.FirstOrDefault(st => st.ShortTitleId == shortTitleId);
                    // Both tests are needed. A missing entity gives nothing to export, and an id
                    // that was already processed would add every edition again under the same
                    // node.
                    if (shortTitle != null && !processedShortTitleIds.Contains(shortTitleId))
                    {
                        // Passes the found entity as the candidate so the helper does not search
                        // _shortTitles a second time. If a node for this id already exists, that
                        // node is returned and the candidate is ignored.
                        var shortTitleNode = GetOrCreateShortTitleNode(shortTitleId, shortTitle);
                        
                        // Include ALL editions under this ShortTitle
                        if (shortTitle.Edition != null)
                        {
                            // SortEditions decides the edition order in the output. Editions added
                            // by the later passes are appended after these, in selection order,
                            // and are not re-sorted.
                            foreach (var edition in SortEditions(shortTitle.Edition ?? new List<Edition>()))
                            {
                                var editionNode = new EditionExportNode(edition);
                                
                                if (edition.Segment != null)
                                {
                                    // Copies every segment of the edition in ascending Number
                                    // order. The final loop sorts again, so this order matters
                                    // only while the segment pass checks for UID collisions.
                                    editionNode.Segments.AddRange(edition.Segment.OrderBy(s => s.Number));
                                }
                                
                                // The null-conditional skips the edition if no node could be made.
                                // That cannot happen here, because the short title entity was
                                // passed in as the candidate.
                                shortTitleNode?.EditionNodes.Add(editionNode);
                            }
                        }
                        
                    }
                }
            }

            // Process selected editions directly
            if (_selectedEditions.Any())
            {
                // Handles editions chosen on their own. Each one is attached under its parent
                // short title node, which is created on demand when its short title was not itself
                // selected.
                foreach (var edition in _selectedEditions)
                {
                    // Find existing ShortTitle node or create new one
                    int shortTitleId = edition.ShortTitle?.ShortTitleId ?? -1;
                    // An edition without a ShortTitle reference gets -1 and is left out, because
                    // it has no parent to sit under.
                    if (shortTitleId >= 0)
                    {
                        // Passes null, so the helper looks the parent up in _shortTitles by id. If
                        // that lookup fails the helper returns null and the edition is dropped.
                        var shortTitleNode = GetOrCreateShortTitleNode(shortTitleId, null);
                        
                        // Check if this edition is already included (prevent accidental duplicate)
                        if (shortTitleNode != null && !shortTitleNode.EditionNodes.Any(en => en.Edition.EditionId == edition.EditionId))
                        {
                            // A separately selected edition is exported whole, like one reached
                            // through its short title, with all of its segments in Number order.
                            var editionNode = new EditionExportNode(edition);
                            
                            if (edition.Segment != null)
                            {
                                    editionNode.Segments.AddRange(edition.Segment.OrderBy(s => s.Number));
                            }
                            
                            shortTitleNode.EditionNodes.Add(editionNode);
                        }
                    }
                }
            }

            // Process selected segments directly
            if (_selectedSegments.Any())
            {
                // Track the next available UID per edition when adjusting segments
                var nextUidMap = new Dictionary<int, int>();

                // Handles segments chosen on their own. The chain short title node, then edition
                // node, is found or created for each segment, and only that segment goes under it.
                // A segment whose edition or short title cannot be found is skipped.
                foreach (var segment in _selectedSegments)
                {
                    // FindParentEdition supplies the edition the segment belongs to. Its result
                    // also gives the short title id and the key used in nextUidMap.
                    var parentEdition = FindParentEdition(segment);
                    if (parentEdition != null)
                    {
                        // Find existing ShortTitle node or create new one
                        int shortTitleId = parentEdition.ShortTitle?.ShortTitleId ?? -1;
                        if (shortTitleId >= 0)
                        {
                            var shortTitleNode = GetOrCreateShortTitleNode(shortTitleId, null);
                            if (shortTitleNode != null)
                            {
                                // Find or create Edition node
                                var editionNode = shortTitleNode.EditionNodes.FirstOrDefault(en => en.Edition.EditionId == parentEdition.EditionId);
                                // When the edition came in only through segment selection, its
                                // node starts empty and collects just the selected segments, not
                                // the edition's full segment list.
                                if (editionNode == null)
                                {
                                    editionNode = new EditionExportNode(parentEdition);
                                    shortTitleNode.EditionNodes.Add(editionNode);
                                }
                                
                                // Initialize next UID for this edition if not yet tracked
                                if (!nextUidMap.ContainsKey(parentEdition.EditionId))
                                {
                                    // The maximum is taken over all segments of all editions of
                                    // the parent short title, not just this edition. For example,
                                    // UIDs 1 to 4 in one edition and 7 in another give a next UID
                                    // of 8.
                                    var maxUid = 0;
                                    foreach (var st in _shortTitles.Where(s => s.ShortTitleId == shortTitleId))
                                    {
                                        // Editions or segment collections that are null are
                                        // skipped, so a short title with no loaded children leaves
                                        // maxUid at 0 and the first reassigned UID is 1.
                                        if (st.Edition == null) continue;
                                        foreach (var ed in st.Edition)
                                        {
                                            if (ed.Segment == null) continue;
                                            foreach (var seg in ed.Segment)
                                            {
                                                if (seg.UID > maxUid) maxUid = seg.UID;
                                            }
                                        }
                                    }
                                    nextUidMap[parentEdition.EditionId] = maxUid + 1;
                                }

                                // Add segment only if not already included
                                var segmentToAdd = segment;
                                // A UID already used in this edition node triggers the copy below.
                                // The stored entity is never changed, because only the copy gets
                                // the new UID. The post-increment hands out 8, then 9, and so on
                                // for later collisions in the same edition.
                                if (editionNode.Segments.Any(s => s.UID == segmentToAdd.UID))
                                {
                                    // UID collision — adjust to the next available UID for the target edition
                                    segmentToAdd = new Segment
                                    {
                                        SegmentId = segment.SegmentId,
                                        UID = nextUidMap[parentEdition.EditionId]++,
                                        KeySource = segment.KeySource,
                                        KeyStatus = segment.KeyStatus,
                                        KeyType = segment.KeyType,
                                        Number = segment.Number,
                                        SegmentEffectiveDate = segment.SegmentEffectiveDate,
                                        SegmentExpirationDate = segment.SegmentExpirationDate,
                                        TextID = segment.TextID,
                                        EncryptorSegment = segment.EncryptorSegment,
                                        EncryptedKeySize = segment.EncryptedKeySize,
                                        EncryptedKey = segment.EncryptedKey,
                                        ContentEncoding = segment.ContentEncoding,
                                        EncryptionType = segment.EncryptionType,
                                        EditionId = segment.EditionId,
                                        SegmentHash = segment.SegmentHash
                                    };
                                }

                                // Adds by SegmentId. If the colliding UID belonged to this same
                                // segment, because it was already included through its edition,
                                // the copy is dropped. A different segment that shares the UID is
                                // added with the new value.
                                if (!editionNode.Segments.Any(s => s.SegmentId == segmentToAdd.SegmentId))
                                {
                                    editionNode.Segments.Add(segmentToAdd);
                                }
                            }
                        }
                    }
                }
            }

            // Sort all segments within each edition by number for consistent ordering regardless of selection source
            foreach (var shortTitleNode in exportTree)
            {
                // Segments can arrive from the edition passes and the segment pass in mixed order.
                // The final sort fixes the order at ascending Number. OrderBy is stable, so
                // segments with equal Number keep their insertion order.
                foreach (var editionNode in shortTitleNode.EditionNodes)
                {
                    editionNode.Segments = editionNode.Segments.OrderBy(s => s.Number).ToList();
                }
            }

            // The returned list keeps the order in which short titles were first reached: selected
            // short titles first, then parents of selected editions, then parents of selected
            // segments.
            return exportTree;

            // Return the export node for a ShortTitle, creating and registering it when not yet present
            ShortTitleExportNode GetOrCreateShortTitleNode(int id, ShortTitle candidate)
            {
                // This local function captures exportTree and processedShortTitleIds from the
                // method, so it is the only place where nodes are added to the tree. It returns an
                // existing node if there is one.
                var existingNode = exportTree.FirstOrDefault(stn => stn.ShortTitle.ShortTitleId == id);
                if (existingNode != null)
                {
                    return existingNode;
                }

                // The candidate takes priority. Callers with no entity at hand pass null and fall
                // back to a search of _shortTitles by id.
                var source = candidate ?? _shortTitles.FirstOrDefault(st => st.ShortTitleId == id);
                if (source == null)
                {
                    // A null return tells every caller to skip the item, because an unknown short
                    // title has no node to sit under.
                    return null;
                }

                var node = new ShortTitleExportNode(source);
                exportTree.Add(node);
                // Marking the id here covers nodes created by the edition and segment passes too.
                // The id only affects the short title pass, which runs before them.
                processedShortTitleIds.Add(id);
                return node;
            }
        }
        #endregion

        #region XML Generation Methods

        /// <summary>
        /// Generate XML content from hierarchy export tree (preserves structure)
        /// </summary>
        private string GenerateShortTitleXml(ShortTitleExportNode shortTitleNode, string indent, string exportType = "Issue")
        {
            // The XML is built by plain string concatenation. Only the free-text values (short
            // title name, edition name, TextID, EncryptedKey) go through EscapeXml, and numeric
            // and enum values are inserted as they are.
            string xmlContent = $"{indent}<ShortTitle NationalShortTitle=\"{EscapeXml(shortTitleNode.ShortTitle.NationalShortTitle)}\" MaterialType=\"{shortTitleNode.ShortTitle.MaterialType}\">\n";

            // The edition and segment order comes straight from the export tree, which
            // BuildHierarchyExportTree has already sorted. This method does no further filtering
            // or sorting.
            foreach (var edNode in shortTitleNode.EditionNodes)
            {
                var edition = edNode.Edition;
                // SupersessionUnits and CryptoUnits are always written as 0. Dates go through
                // FormatDate, while segment dates below use FormatDateTime.
                xmlContent += $"{indent}  <Edition Edition=\"{EscapeXml(edition.EditionName)}\" ALC=\"{edition.ALC}\" Classification=\"{edition.Classification}\" NATOOwnership=\"{edition.NATOOwnership}\" KeyUse=\"{edition.KeyUse}\" EffectiveDate=\"{FormatDate(edition.EffectiveDate)}\" SupersessionDate=\"{FormatDate(edition.SupersessionDate)}\" SupersessionDuration=\"{edition.SupersessionDuration}\" SupersessionUnits=\"0\" CryptoDuration=\"{edition.CryptoDuration}\" CryptoUnits=\"0\" Register=\"{edition.Register}\">\n";

                // Export segments from the hierarchy node (filtered for selection)
                foreach (var segment in edNode.Segments)
                {
                    // The stored KeySource and KeyStatus are used by default. They are copied into
                    // locals so the condition below can replace them without changing the entity.
                    int xmlKeySource = segment.KeySource;
                    int xmlKeyStatus = segment.KeyStatus;
                    
                    // The override applies when either the edition's KeyUse or the segment's own
                    // KeyType is 8. A single edition can therefore mix overridden and unchanged
                    // segments.
                    bool isAsoLike = edition.KeyUse == 8 || segment.KeyType == 8;
                    if (isAsoLike)
                    {
                        xmlKeySource = 72;
                        // Only the exact string "Fill" gives 1. The default "Issue", or any other
                        // value, gives 0. For example, KeyUse 8 with exportType "Fill" writes
                        // KeySource 72 and KeyStatus 1.
                        xmlKeyStatus = exportType == "Fill" ? 1 : 0;
                    }

                    // EncryptorRegister and Content-Encoding are fixed text here. The segment's
                    // own ContentEncoding value is not written. Each segment is a self-closing
                    // element.
                    xmlContent += $"{indent}    <Segment UID=\"{segment.UID}\" KeySource=\"{xmlKeySource}\" KeyStatus=\"{xmlKeyStatus}\" KeyType=\"{segment.KeyType}\" Number=\"{segment.Number}\" SegmentEffectiveDate=\"{FormatDateTime(segment.SegmentEffectiveDate)}\" SegmentExpirationDate=\"{FormatDateTime(segment.SegmentExpirationDate)}\" TextID=\"{EscapeXml(segment.TextID)}\" EncryptorRegister=\"0000000000\" EncryptorSegment=\"{segment.EncryptorSegment}\" EncryptedKeySize=\"{segment.EncryptedKeySize}\" EncryptedKey=\"{EscapeXml(segment.EncryptedKey)}\" Content-Encoding=\"Base64\" EncryptionType=\"{segment.EncryptionType}\"/>\n";
                }
                
                xmlContent += $"{indent}  </Edition>\n";
            }

            xmlContent += $"{indent}</ShortTitle>\n";
            return xmlContent;
        }

        /// <summary>
        /// Generate XML content from collection of entities with intelligent structure preservation
        /// </summary>
        private string GenerateShortTitleXml(ShortTitle shortTitle, string indent, string exportType = "Issue",
                                           List<Edition> specificEditions = null, List<Segment> specificSegments = null)
        {
            // Does the same job as the tree overload but reads the entity directly. The callers
            // decide the scope through specificEditions and specificSegments.
            string xmlContent = $"{indent}<ShortTitle NationalShortTitle=\"{EscapeXml(shortTitle.NationalShortTitle)}\" MaterialType=\"{shortTitle.MaterialType}\">\n";

            // Determine which editions to include
            var editionsToInclude = specificEditions ?? SortEditions(shortTitle.Edition ?? new List<Edition>()).ToList();

            foreach (var edition in editionsToInclude)
            {
                xmlContent += $"{indent}  <Edition Edition=\"{EscapeXml(edition.EditionName)}\" ALC=\"{edition.ALC}\" Classification=\"{edition.Classification}\" NATOOwnership=\"{edition.NATOOwnership}\" KeyUse=\"{edition.KeyUse}\" EffectiveDate=\"{FormatDate(edition.EffectiveDate)}\" SupersessionDate=\"{FormatDate(edition.SupersessionDate)}\" SupersessionDuration=\"{edition.SupersessionDuration}\" SupersessionUnits=\"0\" CryptoDuration=\"{edition.CryptoDuration}\" CryptoUnits=\"0\" Register=\"{edition.Register}\">\n";

                // Handle segments based on selection context
                var segmentsToInclude = specificSegments ?? edition.Segment?.OrderBy(s => s.Number).ToList() ?? new List<Segment>();

                foreach (var segment in segmentsToInclude)
                {
                    // Uses the same override rule as the tree overload, written as ternaries.
                    // KeyUse 8 on the edition or KeyType 8 on the segment gives KeySource 72, and
                    // KeyStatus 1 for "Fill" or 0 for anything else.
                    bool isAsoLike = edition.KeyUse == 8 || segment.KeyType == 8;
                    
                    int xmlKeySource = isAsoLike ? 72 : segment.KeySource;
                    int xmlKeyStatus = isAsoLike ? (exportType == "Fill" ? 1 : 0) : segment.KeyStatus;

                    // This attribute layout must match the tree overload exactly, including the
                    // fixed EncryptorRegister and Content-Encoding values, so both paths give the
                    // same XML for the same segment.
                    xmlContent += $"{indent}    <Segment UID=\"{segment.UID}\" KeySource=\"{xmlKeySource}\" KeyStatus=\"{xmlKeyStatus}\" KeyType=\"{segment.KeyType}\" Number=\"{segment.Number}\" SegmentEffectiveDate=\"{FormatDateTime(segment.SegmentEffectiveDate)}\" SegmentExpirationDate=\"{FormatDateTime(segment.SegmentExpirationDate)}\" TextID=\"{EscapeXml(segment.TextID)}\" EncryptorRegister=\"0000000000\" EncryptorSegment=\"{segment.EncryptorSegment}\" EncryptedKeySize=\"{segment.EncryptedKeySize}\" EncryptedKey=\"{EscapeXml(segment.EncryptedKey)}\" Content-Encoding=\"Base64\" EncryptionType=\"{segment.EncryptionType}\"/>\n";
                }

                xmlContent += $"{indent}  </Edition>\n";
            }

            xmlContent += $"{indent}</ShortTitle>\n";
            return xmlContent;
        }
        #endregion

        #region JSON Generation Methods
        /// <summary>
        /// Generate JSON content based on selection context for Fill/Issue format.
        /// </summary>
        private string GenerateJsonContent(string exportType)
        {
            // The timestamp is local time with its UTC offset from the "zzz" format specifier, for
            // example "+02:00". The issue date is the local date only.
            DateTime now = DateTime.Now;
            string isoTimestamp = now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            string safeIssueDate = DateTime.Now.ToString("yyyy-MM-dd");
            // The top-level keyStatus is a string, "1" for "Fill" and "0" otherwise. Per-segment
            // keyStatus values below are written as numbers straight from the entity.
            string keyStatus = exportType == "Fill" ? "1" : "0";

            // The JSON is built line by line by hand rather than serialised, so every bracket and
            // comma below must be balanced manually when fields are added.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine("  \"tier3Payload\": {");
            sb.AppendLine("    \"version\": \"1.00\",");
            sb.AppendLine($"    \"timestamp\": \"{isoTimestamp}\",");
            sb.AppendLine("    \"origin\": \"DMDPS\",");
            sb.AppendLine("    \"destination\": \"SKL\",");
            sb.AppendLine("    \"key\": {");
            sb.AppendLine($"      \"issueDate\": \"{safeIssueDate}\",");
            sb.AppendLine($"      \"keyStatus\": \"{keyStatus}\",");
            sb.AppendLine("      \"shortTitles\": [");

            // Exactly one of the three branches runs, chosen by both the item type flag and the
            // runtime type of _selectedItem. If they disagree, the shortTitles array is written
            // empty.
            if (_selectedItemType == SelectedItemType.ShortTitle && _selectedItem is ShortTitle singleShortTitle)
            {
                sb.AppendLine("        {");
                sb.AppendLine($"          \"nationalShortTitle\": \"{EscapeJson(singleShortTitle.NationalShortTitle)}\",");
                sb.AppendLine($"          \"materialType\": {singleShortTitle.MaterialType},");
                sb.AppendLine("          \"editions\": [");

                if (singleShortTitle.Edition != null)
                {
                    // Editions are first projected into anonymous objects holding formatted dates
                    // and segment lists. They stay in collection order, without SortEditions or a
                    // Number sort, unlike the XML path.
                    var orderedEditions = singleShortTitle.Edition.Select(e => new
                    {
                        edition = e.EditionName,
                        alc = e.ALC,
                        classification = e.Classification,
                        natoOwnership = e.NATOOwnership,
                        keyUse = e.KeyUse,
                        effectiveDate = FormatJsonDate(e.EffectiveDate),
                        supersessionDate = FormatJsonDate(e.SupersessionDate),
                        supersessionDuration = e.SupersessionDuration,
                        supersessionUnits = 0,
                        cryptoDuration = e.CryptoDuration,
                        cryptoUnits = 0,
                        register = e.Register,
                        segments = e.Segment?.Select(s => new
                        {
                            uid = s.UID,
                            keySource = s.KeySource,
                            keyStatus = s.KeyStatus,
                            keyType = s.KeyType,
                            number = s.Number,
                            segmentEffectiveDate = FormatJsonDateTime(s.SegmentEffectiveDate),
                            segmentExpirationDate = FormatJsonDateTime(s.SegmentExpirationDate),
                            textId = s.TextID,
                            encryptorRegister = "0000000000",
                            encryptorSegment = s.EncryptorSegment,
                            encryptedKeySize = s.EncryptedKeySize,
                            encryptedKey = s.EncryptedKey,
                            contentEncoding = "Base64",
                            encryptionType = s.EncryptionType
                        }).ToList()
                    }).ToList();

                    for (int i = 0; i < orderedEditions.Count; i++)
                    {
                        var ed = orderedEditions[i];
                        // The separator is written before every element except the first, on its
                        // own line after the previous closing brace, so the last element gets no
                        // trailing comma.
                        if (i > 0) sb.AppendLine(",");
                        // In interpolated strings "{{" produces a single brace. Plain,
                        // non-interpolated lines such as the one after the segment loop write "{"
                        // and "}" directly.
                        sb.AppendLine($"            {{");
                        sb.AppendLine($"              \"edition\": \"{EscapeJson(ed.edition)}\",");
                        sb.AppendLine($"              \"alc\": {ed.alc},");
                        sb.AppendLine($"              \"classification\": {ed.classification},");
                        sb.AppendLine($"              \"natoOwnership\": {ed.natoOwnership},");
                        sb.AppendLine($"              \"keyUse\": {ed.keyUse},");
                        sb.AppendLine($"              \"effectiveDate\": \"{ed.effectiveDate}\",");
                        sb.AppendLine($"              \"supersessionDate\": \"{ed.supersessionDate}\",");
                        sb.AppendLine($"              \"supersessionDuration\": {ed.supersessionDuration},");
                        sb.AppendLine($"              \"supersessionUnits\": 0,");
                        sb.AppendLine($"              \"cryptoDuration\": {ed.cryptoDuration},");
                        sb.AppendLine($"              \"cryptoUnits\": 0,");
                        sb.AppendLine($"              \"register\": \"{ed.register}\",");
                        sb.AppendLine($"              \"segments\": [");

                        // A null segment list counts as zero, so the edition gets an empty
                        // segments array.
                        int segmentCount = ed.segments?.Count ?? 0;
                        for (int j = 0; j < segmentCount; j++)
                        {
                            var seg = ed.segments[j];
                            if (j > 0) sb.AppendLine(",");
                            sb.AppendLine($"                {{");
                            sb.AppendLine($"                  \"uid\": {seg.uid},");
                            sb.AppendLine($"                  \"keySource\": {seg.keySource},");
                            sb.AppendLine($"                  \"keyStatus\": {seg.keyStatus},");
                            sb.AppendLine($"                  \"keyType\": {seg.keyType},");
                            sb.AppendLine($"                  \"number\": {seg.number},");
                            // The values from FormatJsonDateTime are written without surrounding
                            // quotes, unlike the edition dates from FormatJsonDate above, so the
                            // quoting of these fields depends on what that helper returns.
                            sb.AppendLine($"                  \"segmentEffectiveDate\": {seg.segmentEffectiveDate},");
                            sb.AppendLine($"                  \"segmentExpirationDate\": {seg.segmentExpirationDate},");
                            sb.AppendLine($"                  \"textId\": \"{EscapeJson(seg.textId)}\",");
                            sb.AppendLine($"                  \"encryptorRegister\": \"{seg.encryptorRegister}\",");
                            sb.AppendLine($"                  \"encryptorSegment\": {seg.encryptorSegment},");
                            sb.AppendLine($"                  \"encryptedKeySize\": {seg.encryptedKeySize},");
                            sb.AppendLine($"                  \"encryptedKey\": \"{EscapeJson(seg.encryptedKey)}\",");
                            sb.AppendLine($"                  \"contentEncoding\": \"{seg.contentEncoding}\",");
                            sb.AppendLine($"                  \"encryptionType\": {seg.encryptionType}");
                            sb.AppendLine($"                }}");
                        }

                        sb.AppendLine("              ]");
                        sb.AppendLine("            }");
                    }
                }

                sb.AppendLine("          ]");
                sb.AppendLine("        }");
            }
            else if (_selectedItemType == SelectedItemType.Edition && _selectedItem is Edition singleEdition)
            {
                sb.AppendLine("        {");
                // The short title fields come through the edition's ShortTitle reference. If it is
                // null, the null-conditionals make the interpolation write empty text.
                sb.AppendLine($"          \"nationalShortTitle\": \"{EscapeJson(singleEdition.ShortTitle?.NationalShortTitle)}\",");
                sb.AppendLine($"          \"materialType\": {singleEdition.ShortTitle?.MaterialType},");
                sb.AppendLine("          \"editions\": [");
                sb.AppendLine("            {");
                sb.AppendLine($"              \"edition\": \"{EscapeJson(singleEdition.EditionName)}\",");
                sb.AppendLine($"              \"alc\": {singleEdition.ALC},");
                sb.AppendLine($"              \"classification\": {singleEdition.Classification},");
                sb.AppendLine($"              \"natoOwnership\": {singleEdition.NATOOwnership},");
                sb.AppendLine($"              \"keyUse\": {singleEdition.KeyUse},");
                sb.AppendLine($"              \"effectiveDate\": \"{FormatJsonDate(singleEdition.EffectiveDate)}\",");
                sb.AppendLine($"              \"supersessionDate\": \"{FormatJsonDate(singleEdition.SupersessionDate)}\",");
                sb.AppendLine($"              \"supersessionDuration\": {singleEdition.SupersessionDuration},");
                sb.AppendLine($"              \"supersessionUnits\": 0,");
                sb.AppendLine($"              \"cryptoDuration\": {singleEdition.CryptoDuration},");
                sb.AppendLine($"              \"cryptoUnits\": 0,");
                sb.AppendLine($"              \"register\": \"{singleEdition.Register}\",");
                sb.AppendLine($"              \"segments\": [");

                if (singleEdition.Segment != null)
                {
                    // Segments are written in the order of the edition's collection, with no sort
                    // by Number. ElementAt is used because the collection is read by position
                    // here.
                    for (int i = 0; i < singleEdition.Segment.Count; i++)
                    {
                        if (i > 0) sb.AppendLine(",");
                        var seg = singleEdition.Segment.ElementAt(i);
                        sb.AppendLine($"                {{");
                        sb.AppendLine($"                  \"uid\": {seg.UID},");
                        sb.AppendLine($"                  \"keySource\": {seg.KeySource},");
                        sb.AppendLine($"                  \"keyStatus\": {seg.KeyStatus},");
                        sb.AppendLine($"                  \"keyType\": {seg.KeyType},");
                        sb.AppendLine($"                  \"number\": {seg.Number},");
                        sb.AppendLine($"                  \"segmentEffectiveDate\": {FormatJsonDateTime(seg.SegmentEffectiveDate)},");
                        sb.AppendLine($"                  \"segmentExpirationDate\": {FormatJsonDateTime(seg.SegmentExpirationDate)},");
                        sb.AppendLine($"                  \"textId\": \"{EscapeJson(seg.TextID)}\",");
                        sb.AppendLine($"                  \"encryptorRegister\": \"0000000000\",");
                        sb.AppendLine($"                  \"encryptorSegment\": {seg.EncryptorSegment},");
                        sb.AppendLine($"                  \"encryptedKeySize\": {seg.EncryptedKeySize},");
                        sb.AppendLine($"                  \"encryptedKey\": \"{EscapeJson(seg.EncryptedKey)}\",");
                        sb.AppendLine($"                  \"contentEncoding\": \"Base64\",");
                        sb.AppendLine($"                  \"encryptionType\": {seg.EncryptionType}");
                        sb.AppendLine($"                }}");
                    }
                }

                sb.AppendLine("              ]");
                sb.AppendLine("            }");
                sb.AppendLine("          ]");
                sb.AppendLine("        }");
            }
            else if (_selectedItemType == SelectedItemType.Segment && _selectedItem is Segment singleSegment)
            {
                // The segment's own Edition reference is used first. FindParentEdition is the
                // fallback when that reference is null.
                var segmentEdition = singleSegment.Edition ?? FindParentEdition(singleSegment);
                // A single segment is still wrapped in its short title and edition objects, so the
                // payload shape is the same as in the other two branches, with one segment in the
                // array.
                sb.AppendLine("        {");
                sb.AppendLine($"          \"nationalShortTitle\": \"{EscapeJson(segmentEdition?.ShortTitle?.NationalShortTitle)}\",");
                sb.AppendLine($"          \"materialType\": {segmentEdition?.ShortTitle?.MaterialType},");
                sb.AppendLine("          \"editions\": [");
                sb.AppendLine("            {");
                sb.AppendLine($"              \"edition\": \"{EscapeJson(segmentEdition?.EditionName)}\",");
                sb.AppendLine($"              \"alc\": {segmentEdition?.ALC},");
                sb.AppendLine($"              \"classification\": {segmentEdition?.Classification},");
                sb.AppendLine($"              \"natoOwnership\": {segmentEdition?.NATOOwnership},");
                sb.AppendLine($"              \"keyUse\": {segmentEdition?.KeyUse},");
                sb.AppendLine($"              \"effectiveDate\": \"{FormatJsonDate(segmentEdition?.EffectiveDate)}\",");
                sb.AppendLine($"              \"supersessionDate\": \"{FormatJsonDate(segmentEdition?.SupersessionDate)}\",");
                sb.AppendLine($"              \"supersessionDuration\": {segmentEdition?.SupersessionDuration},");
                sb.AppendLine($"              \"supersessionUnits\": 0,");
                sb.AppendLine($"              \"cryptoDuration\": {segmentEdition?.CryptoDuration},");
                sb.AppendLine($"              \"cryptoUnits\": 0,");
                sb.AppendLine($"              \"register\": \"{segmentEdition?.Register}\",");
                sb.AppendLine($"              \"segments\": [");
                sb.AppendLine($"                {{");
                sb.AppendLine($"                  \"uid\": {singleSegment.UID},");
                sb.AppendLine($"                  \"keySource\": {singleSegment.KeySource},");
                sb.AppendLine($"                  \"keyStatus\": {singleSegment.KeyStatus},");
                sb.AppendLine($"                  \"keyType\": {singleSegment.KeyType},");
                sb.AppendLine($"                  \"number\": {singleSegment.Number},");
                sb.AppendLine($"                  \"segmentEffectiveDate\": {FormatJsonDateTime(singleSegment.SegmentEffectiveDate)},");
                sb.AppendLine($"                  \"segmentExpirationDate\": {FormatJsonDateTime(singleSegment.SegmentExpirationDate)},");
                sb.AppendLine($"                  \"textId\": \"{EscapeJson(singleSegment.TextID)}\",");
                sb.AppendLine($"                  \"encryptorRegister\": \"0000000000\",");
                sb.AppendLine($"                  \"encryptorSegment\": {singleSegment.EncryptorSegment},");
                sb.AppendLine($"                  \"encryptedKeySize\": {singleSegment.EncryptedKeySize},");
                sb.AppendLine($"                  \"encryptedKey\": \"{EscapeJson(singleSegment.EncryptedKey)}\",");
                sb.AppendLine($"                  \"contentEncoding\": \"Base64\",");
                sb.AppendLine($"                  \"encryptionType\": {singleSegment.EncryptionType}");
                sb.AppendLine($"                }}");
                sb.AppendLine($"              ]");
                sb.AppendLine($"            }}");
                sb.AppendLine($"          ]");
                sb.AppendLine($"        }}");
            }

            // These lines close the shortTitles array and the key, tier3Payload and root objects.
            // They run in every case, including when no branch matched.
            sb.AppendLine("      ]");
            sb.AppendLine("    }");
            sb.AppendLine("  }");
            sb.AppendLine("}");

            return sb.ToString();
        }
        #endregion

        #endregion
    }
}
