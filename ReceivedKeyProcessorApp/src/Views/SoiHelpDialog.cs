/*
 * Holds the help pages for the application's panels as compile-time string constants and shows any
 * of them in one reusable WPF window. The two-argument constructor loads the window's markup,
 * applies the shared dialog theming, and then puts the title into both the window caption and the
 * header element and the page text into the body element. The parameterless constructor chains
 * into it with the main instructions page. Each static Show method builds a fresh window for one
 * page, sets its owner and blocks in ShowDialog until the user closes it. The two click handlers
 * copy the displayed text to the clipboard and close the window.
 */
using System.Windows;

namespace ReceivedKeyProcessorApp.Views;

public partial class SoiHelpDialog : Window
{
    /// <summary>
    /// Main instructions page, passed by the parameterless constructor. Like every page here it is
    /// a raw string literal: the closing delimiter sits at column zero, so no indentation is
    /// stripped and the leading spaces in the text are kept as typed. The empty first and last
    /// content lines make the string begin and end with a line break, padding the displayed text.
    /// Quoted phrases need no escaping, but a run of three double quotes inside the text would end
    /// the literal early. Because the field is const, other assemblies compile its value in and
    /// only pick up edits when they are rebuilt.
    /// </summary>
    public const string HelpText = """

SOI MANAGER - INSTRUCTIONS
==========================

The SOI Manager creates, views and edits SOI (Signal Operating Instructions)
editions and builds SINCGARS HopSet/Lockout loadsets. An SOI edition is saved
as an .SOI file (a compressed RDS SOI image) and can be exported as the CT3
transfer stream an SKL or CT3 device receives over DS-101.


PART 1 - CREATING A SOI EDITION ("SOI Edition" tab)
----------------------------------------------------

1. Set the edition metadata at the top:
   - Edition: the 2-character edition name (AA, AB, ...). It becomes the
     prefix of the .SOI file name (EETPSTPE.SOI convention).
   - TP Start / TP End: the time-period range the edition covers (1-10;
     a file holds at most 5 consecutive periods).
   - Classification: Unclassified / Secret / Top Secret.

2. "Suffixes / Expanders" sub-tab:
   - Add suffixes (up to 99) and expanders (up to 26). Each description is up
     to 20 characters, uppercase. These are the numeric add-ons nets carry in
     each time period.

3. "Smoke / Pyro" sub-tab:
   - Check "Assigned" for the signals the edition uses and pick a meaning
     index. Slots 1-5 are smoke signals, 6-17 are pyro. The meaning texts are
     the fixed SKL set (e.g. "TARGET DESIGNATION", "REQUEST SUPPORTING
     FIRES").

4. "Nets" sub-tab:
   - Add each net: Net ID (the SINCGARS numeric net id), a Name (up to 20
     characters) and the callword class:
       * No Callword - the net has no callword.
       * Fixed       - one callword for all time periods.
       * Random      - a callword per time period (edit it on the
                       "Time Periods" sub-tab).

5. "Groups" sub-tab:
   - Add groups of nets. Net pointers are 1-based indexes into the net list,
     ordered No-Callword nets first, then Fixed, then Random (e.g. "1, 3, 4").
     Up to 52 nets per group.

6. "Time Periods" sub-tab:
   - Select the time period at the top, then fill:
       * the per-net rows: callword (random nets), callsign, cue frequency
         and manual frequency (MHz decimal, e.g. 32.5000);
       * the suffix/expander assignments: the numeric ID each suffix/expander
         carries in this time period (blank/0 = none).

7. Save:
   - "Save" / "Save As..." writes the .SOI file.
   - "Export CT3 Stream..." writes the CT3 transfer stream (SOI Header 0xD8 +
     SOI Data 0xD9 chunks + EOF) used to load a CT3 device over DS-101.
   - "Open..." reloads a saved .SOI file for viewing or editing.

Note: the time-period grid is rebuilt when you switch periods - make your
edits for the selected period and save before switching.


PART 2 - BUILDING SINCGARS HOPSETS AND LOCKOUTS ("Hopsets & Lockouts" tab)
---------------------------------------------------------------------------

A hopset is the set of VHF channels (2320 total, 30.0000-87.975 MHz in 25 kHz
steps) a net hops across. It is delivered as LOCKOUT data: which channels are
excluded. The radio's hop pattern comes from the TSK variable.

Step A - Generate TSKs (transmission security variables):
   1. Type a Base Name (e.g. TSK) and how many to generate.
   2. Pick the key type: TSK (7), ICOM TSK (11) or NON ICOM TSK (12).
   3. Click "Generate" - the variables appear in the TSK grid with their
      parity bytes (normal = RBECS CRC-8, inverse = its complement).
   4. Click "Save to Database" to keep them (stored under a Short Title ->
      Edition -> Segment chain so they survive restarts). Use "Load from
      Database" to list previously stored TSKs.

Step B - Define the nets:
   1. Click "Add Net" for each net and fill the row:
      - Net ID: the 10-bit SINCGARS net id (0-1023).
      - Net Name: up to 16 characters.
      - Window (first-last): the hop-eligible channel window, e.g. "100-600"
        (channel N = 30.000 MHz + N x 25 kHz). Empty = the full band.
      - Lockouts: channels to exclude, as comma-separated ranges, e.g.
        "200-250, 400". Runs of 3/5/7/9/11/33/65/81 channels encode as a
        single "perfect lockout"; other runs as marker/end-of-band pairs.
      - TSK Name: the name of a TSK saved in the database (or paste the
        variable's 32 hex characters into "TSK (32 hex)" instead).

Step C - Generate the loadset:
   - "Generate LST...": writes the .LST loadset file (the RBECs loadset:
     header + key names, common lockouts, the TSK pair per net, and the EOT).
   - "Export Hopset Messages...": writes the CT3 hopset (0xC6) messages for
     every net.

Filename / Key Names: the loadset's filename (up to 15 characters) and the
six key names it references (5 TEK/TSK names + the KEK name).

Full byte-level format documentation: SOI_Format_Design.md (SOI) and
SINCGARS_Hopset_Lockout_Format.md (hopsets/lockouts) in the application's
repository.

""";

