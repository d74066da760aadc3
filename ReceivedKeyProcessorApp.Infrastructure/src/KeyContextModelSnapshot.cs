/*
 * Describes to EF Core the SQLite schema that KeyContext maps to, so the migrations tooling can
 * compare the current model against it and emit only the differences. BuildModel works in three
 * passes. It first declares each entity's columns, key, indexes, table name and any seed rows. It
 * then reopens the dependent entities to add foreign keys and delete rules. Last, it reopens
 * principal entities to name their collection navigations. Entities are referenced by name
 * strings, and the seeded lookup ids are what other tables store as foreign keys.
 */
#pragma warning disable CS8981 // Disable warnings for the whole file, as it's auto-generated

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    using System;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;
    using ReceivedKeyProcessorApp.Infrastructure.Data;

    // This class is auto-generated
    [DbContext(typeof(KeyContext))]
    internal class KeyContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Fills the ModelBuilder it is given one Entity call at a time. Repeated Entity calls for
        /// the same type name are merged into one entity type, so the relationship and navigation
        /// blocks further down add to the property blocks above rather than replacing them. Nothing
        /// here reads or writes a database; migrations turn differences in this model into schema
        /// operations.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618

            // Model-level annotation only: it adds no table, column or index and belongs to no
            // entity, so the schema produced by migrations does not depend on it.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.8");

            // Key-value settings table keyed by a string, so a setting is found by its SettingKey
            // rather than by a generated number. None of its columns has a database default or
            // generated value, so CreatedAt and UpdatedAt must be set by the code that saves a
            // row. Left unset, they are stored as the text of default(DateTime).
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.ApplicationSetting", b =>
                {
                    // As the primary key, this TEXT column is required and unique. SQLite compares
                    // TEXT with binary collation unless told otherwise, so two keys that differ
                    // only in letter case are two separate rows.
                    b.Property<string>("SettingKey")
                        .HasColumnType("TEXT");

                    // The SQLite provider stores DateTime values as TEXT, so raw SQL sees and
                    // compares their text form rather than a native date type.
                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SettingValue")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    // Making SettingKey the key means saving a second setting under an existing
                    // key fails with a constraint error instead of adding a duplicate row.
                    b.HasKey("SettingKey");

                    b.ToTable("ApplicationSettings");
                });

            // Holds named configurations per equipment type, with the configuration body kept as a
            // required JSON string. The schema treats that JSON as opaque text, so its shape is
            // checked only by the code that reads and writes it.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.EcuConfiguration", b =>
                {
                    b.Property<int>("ConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // TEXT with no length limit, so a configuration body of any size is accepted
                    // as long as it is not null.
                    b.Property<string>("ConfigJson")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ConfigJson");

                    // ValueGeneratedOnAdd combined with the SQL default means EF Core leaves this
                    // column out of the INSERT while the property still holds default(DateTime),
                    // and SQLite then stores its current UTC time as text. Any other value
                    // assigned in code is written as is.
                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    // The 32-character limit is recorded in the model only. The column type stays
                    // TEXT and SQLite does not enforce declared lengths, so the store itself
                    // accepts longer strings.
                    b.Property<string>("EquipmentType")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipmentType");

                    // Name is capped at 100 characters in the model. Together with EquipmentType,
                    // it forms the unique index declared below.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT")
                        .HasColumnName("Name");

                    // The default applies on insert only, because generation is configured on add.
                    // Later updates leave this column at its insert time unless code assigns a new
                    // value before saving.
                    b.Property<DateTime>("UpdatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    // Integer key with ValueGeneratedOnAdd, so SQLite assigns the id when the row
                    // is inserted and EF Core reads it back into the entity.
                    b.HasKey("ConfigurationId");

                    // Uniqueness is over the pair, so one name may exist once for each equipment
                    // type. For example, (Alpha, type1) and (Alpha, type2) are both accepted,
                    // while a second (Alpha, type1) is rejected.
                    b.HasIndex("Name", "EquipmentType")
                        .IsUnique();

                    b.ToTable("EcuConfiguration");
                });

            // Individual ECU instances, each with a required Name and WiiValue of at most 16
            // characters. WiiValue is stored here as text, not as a foreign key into the WII
            // table, so it is not checked against that table's values.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.EcuInstance", b =>
                {
                    b.Property<int>("EcuInstanceId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Same insert-time default as on EcuConfiguration. CreatedAt and UpdatedAt
                    // start equal when both are left unset, and only code changes UpdatedAt
                    // afterwards.
                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.Property<string>("EquipmentType")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipmentType");

                    // Limited to 16 characters in the model, a much tighter limit than the 100
                    // allowed for a configuration name.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("Name");

                    b.Property<DateTime>("UpdatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    // Required text of up to 16 characters, the same limit as WII.Value and
                    // EcuLocationAssignment.WiiOverride.
                    b.Property<string>("WiiValue")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("WiiValue");

                    b.HasKey("EcuInstanceId");

                    // Unlike on EcuConfiguration, Name alone is unique here, so two instances
                    // cannot share a name even when their equipment types differ.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("EcuInstance");
                });

            // Assignments of keys to locations on an ECU instance. EcuInstanceId and TemplateId
            // are plain integer columns, and none of the relationship blocks below configures
            // them. The database therefore does not check that the referenced instance or template
            // exists, and deleting one leaves its assignments in place.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.EcuLocationAssignment", b =>
                {
                    b.Property<int>("AssignmentId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Nullable, so an assignment may have no decrypt location. KekJson, KeyJson,
                    // TemplateId and WiiOverride are optional too, while KeyType and Location are
                    // required.
                    b.Property<int?>("DecryptLocation")
                        .HasColumnType("INTEGER")
                        .HasColumnName("DecryptLocation");

                    // Non-nullable int, so each assignment carries an instance id. The id is
                    // indexed below but has no foreign key behind it.
                    b.Property<int>("EcuInstanceId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EcuInstanceId");

                    // Optional JSON text. It may be null, unlike the required JSON columns on the
                    // configuration and template tables.
                    b.Property<string>("KekJson")
                        .HasColumnType("TEXT")
                        .HasColumnName("KekJson");

                    b.Property<string>("KeyJson")
                        .HasColumnType("TEXT")
                        .HasColumnName("KeyJson");

                    // Stored as text of at most 4 characters here, not as a number pointing into
                    // the KeyTypes lookup that Segment uses.
                    b.Property<string>("KeyType")
                        .IsRequired()
                        .HasMaxLength(4)
                        .HasColumnType("TEXT")
                        .HasColumnName("KeyType");

                    // Required location code of at most 8 characters. Together with EcuInstanceId,
                    // it makes up the unique index below.
                    b.Property<string>("Location")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("TEXT")
                        .HasColumnName("Location");

                    // LocationNumber and SortOrder are plain integers outside any index or
                    // constraint, so duplicates among an instance's assignments are allowed.
                    b.Property<int>("LocationNumber")
                        .HasColumnType("INTEGER")
                        .HasColumnName("LocationNumber");

                    b.Property<int>("SortOrder")
                        .HasColumnType("INTEGER")
                        .HasColumnName("SortOrder");

                    // Nullable integer that refers to no table in this model, so any value,
                    // including one with no matching MIDSJTRSTagTemplate row, is stored unchanged.
                    b.Property<int?>("TemplateId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("TemplateId");

                    b.Property<string>("WiiOverride")
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("WiiOverride");

                    b.HasKey("AssignmentId");

                    // Plain index on EcuInstanceId. It sits beside the composite unique index
                    // below, which also begins with EcuInstanceId.
                    b.HasIndex("EcuInstanceId");

                    // Each location may be assigned once per instance. Pairs (5, L1) and (6, L1)
                    // can coexist, but a second (5, L1) is rejected. LocationNumber and SortOrder
                    // play no part in this constraint.
                    b.HasIndex("EcuInstanceId", "Location")
                        .IsUnique();

                    b.ToTable("EcuLocationAssignment");
                });

            // Reusable tag templates whose field lists and last-used values are required JSON
            // strings. LastUsedAt is this entity's only nullable date, so a template that has
            // never been used keeps it null.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.MIDSJTRSTagTemplate", b =>
                {
                    b.Property<int>("TemplateId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Required JSON text. The control and extension field lists are stored
                    // separately, and the schema does not check what either one contains.
                    b.Property<string>("ControlTagFieldsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExtensionTagFieldsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Nullable DateTime stored as TEXT. It has no default, so it stays null until
                    // code assigns a time.
                    b.Property<DateTime?>("LastUsedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastUsedValuesJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Required, yet given a database default. If the property is null when the row
                    // is inserted, EF Core omits it and SQLite stores MIDS. Any other value set in
                    // code, up to 8 characters, is stored instead.
                    b.Property<string>("TemplateKind")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(8)
                        .HasColumnType("TEXT")
                        .HasDefaultValue("MIDS");

                    // TemplateName has no index, so two templates with the same name can both be
                    // saved.
                    b.Property<string>("TemplateName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.HasKey("TemplateId");

                    b.ToTable("MIDSJTRSTagTemplates");
                });

            // Stores an edition as a required opaque BLOB plus an Edition code of at most 2
            // characters. Classification here is a bare integer with no relationship to the
            // Classifications lookup, unlike Edition.Classification further down, so any integer
            // is accepted.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiEditionEntity", b =>
                {
                    b.Property<int>("SoiEditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Classification")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Classification");

                    // The Soi tables give CreatedAt and UpdatedAt no database default, unlike the
                    // ECU and template tables above, so both must be assigned in code before
                    // saving.
                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // Required byte array stored as a BLOB. The schema keeps the bytes as given
                    // and does not interpret them.
                    b.Property<byte[]>("Data")
                        .IsRequired()
                        .HasColumnType("BLOB")
                        .HasColumnName("Data");

                    b.Property<string>("Edition")
                        .IsRequired()
                        .HasMaxLength(2)
                        .HasColumnType("TEXT")
                        .HasColumnName("Edition");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT")
                        .HasColumnName("Name");

                    // TpStart and TpEnd are independent integers, and the model places no
                    // constraint between them.
                    b.Property<int>("TpEnd")
                        .HasColumnType("INTEGER")
                        .HasColumnName("TpEnd");

                    b.Property<int>("TpStart")
                        .HasColumnType("INTEGER")
                        .HasColumnName("TpStart");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("SoiEditionId");

                    b.ToTable("SoiEdition");
                });

            // HopsetDefinitionId is nullable and, like EpId, is a plain integer with no
            // relationship configured. A group can therefore exist without a hopset, and an id
            // with no matching SoiHopsetDefinition row is not rejected by the database.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiEpShareGroupEntity", b =>
                {
                    b.Property<int>("EpShareGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // Non-nullable integer with no foreign key or index, so its meaning and range
                    // are enforced only by the code that sets it.
                    b.Property<int>("EpId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("HopsetDefinitionId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<int>("NetType")
                        .HasColumnType("INTEGER");

                    // TskName is required and limited to 16 characters in the model, half the 32
                    // allowed for Name.
                    b.Property<string>("TskName")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("EpShareGroupId");

                    b.ToTable("SoiEpShareGroup");
                });

            // Keeps the channel list as JSON in ChannelsJson alongside ChannelCount and
            // SourceText. The schema links none of these columns, so changing one does not change
            // the others unless code updates them together.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiFrequencyResourceEntity", b =>
                {
                    b.Property<int>("FrequencyResourceId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ChannelCount")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ChannelsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    // This is the largest declared text limit in the model. As with the other
                    // limits, it lives in model metadata only; the TEXT column does not cap it.
                    b.Property<string>("SourceText")
                        .IsRequired()
                        .HasMaxLength(65536)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("FrequencyResourceId");

                    b.ToTable("SoiFrequencyResource");
                });

            // Hopset data is held as a required BLOB in Cells, with counts, flags and ids beside
            // it. FrequencyResourceId is an integer with no relationship, so it is not constrained
            // to an existing SoiFrequencyResource row.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiHopsetDefinitionEntity", b =>
                {
                    b.Property<int>("HopsetDefinitionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ActiveCommonCount")
                        .HasColumnType("INTEGER");

                    // Required byte array, so a definition cannot be saved with Cells null. An
                    // empty array still satisfies the NOT NULL rule.
                    b.Property<byte[]>("Cells")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("FrequencyResourceId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Generation")
                        .HasColumnType("INTEGER");

                    // The SQLite provider maps bool to INTEGER, so raw SQL sees L7Used and L8Used
                    // as 0 for false and 1 for true.
                    b.Property<bool>("L7Used")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("L8Used")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LockoutWordCount")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    // NetId and TargetDefinition are plain integers with no index or relationship,
                    // so lookups on them scan the table.
                    b.Property<int>("NetId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TargetDefinition")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("HopsetDefinitionId");

                    b.ToTable("SoiHopsetDefinition");
                });

            // Minimal named BLOB store holding only Name, Data and the two timestamps. No Soi
            // table indexes its Name, so duplicate names are allowed here and in the other Soi
            // tables.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiLoadsetEntity", b =>
                {
                    b.Property<int>("SoiLoadsetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // The Data column name is set explicitly but matches the property name, so raw
                    // SQL uses Data.
                    b.Property<byte[]>("Data")
                        .IsRequired()
                        .HasColumnType("BLOB")
                        .HasColumnName("Data");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT")
                        .HasColumnName("Name");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("SoiLoadsetId");

                    b.ToTable("SoiLoadset");
                });

            // Rows carry DayOfMonth and RowIndex as plain integers with no range check or unique
            // index. Two rows with the same day and row index can coexist, and a DayOfMonth of 0
            // or 40 is stored as given.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiMwodEntity", b =>
                {
                    b.Property<int>("SoiMwodId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("DayOfMonth")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<int>("RowIndex")
                        .HasColumnType("INTEGER");

                    // Required JSON text. SourceText below is limited to 256 characters in the
                    // model, far below SoiFrequencyResource's 65536.
                    b.Property<string>("SegmentsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SourceText")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("SoiMwodId");

                    b.ToTable("SoiMwod");
                });

            // Lookup table whose key has no ValueGeneratedOnAdd, so every id is supplied
            // explicitly, as the seed rows below do. Edition.ALC and KMID.ALC store these ids as
            // their foreign keys.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.AccountingLegendCode", b =>
                {
                    b.Property<int>("AccountingLegendCodeId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.HasKey("AccountingLegendCodeId");

                    // Names are unique, so adding a code under an existing name such as ALC 1
                    // fails even if its id is new.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("AccountingLegendCodes");

                    // Seeded ids are 0, 1, 2, 4, 6 and 7, with no 3 or 5. An Edition or KMID with
                    // ALC 3 therefore has no matching row and violates the foreign key, while an
                    // ALC left at the int default of 0 points at the NA row. HasData rows are part
                    // of the model, so editing one here makes the next migration update that row.
                    b.HasData(
                        new
                        {
                            AccountingLegendCodeId = 0,
                            Description = "Not Applicable",
                            Name = "NA"
                        },
                        new
                        {
                            AccountingLegendCodeId = 1,
                            Description = "Accounting Legend Code 1",
                            Name = "ALC 1"
                        },
                        new
                        {
                            AccountingLegendCodeId = 2,
                            Description = "Accounting Legend Code 2",
                            Name = "ALC 2"
                        },
                        new
                        {
                            AccountingLegendCodeId = 4,
                            Description = "Accounting Legend Code 4",
                            Name = "ALC 4"
                        },
                        new
                        {
                            AccountingLegendCodeId = 6,
                            Description = "Accounting Legend Code 6",
                            Name = "ALC 6"
                        },
                        new
                        {
                            AccountingLegendCodeId = 7,
                            Description = "Accounting Legend Code 7",
                            Name = "ALC 7"
                        });
                });

            // Messages that belong to a Tier3Payload through the required Tier3PayloadId
            // configured further down. Most text columns are required, so saving a message with
            // any of them null fails.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.BenignFillMessage", b =>
                {
                    b.Property<int>("BenignFillMessageId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The explicit column name matches the property, and the KMIDContentEncoding
                    // column further down follows the same pattern.
                    b.Property<string>("ContentEncoding")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ContentEncoding");

                    b.Property<string>("Data")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // DataSize, KMIDSize and PDUSize are stored integers beside the text they
                    // describe. Nothing in the schema derives them from that text or checks them
                    // against it.
                    b.Property<int>("DataSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DisplayKMID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("KMID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("KMIDContentEncoding")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("KMIDContentEncoding");

                    b.Property<int>("KMIDSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("LMDKPID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("MessageType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PDUSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TextID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("Tier3PayloadId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TransactionNumber")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // UID is a plain integer with no unique index, so several messages may share
                    // the same value.
                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UniversalID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("BenignFillMessageId");

                    // Index on the foreign key, so the cascade delete from Tier3Payload can find a
                    // payload's messages without scanning the table.
                    b.HasIndex("Tier3PayloadId");

                    b.ToTable("BenignFillMessage");
                });

            // Four seeded caveats whose ids, 0 to 3, match the two-bit patterns 00 to 11 named in
            // their descriptions. Edition.CaveatId references them optionally.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Caveat", b =>
                {
                    // No ValueGeneratedOnAdd, so ids are assigned explicitly, and the seeded
                    // values are the only rows unless code inserts more with fresh ids.
                    b.Property<int>("CaveatId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.HasKey("CaveatId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Caveats");

                    // Each id equals the binary value in its description; for example, id 2 is
                    // binary 10 and id 3 is binary 11, so the id and the two-bit value listed in
                    // the description are the same number.
                    b.HasData(
                        new
                        {
                            CaveatId = 0,
                            Description = "N/A - Backward Compatibility (bits: 00)",
                            Name = "N/A - Backward Compatibility"
                        },
                        new
                        {
                            CaveatId = 1,
                            Description = "CRYPTO (bits: 01)",
                            Name = "CRYPTO"
                        },
                        new
                        {
                            CaveatId = 2,
                            Description = "NON-CRYPTO (bits: 10)",
                            Name = "NON-CRYPTO"
                        },
                        new
                        {
                            CaveatId = 3,
                            Description = "RESERVED (bits: 11)",
                            Name = "RESERVED"
                        });
                });

            // Seeded classification levels with ids 0 to 5. Edition.Classification and
            // KMID.OperationalClass both point here, but the relationship blocks below give them
            // different delete rules.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Classification", b =>
                {
                    b.Property<int>("ClassificationId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.HasKey("ClassificationId");

                    // The unique index on Name keeps each level's label distinct, so a second
                    // Secret row is rejected even under a new id.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Classifications");

                    // Id 0 is NA, so an Edition or KMID whose classification int is never set
                    // references this row rather than failing its foreign key.
                    b.HasData(
                        new
                        {
                            ClassificationId = 0,
                            Description = "NA",
                            Name = "NA"
                        },
                        new
                        {
                            ClassificationId = 1,
                            Description = "Unclassified information",
                            Name = "Unclassified"
                        },
                        new
                        {
                            ClassificationId = 2,
                            Description = "Confidential information",
                            Name = "Confidential"
                        },
                        new
                        {
                            ClassificationId = 3,
                            Description = "Secret information",
                            Name = "Secret"
                        },
                        new
                        {
                            ClassificationId = 4,
                            Description = "Top Secret information",
                            Name = "Top Secret"
                        },
                        new
                        {
                            ClassificationId = 5,
                            Description = "Restricted information",
                            Name = "Restricted"
                        });
                });

            // Editions tie a ShortTitle to its lookup codes. ALC, Classification, KeyUse and
            // NATOOwnership are required int foreign keys into the seeded lookups, CaveatId is
            // optional, and the rest are plain data. Dates and durations are kept as strings, so
            // the schema does not check their format.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    b.Property<int>("EditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The int property ALC is itself the foreign key into AccountingLegendCodes;
                    // its navigation is a separately named property configured below.
                    b.Property<int>("ALC")
                        .HasColumnType("INTEGER");

                    // Nullable, so an edition may have no caveat. Free-text caveats are kept
                    // separately in EditionCaveat rows, which are not tied to this column.
                    b.Property<int?>("CaveatId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Classification")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CryptoDuration")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("CryptoUnits")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EditionName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Required text, with the same rule for SupersessionDate. Any non-null string
                    // is accepted, including one that is not a date.
                    b.Property<string>("EffectiveDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // EquipType and Release are optional text here, whereas KMID declares Release
                    // as required.
                    b.Property<string>("EquipType")
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipType");

                    b.Property<int>("HandlingRestriction")
                        .HasColumnType("INTEGER")
                        .HasColumnName("HandlingRestriction");

                    // bool stored as INTEGER 0 or 1 under the explicitly named column
                    // IsForeignReleaseable.
                    b.Property<bool>("IsForeignReleaseable")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IsForeignReleaseable");

                    b.Property<int>("IssueFillControl")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IssueFillControl");

                    // A single char, stored by the SQLite provider as one-character TEXT.
                    b.Property<char>("KeyPurpose")
                        .HasColumnType("TEXT")
                        .HasColumnName("KeyPurpose");

                    b.Property<int>("KeyUse")
                        .HasColumnType("INTEGER");

                    // NATOOwnership is the foreign key into Ownerships, even though its name
                    // differs from the principal's key name OwnershipId.
                    b.Property<int>("NATOOwnership")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Register")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Release")
                        .HasColumnType("TEXT")
                        .HasColumnName("Release");

                    // Required foreign key to ShortTitle. A short title may have many editions,
                    // since this column is not unique.
                    b.Property<int>("ShortTitleId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SupersessionDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SupersessionDuration")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("SupersessionUnits")
                        .HasColumnType("INTEGER");

                    b.HasKey("EditionId");

                    // One index per foreign-key column, so deleting or looking up a referenced
                    // lookup row or short title finds its editions without a table scan.
                    b.HasIndex("ALC");

                    b.HasIndex("CaveatId");

                    b.HasIndex("Classification");

                    b.HasIndex("KeyUse");

                    b.HasIndex("NATOOwnership");

                    b.HasIndex("ShortTitleId");

                    b.ToTable("Edition");
                });

            // Child rows holding one free-text caveat each against an edition. They are deleted
            // together with their Edition through the cascade configured further down.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.EditionCaveat", b =>
                {
                    b.Property<int>("EditionCaveatId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Caveat")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Required foreign key, indexed below so that an edition's caveats can be
                    // loaded or cascade-deleted efficiently.
                    b.Property<int>("EditionId")
                        .HasColumnType("INTEGER");

                    b.HasKey("EditionCaveatId");

                    b.HasIndex("EditionId");

                    b.ToTable("EditionCaveat");
                });

            // Wide record linked one-to-one to a ShortTitle. Most text columns are required, so
            // inserting a KMID with any of them null fails with a NOT NULL error. ALC, KeyUse and
            // OperationalClass are foreign keys into the seeded lookups, with Restrict delete
            // rules configured further down.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMID", b =>
                {
                    b.Property<int>("KMIDId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Foreign key into AccountingLegendCodes, with the same gaps as on Edition: an
                    // ALC of 3 or 5 has no matching row.
                    b.Property<int>("ALC")
                        .HasColumnType("INTEGER");

                    b.Property<string>("AddInfoLine1")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("AddInfoLine2")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Class6Code")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ContentEncoding")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ContentEncoding");

                    b.Property<string>("CurrentUniversal")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DAOCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // EncryptedKey is a TEXT column, so whatever is saved must already be a
                    // string. EncryptedKeySize is kept separately as an integer.
                    b.Property<string>("EncryptedKey")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("EncryptedKeySize")
                        .HasColumnType("INTEGER");

                    b.Property<int>("EncryptionType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EquipmentType")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipmentType");

                    b.Property<string>("ExpirationDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("FreeFormID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("HandlingRestriction")
                        .HasColumnType("INTEGER");

                    b.Property<int>("IssueFillControl")
                        .HasColumnType("INTEGER");

                    b.Property<string>("KMIDValue")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("KMIDValue");

                    // Single char stored as TEXT. Unlike Edition.KeyPurpose, it has no explicit
                    // column name.
                    b.Property<char>("KeyPurpose")
                        .HasColumnType("TEXT");

                    b.Property<string>("KeySeedOpAttr")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("KeySource")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyStatus")
                        .HasColumnType("INTEGER");

                    // KeyType, KeySource and KeyStatus are plain integers here; no relationship
                    // below links KMID to the KeyTypes or KeyStatuses lookups.
                    b.Property<int>("KeyType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyTypeLevel")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyUse")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NextUniversal")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // OperationalClass is the foreign key into Classifications. The name differs,
                    // so the relationship below names it explicitly.
                    b.Property<int>("OperationalClass")
                        .HasColumnType("INTEGER");

                    b.Property<string>("PartitionCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Release")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("Releaseable")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ShortTitleId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SystemData")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // bool stored as INTEGER, so raw SQL sees a test key as 1.
                    b.Property<bool>("TestKey")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TextID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.HasKey("KMIDId");

                    // ALC, KeyUse and OperationalClass are indexed so that the Restrict checks on
                    // deleting a lookup row can find referencing KMIDs quickly.
                    b.HasIndex("ALC");

                    b.HasIndex("KeyUse");

                    b.HasIndex("OperationalClass");

                    // Unique, which makes the ShortTitle link one-to-one: a short title can have
                    // at most one KMID, and a second KMID with the same ShortTitleId is rejected.
                    b.HasIndex("ShortTitleId")
                        .IsUnique();

                    b.ToTable("KMID");
                });

            // Free-text caveats attached to a KMID, one per row. Like EditionCaveat, they
            // cascade-delete with their owner.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMIDCaveat", b =>
                {
                    b.Property<int>("KMIDCaveatId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Caveat")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("KMIDId")
                        .HasColumnType("INTEGER");

                    b.HasKey("KMIDCaveatId");

                    b.HasIndex("KMIDId");

                    b.ToTable("KMIDCaveat");
                });

            // Keys are the root that ShortTitles and a Tier3Payload hang from. KeyId is
            // database-generated, yet two rows are seeded with ids 1 and 2, so newly inserted keys
            // receive ids above those.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Key", b =>
                {
                    b.Property<int>("KeyId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // A long maps to SQLite's 64-bit INTEGER, so the full Int64 range fits. A null
                    // value means no value rather than zero.
                    b.Property<long?>("EkmsUID")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EkmsUID");

                    b.Property<string>("IssueDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Optional text. KeySet declares a KeySetName column of its own, and no
                    // relationship ties the two.
                    b.Property<string>("KeySetName")
                        .HasColumnType("TEXT")
                        .HasColumnName("KeySetName");

                    b.Property<long?>("ReceivingEKMSUID")
                        .HasColumnType("INTEGER")
                        .HasColumnName("ReceivingEKMSUID");

                    b.Property<int?>("TRITransactionNumber")
                        .HasColumnType("INTEGER")
                        .HasColumnName("TRITransactionNumber");

                    b.HasKey("KeyId");

                    b.ToTable("Key");

                    // The seed rows set only the id and IssueDate, and every other column on Key
                    // is nullable, so these rows are valid with nothing else set.
                    b.HasData(
                        new
                        {
                            KeyId = 1,
                            IssueDate = "2024-11-30"
                        },
                        new
                        {
                            KeyId = 2,
                            IssueDate = "2024-12-15"
                        });
                });

            // Unlike on Key, EkmsUID and TRITransactionNumber are non-null here, and LeUID and
            // KeySetName are required. Each KeySet points at a Tier3Payload row through
            // Tier2PayloadId, as configured further down.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeySet", b =>
                {
                    b.Property<int>("KeySetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("EkmsUID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IssueDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("KeySetName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LeUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("TRITransactionNumber")
                        .HasColumnType("INTEGER");

                    // Required int foreign key. Despite the Tier2 in its name, the relationship
                    // below targets the Tier3Payload table.
                    b.Property<int>("Tier2PayloadId")
                        .HasColumnType("INTEGER");

                    b.HasKey("KeySetId");

                    // Indexed so that deleting a Tier3Payload can find the key sets it cascades
                    // to.
                    b.HasIndex("Tier2PayloadId");

                    b.ToTable("KeySet");
                });

            // Two seeded statuses that Segment.KeyStatus refers to. Because id 0 is FILLED, a
            // Segment whose KeyStatus int is never set is stored as FILLED rather than failing its
            // foreign key.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeyStatus", b =>
                {
                    b.Property<int>("KeyStatusId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.HasKey("KeyStatusId");

                    // Unique names, so a third status must use both a new id and a new name.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("KeyStatuses");

                    b.HasData(
                        new
                        {
                            KeyStatusId = 0,
                            Description = "Key is filled and ready for use",
                            Name = "FILLED"
                        },
                        new
                        {
                            KeyStatusId = 1,
                            Description = "Key has been issued to user",
                            Name = "ISSUED"
                        });
                });

            // Seeded key types whose ids run from 0 to 22 and then jump to 86, 87, 88, 99 and 100.
            // Segment.KeyType stores these numbers, so the ids, not the names, must stay stable. A
            // Segment with KeyType 23 or 50 has no matching row and violates the foreign key.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeyType", b =>
                {
                    b.Property<int>("KeyTypeId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.HasKey("KeyTypeId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("KeyTypes");

                    // The unique index above means a new key type cannot reuse an existing name
                    // such as TEK, even with a different id or description.
                    b.HasData(
                        new
                        {
                            KeyTypeId = 0,
                            Description = "Not Applicable",
                            Name = "N A"
                        },
                        new
                        {
                            KeyTypeId = 1,
                            Description = "Firefly Key",
                            Name = "FFK (Firefly)"
                        },
                        new
                        {
                            KeyTypeId = 2,
                            Description = "Key Encryption Key",
                            Name = "KEK"
                        },
                        new
                        {
                            KeyTypeId = 3,
                            Description = "Key Protection Key",
                            Name = "KPK"
                        },
                        new
                        {
                            KeyTypeId = 4,
                            Description = "Master Session Key",
                            Name = "MSK"
                        },
                        new
                        {
                            KeyTypeId = 5,
                            Description = "Quarterly Key Encryption Key",
                            Name = "QKEK"
                        },
                        new
                        {
                            KeyTypeId = 6,
                            Description = "Traffic Encryption Key",
                            Name = "TEK"
                        },
                        new
                        {
                            KeyTypeId = 7,
                            Description = "Transmission Security Key",
                            Name = "TSK"
                        },
                        new
                        {
                            KeyTypeId = 8,
                            Description = "Transient Key Encryption Key",
                            Name = "TRKEK"
                        },
                        new
                        {
                            KeyTypeId = 9,
                            Description = "Initial Key Encryption Key",
                            Name = "IKEK"
                        },
                        new
                        {
                            KeyTypeId = 10,
                            Description = "Seed Key",
                            Name = "SEED"
                        },
                        new
                        {
                            KeyTypeId = 11,
                            Description = "ICOM Transmission Security Key",
                            Name = "ICOM TSK"
                        },
                        new
                        {
                            KeyTypeId = 12,
                            Description = "Non-ICOM Transmission Security Key",
                            Name = "NON ICOM TSK"
                        },
                        new
                        {
                            KeyTypeId = 13,
                            Description = "Word of the Day",
                            Name = "WOD"
                        },
                        new
                        {
                            KeyTypeId = 14,
                            Description = "Monthly Word of the Day",
                            Name = "MWOD"
                        },
                        new
                        {
                            KeyTypeId = 15,
                            Description = "Training Word of the Day",
                            Name = "TRAINING WOD"
                        },
                        new
                        {
                            KeyTypeId = 16,
                            Description = "Thornton One-Time Authentication Request Key Encryption Key",
                            Name = "THORNTON OTAR KEK"
                        },
                        new
                        {
                            KeyTypeId = 17,
                            Description = "Thornton Key Encryption Key Paper Tape",
                            Name = "THORNTON KEK PAPER TAPE"
                        },
                        new
                        {
                            KeyTypeId = 18,
                            Description = "DTD GOE-2 Traffic Encryption Key",
                            Name = "DTD GOE-2 TEK"
                        },
                        new
                        {
                            KeyTypeId = 19,
                            Description = "DTD GOE-2 Key Encryption Key",
                            Name = "DTD GOE-2 KEK"
                        },
                        new
                        {
                            KeyTypeId = 20,
                            Description = "Usable GOE-2 Traffic Encryption Key",
                            Name = "USABLE GOE-2 TEK"
                        },
                        new
                        {
                            KeyTypeId = 21,
                            Description = "Usable GOE-2 Key Encryption Key",
                            Name = "USABLE GOE-2 KEK"
                        },
                        new
                        {
                            KeyTypeId = 22,
                            Description = "Authentication Encryption Key",
                            Name = "AEK"
                        },
                        new
                        {
                            KeyTypeId = 86,
                            Description = "ICOM Hopset",
                            Name = "ICOM HOPSET"
                        },
                        new
                        {
                            KeyTypeId = 87,
                            Description = "Non-ICOM Hopset",
                            Name = "NON-ICOM HOPSET"
                        },
                        new
                        {
                            KeyTypeId = 88,
                            Description = "Lockout Key",
                            Name = "Lockout"
                        },
                        new
                        {
                            KeyTypeId = 99,
                            Description = "Cue Frequency Key",
                            Name = "CUE-FREQ"
                        },
                        new
                        {
                            KeyTypeId = 100,
                            Description = "SC Frequency Key",
                            Name = "SC-FREQ"
                        });
                });

            // Seeded uses with ids 0 to 11, referenced by Edition.KeyUse and KMID.KeyUse. Ids 0 to
            // 8 carry the same meanings as in KeyTypes, but from 9 on they differ; for example, 9
            // is EFK here and IKEK there. A value taken from one column therefore cannot be reused
            // in the other.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeyUse", b =>
                {
                    b.Property<int>("KeyUseId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.HasKey("KeyUseId");

                    // Unique names: TrKEK here and TRKEK in KeyTypes are separate rows in separate
                    // tables, so neither constrains the other.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("KeyUses");

                    b.HasData(
                        new
                        {
                            KeyUseId = 0,
                            Description = "Not Applicable",
                            Name = "NA"
                        },
                        new
                        {
                            KeyUseId = 1,
                            Description = "Firefly Key",
                            Name = "FFK"
                        },
                        new
                        {
                            KeyUseId = 2,
                            Description = "Key Encryption Key",
                            Name = "KEK"
                        },
                        new
                        {
                            KeyUseId = 3,
                            Description = "Key Protection Key",
                            Name = "KPK"
                        },
                        new
                        {
                            KeyUseId = 4,
                            Description = "Master Session Key",
                            Name = "MSK"
                        },
                        new
                        {
                            KeyUseId = 5,
                            Description = "Quarterly Key Encryption Key",
                            Name = "QKEK"
                        },
                        new
                        {
                            KeyUseId = 6,
                            Description = "Traffic Encryption Key",
                            Name = "TEK"
                        },
                        new
                        {
                            KeyUseId = 7,
                            Description = "Transmission Security Key",
                            Name = "TSK"
                        },
                        new
                        {
                            KeyUseId = 8,
                            Description = "Transient Key Encryption Key",
                            Name = "TrKEK"
                        },
                        new
                        {
                            KeyUseId = 9,
                            Description = "Emergency Firefly Key",
                            Name = "EFK"
                        },
                        new
                        {
                            KeyUseId = 10,
                            Description = "Emergency Backup Firefly Key",
                            Name = "EBFK"
                        },
                        new
                        {
                            KeyUseId = 11,
                            Description = "Authentication Encryption Key",
                            Name = "AEK"
                        });
                });

            // Tag records attached to segments. SegmentId ties each row to a Segment and cascades
            // on delete, and the many int columns hold codes that the schema does not constrain.
            // Every text column here is nullable.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MIDSJTRS", b =>
                {
                    b.Property<int>("MIDSJTRSID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // AssignedEqUID and UID are plain integers with no index or uniqueness, so
                    // repeated values are stored as given.
                    b.Property<int>("AssignedEqUID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("AssignedLocationName")
                        .HasColumnType("TEXT");

                    b.Property<int>("CISAffAlgorithm")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CISAffCryptoDevice")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Compartment")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ECUKEKID")
                        .HasColumnType("TEXT");

                    b.Property<int>("KeyEffControlMethod")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyEffCryptoPeriod")
                        .HasColumnType("INTEGER");

                    b.Property<string>("KeyEffStartTime")
                        .HasColumnType("TEXT");

                    b.Property<int>("KeyEffStartTimeRule")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyFunction")
                        .HasColumnType("INTEGER");

                    b.Property<string>("KeySlot")
                        .HasColumnType("TEXT");

                    b.Property<int>("MidsJtrsClassification")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SegmentId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SegmentUID")
                        .HasColumnType("TEXT");

                    b.Property<int>("SourceTagDataFormat")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UpdateCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UpdateMethod")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UpdateRule")
                        .HasColumnType("INTEGER");

                    b.Property<int>("WaveformAff")
                        .HasColumnType("INTEGER");

                    b.Property<string>("WaveformInstanceID")
                        .HasColumnType("TEXT");

                    b.HasKey("MIDSJTRSID");

                    // Indexed foreign key, so deleting a Segment can find its tag rows for the
                    // cascade.
                    b.HasIndex("SegmentId");

                    b.ToTable("MIDSJTRS");
                });

            // Seeded material types with ids 0 to 3. ShortTitle.MaterialType is a required int
            // foreign key to them, so a value left at 0 points at the Aid row.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MaterialType", b =>
                {
                    b.Property<int>("MaterialTypeId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.HasKey("MaterialTypeId");

                    // The unique index on Name, as on the other lookups, rejects a second row with
                    // an existing name.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("MaterialTypes");

                    b.HasData(
                        new
                        {
                            MaterialTypeId = 0,
                            Description = "Educational aid materials",
                            Name = "Aid"
                        },
                        new
                        {
                            MaterialTypeId = 1,
                            Description = "Equipment and hardware materials",
                            Name = "Equipment"
                        },
                        new
                        {
                            MaterialTypeId = 2,
                            Description = "Modern educational materials",
                            Name = "Modern"
                        },
                        new
                        {
                            MaterialTypeId = 3,
                            Description = "Traditional educational materials",
                            Name = "Traditional"
                        });
                });

            // Top-level plan that owns MissionPlanGroup rows. Deleting a plan cascades to all of
            // its groups through MissionPlanId.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlan", b =>
                {
                    b.Property<int>("MissionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("MissionId");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("Description");

                    b.Property<string>("EquipmentProfile")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipmentProfile");

                    b.Property<string>("MissionName")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("MissionName");

                    b.HasKey("MissionId");

                    b.ToTable("MissionPlan");
                });

            // Each group refers to six edition and short-title pairs, BTEK, EFEK, GPS, KS0, MKEK
            // and WKEK, plus an optional WII and its required MissionPlan. Only the BTEK and WKEK
            // pairs are required; the other four pairs and the WII link are nullable.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    b.Property<int>("MissionPlanGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The property BTEKEditionId is stored in column BTEKEdition, and the BTEK
                    // short title and the KS0 and WKEK pairs drop the Id suffix in the same way.
                    // The EFEK, GPS and MKEK columns keep the suffix, so raw SQL must use the
                    // column names shown here.
                    b.Property<int>("BTEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKEdition");

                    b.Property<int>("BTEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKShortTitle");

                    b.Property<string>("CvllValues")
                        .HasColumnType("TEXT")
                        .HasColumnName("CvllValues");

                    b.Property<int?>("EFEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EFEKEditionId");

                    b.Property<int?>("EFEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EFEKShortTitleId");

                    // The property EncryptionType is stored in a column named Encryption. It is
                    // required text here, unlike the integer EncryptionType on KMID and Segment.
                    b.Property<string>("EncryptionType")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("Encryption");

                    b.Property<string>("EndDate")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("EndDate");

                    // Optional BLOB, so a group may carry no GPS data. GPSEditionId and
                    // GPSShortTitleId below are separate optional links.
                    b.Property<byte[]>("GPSData")
                        .HasColumnType("BLOB")
                        .HasColumnName("GPSData");

                    b.Property<int?>("GPSEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("GPSEditionId");

                    b.Property<int?>("GPSShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("GPSShortTitleId");

                    b.Property<int?>("KS0EditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("KS0Edition");

                    b.Property<int?>("KS0ShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("KS0ShortTitle");

                    b.Property<int?>("MKEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MKEKEditionId");

                    b.Property<int?>("MKEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("MKEKShortTitleId");

                    b.Property<string>("MissionCVLL")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("MissionCVLL");

                    // Required foreign key to MissionPlan with no explicit column name, unlike
                    // most columns in this table.
                    b.Property<int>("MissionPlanId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("StartDate")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("StartDate");

                    b.Property<int>("WKEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WKEKEdition");

                    b.Property<int>("WKEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WKEKShortTitle");

                    // Optional link to a WII row. WiiValues beside it is free text that the schema
                    // does not tie to this link.
                    b.Property<int?>("WiiId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("WiiValues")
                        .HasColumnType("TEXT")
                        .HasColumnName("WiiValues");

                    b.HasKey("MissionPlanGroupId");

                    // Each foreign-key column has its own index, so deleting any referenced
                    // Edition, ShortTitle, plan or WII row finds the affected groups without
                    // scanning.
                    b.HasIndex("BTEKEditionId");

                    b.HasIndex("BTEKShortTitleId");

                    b.HasIndex("EFEKEditionId");

                    b.HasIndex("EFEKShortTitleId");

                    b.HasIndex("GPSEditionId");

                    b.HasIndex("GPSShortTitleId");

                    b.HasIndex("KS0EditionId");

                    b.HasIndex("KS0ShortTitleId");

                    b.HasIndex("MKEKEditionId");

                    b.HasIndex("MKEKShortTitleId");

                    b.HasIndex("MissionPlanId");

                    b.HasIndex("WKEKEditionId");

                    b.HasIndex("WKEKShortTitleId");

                    b.HasIndex("WiiId");

                    b.ToTable("MissionPlanGroup");
                });

            // Seeded ownership codes 0 to 4. In this model, only Edition.NATOOwnership points
            // here.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Ownership", b =>
                {
                    b.Property<int>("OwnershipId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.HasKey("OwnershipId");

                    // Unique names, so NATO and NATO REL are distinct rows and a duplicate of
                    // either is rejected.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Ownerships");

                    b.HasData(
                        new
                        {
                            OwnershipId = 0,
                            Description = "Not Applicable",
                            Name = "NA"
                        },
                        new
                        {
                            OwnershipId = 1,
                            Description = "NATO owned",
                            Name = "NATO"
                        },
                        new
                        {
                            OwnershipId = 2,
                            Description = "NATO Releasable",
                            Name = "NATO REL"
                        },
                        new
                        {
                            OwnershipId = 3,
                            Description = "COSMIC owned",
                            Name = "COSMIC"
                        },
                        new
                        {
                            OwnershipId = 4,
                            Description = "COSMIC Releasable",
                            Name = "COSMIC REL"
                        });
                });

            // Segments belong to an Edition and carry a KeyType and a KeyStatus as required
            // foreign keys into the seeded lookups. SegmentHash is a required BLOB, and the
            // Encryptor text columns are optional.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Segment", b =>
                {
                    b.Property<int>("SegmentId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ContentEncoding")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ContentType")
                        .HasColumnType("TEXT")
                        .HasColumnName("ContentType");

                    // Required foreign key to Edition, so every segment has an edition; deleting
                    // that edition deletes the segment.
                    b.Property<int>("EditionId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EncryptedKey")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("EncryptedKeySize")
                        .HasColumnType("INTEGER");

                    b.Property<int>("EncryptionType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EncryptorEdition")
                        .HasColumnType("TEXT")
                        .HasColumnName("EncryptorEdition");

                    b.Property<string>("EncryptorRegister")
                        .HasColumnType("TEXT")
                        .HasColumnName("EncryptorRegister");

                    b.Property<int>("EncryptorSegment")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EncryptorShortTitle")
                        .HasColumnType("TEXT")
                        .HasColumnName("EncryptorShortTitle");

                    b.Property<string>("EncryptorTextID")
                        .HasColumnType("TEXT")
                        .HasColumnName("EncryptorTextID");

                    b.Property<int>("KeySource")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyStatus")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Number")
                        .HasColumnType("INTEGER");

                    // long stored as 64-bit INTEGER, wider than the int Number and
                    // EncryptorSegment columns beside it.
                    b.Property<long>("RegisterNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SegmentData")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SegmentEffectiveDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SegmentExpirationDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Required byte array. A segment cannot be saved with a null hash, although
                    // the schema does not check the array's length.
                    b.Property<byte[]>("SegmentHash")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("SegmentName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("SegmentType")
                        .HasColumnType("INTEGER");

                    // The explicit column names Size and SystemInfoBind match the property names,
                    // so raw SQL uses the same words.
                    b.Property<int>("Size")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Size");

                    b.Property<int>("SystemInfoBind")
                        .HasColumnType("INTEGER")
                        .HasColumnName("SystemInfoBind");

                    b.Property<string>("TextID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.HasKey("SegmentId");

                    b.HasIndex("EditionId");

                    // KeyStatus and KeyType are indexed because both are foreign keys whose
                    // cascade deletes must find the segments they affect.
                    b.HasIndex("KeyStatus");

                    b.HasIndex("KeyType");

                    b.ToTable("Segment");
                });

            // A short title can belong to a Key, a KeySet, both or neither, since both foreign
            // keys are nullable; MaterialType is required. Editions and at most one KMID hang from
            // each short title through the relationships configured below.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", b =>
                {
                    b.Property<int>("ShortTitleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Nullable foreign key to Key. Short titles with a null KeyId are untouched
                    // when any Key is deleted.
                    b.Property<int?>("KeyId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("KeySetId")
                        .HasColumnType("INTEGER");

                    // Required int foreign key into MaterialTypes, so a value outside 0 to 3, or
                    // outside any ids inserted later, violates the constraint.
                    b.Property<int>("MaterialType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NationalShortTitle")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("ShortTitleId");

                    b.HasIndex("KeyId");

                    b.HasIndex("KeySetId");

                    b.HasIndex("MaterialType");

                    b.ToTable("ShortTitle");
                });

            // Payload rows optionally linked to one Key. The unique index on the nullable KeyId
            // allows any number of payloads with no key, because SQLite treats NULLs as distinct
            // in unique indexes, but at most one payload per key.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", b =>
                {
                    b.Property<int>("Tier3PayloadId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // CreatedDate and Timestamp are required strings rather than DateTime values,
                    // so their format is not checked by the schema.
                    b.Property<string>("CreatedDate")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("CreatedDate");

                    b.Property<string>("Destination")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int?>("KeyId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Origin")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("PayloadData")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("PayloadData");

                    b.Property<int>("PayloadFormat")
                        .HasColumnType("INTEGER")
                        .HasColumnName("PayloadFormat");

                    b.Property<string>("PayloadName")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("PayloadName");

                    b.Property<int>("PayloadType")
                        .HasColumnType("INTEGER")
                        .HasColumnName("PayloadType");

                    b.Property<string>("Timestamp")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Stored as REAL, so versions compare as floating-point numbers; 1.10 and 1.1
                    // are the same value, and 1.10 sorts below 1.9.
                    b.Property<double>("Version")
                        .HasColumnType("REAL");

                    b.HasKey("Tier3PayloadId");

                    // Unique index on KeyId, which backs the one-to-one relationship with Key
                    // configured further down.
                    b.HasIndex("KeyId")
                        .IsUnique();

                    b.ToTable("Tier3Payload");
                });

            // The key WiiId is neither generated nor seeded here, so each insert must supply it.
            // Value is unique and limited to 16 characters, the same limit as the WiiValue and
            // WiiOverride columns elsewhere.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.WII", b =>
                {
                    b.Property<int>("WiiId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WiiId");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("TEXT")
                        .HasColumnName("Description");

                    // bool stored as INTEGER 0 or 1 under the explicit column name IsHardcoded.
                    b.Property<bool>("IsHardcoded")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IsHardcoded");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("Value");

                    b.HasKey("WiiId");

                    // Unique Value, so two WII rows cannot share a value even if their ids and
                    // descriptions differ.
                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("WII");
                });

            // From here on, the blocks reopen entity types already declared above to add
            // relationships. They add no columns, and each HasForeignKey names a property declared
            // in the matching property block. Here, deleting a Tier3Payload deletes its
            // BenignFillMessage rows, and a message cannot be saved without a valid payload id.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.BenignFillMessage", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier3Payload")
                        .WithMany("BenignFillMessage")
                        .HasForeignKey("Tier3PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Navigation calls only register reference properties already set up by
                    // HasOne; they add no columns or constraints.
                    b.Navigation("Tier3Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    // Cascading from a lookup row: deleting an AccountingLegendCode deletes every
                    // Edition using it, then those editions' caveats and segments, and any
                    // MissionPlanGroup whose BTEK or WKEK edition it was. A code also used by a
                    // KMID cannot be deleted at all, because KMID's relationship below is
                    // Restrict.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.AccountingLegendCode", "AccountingLegendCodeNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("ALC")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional, with no navigation on Edition and no OnDelete. EF Core's default
                    // for a nullable key therefore applies: tracked editions get CaveatId set to
                    // null when their Caveat is deleted, while the database neither cascades nor
                    // nulls untracked rows.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Caveat", null)
                        .WithMany("Editions")
                        .HasForeignKey("CaveatId");

                    // Edition's int Classification column is the foreign key here, with a
                    // separately named navigation. Deleting a Classification deletes its editions
                    // unless a KMID's Restrict rule blocks the delete first.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Classification", "ClassificationNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("Classification")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeyUse", "KeyUseNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("KeyUse")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // NATOOwnership points at the Ownership key, and deleting an Ownership row
                    // cascades to the editions that use it.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Ownership", "OwnershipNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("NATOOwnership")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Deleting a ShortTitle removes its editions and, through them, their
                    // segments, caveats and the tag rows of those segments.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "ShortTitle")
                        .WithMany("Edition")
                        .HasForeignKey("ShortTitleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("AccountingLegendCodeNavigation");

                    b.Navigation("ClassificationNavigation");

                    b.Navigation("KeyUseNavigation");

                    b.Navigation("OwnershipNavigation");

                    b.Navigation("ShortTitle");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.EditionCaveat", b =>
                {
                    // Required cascade: an EditionCaveat cannot exist without its Edition and is
                    // deleted with it.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "Edition")
                        .WithMany("EditionCaveats")
                        .HasForeignKey("EditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Edition");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMID", b =>
                {
                    // KMID's lookup links use Restrict rather than Cascade, and WithMany() names
                    // no inverse collection. A lookup row referenced by any KMID therefore cannot
                    // be deleted; for example, deleting KeyUse 6 fails while a KMID uses it, even
                    // though the Edition rule alone would have cascaded.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.AccountingLegendCode", "AccountingLegendCodeNavigation")
                        .WithMany()
                        .HasForeignKey("ALC")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeyUse", "KeyUseNavigation")
                        .WithMany()
                        .HasForeignKey("KeyUse")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // OperationalClass is the foreign key into Classifications, also under
                    // Restrict, so a classification level in use by a KMID stays in place.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Classification", "ClassificationNavigation")
                        .WithMany()
                        .HasForeignKey("OperationalClass")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // One-to-one with the dependent on the KMID side, so HasForeignKey names the
                    // KMID type explicitly. Deleting a ShortTitle deletes its KMID and, through
                    // the cascade below, that KMID's caveats.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "ShortTitle")
                        .WithOne("KMID")
                        .HasForeignKey("ReceivedKeyProcessorApp.Domain.Models.KMID", "ShortTitleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("AccountingLegendCodeNavigation");

                    b.Navigation("ClassificationNavigation");

                    b.Navigation("KeyUseNavigation");

                    b.Navigation("ShortTitle");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMIDCaveat", b =>
                {
                    // Required cascade from KMID to its free-text caveat rows.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KMID", "KMID")
                        .WithMany("KMIDCaveats")
                        .HasForeignKey("KMIDId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KMID");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeySet", b =>
                {
                    // The navigation named Tier2Payload targets Tier3Payload rows through
                    // Tier2PayloadId. Deleting that payload deletes the key set and then, through
                    // ShortTitle.KeySetId, its short titles together with their editions and KMID.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier2Payload")
                        .WithMany()
                        .HasForeignKey("Tier2PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier2Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MIDSJTRS", b =>
                {
                    // Required cascade, so tag rows disappear with their Segment, including when
                    // the segment itself is removed by an Edition, KeyType or KeyStatus cascade.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Segment", "Segment")
                        .WithMany("MIDSJTRS")
                        .HasForeignKey("SegmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Segment");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    // The BTEK and WKEK pairs are required and cascade. Deleting any one of those
                    // four referenced Edition or ShortTitle rows deletes the whole
                    // MissionPlanGroup.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "BTEKEdition")
                        .WithMany()
                        .HasForeignKey("BTEKEditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "BTEKShortTitle")
                        .WithMany()
                        .HasForeignKey("BTEKShortTitleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The EFEK, GPS, KS0 and MKEK pairs and the WII link are optional and give no
                    // OnDelete. The default for nullable keys applies: deleting the referenced row
                    // sets the key to null on tracked groups instead of deleting them, and
                    // untracked groups still referencing it make the database reject the delete.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "EFEKEdition")
                        .WithMany()
                        .HasForeignKey("EFEKEditionId");

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "EFEKShortTitle")
                        .WithMany()
                        .HasForeignKey("EFEKShortTitleId");

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "GPSEdition")
                        .WithMany()
                        .HasForeignKey("GPSEditionId");

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "GPSShortTitle")
                        .WithMany()
                        .HasForeignKey("GPSShortTitleId");

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "KS0Edition")
                        .WithMany()
                        .HasForeignKey("KS0EditionId");

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "KS0ShortTitle")
                        .WithMany()
                        .HasForeignKey("KS0ShortTitleId");

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "MKEKEdition")
                        .WithMany()
                        .HasForeignKey("MKEKEditionId");

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "MKEKShortTitle")
                        .WithMany()
                        .HasForeignKey("MKEKShortTitleId");

                    // WithMany names the MissionGroups collection that MissionPlan declares at the
                    // end of the method. Deleting a plan deletes its groups.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.MissionPlan", "MissionPlan")
                        .WithMany("MissionGroups")
                        .HasForeignKey("MissionPlanId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "WKEKEdition")
                        .WithMany()
                        .HasForeignKey("WKEKEditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "WKEKShortTitle")
                        .WithMany()
                        .HasForeignKey("WKEKShortTitleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional WII link with no delete rule and no inverse collection on WII.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.WII", "WII")
                        .WithMany()
                        .HasForeignKey("WiiId");

                    b.Navigation("BTEKEdition");

                    b.Navigation("BTEKShortTitle");

                    b.Navigation("EFEKEdition");

                    b.Navigation("EFEKShortTitle");

                    b.Navigation("GPSEdition");

                    b.Navigation("GPSShortTitle");

                    b.Navigation("KS0Edition");

                    b.Navigation("KS0ShortTitle");

                    b.Navigation("MKEKEdition");

                    b.Navigation("MKEKShortTitle");

                    b.Navigation("MissionPlan");

                    b.Navigation("WII");

                    b.Navigation("WKEKEdition");

                    b.Navigation("WKEKShortTitle");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Segment", b =>
                {
                    // Deleting an Edition, a KeyStatus or a KeyType deletes its segments and,
                    // through the tag cascade, their tag rows. For example, deleting KeyStatus 0
                    // would remove every FILLED segment.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "Edition")
                        .WithMany("Segment")
                        .HasForeignKey("EditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeyStatus", "KeyStatusNavigation")
                        .WithMany("Segments")
                        .HasForeignKey("KeyStatus")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeyType", "KeyTypeNavigation")
                        .WithMany("Segments")
                        .HasForeignKey("KeyType")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Edition");

                    b.Navigation("KeyStatusNavigation");

                    b.Navigation("KeyTypeNavigation");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", b =>
                {
                    // Optional but cascading: deleting a Key deletes the short titles with that
                    // KeyId, even though the column is nullable. Short titles whose KeyId is null
                    // are unaffected.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // KeySet link with no navigation on ShortTitle. Deleting a KeySet deletes its
                    // short titles, and with them their editions and KMID.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeySet", null)
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeySetId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Required cascade from MaterialType. Deleting a material type deletes every
                    // short title of that type and everything hanging from those short titles.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.MaterialType", "MaterialTypeNavigation")
                        .WithMany("ShortTitles")
                        .HasForeignKey("MaterialType")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Key");

                    b.Navigation("MaterialTypeNavigation");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", b =>
                {
                    // One-to-one with no navigation back on Key. Deleting a Key deletes its
                    // payload, which then deletes that payload's BenignFillMessage and KeySet
                    // rows. From there the deletion runs on to the KeySet's short titles, their
                    // editions and KMID, and their segments and tag rows.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithOne()
                        .HasForeignKey("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Key");
                });

            // The remaining blocks only declare collection or reference navigations on principal
            // types, each matching a name used in a WithMany or WithOne above. They add no columns
            // or keys.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.AccountingLegendCode", b =>
                {
                    b.Navigation("Editions");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Caveat", b =>
                {
                    b.Navigation("Editions");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Classification", b =>
                {
                    b.Navigation("Editions");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    // Edition exposes both its caveats and its segments. Both collections are
                    // filled from the EditionId foreign keys configured earlier.
                    b.Navigation("EditionCaveats");

                    b.Navigation("Segment");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMID", b =>
                {
                    b.Navigation("KMIDCaveats");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Key", b =>
                {
                    b.Navigation("ShortTitle");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeySet", b =>
                {
                    b.Navigation("ShortTitle");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeyStatus", b =>
                {
                    b.Navigation("Segments");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeyType", b =>
                {
                    b.Navigation("Segments");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeyUse", b =>
                {
                    b.Navigation("Editions");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MaterialType", b =>
                {
                    b.Navigation("ShortTitles");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlan", b =>
                {
                    b.Navigation("MissionGroups");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Ownership", b =>
                {
                    b.Navigation("Editions");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Segment", b =>
                {
                    b.Navigation("MIDSJTRS");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", b =>
                {
                    b.Navigation("Edition");

                    // Marks the KMID on the ShortTitle side of the one-to-one as required. The
                    // foreign key itself stays on KMID.ShortTitleId.
                    b.Navigation("KMID")
                        .IsRequired();
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", b =>
                {
                    // Collection matching the WithMany name in the BenignFillMessage relationship,
                    // so a payload's messages are reachable from the payload.
                    b.Navigation("BenignFillMessage");
                });
#pragma warning restore 612, 618
        }
    }
}
