/*
 * Defines the first SQLite schema for this app as an Entity Framework Core migration. Up creates
 * all 24 tables with their foreign keys and indexes, and seeds the lookup tables. Down drops the
 * same tables again. The entity tables form a tree rooted at Key: a Tier3Payload hangs off a key,
 * key sets and fill messages off a payload, short titles off a key or key set, editions and KMIDs
 * off a short title, and segments, caveat rows and mission plan groups off editions, with MIDSJTRS
 * rows under segments. Both Up and Down order their steps so that a referenced table exists
 * whenever a table pointing at it does.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Up first creates the tables that reference nothing (the lookups,
            // ApplicationSettings, Key, MissionPlan and the tag templates), then each dependent
            // table after every table it points at. AccountingLegendCodeId has no
            // Sqlite:Autoincrement annotation, unlike the entity tables, so lookup ids are
            // supplied by whoever inserts, as the seed rows below do with fixed values from 0. The
            // column type is plain TEXT, which SQLite does not limit by length, so the maxLength
            // values of 200 and 100 live in the model rather than in a database check.
            migrationBuilder.CreateTable(
                name: "AccountingLegendCodes",
                columns: table => new
                {
                    AccountingLegendCodeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountingLegendCodes", x => x.AccountingLegendCodeId);
                });

            // Key-value settings keyed by the SettingKey text itself, so each key exists once and
            // changing a setting must update its row rather than insert another. CreatedAt and
            // UpdatedAt are DateTime values stored as TEXT with no database default, unlike the
            // tag templates table, so the writer must set both on every insert.
            migrationBuilder.CreateTable(
                name: "ApplicationSettings",
                columns: table => new
                {
                    SettingKey = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    SettingValue = table.Column<string>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApplicationSettings", x => x.SettingKey);
                });

            // Caveat lookup whose seeded ids 0 to 3 match the two-bit values written in their
            // descriptions; for example, id 2 is described with bits 10. Editions point here
            // through the nullable CaveatId, while free-text caveat strings are kept separately in
            // EditionCaveat and KMIDCaveat.
            migrationBuilder.CreateTable(
                name: "Caveats",
                columns: table => new
                {
                    CaveatId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Caveats", x => x.CaveatId);
                });

            // Classification lookup shared by two columns with different delete rules.
            // Edition.Classification cascades, while KMID.OperationalClass restricts. A delete is
            // therefore blocked while any KMID uses the classification, and when it does go
            // through, every edition using it is deleted too.
            migrationBuilder.CreateTable(
                name: "Classifications",
                columns: table => new
                {
                    ClassificationId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Classifications", x => x.ClassificationId);
                });

            // Root of the key tree. KeyId autoincrements, and every other column except IssueDate
            // may be null, so a row can hold nothing but an issue date, as both seed rows do.
            // IssueDate is a string rather than a DateTime, so the database neither parses nor
            // checks its format.
            migrationBuilder.CreateTable(
                name: "Key",
                columns: table => new
                {
                    KeyId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EkmsUID = table.Column<long>(type: "INTEGER", nullable: true),
                    IssueDate = table.Column<string>(type: "TEXT", nullable: false),
                    KeySetName = table.Column<string>(type: "TEXT", nullable: true),
                    ReceivingEKMSUID = table.Column<long>(type: "INTEGER", nullable: true),
                    TRITransactionNumber = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Key", x => x.KeyId);
                });

            // Key status lookup referenced by Segment.KeyStatus with cascade delete, so deleting a
            // status deletes every segment in that status along with their MIDSJTRS rows. KMID
            // also has a KeyStatus column, but it carries no foreign key and is never checked
            // against this table.
            migrationBuilder.CreateTable(
                name: "KeyStatuses",
                columns: table => new
                {
                    KeyStatusId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KeyStatuses", x => x.KeyStatusId);
                });

            // Key type lookup that only Segment.KeyType references, again with cascade delete;
            // KMID.KeyType is an unconstrained integer. The seeded ids are not contiguous, so code
            // must look rows up by id rather than treat the ids as a dense range.
            migrationBuilder.CreateTable(
                name: "KeyTypes",
                columns: table => new
                {
                    KeyTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KeyTypes", x => x.KeyTypeId);
                });

            // Key use lookup referenced by Edition.KeyUse, which cascades, and by KMID.KeyUse,
            // which restricts. It is a separate table from KeyTypes, so an id in one says nothing
            // about a row in the other, even where the descriptions match.
            migrationBuilder.CreateTable(
                name: "KeyUses",
                columns: table => new
                {
                    KeyUseId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KeyUses", x => x.KeyUseId);
                });

            // Material type lookup that every ShortTitle must reference through MaterialType. The
            // foreign key cascades, so deleting a material type deletes its short titles and
            // everything beneath them.
            migrationBuilder.CreateTable(
                name: "MaterialTypes",
                columns: table => new
                {
                    MaterialTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MaterialTypes", x => x.MaterialTypeId);
                });

            // Stored tag templates, standalone with no foreign keys. The three Json columns hold
            // serialized text that the database does not validate, and each is non-null, so even
            // an empty template needs some string in them. CreatedAt and UpdatedAt default to
            // SQLite's datetime('now'), a UTC text timestamp, but only when an insert leaves the
            // column out; an UPDATE does not refresh UpdatedAt by itself. LastUsedAt is the only
            // nullable time column here.
            migrationBuilder.CreateTable(
                name: "MIDSJTRSTagTemplates",
                columns: table => new
                {
                    TemplateId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ControlTagFieldsJson = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false, defaultValueSql: "datetime('now')"),
                    Description = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false),
                    ExtensionTagFieldsJson = table.Column<string>(type: "TEXT", nullable: false),
                    LastUsedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastUsedValuesJson = table.Column<string>(type: "TEXT", nullable: false),
                    TemplateName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false, defaultValueSql: "datetime('now')")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MIDSJTRSTagTemplates", x => x.TemplateId);
                });

            // Top-level mission record with an autoincrement MissionId and no outgoing references.
            // MissionPlanGroup.MissionPlanId points at MissionId with cascade delete, so removing
            // a plan removes all its groups.
            migrationBuilder.CreateTable(
                name: "MissionPlan",
                columns: table => new
                {
                    MissionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    EquipmentProfile = table.Column<string>(type: "TEXT", nullable: false),
                    MissionName = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MissionPlan", x => x.MissionId);
                });

            // Ownership lookup referenced only by Edition.NATOOwnership, with cascade delete, so
            // removing an ownership row removes the editions that use it.
            migrationBuilder.CreateTable(
                name: "Ownerships",
                columns: table => new
                {
                    OwnershipId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ownerships", x => x.OwnershipId);
                });

            // Lookup keyed by WiiId whose Value is limited to 9 characters in the model and kept
            // unique by IX_WII_Value. No rows are seeded here. MissionPlanGroup.WiiId references
            // it without a delete action, so the constraint rejects deleting a row that a group
            // still uses, instead of clearing or cascading.
            migrationBuilder.CreateTable(
                name: "WII",
                columns: table => new
                {
                    WiiId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    Value = table.Column<string>(type: "TEXT", maxLength: 9, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WII", x => x.WiiId);
                });

            // Payload attached to a Key through a nullable KeyId, so a payload may also exist
            // without a key. The unique index on KeyId, created near the end of Up, allows at most
            // one payload per key. PayloadFormat and PayloadType are plain integers with no lookup
            // table, Version is a REAL (double), and CreatedDate and Timestamp are strings.
            migrationBuilder.CreateTable(
                name: "Tier3Payload",
                columns: table => new
                {
                    Tier3PayloadId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    KeyId = table.Column<int>(type: "INTEGER", nullable: true),
                    CreatedDate = table.Column<string>(type: "TEXT", nullable: false),
                    Destination = table.Column<string>(type: "TEXT", nullable: false),
                    Origin = table.Column<string>(type: "TEXT", nullable: false),
                    PayloadData = table.Column<string>(type: "TEXT", nullable: false),
                    PayloadFormat = table.Column<int>(type: "INTEGER", nullable: false),
                    PayloadName = table.Column<string>(type: "TEXT", nullable: false),
                    PayloadType = table.Column<int>(type: "INTEGER", nullable: false),
                    Timestamp = table.Column<string>(type: "TEXT", nullable: false),
                    Version = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tier3Payload", x => x.Tier3PayloadId);
                    // Deleting a Key cascades here and on down the chain: the payload goes, then
                    // its key sets and fill messages, then the short titles of those key sets,
                    // then their editions and KMIDs, and further down to segments and their rows.
                    table.ForeignKey(
                        name: "FK_Tier3Payload_Key_KeyId",
                        column: x => x.KeyId,
                        principalTable: "Key",
                        principalColumn: "KeyId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Messages stored under a Tier3Payload. Tier3PayloadId is required and its index is
            // not unique, so a payload can carry many messages, and deleting the payload deletes
            // them all. DataSize, KMIDSize and PDUSize are stored beside the text they describe
            // and are not checked against it by the database.
            migrationBuilder.CreateTable(
                name: "BenignFillMessage",
                columns: table => new
                {
                    BenignFillMessageId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Tier3PayloadId = table.Column<int>(type: "INTEGER", nullable: false),
                    ContentEncoding = table.Column<string>(type: "TEXT", nullable: false),
                    Data = table.Column<string>(type: "TEXT", nullable: false),
                    DataSize = table.Column<int>(type: "INTEGER", nullable: false),
                    DisplayKMID = table.Column<string>(type: "TEXT", nullable: false),
                    KMID = table.Column<string>(type: "TEXT", nullable: false),
                    KMIDContentEncoding = table.Column<string>(type: "TEXT", nullable: false),
                    KMIDSize = table.Column<int>(type: "INTEGER", nullable: false),
                    LMDKPID = table.Column<string>(type: "TEXT", nullable: false),
                    MessageType = table.Column<int>(type: "INTEGER", nullable: false),
                    PDUSize = table.Column<int>(type: "INTEGER", nullable: false),
                    TextID = table.Column<string>(type: "TEXT", nullable: false),
                    TransactionNumber = table.Column<string>(type: "TEXT", nullable: false),
                    UID = table.Column<int>(type: "INTEGER", nullable: false),
                    UniversalID = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BenignFillMessage", x => x.BenignFillMessageId);
                    table.ForeignKey(
                        name: "FK_BenignFillMessage_Tier3Payload_Tier3PayloadId",
                        column: x => x.Tier3PayloadId,
                        principalTable: "Tier3Payload",
                        principalColumn: "Tier3PayloadId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Key sets belong to a payload through the column named Tier2PayloadId, which the
            // foreign key ties to Tier3Payload.Tier3PayloadId, so joins must use that column name.
            // Unlike Key, every KeySet column is required, including EkmsUID and
            // TRITransactionNumber.
            migrationBuilder.CreateTable(
                name: "KeySet",
                columns: table => new
                {
                    KeySetId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Tier2PayloadId = table.Column<int>(type: "INTEGER", nullable: false),
                    EkmsUID = table.Column<long>(type: "INTEGER", nullable: false),
                    IssueDate = table.Column<string>(type: "TEXT", nullable: false),
                    KeySetName = table.Column<string>(type: "TEXT", nullable: false),
                    LeUID = table.Column<string>(type: "TEXT", nullable: false),
                    TRITransactionNumber = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KeySet", x => x.KeySetId);
                    // Deleting the payload deletes its key sets, and through ShortTitle.KeySetId
                    // every short title under them.
                    table.ForeignKey(
                        name: "FK_KeySet_Tier3Payload_Tier2PayloadId",
                        column: x => x.Tier2PayloadId,
                        principalTable: "Tier3Payload",
                        principalColumn: "Tier3PayloadId",
                        onDelete: ReferentialAction.Cascade);
                });

            // A short title can hang under a Key, a KeySet, both or neither, since KeyId and
            // KeySetId are each nullable and the schema does not require exactly one. MaterialType
            // is the required lookup id. This table is created only after Key, KeySet and
            // MaterialTypes, which its three foreign keys name.
            migrationBuilder.CreateTable(
                name: "ShortTitle",
                columns: table => new
                {
                    ShortTitleId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    KeyId = table.Column<int>(type: "INTEGER", nullable: true),
                    MaterialType = table.Column<int>(type: "INTEGER", nullable: false),
                    KeySetId = table.Column<int>(type: "INTEGER", nullable: true),
                    NationalShortTitle = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ShortTitle", x => x.ShortTitleId);
                    // Deleting the key set deletes the short title, and with it its editions and
                    // its KMID.
                    table.ForeignKey(
                        name: "FK_ShortTitle_KeySet_KeySetId",
                        column: x => x.KeySetId,
                        principalTable: "KeySet",
                        principalColumn: "KeySetId",
                        onDelete: ReferentialAction.Cascade);
                    // Independently of any key set, deleting the Key named in KeyId also deletes
                    // the short title.
                    table.ForeignKey(
                        name: "FK_ShortTitle_Key_KeyId",
                        column: x => x.KeyId,
                        principalTable: "Key",
                        principalColumn: "KeyId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a MaterialTypes row cascades into every short title of that type.
                    table.ForeignKey(
                        name: "FK_ShortTitle_MaterialTypes_MaterialType",
                        column: x => x.MaterialType,
                        principalTable: "MaterialTypes",
                        principalColumn: "MaterialTypeId",
                        onDelete: ReferentialAction.Cascade);
                });

            // An edition belongs to one required ShortTitle and refers to five lookups. ALC,
            // Classification, KeyUse and NATOOwnership hold lookup ids despite having no Id
            // suffix, and CaveatId is the only optional one. HandlingRestriction,
            // IssueFillControl, Register, CryptoUnits and SupersessionUnits are bare integers with
            // no foreign key, so any value is accepted. IsForeignReleaseable is a bool stored as
            // INTEGER 0 or 1, KeyPurpose is a single char stored as TEXT, and the dates and
            // durations are strings.
            migrationBuilder.CreateTable(
                name: "Edition",
                columns: table => new
                {
                    EditionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ALC = table.Column<int>(type: "INTEGER", nullable: false),
                    Classification = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyUse = table.Column<int>(type: "INTEGER", nullable: false),
                    NATOOwnership = table.Column<int>(type: "INTEGER", nullable: false),
                    ShortTitleId = table.Column<int>(type: "INTEGER", nullable: false),
                    CaveatId = table.Column<int>(type: "INTEGER", nullable: true),
                    CryptoDuration = table.Column<string>(type: "TEXT", nullable: false),
                    CryptoUnits = table.Column<int>(type: "INTEGER", nullable: false),
                    EditionName = table.Column<string>(type: "TEXT", nullable: false),
                    EffectiveDate = table.Column<string>(type: "TEXT", nullable: false),
                    EquipType = table.Column<string>(type: "TEXT", nullable: true),
                    HandlingRestriction = table.Column<int>(type: "INTEGER", nullable: false),
                    IsForeignReleaseable = table.Column<bool>(type: "INTEGER", nullable: false),
                    IssueFillControl = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyPurpose = table.Column<char>(type: "TEXT", nullable: false),
                    Register = table.Column<int>(type: "INTEGER", nullable: false),
                    Release = table.Column<string>(type: "TEXT", nullable: true),
                    SupersessionDate = table.Column<string>(type: "TEXT", nullable: false),
                    SupersessionDuration = table.Column<string>(type: "TEXT", nullable: false),
                    SupersessionUnits = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Edition", x => x.EditionId);
                    // Edition's references to AccountingLegendCodes, Classifications, KeyUses and
                    // Ownerships all cascade, so removing one of those lookup rows removes every
                    // edition that uses it, unless another constraint, such as a KMID's restrict,
                    // blocks the delete first.
                    table.ForeignKey(
                        name: "FK_Edition_AccountingLegendCodes_ALC",
                        column: x => x.ALC,
                        principalTable: "AccountingLegendCodes",
                        principalColumn: "AccountingLegendCodeId",
                        onDelete: ReferentialAction.Cascade);
                    // The caveat link has no delete action, so the constraint refuses to delete a
                    // caveat that an edition still uses, rather than clearing CaveatId or removing
                    // the edition. A null CaveatId skips the check.
                    table.ForeignKey(
                        name: "FK_Edition_Caveats_CaveatId",
                        column: x => x.CaveatId,
                        principalTable: "Caveats",
                        principalColumn: "CaveatId");
                    table.ForeignKey(
                        name: "FK_Edition_Classifications_Classification",
                        column: x => x.Classification,
                        principalTable: "Classifications",
                        principalColumn: "ClassificationId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Edition_KeyUses_KeyUse",
                        column: x => x.KeyUse,
                        principalTable: "KeyUses",
                        principalColumn: "KeyUseId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Edition_Ownerships_NATOOwnership",
                        column: x => x.NATOOwnership,
                        principalTable: "Ownerships",
                        principalColumn: "OwnershipId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a short title deletes its editions, and through them their
                    // EditionCaveat and Segment rows and any group that uses the edition as its
                    // BTEK or WKEK edition.
                    table.ForeignKey(
                        name: "FK_Edition_ShortTitle_ShortTitleId",
                        column: x => x.ShortTitleId,
                        principalTable: "ShortTitle",
                        principalColumn: "ShortTitleId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Detailed key record tied to a required ShortTitle. ALC, KeyUse and OperationalClass
            // reference lookups, but KeyStatus, KeyType, KeySource, EncryptionType,
            // HandlingRestriction, IssueFillControl and Releaseable are unchecked integers. Every
            // text column is non-null, so a missing value must be stored as some string, not null.
            // TestKey is a bool stored as 0 or 1, and EncryptedKeySize sits beside EncryptedKey
            // without any check linking the two.
            migrationBuilder.CreateTable(
                name: "KMID",
                columns: table => new
                {
                    KMIDId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ALC = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyUse = table.Column<int>(type: "INTEGER", nullable: false),
                    OperationalClass = table.Column<int>(type: "INTEGER", nullable: false),
                    ShortTitleId = table.Column<int>(type: "INTEGER", nullable: false),
                    AddInfoLine1 = table.Column<string>(type: "TEXT", nullable: false),
                    AddInfoLine2 = table.Column<string>(type: "TEXT", nullable: false),
                    Class6Code = table.Column<string>(type: "TEXT", nullable: false),
                    ContentEncoding = table.Column<string>(type: "TEXT", nullable: false),
                    CurrentUniversal = table.Column<string>(type: "TEXT", nullable: false),
                    DAOCode = table.Column<string>(type: "TEXT", nullable: false),
                    EncryptedKey = table.Column<string>(type: "TEXT", nullable: false),
                    EncryptedKeySize = table.Column<int>(type: "INTEGER", nullable: false),
                    EncryptionType = table.Column<int>(type: "INTEGER", nullable: false),
                    EquipmentType = table.Column<string>(type: "TEXT", nullable: false),
                    ExpirationDate = table.Column<string>(type: "TEXT", nullable: false),
                    FreeFormID = table.Column<string>(type: "TEXT", nullable: false),
                    HandlingRestriction = table.Column<int>(type: "INTEGER", nullable: false),
                    IssueFillControl = table.Column<int>(type: "INTEGER", nullable: false),
                    KMIDValue = table.Column<string>(type: "TEXT", nullable: false),
                    KeyPurpose = table.Column<char>(type: "TEXT", nullable: false),
                    KeySeedOpAttr = table.Column<string>(type: "TEXT", nullable: false),
                    KeySource = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyType = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyTypeLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    NextUniversal = table.Column<string>(type: "TEXT", nullable: false),
                    PartitionCode = table.Column<string>(type: "TEXT", nullable: false),
                    Release = table.Column<string>(type: "TEXT", nullable: false),
                    Releaseable = table.Column<int>(type: "INTEGER", nullable: false),
                    SystemData = table.Column<string>(type: "TEXT", nullable: false),
                    TestKey = table.Column<bool>(type: "INTEGER", nullable: false),
                    TextID = table.Column<string>(type: "TEXT", nullable: false),
                    UID = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KMID", x => x.KMIDId);
                    // These lookup references use Restrict, unlike Edition's cascades. A lookup
                    // row that any KMID uses therefore cannot be deleted, and because editions may
                    // use the same row, this also keeps the edition cascade from starting.
                    table.ForeignKey(
                        name: "FK_KMID_AccountingLegendCodes_ALC",
                        column: x => x.ALC,
                        principalTable: "AccountingLegendCodes",
                        principalColumn: "AccountingLegendCodeId",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_KMID_Classifications_OperationalClass",
                        column: x => x.OperationalClass,
                        principalTable: "Classifications",
                        principalColumn: "ClassificationId",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_KMID_KeyUses_KeyUse",
                        column: x => x.KeyUse,
                        principalTable: "KeyUses",
                        principalColumn: "KeyUseId",
                        onDelete: ReferentialAction.Restrict);
                    // The KMID is deleted with its short title, and the unique
                    // IX_KMID_ShortTitleId makes the link one-to-one, so a second KMID for the
                    // same short title is rejected.
                    table.ForeignKey(
                        name: "FK_KMID_ShortTitle_ShortTitleId",
                        column: x => x.ShortTitleId,
                        principalTable: "ShortTitle",
                        principalColumn: "ShortTitleId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Free-text caveat strings attached to an edition, any number per edition, removed
            // with the edition. This is separate from Edition.CaveatId, which points at the fixed
            // Caveats lookup.
            migrationBuilder.CreateTable(
                name: "EditionCaveat",
                columns: table => new
                {
                    EditionCaveatId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EditionId = table.Column<int>(type: "INTEGER", nullable: false),
                    Caveat = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EditionCaveat", x => x.EditionCaveatId);
                    table.ForeignKey(
                        name: "FK_EditionCaveat_Edition_EditionId",
                        column: x => x.EditionId,
                        principalTable: "Edition",
                        principalColumn: "EditionId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links a mission plan to up to three edition and short-title pairs. The BTEK and WKEK
            // pairs are required, the KS0 pair is optional, and WiiId optionally names a WII row.
            // Each edition column and its short-title column have independent foreign keys, so the
            // schema does not check that a paired edition belongs to the short title beside it.
            // Encryption, MissionCVLL and the start and end dates are strings.
            migrationBuilder.CreateTable(
                name: "MissionPlanGroup",
                columns: table => new
                {
                    MissionPlanGroupId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BTEKEdition = table.Column<int>(type: "INTEGER", nullable: false),
                    BTEKShortTitle = table.Column<int>(type: "INTEGER", nullable: false),
                    KS0Edition = table.Column<int>(type: "INTEGER", nullable: true),
                    KS0ShortTitle = table.Column<int>(type: "INTEGER", nullable: true),
                    MissionPlanId = table.Column<int>(type: "INTEGER", nullable: false),
                    WiiId = table.Column<int>(type: "INTEGER", nullable: true),
                    WKEKEdition = table.Column<int>(type: "INTEGER", nullable: false),
                    WKEKShortTitle = table.Column<int>(type: "INTEGER", nullable: false),
                    Encryption = table.Column<string>(type: "TEXT", nullable: false),
                    EndDate = table.Column<string>(type: "TEXT", nullable: false),
                    MissionCVLL = table.Column<string>(type: "TEXT", nullable: false),
                    StartDate = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MissionPlanGroup", x => x.MissionPlanGroupId);
                    // Removing the BTEK edition deletes the whole group, as removing the WKEK
                    // edition does further down.
                    table.ForeignKey(
                        name: "FK_MissionPlanGroup_Edition_BTEKEdition",
                        column: x => x.BTEKEdition,
                        principalTable: "Edition",
                        principalColumn: "EditionId",
                        onDelete: ReferentialAction.Cascade);
                    // The optional KS0 references have no delete action, so an edition still used
                    // as a KS0 edition cannot be deleted, and a cascade that reaches such an
                    // edition stops with an error. A null KS0Edition skips the check.
                    table.ForeignKey(
                        name: "FK_MissionPlanGroup_Edition_KS0Edition",
                        column: x => x.KS0Edition,
                        principalTable: "Edition",
                        principalColumn: "EditionId");
                    table.ForeignKey(
                        name: "FK_MissionPlanGroup_Edition_WKEKEdition",
                        column: x => x.WKEKEdition,
                        principalTable: "Edition",
                        principalColumn: "EditionId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting the MissionPlan, whose key column is MissionId, deletes all its
                    // groups.
                    table.ForeignKey(
                        name: "FK_MissionPlanGroup_MissionPlan_MissionPlanId",
                        column: x => x.MissionPlanId,
                        principalTable: "MissionPlan",
                        principalColumn: "MissionId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_MissionPlanGroup_ShortTitle_BTEKShortTitle",
                        column: x => x.BTEKShortTitle,
                        principalTable: "ShortTitle",
                        principalColumn: "ShortTitleId",
                        onDelete: ReferentialAction.Cascade);
                    // Like KS0Edition, the KS0 short title has no delete action, so a short title
                    // still named here blocks its own deletion and any cascade from its key or key
                    // set.
                    table.ForeignKey(
                        name: "FK_MissionPlanGroup_ShortTitle_KS0ShortTitle",
                        column: x => x.KS0ShortTitle,
                        principalTable: "ShortTitle",
                        principalColumn: "ShortTitleId");
                    table.ForeignKey(
                        name: "FK_MissionPlanGroup_ShortTitle_WKEKShortTitle",
                        column: x => x.WKEKShortTitle,
                        principalTable: "ShortTitle",
                        principalColumn: "ShortTitleId",
                        onDelete: ReferentialAction.Cascade);
                    // A null WiiId leaves the group without a WII value, and a non-null one must
                    // match an existing WiiId.
                    table.ForeignKey(
                        name: "FK_MissionPlanGroup_WII_WiiId",
                        column: x => x.WiiId,
                        principalTable: "WII",
                        principalColumn: "WiiId");
                });

            // Key segments under an edition, with required KeyStatus and KeyType lookup ids.
            // SegmentHash is the only BLOB column in the schema and maps to a byte array, and
            // RegisterNumber is a 64-bit integer. The Encryptor text columns may be null while
            // EncryptorSegment is a required integer. Size and EncryptedKeySize are stored without
            // any database link to the data they describe.
            migrationBuilder.CreateTable(
                name: "Segment",
                columns: table => new
                {
                    SegmentId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EditionId = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyType = table.Column<int>(type: "INTEGER", nullable: false),
                    ContentEncoding = table.Column<string>(type: "TEXT", nullable: false),
                    ContentType = table.Column<string>(type: "TEXT", nullable: true),
                    EncryptedKey = table.Column<string>(type: "TEXT", nullable: false),
                    EncryptedKeySize = table.Column<int>(type: "INTEGER", nullable: false),
                    EncryptionType = table.Column<int>(type: "INTEGER", nullable: false),
                    EncryptorEdition = table.Column<string>(type: "TEXT", nullable: true),
                    EncryptorRegister = table.Column<string>(type: "TEXT", nullable: true),
                    EncryptorSegment = table.Column<int>(type: "INTEGER", nullable: false),
                    EncryptorShortTitle = table.Column<string>(type: "TEXT", nullable: true),
                    EncryptorTextID = table.Column<string>(type: "TEXT", nullable: true),
                    KeySource = table.Column<int>(type: "INTEGER", nullable: false),
                    Number = table.Column<int>(type: "INTEGER", nullable: false),
                    RegisterNumber = table.Column<long>(type: "INTEGER", nullable: false),
                    SegmentData = table.Column<string>(type: "TEXT", nullable: false),
                    SegmentEffectiveDate = table.Column<string>(type: "TEXT", nullable: false),
                    SegmentExpirationDate = table.Column<string>(type: "TEXT", nullable: false),
                    SegmentHash = table.Column<byte[]>(type: "BLOB", nullable: false),
                    SegmentName = table.Column<string>(type: "TEXT", nullable: false),
                    SegmentType = table.Column<int>(type: "INTEGER", nullable: false),
                    Size = table.Column<int>(type: "INTEGER", nullable: false),
                    SystemInfoBind = table.Column<int>(type: "INTEGER", nullable: false),
                    TextID = table.Column<string>(type: "TEXT", nullable: false),
                    UID = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Segment", x => x.SegmentId);
                    // Deleting an edition deletes its segments, and through the next level their
                    // MIDSJTRS rows.
                    table.ForeignKey(
                        name: "FK_Segment_Edition_EditionId",
                        column: x => x.EditionId,
                        principalTable: "Edition",
                        principalColumn: "EditionId",
                        onDelete: ReferentialAction.Cascade);
                    // Both lookups cascade, so deleting a KeyStatuses or KeyTypes row removes
                    // every segment that uses it.
                    table.ForeignKey(
                        name: "FK_Segment_KeyStatuses_KeyStatus",
                        column: x => x.KeyStatus,
                        principalTable: "KeyStatuses",
                        principalColumn: "KeyStatusId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Segment_KeyTypes_KeyType",
                        column: x => x.KeyType,
                        principalTable: "KeyTypes",
                        principalColumn: "KeyTypeId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Free-text caveats for a KMID, any number per KMID, deleted along with it; KMID
            // itself has no column pointing at the Caveats lookup.
            migrationBuilder.CreateTable(
                name: "KMIDCaveat",
                columns: table => new
                {
                    KMIDCaveatId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    KMIDId = table.Column<int>(type: "INTEGER", nullable: false),
                    Caveat = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KMIDCaveat", x => x.KMIDCaveatId);
                    table.ForeignKey(
                        name: "FK_KMIDCaveat_KMID_KMIDId",
                        column: x => x.KMIDId,
                        principalTable: "KMID",
                        principalColumn: "KMIDId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Attribute rows under a segment, at the bottom of the tree. Apart from SegmentId, the
            // integer columns have no foreign keys, so their values are not checked here, and
            // every text column may be null. IX_MIDSJTRS_SegmentId is not unique, so a segment may
            // own any number of these rows.
            migrationBuilder.CreateTable(
                name: "MIDSJTRS",
                columns: table => new
                {
                    MIDSJTRSID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SegmentId = table.Column<int>(type: "INTEGER", nullable: false),
                    AssignedEqUID = table.Column<int>(type: "INTEGER", nullable: false),
                    AssignedLocationName = table.Column<string>(type: "TEXT", nullable: true),
                    CISAffAlgorithm = table.Column<int>(type: "INTEGER", nullable: false),
                    CISAffCryptoDevice = table.Column<int>(type: "INTEGER", nullable: false),
                    Compartment = table.Column<int>(type: "INTEGER", nullable: false),
                    ECUKEKID = table.Column<string>(type: "TEXT", nullable: true),
                    KeyEffControlMethod = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyEffCryptoPeriod = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyEffStartTime = table.Column<string>(type: "TEXT", nullable: true),
                    KeyEffStartTimeRule = table.Column<int>(type: "INTEGER", nullable: false),
                    KeyFunction = table.Column<int>(type: "INTEGER", nullable: false),
                    KeySlot = table.Column<string>(type: "TEXT", nullable: true),
                    MidsJtrsClassification = table.Column<int>(type: "INTEGER", nullable: false),
                    SegmentUID = table.Column<string>(type: "TEXT", nullable: true),
                    SourceTagDataFormat = table.Column<int>(type: "INTEGER", nullable: false),
                    UID = table.Column<int>(type: "INTEGER", nullable: false),
                    UpdateCount = table.Column<int>(type: "INTEGER", nullable: false),
                    UpdateMethod = table.Column<int>(type: "INTEGER", nullable: false),
                    UpdateRule = table.Column<int>(type: "INTEGER", nullable: false),
                    WaveformAff = table.Column<int>(type: "INTEGER", nullable: false),
                    WaveformInstanceID = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MIDSJTRS", x => x.MIDSJTRSID);
                    table.ForeignKey(
                        name: "FK_MIDSJTRS_Segment_SegmentId",
                        column: x => x.SegmentId,
                        principalTable: "Segment",
                        principalColumn: "SegmentId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Seeding runs after all tables exist and before the indexes are built, so the unique
            // name indexes are created over these rows and would fail if two seeded names matched.
            // Ids 3 and 5 are not seeded, so an edition or KMID whose ALC is 3 violates its
            // foreign key.
            migrationBuilder.InsertData(
                table: "AccountingLegendCodes",
                columns: new[] { "AccountingLegendCodeId", "Description", "Name" },
                values: new object[,]
                {
                    { 0, "Not Applicable", "NA" },
                    { 1, "Accounting Legend Code 1", "ALC 1" },
                    { 2, "Accounting Legend Code 2", "ALC 2" },
                    { 4, "Accounting Legend Code 4", "ALC 4" },
                    { 6, "Accounting Legend Code 6", "ALC 6" },
                    { 7, "Accounting Legend Code 7", "ALC 7" }
                });

            // Id 0 exists as a real row, so an edition with CaveatId 0 passes the foreign key
            // check just as one with a null CaveatId does.
            migrationBuilder.InsertData(
                table: "Caveats",
                columns: new[] { "CaveatId", "Description", "Name" },
                values: new object[,]
                {
                    { 0, "N/A - Backward Compatibility (bits: 00)", "N/A - Backward Compatibility" },
                    { 1, "CRYPTO (bits: 01)", "CRYPTO" },
                    { 2, "NON-CRYPTO (bits: 10)", "NON-CRYPTO" },
                    { 3, "RESERVED (bits: 11)", "RESERVED" }
                });

            // Classification ids run from 0 to 5 without gaps, and both Edition.Classification and
            // KMID.OperationalClass must use one of them.
            migrationBuilder.InsertData(
                table: "Classifications",
                columns: new[] { "ClassificationId", "Description", "Name" },
                values: new object[,]
                {
                    { 0, "NA", "NA" },
                    { 1, "Unclassified information", "Unclassified" },
                    { 2, "Confidential information", "Confidential" },
                    { 3, "Secret information", "Secret" },
                    { 4, "Top Secret information", "Top Secret" },
                    { 5, "Restricted information", "Restricted" }
                });

            // Two keys are inserted with explicit ids 1 and 2 and nothing but an issue date.
            // Because KeyId uses SQLite AUTOINCREMENT, each generated id is larger than any id the
            // table has ever held, so the first key added without an id gets 3.
            migrationBuilder.InsertData(
                table: "Key",
                columns: new[] { "KeyId", "EkmsUID", "IssueDate", "KeySetName", "ReceivingEKMSUID", "TRITransactionNumber" },
                values: new object[,]
                {
                    { 1, null, "2024-11-30", null, null, null },
                    { 2, null, "2024-12-15", null, null, null }
                });

            // Only ids 0 and 1 exist, so every segment must carry one of these two statuses until
            // more rows are added.
            migrationBuilder.InsertData(
                table: "KeyStatuses",
                columns: new[] { "KeyStatusId", "Description", "Name" },
                values: new object[,]
                {
                    { 0, "Key is filled and ready for use", "FILLED" },
                    { 1, "Key has been issued to user", "ISSUED" }
                });

            // Segment.KeyType must match one of these ids. Each Name must stay unique, so a new
            // row needs a name different from all of these.
            migrationBuilder.InsertData(
                table: "KeyTypes",
                columns: new[] { "KeyTypeId", "Description", "Name" },
                values: new object[,]
                {
                    { 0, "Not Applicable", "N A" },
                    { 1, "Firefly Key", "FFK (Firefly)" },
                    { 2, "Key Encryption Key", "KEK" },
                    { 3, "Key Protection Key", "KPK" },
                    { 4, "Master Session Key", "MSK" },
                    { 5, "Quarterly Key Encryption Key", "QKEK" },
                    { 6, "Traffic Encryption Key", "TEK" },
                    { 7, "Transmission Security Key", "TSK" },
                    { 8, "Transient Key Encryption Key", "TRKEK" },
                    { 9, "Initial Key Encryption Key", "IKEK" },
                    { 10, "Seed Key", "SEED" },
                    { 11, "ICOM Transmission Security Key", "ICOM TSK" },
                    { 12, "Non-ICOM Transmission Security Key", "NON ICOM TSK" },
                    { 13, "Word of the Day", "WOD" },
                    { 14, "Monthly Word of the Day", "MWOD" },
                    { 15, "Training Word of the Day", "TRAINING WOD" },
                    { 16, "Thornton One-Time Authentication Request Key Encryption Key", "THORNTON OTAR KEK" },
                    { 17, "Thornton Key Encryption Key Paper Tape", "THORNTON KEK PAPER TAPE" },
                    { 18, "DTD GOE-2 Traffic Encryption Key", "DTD GOE-2 TEK" },
                    { 19, "DTD GOE-2 Key Encryption Key", "DTD GOE-2 KEK" },
                    { 20, "Usable GOE-2 Traffic Encryption Key", "USABLE GOE-2 TEK" },
                    { 21, "Usable GOE-2 Key Encryption Key", "USABLE GOE-2 KEK" },
                    { 22, "Authentication Encryption Key", "AEK" },
                    { 86, "ICOM Hopset", "ICOM HOPSET" },
                    { 87, "Non-ICOM Hopset", "NON-ICOM HOPSET" },
                    { 88, "Lockout Key", "Lockout" },
                    { 99, "Cue Frequency Key", "CUE-FREQ" },
                    { 100, "SC Frequency Key", "SC-FREQ" }
                });

            // Ids 0 to 11 are contiguous here, but KeyUses 11 shares its description with KeyTypes
            // 22, and 9 and 10 have no KeyTypes counterpart, so ids from the two tables must never
            // be mixed.
            migrationBuilder.InsertData(
                table: "KeyUses",
                columns: new[] { "KeyUseId", "Description", "Name" },
                values: new object[,]
                {
                    { 0, "Not Applicable", "NA" },
                    { 1, "Firefly Key", "FFK" },
                    { 2, "Key Encryption Key", "KEK" },
                    { 3, "Key Protection Key", "KPK" },
                    { 4, "Master Session Key", "MSK" },
                    { 5, "Quarterly Key Encryption Key", "QKEK" },
                    { 6, "Traffic Encryption Key", "TEK" },
                    { 7, "Transmission Security Key", "TSK" },
                    { 8, "Transient Key Encryption Key", "TrKEK" },
                    { 9, "Emergency Firefly Key", "EFK" },
                    { 10, "Emergency Backup Firefly Key", "EBFK" },
                    { 11, "Authentication Encryption Key", "AEK" }
                });

            // ShortTitle.MaterialType must be one of the ids 0 to 3 seeded here.
            migrationBuilder.InsertData(
                table: "MaterialTypes",
                columns: new[] { "MaterialTypeId", "Description", "Name" },
                values: new object[,]
                {
                    { 0, "Educational aid materials", "Aid" },
                    { 1, "Equipment and hardware materials", "Equipment" },
                    { 2, "Modern educational materials", "Modern" },
                    { 3, "Traditional educational materials", "Traditional" }
                });

            // Edition.NATOOwnership must be one of the ids 0 to 4 seeded here.
            migrationBuilder.InsertData(
                table: "Ownerships",
                columns: new[] { "OwnershipId", "Description", "Name" },
                values: new object[,]
                {
                    { 0, "Not Applicable", "NA" },
                    { 1, "NATO owned", "NATO" },
                    { 2, "NATO Releasable", "NATO REL" },
                    { 3, "COSMIC owned", "COSMIC" },
                    { 4, "COSMIC Releasable", "COSMIC REL" }
                });

            // The unique Name indexes on the lookup tables reject a second row with an existing
            // name. SQLite compares TEXT with binary collation by default, so names that differ
            // only in case count as distinct.
            migrationBuilder.CreateIndex(
                name: "IX_AccountingLegendCodes_Name",
                table: "AccountingLegendCodes",
                column: "Name",
                unique: true);

            // Non-unique indexes on foreign key columns, like this one, let SQLite find child rows
            // by parent id. Cascade deletes and foreign key checks need that lookup whenever a
            // parent row is deleted or its key changes.
            migrationBuilder.CreateIndex(
                name: "IX_BenignFillMessage_Tier3PayloadId",
                table: "BenignFillMessage",
                column: "Tier3PayloadId");

            migrationBuilder.CreateIndex(
                name: "IX_Caveats_Name",
                table: "Caveats",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Classifications_Name",
                table: "Classifications",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Edition_ALC",
                table: "Edition",
                column: "ALC");

            migrationBuilder.CreateIndex(
                name: "IX_Edition_CaveatId",
                table: "Edition",
                column: "CaveatId");

            migrationBuilder.CreateIndex(
                name: "IX_Edition_Classification",
                table: "Edition",
                column: "Classification");

            migrationBuilder.CreateIndex(
                name: "IX_Edition_KeyUse",
                table: "Edition",
                column: "KeyUse");

            migrationBuilder.CreateIndex(
                name: "IX_Edition_NATOOwnership",
                table: "Edition",
                column: "NATOOwnership");

            migrationBuilder.CreateIndex(
                name: "IX_Edition_ShortTitleId",
                table: "Edition",
                column: "ShortTitleId");

            migrationBuilder.CreateIndex(
                name: "IX_EditionCaveat_EditionId",
                table: "EditionCaveat",
                column: "EditionId");

            migrationBuilder.CreateIndex(
                name: "IX_KeySet_Tier2PayloadId",
                table: "KeySet",
                column: "Tier2PayloadId");

            migrationBuilder.CreateIndex(
                name: "IX_KeyStatuses_Name",
                table: "KeyStatuses",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_KeyTypes_Name",
                table: "KeyTypes",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_KeyUses_Name",
                table: "KeyUses",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_KMID_ALC",
                table: "KMID",
                column: "ALC");

            migrationBuilder.CreateIndex(
                name: "IX_KMID_KeyUse",
                table: "KMID",
                column: "KeyUse");

            migrationBuilder.CreateIndex(
                name: "IX_KMID_OperationalClass",
                table: "KMID",
                column: "OperationalClass");

            // This unique index, not the foreign key, is what allows only one KMID per short
            // title.
            migrationBuilder.CreateIndex(
                name: "IX_KMID_ShortTitleId",
                table: "KMID",
                column: "ShortTitleId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_KMIDCaveat_KMIDId",
                table: "KMIDCaveat",
                column: "KMIDId");

            migrationBuilder.CreateIndex(
                name: "IX_MaterialTypes_Name",
                table: "MaterialTypes",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_MIDSJTRS_SegmentId",
                table: "MIDSJTRS",
                column: "SegmentId");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_BTEKEdition",
                table: "MissionPlanGroup",
                column: "BTEKEdition");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_BTEKShortTitle",
                table: "MissionPlanGroup",
                column: "BTEKShortTitle");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_KS0Edition",
                table: "MissionPlanGroup",
                column: "KS0Edition");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_KS0ShortTitle",
                table: "MissionPlanGroup",
                column: "KS0ShortTitle");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_MissionPlanId",
                table: "MissionPlanGroup",
                column: "MissionPlanId");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_WiiId",
                table: "MissionPlanGroup",
                column: "WiiId");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_WKEKEdition",
                table: "MissionPlanGroup",
                column: "WKEKEdition");

            migrationBuilder.CreateIndex(
                name: "IX_MissionPlanGroup_WKEKShortTitle",
                table: "MissionPlanGroup",
                column: "WKEKShortTitle");

            migrationBuilder.CreateIndex(
                name: "IX_Ownerships_Name",
                table: "Ownerships",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Segment_EditionId",
                table: "Segment",
                column: "EditionId");

            migrationBuilder.CreateIndex(
                name: "IX_Segment_KeyStatus",
                table: "Segment",
                column: "KeyStatus");

            migrationBuilder.CreateIndex(
                name: "IX_Segment_KeyType",
                table: "Segment",
                column: "KeyType");

            migrationBuilder.CreateIndex(
                name: "IX_ShortTitle_KeyId",
                table: "ShortTitle",
                column: "KeyId");

            migrationBuilder.CreateIndex(
                name: "IX_ShortTitle_KeySetId",
                table: "ShortTitle",
                column: "KeySetId");

            migrationBuilder.CreateIndex(
                name: "IX_ShortTitle_MaterialType",
                table: "ShortTitle",
                column: "MaterialType");

            // Unique over KeyId, yet SQLite treats each NULL as distinct, so many payloads without
            // a key are allowed while each key has at most one.
            migrationBuilder.CreateIndex(
                name: "IX_Tier3Payload_KeyId",
                table: "Tier3Payload",
                column: "KeyId",
                unique: true);

            // Rejects a second WII row with the same Value text, compared case-sensitively.
            migrationBuilder.CreateIndex(
                name: "IX_WII_Value",
                table: "WII",
                column: "Value",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops dependent tables before the tables they reference, reversing Up's
            // dependency order. Leaf tables such as BenignFillMessage and MIDSJTRS go first, then
            // KMID, Segment and Edition, the lookups, ShortTitle, KeySet, Tier3Payload and finally
            // Key. Indexes need no separate drop because SQLite removes a table's indexes with it,
            // and the seed rows go with their tables.
            migrationBuilder.DropTable(
                name: "ApplicationSettings");

            migrationBuilder.DropTable(
                name: "BenignFillMessage");

            migrationBuilder.DropTable(
                name: "EditionCaveat");

            migrationBuilder.DropTable(
                name: "KMIDCaveat");

            migrationBuilder.DropTable(
                name: "MIDSJTRS");

            migrationBuilder.DropTable(
                name: "MIDSJTRSTagTemplates");

            migrationBuilder.DropTable(
                name: "MissionPlanGroup");

            // KMID goes after KMIDCaveat, which references it, and before AccountingLegendCodes,
            // Classifications, KeyUses and ShortTitle, which it references.
            migrationBuilder.DropTable(
                name: "KMID");

            migrationBuilder.DropTable(
                name: "Segment");

            migrationBuilder.DropTable(
                name: "MissionPlan");

            migrationBuilder.DropTable(
                name: "WII");

            // Edition can go only now, after Segment, MissionPlanGroup and EditionCaveat, all of
            // which reference it.
            migrationBuilder.DropTable(
                name: "Edition");

            migrationBuilder.DropTable(
                name: "KeyStatuses");

            migrationBuilder.DropTable(
                name: "KeyTypes");

            migrationBuilder.DropTable(
                name: "AccountingLegendCodes");

            migrationBuilder.DropTable(
                name: "Caveats");

            migrationBuilder.DropTable(
                name: "Classifications");

            migrationBuilder.DropTable(
                name: "KeyUses");

            migrationBuilder.DropTable(
                name: "Ownerships");

            // ShortTitle is dropped after Edition, KMID and MissionPlanGroup, and before KeySet
            // and MaterialTypes, which it references.
            migrationBuilder.DropTable(
                name: "ShortTitle");

            migrationBuilder.DropTable(
                name: "KeySet");

            migrationBuilder.DropTable(
                name: "MaterialTypes");

            // Tier3Payload outlives BenignFillMessage and KeySet, which pointed at it, and goes
            // before the Key it references.
            migrationBuilder.DropTable(
                name: "Tier3Payload");

            // Key comes last because Tier3Payload and ShortTitle, both already dropped, referenced
            // it.
            migrationBuilder.DropTable(
                name: "Key");
        }
    }
}