    /// <summary>
    /// Opens the main instructions page. Its caption string repeats the heading inside HelpText but
    /// is a separate literal, so editing one does not change the other. No owner is set on this
    /// path; a caller that wants the dialog tied to a parent window must set Owner itself before
    /// showing it.
    /// </summary>
    public SoiHelpDialog() : this("SOI MANAGER - INSTRUCTIONS", HelpText)
    {
    }

    /// <summary>
    /// Shared by every page: the caller supplies both the caption and the body. Nothing here checks
    /// either argument, so whatever is passed, including an empty string, goes straight into the
    /// three properties below.
    /// </summary>
    public SoiHelpDialog(string title, string text)
    {
        // Builds the element tree from the markup and assigns the named fields HeaderText and
        // HelpBox. Until it has run those fields are null, so the assignments below would throw if
        // they were moved above this call.
        InitializeComponent();
        // Runs after the elements exist and before the caption and text are filled in, so the
        // theming sees the complete loaded window.
        ReceivedKeyProcessorApp.Helpers.DialogTheming.Apply(this);
        // Sets the window's title bar text.
        Title = title;
        // Shows the same title in the header element of the dialog's body, so the heading stays
        // visible inside the content area.
        HeaderText.Text = title;
        // The body element receives the page text once, at construction. The Copy handler later
        // reads it back from this element rather than from the constant, so it copies whatever the
        // element holds when the button is clicked.
        HelpBox.Text = text;
    }

