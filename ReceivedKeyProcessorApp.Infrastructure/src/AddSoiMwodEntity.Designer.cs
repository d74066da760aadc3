using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ReceivedKeyProcessorApp.Infrastructure.Data;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    [DbContext(typeof(KeyContext))]
    [Migration("20261112231331_AddSoiMwodEntity")]
    partial class AddSoiMwodEntity
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This target model is what EF Core compares against the next model change to work out
            // the following migration. Hand edits here change what later migrations generate.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.8");

            // SettingKey is a string primary key with no value generation, so the caller must
            // supply a unique key for every setting row.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.ApplicationSetting", b =>
                {
                    b.Property<string>("SettingKey")
                        .HasColumnType("TEXT");

                    // The timestamps on this entity have no database default, so the application
                    // must set both CreatedAt and UpdatedAt before saving.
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

                    b.HasKey("SettingKey");

                    b.ToTable("ApplicationSettings");
                });

            // CreatedAt and UpdatedAt default to SQLite datetime('now') on insert. UpdatedAt is
            // not refreshed by the database on later updates.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.EcuConfiguration", b =>
                {
                    b.Property<int>("ConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // ConfigJson is stored as unbounded TEXT, and its shape is known only to the
                    // code that reads it.
                    b.Property<string>("ConfigJson")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ConfigJson");

                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.Property<string>("EquipmentType")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipmentType");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT")
                        .HasColumnName("Name");

                    b.Property<DateTime>("UpdatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.HasKey("ConfigurationId");

                    // The composite unique index allows the same Name under different
                    // EquipmentType values, but rejects a second row with the same pair.
                    b.HasIndex("Name", "EquipmentType")
                        .IsUnique();

                    b.ToTable("EcuConfiguration");
                });

            // EcuInstance Name is limited to 16 characters and is unique across all equipment
            // types, unlike EcuConfiguration, where Name is unique only per EquipmentType.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.EcuInstance", b =>
                {
                    b.Property<int>("EcuInstanceId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.Property<string>("EquipmentType")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipmentType");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("Name");

                    b.Property<DateTime>("UpdatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    // WiiValue has the same 16-character limit as WII.Value, so a value copied
                    // from the WII table always fits here.
                    b.Property<string>("WiiValue")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("WiiValue");

                    b.HasKey("EcuInstanceId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("EcuInstance");
                });

            // No relationship is declared for EcuInstanceId or TemplateId, so the database does
            // not check that those ids exist, and deleting their targets does not cascade here.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.EcuLocationAssignment", b =>
                {
                    b.Property<int>("AssignmentId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("EcuInstanceId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EcuInstanceId");

                    // KekJson and KeyJson are nullable, so an assignment can exist before key
                    // material is attached.
                    b.Property<string>("KekJson")
                        .HasColumnType("TEXT")
                        .HasColumnName("KekJson");

                    b.Property<string>("KeyJson")
                        .HasColumnType("TEXT")
                        .HasColumnName("KeyJson");

                    // KeyType here is a short string of at most 4 characters, not the integer
                    // KeyTypes id used by Segment and KMID.
                    b.Property<string>("KeyType")
                        .IsRequired()
                        .HasMaxLength(4)
                        .HasColumnType("TEXT")
                        .HasColumnName("KeyType");

                    b.Property<string>("Location")
                        .IsRequired()
                        .HasMaxLength(8)
                        .HasColumnType("TEXT")
                        .HasColumnName("Location");

                    b.Property<int>("LocationNumber")
                        .HasColumnType("INTEGER")
                        .HasColumnName("LocationNumber");

                    b.Property<int>("SortOrder")
                        .HasColumnType("INTEGER")
                        .HasColumnName("SortOrder");

                    b.Property<int?>("TemplateId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("TemplateId");

                    // A null WiiOverride leaves nothing in this row to override with. Its
                    // 16-character limit matches the WII value columns.
                    b.Property<string>("WiiOverride")
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("WiiOverride");

                    b.HasKey("AssignmentId");

                    // The single-column index on EcuInstanceId duplicates the leading column of
                    // the unique index below, so lookups by instance can use either index.
                    b.HasIndex("EcuInstanceId");

                    // Each instance may hold a Location only once. A second assignment to the same
                    // slot fails on insert.
                    b.HasIndex("EcuInstanceId", "Location")
                        .IsUnique();

                    b.ToTable("EcuLocationAssignment");
                });

            // The three JSON columns are required, so a new template must store at least an empty
            // JSON value in each, never null.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.MIDSJTRSTagTemplate", b =>
                {
                    b.Property<int>("TemplateId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    // LastUsedAt stays null until the template is first used, while
                    // LastUsedValuesJson is still required.
                    b.Property<DateTime?>("LastUsedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastUsedValuesJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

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

            // Classification on this entity is a plain integer with no relationship to the
            // Classifications lookup, so values outside the seeded ids are not rejected.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiEditionEntity", b =>
                {
                    b.Property<int>("SoiEditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Classification")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Classification");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // Data is a required BLOB with no length limit, so the whole edition content
                    // is read with each row load.
                    b.Property<byte[]>("Data")
                        .IsRequired()
                        .HasColumnType("BLOB")
                        .HasColumnName("Data");

                    // Edition holds at most 2 characters.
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

                    // TpStart and TpEnd are plain integers. No constraint ties them together, so
                    // the schema does not enforce TpStart <= TpEnd.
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

            // HopsetDefinitionId is nullable but has no declared relationship to
            // SoiHopsetDefinition, so the id is not checked on insert or delete.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiEpShareGroupEntity", b =>
                {
                    b.Property<int>("EpShareGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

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

                    // TskName is capped at 16 characters.
                    b.Property<string>("TskName")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("EpShareGroupId");

                    b.ToTable("SoiEpShareGroup");
                });

            // ChannelCount is stored alongside ChannelsJson. Nothing keeps the two in step, so
            // writers must update both together.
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

                    // SourceText allows up to 65536 characters. SQLite does not enforce TEXT
                    // lengths, so the limit applies only through EF validation and model metadata.
                    b.Property<string>("SourceText")
                        .IsRequired()
                        .HasMaxLength(65536)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("FrequencyResourceId");

                    b.ToTable("SoiFrequencyResource");
                });

            // FrequencyResourceId is a plain integer with no relationship declared, so deleting a
            // frequency resource leaves hopset definitions that point at it.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiHopsetDefinitionEntity", b =>
                {
                    b.Property<int>("HopsetDefinitionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ActiveCommonCount")
                        .HasColumnType("INTEGER");

                    // Cells is a required BLOB, so an empty definition must still store an empty
                    // array, not null.
                    b.Property<byte[]>("Cells")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("FrequencyResourceId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Generation")
                        .HasColumnType("INTEGER");

                    // The bool flags are stored as SQLite INTEGER values 0 and 1.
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

                    b.Property<int>("NetId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TargetDefinition")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("HopsetDefinitionId");

                    b.ToTable("SoiHopsetDefinition");
                });

            // Loadsets keep only a name and an opaque required BLOB, with no link to editions or
            // hopsets.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiLoadsetEntity", b =>
                {
                    b.Property<int>("SoiLoadsetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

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

            // This entry mirrors the SoiMwod table created in Up. The column types and lengths
            // here must match it, or the next migration will try to alter the table.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiMwodEntity", b =>
                {
                    b.Property<int>("SoiMwodId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // DayOfMonth has no range constraint, so values outside 1 to 31 are accepted
                    // by the database.
                    b.Property<int>("DayOfMonth")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT");

                    b.Property<int>("RowIndex")
                        .HasColumnType("INTEGER");

                    // SegmentsJson is required and unbounded. Store an empty JSON array rather
                    // than null when a day has no segments.
                    b.Property<string>("SegmentsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // SourceText is capped at 256 characters.
                    b.Property<string>("SourceText")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("SoiMwodId");

                    b.ToTable("SoiMwod");
                });

            // AccountingLegendCodeId is not generated, so seeded rows keep their fixed ids. The
            // ids skip 3 and 5, which means ALC values on Edition and KMID must be one of 0, 1, 2,
            // 4, 6 or 7 to satisfy the foreign key.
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

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("AccountingLegendCodes");

                    // Seed rows are managed by migrations. Changing or removing one here produces
                    // update or delete operations in the next migration, and removing a row fails
                    // while Edition or KMID rows still refer to it.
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

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.BenignFillMessage", b =>
                {
                    b.Property<int>("BenignFillMessageId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ContentEncoding")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ContentEncoding");

                    b.Property<string>("Data")
                        .IsRequired()
                        .HasColumnType("TEXT");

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

                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UniversalID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("BenignFillMessageId");

                    b.HasIndex("Tier3PayloadId");

                    b.ToTable("BenignFillMessage");
                });

            // The seeded ids 0 to 3 match the two-bit values given in each description. For
            // example, id 2 is bits 10.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Caveat", b =>
                {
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

            // Id 0 is seeded as NA, so a zero Classification on Edition or a zero OperationalClass
            // on KMID is a valid foreign key, not a missing value.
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

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Classifications");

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

            // The five lookup foreign keys on Edition cascade on delete, so removing a lookup row
            // deletes every Edition that uses it, along with their segments and caveats.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    b.Property<int>("EditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ALC")
                        .HasColumnType("INTEGER");

                    // CaveatId is nullable and its relationship declares no delete behavior, so EF
                    // uses the optional default, which sets it to null on the client.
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

                    // The dates on Edition are stored as free strings, so ordering and comparison
                    // depend on a consistent text format written by the application.
                    b.Property<string>("EffectiveDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EquipType")
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipType");

                    b.Property<int>("HandlingRestriction")
                        .HasColumnType("INTEGER")
                        .HasColumnName("HandlingRestriction");

                    b.Property<bool>("IsForeignReleaseable")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IsForeignReleaseable");

                    b.Property<int>("IssueFillControl")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IssueFillControl");

                    // KeyPurpose is a single char stored as TEXT.
                    b.Property<char>("KeyPurpose")
                        .HasColumnType("TEXT")
                        .HasColumnName("KeyPurpose");

                    b.Property<int>("KeyUse")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NATOOwnership")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Register")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Release")
                        .HasColumnType("TEXT")
                        .HasColumnName("Release");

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

                    b.HasIndex("ALC");

                    b.HasIndex("CaveatId");

                    b.HasIndex("Classification");

                    b.HasIndex("KeyUse");

                    b.HasIndex("NATOOwnership");

                    b.HasIndex("ShortTitleId");

                    b.ToTable("Edition");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.EditionCaveat", b =>
                {
                    b.Property<int>("EditionCaveatId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Caveat")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("EditionId")
                        .HasColumnType("INTEGER");

                    b.HasKey("EditionCaveatId");

                    b.HasIndex("EditionId");

                    b.ToTable("EditionCaveat");
                });

            // KMID uses OperationalClass as its classification foreign key, not a column named
            // Classification.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMID", b =>
                {
                    b.Property<int>("KMIDId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    b.Property<char>("KeyPurpose")
                        .HasColumnType("TEXT");

                    b.Property<string>("KeySeedOpAttr")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("KeySource")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyStatus")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyTypeLevel")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyUse")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NextUniversal")
                        .IsRequired()
                        .HasColumnType("TEXT");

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

                    b.Property<bool>("TestKey")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TextID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.HasKey("KMIDId");

                    b.HasIndex("ALC");

                    b.HasIndex("KeyUse");

                    b.HasIndex("OperationalClass");

                    // The unique index on ShortTitleId means a short title can have at most one
                    // KMID, which matches the one-to-one relationship below.
                    b.HasIndex("ShortTitleId")
                        .IsUnique();

                    b.ToTable("KMID");
                });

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

            // The seeded Key rows fix KeyId 1 and 2. New keys are generated above them, and these
            // two rows cannot be removed while short titles or payloads reference them without
            // cascading.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Key", b =>
                {
                    b.Property<int>("KeyId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Both UID columns are 64-bit long values, unlike the int UID on other
                    // entities.
                    b.Property<long?>("EkmsUID")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EkmsUID");

                    b.Property<string>("IssueDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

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

            // KeySet requires a payload id, and deleting that payload cascades to the key set and
            // then to its short titles.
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

                    b.Property<int>("Tier2PayloadId")
                        .HasColumnType("INTEGER");

                    b.HasKey("KeySetId");

                    b.HasIndex("Tier2PayloadId");

                    b.ToTable("KeySet");
                });

            // Segment.KeyStatus must be 0 or 1, the only seeded ids.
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

            // KeyTypeId values are fixed and not contiguous. There is a gap from 22 to 86, so
            // Segment.KeyType must use one of the seeded ids exactly.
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

                    // The Name column has a unique index, so two seeded types may not share a
                    // display name, even when their descriptions differ.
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

            // KeyUses shares several names with KeyTypes but is a separate lookup with its own id
            // numbering. For example, AEK is 22 in KeyTypes and 11 here.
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

            // MIDSJTRS rows belong to a Segment and are deleted when that segment is deleted.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MIDSJTRS", b =>
                {
                    b.Property<int>("MIDSJTRSID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    b.HasIndex("SegmentId");

                    b.ToTable("MIDSJTRS");
                });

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

            // MissionId keeps its column name explicitly. Deleting a plan cascades to its
            // MissionPlanGroup rows.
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

            // Several properties map to column names without the Id suffix. For example,
            // BTEKEditionId is stored as BTEKEdition, so raw SQL must use the column names.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    b.Property<int>("MissionPlanGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    // The EncryptionType property is stored in a column named Encryption.
                    b.Property<string>("EncryptionType")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("Encryption");

                    b.Property<string>("EndDate")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("EndDate");

                    // GPSData is an optional BLOB. It can be set whether or not the GPS edition
                    // and short title ids are.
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

                    b.Property<int>("MissionPlanId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("StartDate")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("StartDate");

                    // BTEK and WKEK references are required, while EFEK, GPS, KS0 and MKEK
                    // references are optional.
                    b.Property<int>("WKEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WKEKEdition");

                    b.Property<int>("WKEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WKEKShortTitle");

                    b.Property<int?>("WiiId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("WiiValues")
                        .HasColumnType("TEXT")
                        .HasColumnName("WiiValues");

                    b.HasKey("MissionPlanGroupId");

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

            // Edition.NATOOwnership must hold one of the seeded ids 0 to 4.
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

            // Segment is tied to an Edition and to the KeyStatuses and KeyTypes lookups, and each
            // relationship cascades on delete.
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

                    // RegisterNumber is a 64-bit value, unlike the other integer columns here.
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

                    // SegmentHash is a required BLOB with no uniqueness constraint, so identical
                    // segments are not rejected.
                    b.Property<byte[]>("SegmentHash")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("SegmentName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("SegmentType")
                        .HasColumnType("INTEGER");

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

                    b.HasIndex("KeyStatus");

                    b.HasIndex("KeyType");

                    b.ToTable("Segment");
                });

            // KeyId and KeySetId are both optional, so a short title may belong to a key, a key
            // set, both, or neither.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", b =>
                {
                    b.Property<int>("ShortTitleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int?>("KeyId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("KeySetId")
                        .HasColumnType("INTEGER");

                    // MaterialType is a required foreign key into the seeded ids 0 to 3.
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

            // The unique index on KeyId allows at most one payload per key. SQLite permits any
            // number of rows with a null KeyId.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", b =>
                {
                    b.Property<int>("Tier3PayloadId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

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

                    // Version is stored as a SQLite REAL, so values such as 1.1 may not compare
                    // exactly.
                    b.Property<double>("Version")
                        .HasColumnType("REAL");

                    b.HasKey("Tier3PayloadId");

                    b.HasIndex("KeyId")
                        .IsUnique();

                    b.ToTable("Tier3Payload");
                });

            // WiiId is not generated, so callers assign ids themselves.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.WII", b =>
                {
                    b.Property<int>("WiiId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("TEXT")
                        .HasColumnName("Description");

                    b.Property<bool>("IsHardcoded")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IsHardcoded");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("Value");

                    b.HasKey("WiiId");

                    // Value is unique across all WII rows.
                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("WII");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.BenignFillMessage", b =>
                {
                    // Deleting a Tier3Payload deletes its BenignFillMessage rows.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier3Payload")
                        .WithMany("BenignFillMessage")
                        .HasForeignKey("Tier3PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier3Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.AccountingLegendCode", "AccountingLegendCodeNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("ALC")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // This relationship has no navigation on Edition, only the Caveat.Editions
                    // collection, and it is optional.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Caveat", null)
                        .WithMany("Editions")
                        .HasForeignKey("CaveatId");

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

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Ownership", "OwnershipNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("NATOOwnership")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Deleting a ShortTitle cascades to its editions, then to their segments,
                    // caveats and MIDSJTRS rows, and to MissionPlanGroup rows that require them.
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
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "Edition")
                        .WithMany("EditionCaveats")
                        .HasForeignKey("EditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Edition");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMID", b =>
                {
                    // KMID uses Restrict on its lookups, so a lookup row still used by a KMID
                    // cannot be deleted. Edition, by contrast, cascades on the same lookups.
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

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Classification", "ClassificationNavigation")
                        .WithMany()
                        .HasForeignKey("OperationalClass")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // One-to-one: the foreign key lives on KMID, and deleting the short title
                    // deletes its KMID.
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
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KMID", "KMID")
                        .WithMany("KMIDCaveats")
                        .HasForeignKey("KMIDId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KMID");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeySet", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier2Payload")
                        .WithMany()
                        .HasForeignKey("Tier2PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier2Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MIDSJTRS", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Segment", "Segment")
                        .WithMany("MIDSJTRS")
                        .HasForeignKey("SegmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Segment");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    // Required edition and short title references cascade, so deleting a BTEK or
                    // WKEK edition removes the mission plan groups that use it.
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

                    // The optional references declare no delete behavior, so EF's default for
                    // optional relationships applies.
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

                    // WiiId is optional. Deleting a WII row does not remove the groups that point
                    // to it.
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
                    // Both owners cascade, so deleting either a Key or a KeySet removes its short
                    // titles and everything that cascades from them.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeySet", null)
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeySetId")
                        .OnDelete(DeleteBehavior.Cascade);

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
                    // The Key to payload relationship is one-to-one with no navigation back from
                    // Key, and deleting the key deletes its payload.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithOne()
                        .HasForeignKey("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Key");
                });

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

                    // Marking KMID as required here means EF expects every loaded ShortTitle to
                    // have a KMID, but the database does not enforce this for short titles without
                    // one.
                    b.Navigation("KMID")
                        .IsRequired();
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", b =>
                {
                    b.Navigation("BenignFillMessage");
                });
#pragma warning restore 612, 618
        }
    }
}