    /// <summary>The TSK generation help page.</summary>
    public static void ShowTskHelp(Window owner)
    {
        // Every Show method follows this pattern: construct the page, set Owner in the object
        // initializer so the ownership is in place before the window is displayed, then call
        // ShowDialog, which blocks the caller until the dialog closes and keeps the owner disabled
        // in the meantime. WPF rejects an owner that has not been shown yet, so this is meant to
        // be called from an open window. The bool? result of ShowDialog is discarded.
        new SoiHelpDialog("TSK GENERATION - FIELD REFERENCE", TskHelpText) { Owner = owner }.ShowDialog();
    }

    /// <summary>The frequency-resource help page.</summary>
    public static void ShowFrequencyResourceHelp(Window owner)
    {
        // Same pattern as ShowTskHelp, with the frequency-resource page and its own caption.
        new SoiHelpDialog("FREQUENCY RESOURCES", FrequencyResourceHelpText) { Owner = owner }.ShowDialog();
    }

    /// <summary>The hopset generation help page.</summary>
    public static void ShowHopsetHelp(Window owner)
    {
        // Same pattern as ShowTskHelp, showing the hopset generation page.
        new SoiHelpDialog("HOPSET GENERATION", HopsetHelpText) { Owner = owner }.ShowDialog();
    }

    /// <summary>The EP share group help page.</summary>
    public static void ShowEpGroupHelp(Window owner)
    {
        // Same pattern as ShowTskHelp, showing the EP share group page; the caption adds the "(EP
        // DATA)" qualifier.
        new SoiHelpDialog("EP SHARE GROUPS (EP DATA)", EpGroupHelpText) { Owner = owner }.ShowDialog();
    }

    /// <summary>The MWOD help page.</summary>
    public static void ShowMwodHelp(Window owner)
    {
        // Same pattern as ShowTskHelp, showing the MWOD page with its expanded caption.
        new SoiHelpDialog("MWOD (HAVEQUICK WORD-OF-DAY)", MwodHelpText) { Owner = owner }.ShowDialog();
    }

    /// <summary>The loadset field reference.</summary>
    public static void ShowLoadsetHelp(Window owner)
    {
        // Same pattern as ShowTskHelp, showing the loadset field reference page.
        new SoiHelpDialog("LOADSET - FIELD REFERENCE", LoadsetHelpText) { Owner = owner }.ShowDialog();
    }

    /// <summary>
    /// Text for ShowLoadsetHelp. It documents the loadset panel's top fields, buttons and the
    /// columns of its two grids. Nothing in this file parses or checks it against the panel; it is
    /// display text only, so renaming a column or a button elsewhere does not update this page.
    /// </summary>
    public const string LoadsetHelpText = """

LOADSET - FIELD REFERENCE
=========================

The loadset binds nets to hopsets and TSK variables and produces the two
outputs: the RBECs .LST file and the CT3 EP messages. The other panels above
(frequency resources, hopsets, TSKs, EP share groups) supply the pieces the
net rows reference.


TOP FIELDS
----------

Filename
  Format:   the loadset name (up to 15 characters in the .LST header);
            "Generate LST" appends .lst.

Key Names (5 TSK/TEK + KEK)
  Format:   exactly six comma-separated names; they go into the .LST header
            (the SKL-side key slots of the loadset).


BUTTONS
-------

Generate LST...
  Writes the RBECs .LST loadset: header (filename + keynames), the common
  lockout section (only when EP-generated nets are present), one hopset
  record per net (hopset tag + 4 cells + net name + a normal/inverse TSK
  pair), and the end-of-table marker.

Load LST...
  Opens an existing .LST file into the nets grid (the reverse of Generate
  LST) so it can be modified and regenerated.

Export EP Messages...
  Writes the CT3 EP messages to a file: one lockout (0xC7) message per
  common lockout set of the first EP net's hopset, then one hopset (0xC6)
  message per net (designators L001.../H002..., the EP ID as the suffix).

Save to Database...
  Stores the loadset (the .LST bytes built in memory) under a name in the
  key database.

Recall from Database...
  Lists the stored loadsets; load one back into the grid (or delete it).


THE NETS GRID (COLUMNS)
-----------------------

Net ID
  Format:   0-1023 (10-bit SINCGARS net ID).

Net Name
  Format:   up to 15 characters; carried in the .LST net record and the CT3
            hopset message Text ID.

EP ID
  Format:   1-99 (the EP share group). 1 = none: the row uses its own
            manual fields. 2-99: the row's hopset cells + TSK come from the
            EP share group.

Window (first-last)
  Manual override: the hop-eligible channel window (0-2319); empty = the EP
  group's hopset, or the full band on the manual path.

Lockouts
  Manual override: channels locked out, as comma-separated ranges (e.g.
  "200-250, 400"); empty = the EP group's hopset.

TSK (32 hex)
  Manual override: the 16-byte variable (32 hex); blank = the EP group's
  TSK, or the database TSK named in "TSK Name".

TSK Name
  Format:   the TSK key name (case-insensitive) - used when the hex is
            blank and filled from the EP group when it resolves one.

TEK Desig / KEK Desig
  Format:   metadata only (e.g. T001 / K001) for the CT3 export and future
            formats - the .LST wire format carries no TEK/KEK designators.


THE TSK ROWS GRID (BELOW)
-------------------------

The output of the TSK Generation panel (name, variable hex, normal/inverse
parity, an "In Database" flag) - see the TSK panel's help for details.

""";

    /// <summary>The SOI suffix help page.</summary>
    public static void ShowSuffixHelp(Window owner)
    {
        // Same pattern as ShowTskHelp, showing the suffix page.
        new SoiHelpDialog("SOI SUFFIXES", SuffixHelpText) { Owner = owner }.ShowDialog();
    }

    /// <summary>The SOI expander help page.</summary>
    public static void ShowExpanderHelp(Window owner)
    {
        // Same pattern as ShowTskHelp, showing the expander page.
        new SoiHelpDialog("SOI EXPANDERS", ExpanderHelpText) { Owner = owner }.ShowDialog();
    }

    /// <summary>
    /// Text for ShowFrequencyResourceHelp. It covers the frequency entry format with worked
    /// examples, the resource grid and its buttons. The Name and Frequencies field descriptions
    /// appear twice, once at the top and again under THE GRID; both copies are literal text, so an
    /// edit to one must be repeated in the other to keep them matching.
    /// </summary>
    public const string FrequencyResourceHelpText = """

FREQUENCY RESOURCES
===================

A frequency resource is a named list of SINCGARS frequencies a hopset is
generated from (the ACES "RM frequency resource").

Name
  Format:   text, up to 32 characters (saving under an existing name updates
            that resource).
  Use:      identifies the resource in the Hopset Generation panel and in
            EP share groups.

Frequencies
  Format:   ACES format - comma- or space-separated entries:
              single        M30.625        (one frequency)
              range         M30.000-M87.975   (dash form)
                            M30.000 M87.975   (start/stop pair, same meaning)
              increment     ...k025 appended to a range (kHz; must be a
                            multiple of 25; k025 = every 25 kHz step).
  Examples: "M30.000-M87.975 k025" = the whole SINCGARS band (2320 channels).
            "M32.000, M33.000-M33.100 k050, M40.000" = a single, a 50 kHz-step
            range and another single.
  Note:     the SINCGARS band is 30.000-87.975 MHz in 25 kHz steps = channels
            0-2319 (channel = (MHz - 30) / 0.025). Off-band or off-step
            frequencies are rejected with the offending token named.

THE GRID
--------

Name
  Format:   text, up to 32 characters (saving under an existing name updates
            that resource).
  Use:      identifies the resource in the Hopset Generation panel and in
            EP share groups.

Frequencies
  Format:   the ACES frequency entry text (see above). Type or paste it in;
            the row is validated when you generate or save.

Channels
  Read-only: the number of SINCGARS channels after the last successful
  parse (0 = the text is invalid or not parsed yet).


BUTTONS
-------

Add Resource
  Adds an empty resource row ready for editing.

Remove
  Deletes the selected row from the grid. Rows already saved to the
  database stay stored (recall brings them back).

Save to Database
  Validates EVERY row and stores them all in the key database (upsert by
  name; an invalid row stops the save and the status line names the error).

Recall from Database
  Replaces the grid with every stored frequency resource.

Import File...
  Imports a frequency list file (one frequency per line, e.g. an ACES
  export such as "ACES SINCGARS Freqs.txt") as one new resource row named
  after the file. Every line must be a valid M##.### frequency (or a
  range); the row is validated on import.

""";

    /// <summary>
    /// Text for ShowHopsetHelp, covering the generation inputs, the read-only columns of the hopset
    /// grid and the grid's buttons. The lines aligned under Format and Note rely on the preserved
    /// leading spaces, so re-indenting this literal changes how the columns line up when displayed.
    /// </summary>
    public const string HopsetHelpText = """

HOPSET GENERATION
=================

Generates the hopset cell sets from a frequency resource, the same way ACES
"Generate CNR Hopsets" does: the LOCKOUTS are derived as the complement of
the resource within the SINCGARS band (or within the frequency window) - you
never enter lockouts here.

Resource
  Use:      the frequency resource to generate from (created in the Frequency
            Resources panel above).

Target Definition
  Format:   Net Def / Net Def+L7 / Net Def+L7+L8 / Common (the ACES target
            definitions - the SINCGARS FH memory in an RT-1523):
              Net Def        16 lockout words (1-16 hops of local memory)
              Net Def+L7     40 words (L7 = the seventh set, shared)
              Net Def+L7+L8  64 words (L8 = the eighth set, shared)
              Common         the lockouts go into the COMMON lockout sets
                             L1-L6 instead of a per-net definition
  Note:     larger lockout data than the target allows fails with the ACES
            message "require more lockout words than are available in Net
            Definition plus L7 and L8" - pick a larger target definition.

Net ID
  Use:      the SINCGARS net ID (0-1023) stamped into the generated
            net-definition cell set.

Generate
  Use:      produces the 4x16-byte cell set(s) and lists the hopset in the
            grid (with its lockout word count and L7/L8 usage). Save to the
            database so EP share groups and loadset nets can reference it.
  Note:     RKPA packs lockout words, then user bands and bitmap rows for
            fragmented lockouts (the full ACES reduction optimizer is not
            ported); the .LST loadset and CT3 export carry the generated
            cells verbatim.


THE HOPSET GRID
---------------

Name
  Read-only: auto-named <resource>_<target>_<nn>; EP share groups and the
  database reference the hopset by this name.

Target
  Read-only: the target definition used.

Net ID
  Read-only: the SINCGARS net ID stamped into the net-definition set.

Words
  Read-only: the total lockout words emitted (the ACES capacity model: a
  Net Def holds 16, +L7 40, +L7+L8 64).

L7 / L8
  Read-only flags: checked when lockout data spilled into the shared L7/L8
  set (the net-definition header carries the matching spill bits).

Gen
  Read-only: the generation counter (increments when the same hopset is
  regenerated and re-saved).


BUTTONS
-------

Generate
  Runs the generation for the selected resource / target definition / net
  ID and appends a grid row.

Save to Database
  Stores every grid row's generated cell data in the key database (upsert
  by name). Recalled hopsets must be regenerated before re-saving.

Recall from Database
  Replaces the grid with every stored hopset definition (cell data
  included, ready for EP groups / the loadset).

Remove
  Deletes the selected row from the grid (stored definitions are not
  deleted).

""";

    /// <summary>
    /// Text for ShowEpGroupHelp. It explains the binding between a group and its hopset and key,
    /// where that binding is used, and the grid columns and buttons. It is display-only, like the
    /// other pages.
    /// </summary>
    public const string EpGroupHelpText = """

EP SHARE GROUPS (EP DATA)
=========================

EP = Electronic Protection. An EP share group is the ACES construct that
binds ONE hopset resource and ONE SINCGARS TSK key to an EP ID (1-99); every
loadset net that references the EP ID then hops and authenticates identically
(the ACES "Hopset/TSK Share Group").

EP ID
  Format:   1-99, unique.
  Note:     EP ID 1 is the NULL/DEFAULT group: no hopset, no TSK - nets on
            EP ID 1 use their own manual Window/Lockouts/TSK fields (the
            pre-EP behavior).

Name
  Use:      a label for the group (e.g. an echelon or task force name).

Hopset Resource
  Use:      the name of a generated + saved hopset definition (Hopset
            Generation panel).

TSK Name
  Use:      the TSK key name in the key database (created in the TSK
            Generation panel).

Net Type
  Format:   ICOM / NON-ICOM.
  Use:      carried as the radio-type byte in the CT3 EP messages.

Where the binding is used:
  - Loadset nets: enter the EP ID; the hopset's cells + the group's TSK are
    used when the row's manual fields are blank.
  - Generate LST: the EP hopset's common lockout sets (L1-L6 + L7/L8) become
    the loadset's common section.
  - Export EP Messages: a lockout (0xC7) message per common set and a hopset
    (0xC6) message per net, designators L001.../H002... and the EP ID as the
    message suffix.
  - The .LST wire format itself has NO EP field - the EP binding lives in
    the key database and in the CT3 export.


THE GRID (COLUMNS)
------------------

EP ID
  Format:   1-99, unique. Row 1 is always the null/default group.

Name
  Format:   text (the group's label).

Hopset Resource
  Format:   the name of a GENERATED + SAVED hopset definition (Hopset
            Generation panel). Blank only for EP ID 1.

TSK Name
  Format:   the TSK key name in the key database (TSK Generation panel).
            Blank only for EP ID 1.

Net Type
  Format:   dropdown - ICOM / NON-ICOM; carried as the radio-type byte in
            the CT3 EP messages.


BUTTONS
-------

Add Group
  Adds an empty group row (EP ID prefilled with the next free number).

Remove
  Deletes the selected row from the grid (stored groups are not deleted).

Save to Database
  Validates every row (EP ID range, hopset name, TSK name - EP ID 1 must
  stay empty) and stores them in the key database (upsert by EP ID).

Recall from Database
  Replaces the grid with every stored EP share group.

""";

    /// <summary>
    /// Text for ShowMwodHelp, covering the import file shape, the segment rules, the grid columns
    /// and the panel's buttons. The example file path contains a backslash, which a raw string
    /// literal keeps as a literal character with no escaping.
    /// </summary>
    public const string MwodHelpText = """

MWOD (HAVEQUICK WORD-OF-DAY)
============================

MWOD = Multiple Word-of-Day - the HaveQuick ECCM word-of-day data (NOT
SINCGARS hop data; a different band and a different radio family). An ACES
MWOD key tag creates six keys tied to each other by short title; each row
here is one MWOD with SIX segment frequencies in the 225.000-399.975 MHz
band (25 kHz steps), plus a Day of Month (DOM, 1-31).

Import MWOD File...
  Format:   one MWOD per line - six tab/space separated segment frequencies
            plus an optional trailing row index (the ACES export shape; see
            the shipped example file Examples\ACES MWODS.txt).
  Rules:    every segment must be 225.000-399.975 MHz in 25 kHz steps; an
            MWOD's FIRST segment must NOT fall inside the TWOD/FMT-NET
            reserved window 300.000-300.075 (imported with a warning naming
            the row).

Name
  Format:   text (import names rows "<file> #<index>"; edit freely -
            saving under an existing name updates that row).

Seg 1..Seg 6
  Format:   the six segment frequencies in MHz.

DOM
  Format:   Day of Month, 1-31 (empty = unset).


BUTTONS
-------

Import MWOD File...
  Reads an MWOD file (one row per line; the shipped example is
  Examples\ACES MWODS.txt) and replaces the grid with the imported rows.

Save to Database
  Validates every row (six segments, range and step checked) and stores
  them in the key database (upsert by name).

Recall from Database
  Replaces the grid with every stored MWOD row.


NOTE
----

Key-tag generation and fill/CT3 export for MWODs comes later - this panel
manages the data.

""";

    /// <summary>
    /// Text for ShowTskHelp, a field-by-field reference for the TSK generation panel, its grid and
    /// its buttons. The expiration example and the list of key type numbers are written out by hand
    /// in this text; nothing in this file derives them.
    /// </summary>
    public const string TskHelpText = """

TSK GENERATION - FIELD REFERENCE
================================

A TSK (transmission security variable) is the variable key that drives a
SINCGARS radio's hop pattern. Generate them here and save them to the key
database; the nets in the loadset grid below then reference them by name.


FIELDS
------

Base Name
  Format:   letters and digits, uppercase recommended, up to ~12 characters
            (a 2-digit suffix is appended).
  Use:      the generated series is named NAME01, NAME02, ... (e.g. Base Name
            "TSK" produces TSK01, TSK02, ...).
  Note:     also the default Short Title when "Short Title" is left blank.

Count
  Format:   whole number, 1 to 1000.
  Use:      how many TSK variables one "Generate" click creates.

Key Type
  Format:   dropdown - TSK / ICOM TSK / NON ICOM TSK.
  Use:      which SKL key type the stored segments carry:
              TSK         = key type 7  (generic transmission security key)
              ICOM TSK    = key type 11 (for ICOM-hop capable radios)
              NON ICOM TSK= key type 12 (for non-ICOM radios)
  Note:     matches the "Radio Type" concept of the CT3 hopset messages
            (0 = ICOM, 1 = non-ICOM).

Short Title
  Format:   text, up to 15 characters (blank = the Base Name).
  Use:      the short title under which "Save to Database" stores the
            generated TSKs. One ShortTitle row is created (or reused if it
            already exists), named after this text; segments go under an
            edition named for the current month (yyMM, e.g. 2611).

Crypto Period
  Format:   dropdown - Indefinite (default), 1 Day, 1 Week, 1 Month,
            3 Months, 6 Months, 1 Year.
  Use:      the crypto period stored on the edition row in the key database
            (Edition.CryptoDuration / CryptoUnits). Indefinite stores an
            expiration of 31 Dec 9999.
  Note:     affects only the database metadata - the .LST loadset wire
            format has no crypto-period field.

Effective Date
  Format:   date picker.
  Use:      the edition/segment effective date stored with the TSKs.
            Defaults to the 1st of the current month, or the 1st of the
            next month when today is 7 or fewer days from month end.
            Changing it recomputes the displayed expiration.

Expires
  Format:   display only.
  Use:      shows the computed expiration: effective date + crypto period
            - 1 day (e.g. 01 Jan 2026 + 1 Month expires 31 Jan 2026).
            Shows "Indefinite" when no crypto period is selected.

Classification
  Format:   dropdown - Unclassified (default), Confidential, Secret,
            Top Secret.
  Use:      the classification stored on the edition row in the key
            database.
  Note:     independent of the SOI Edition tab's classification, which
            follows the CT3 SOI-header byte convention.

Generate
  Use:      creates the variables - 15 crypto-random bytes each - and fills
            the TSK grid. The parity bytes are computed automatically:
              Normal Parity  = RBECS CRC-8 over the 15 variable bytes
              Inverse Parity = the complement (bitwise NOT) of the normal
                               parity


THE TSK GRID
------------

TSK Name
  Format:   up to 15 characters. This is the name referenced by the nets
            grid's "TSK Name" column (case-insensitive).

Variable (30 hex)
  Format:   exactly 30 hex characters (0-9, A-F) = 15 bytes. Shorter text is
            right-padded with zeros; extra characters are cut.
  Use:      the variable itself. Edit it only if you have an externally
            produced variable to enter; "Generate" fills it randomly.

Normal Parity
  Format:   2 hex characters. The RBECS CRC-8 of the variable (ACES receives
            parity from key production; generated TSKs compute it with the
            same RBECS checksum).

Inverse Parity
  Format:   2 hex characters. The complement of the normal parity - the
            non-ICOM variant carried in the inverse TSK record of the LST
            loadset.

In Database
  Read-only flag: checked once the row has been stored with "Save to
  Database".


BUTTONS
-------

Save to Database
  Stores every grid row as key segments in the key database
  (ShortTitle -> Edition -> one Segment per TSK, Segment.KeyType = the
  selected key type). Existing short titles are reused and new segments are
  appended. The segment keeps the variable in "SegmentData" (self-describing
  hex: variable + normal parity + inverse parity) and in "EncryptedKey"
  (base64) for the export machinery.

Load from Database
  Replaces the grid with every TSK-family segment in the database (key types
  7, 11 and 12), sorted by short title then segment number.


USING THE TSKS
--------------

In the loadset nets grid, leave "TSK (32 hex)" blank and set "TSK Name" to
one of the stored TSK names - "Generate LST..." and "Export Hopset
Messages..." resolve the variable from the database at generation time.
Pasting a 32-hex variable into "TSK (32 hex)" bypasses the lookup.

""";

    /// <summary>
    /// Text for ShowSuffixHelp. It describes the suffix fields, gives a worked callword example and
    /// states the per-edition limit.
    /// </summary>
    public const string SuffixHelpText = """

SOI SUFFIXES
============

A suffix is a short numeric add-on (1-99) that a net's callword or callsign
carries in a given TIME PERIOD. Each suffix has:

  Description - up to 20 characters, uppercase (the SOI character set is
                space, A-Z, slash, period, dash and digits). This documents
                what the suffix means for the plan, e.g. "3RD PLATOON" or
                "MEDEVAC".

  TP ID       - the numeric ID (0-99) the suffix carries in each time period,
                edited per time period on the "Time Periods" sub-tab
                ("TP ID" column of the assignments grid; blank/0 = the
                suffix is not assigned in that period).

HOW THEY APPEAR: a net with callword "ALPHA" whose time period 2 suffix ID
is 3 is contacted as "ALPHA3" during period 2 - the same base callword
becomes period-unique through the suffix, so a listener cannot tell which
period they are hearing without the SOI.

RESTRICTIONS: up to 99 suffixes per edition.

""";

    /// <summary>
    /// Text for ShowExpanderHelp. It describes the expander fields and states their ID range and
    /// per-edition limit, contrasting expanders with suffixes.
    /// </summary>
    public const string ExpanderHelpText = """

SOI EXPANDERS
=============

An expander works like a suffix (a per-time-period add-on) but instead of
appending a single digit it EXPANDS the callword into a longer one: the
expander's ID selects which character group extends the callword in that
time period, multiplying the number of unique callwords available without
changing the base words.

Each expander has:

  Description - up to 20 characters, uppercase (the SOI character set is
                space, A-Z, slash, period, dash and digits).

  TP ID       - the numeric ID (0-25) the expander carries in each time
                period, edited per time period on the "Time Periods"
                sub-tab ("TP ID" column of the assignments grid; blank/0 =
                not assigned in that period).

RESTRICTIONS: up to 26 expander sets per edition.

Suffixes and expanders together let a small set of base callwords cover ten
time periods without reusing the same contact address twice.

""";

    /// <summary>
    /// Click handler with the routed-event signature. It replaces the clipboard contents with the
    /// body element's current text, which is the page this dialog instance was constructed with.
    /// </summary>
    private void Copy_Click(object sender, RoutedEventArgs e) => Clipboard.SetText(HelpBox.Text);

    /// <summary>
    /// Click handler that closes this window. Closing ends the ShowDialog call in whichever Show
    /// method opened it, and control returns to that caller.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
