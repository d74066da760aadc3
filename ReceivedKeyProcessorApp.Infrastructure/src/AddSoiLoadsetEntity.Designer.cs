using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ReceivedKeyProcessorApp.Infrastructure.Data;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    [DbContext(typeof(KeyContext))]
    [Migration("20261110193222_AddSoiLoadsetEntity")]
    partial class AddSoiLoadsetEntity
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the EF Core version that produced this snapshot. It is used when comparing
            // models, not at runtime.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.8");

            // The key is the caller-supplied SettingKey string and is not generated. Inserting an
            // existing key fails on the primary key.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.ApplicationSetting", b =>
                {
                    b.Property<string>("SettingKey")
                        .HasColumnType("TEXT");

                    // No default is configured here, unlike the entities below. The application
                    // must supply CreatedAt and UpdatedAt.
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

                    b.ToTable("ApplicationSettings", (string)null);
                });

            // Device configuration stored as a JSON text blob and identified by name together with
            // equipment type.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.EcuConfiguration", b =>
                {
                    b.Property<int>("ConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ConfigJson")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ConfigJson");

                    // datetime('now') yields UTC text in the form "YYYY-MM-DD HH:MM:SS". EF only
                    // omits the column, letting this default apply, when the property still holds
                    // its CLR default.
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

                    // The default applies on insert only. Nothing here refreshes UpdatedAt when a
                    // row changes.
                    b.Property<DateTime>("UpdatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.HasKey("ConfigurationId");

                    // The same Name may repeat across equipment types but not within one. Adding a
                    // duplicate (Name, EquipmentType) pair fails on insert.
                    b.HasIndex("Name", "EquipmentType")
                        .IsUnique();

                    b.ToTable("EcuConfiguration", (string)null);
                });

            // Names are capped at 16 characters and must be unique across all equipment types,
            // unlike EcuConfiguration.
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

                    // Required and limited to 16 characters, the same limit as the WII.Value and
                    // WiiOverride columns.
                    b.Property<string>("WiiValue")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("WiiValue");

                    b.HasKey("EcuInstanceId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("EcuInstance", (string)null);
                });

            // EcuInstanceId is a plain integer column here. No relationship to EcuInstance is
            // configured, so the database does not cascade or check it.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.EcuLocationAssignment", b =>
                {
                    b.Property<int>("AssignmentId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("EcuInstanceId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EcuInstanceId");

                    // Both JSON columns are nullable, so an assignment can exist before any key or
                    // KEK is attached.
                    b.Property<string>("KekJson")
                        .HasColumnType("TEXT")
                        .HasColumnName("KekJson");

                    b.Property<string>("KeyJson")
                        .HasColumnType("TEXT")
                        .HasColumnName("KeyJson");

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

                    // Nullable and not configured as a relationship. Deleting a template leaves
                    // this value in place.
                    b.Property<int?>("TemplateId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("TemplateId");

                    // Optional per-assignment value that can stand in for the instance's WiiValue.
                    // It has the same 16-character limit.
                    b.Property<string>("WiiOverride")
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("WiiOverride");

                    b.HasKey("AssignmentId");

                    b.HasIndex("EcuInstanceId");

                    // Each instance may hold a given Location only once. The single-column index
                    // above also serves lookups by instance alone.
                    b.HasIndex("EcuInstanceId", "Location")
                        .IsUnique();

                    b.ToTable("EcuLocationAssignment", (string)null);
                });

            // Templates keep their field definitions and the last values used as JSON text.
            // LastUsedValuesJson is required, so it needs a value even before first use.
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

                    // Stays null until the template is first used.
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

                    b.ToTable("MIDSJTRSTagTemplates", (string)null);
                });

            // Edition records stored as raw bytes. Classification here is a plain integer with no
            // relationship to the Classifications lookup.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiEditionEntity", b =>
                {
                    b.Property<int>("SoiEditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Classification")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Classification");

                    // No database default, so the application sets both timestamps.
                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Data")
                        .IsRequired()
                        .HasColumnType("BLOB")
                        .HasColumnName("Data");

                    // Edition is at most two characters.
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

                    // TpStart and TpEnd are plain integers. No check constraint ties their order
                    // together.
                    b.Property<int>("TpEnd")
                        .HasColumnType("INTEGER")
                        .HasColumnName("TpEnd");

                    b.Property<int>("TpStart")
                        .HasColumnType("INTEGER")
                        .HasColumnName("TpStart");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("SoiEditionId");

                    b.ToTable("SoiEdition", (string)null);
                });

            // Must match the table created in Up: same columns, lengths and key. Changing one
            // without the other makes the next migration rewrite the table.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.SoiLoadsetEntity", b =>
                {
                    // ValueGeneratedOnAdd on an integer key corresponds to the AUTOINCREMENT
                    // column in the migration.
                    b.Property<int>("SoiLoadsetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Data")
                        .IsRequired()
                        .HasColumnType("BLOB")
                        .HasColumnName("Data");

                    // 32-character limit, the same as SoiEdition.Name. Names are not unique.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("TEXT")
                        .HasColumnName("Name");

                    // Set by the application. There is no default and no trigger.
                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    b.HasKey("SoiLoadsetId");

                    b.ToTable("SoiLoadset", (string)null);
                });

            // Lookup table with fixed ids. The key is not generated, so every row comes from the
            // seed data below, and other tables refer to these exact ids.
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

                    b.ToTable("AccountingLegendCodes", (string)null);

                    // The ids are sparse (0, 1, 2, 4, 6, 7) and match the codes themselves.
                    // Renumbering them breaks every Edition and KMID row that stores the old
                    // value. Changing seed data produces insert, update or delete steps in the
                    // next migration.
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

            // Each message belongs to one Tier3Payload and is deleted with it by the cascade
            // configured further down.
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

                    // The size fields are stored separately from the data strings. Nothing in the
                    // schema checks that they agree.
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

                    b.ToTable("BenignFillMessage", (string)null);
                });

            // The ids 0 to 3 equal the two-bit value named in each description, for example
            // NON-CRYPTO is 2 (bits 10). Any new row must keep that mapping.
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

                    b.ToTable("Caveats", (string)null);

                    // Seeded rows: changing or removing one makes the next migration update or
                    // delete it. Editions that point at a removed id fail their foreign key.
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

            // Fixed-id lookup used both by Edition.Classification and by KMID.OperationalClass.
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

                    b.ToTable("Classifications", (string)null);

                    // Id 0 is the "NA" placeholder, so a zero in a referencing column still points
                    // at a valid row.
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

            // Editions reference several lookups through plain integer columns (ALC,
            // Classification, KeyUse, NATOOwnership). Each value must be one of the seeded ids or
            // the insert fails its foreign key.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    b.Property<int>("EditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ALC")
                        .HasColumnType("INTEGER");

                    // Optional link to Caveat with no navigation on this side.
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

                    // Dates are stored as free text, not DateTime, so ordering and comparison
                    // follow string rules.
                    b.Property<string>("EffectiveDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EquipType")
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipType");

                    b.Property<int>("HandlingRestriction")
                        .HasColumnType("INTEGER")
                        .HasColumnName("HandlingRestriction");

                    // bool is stored as INTEGER 0 or 1 in SQLite.
                    b.Property<bool>("IsForeignReleaseable")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IsForeignReleaseable");

                    b.Property<int>("IssueFillControl")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IssueFillControl");

                    // char is stored as single-character TEXT.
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

                    b.ToTable("Edition", (string)null);
                });

            // Caveat strings attached to an edition. They are removed when the edition is deleted.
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

                    b.ToTable("EditionCaveat", (string)null);
                });

            // Each KMID row is bound one-to-one to a ShortTitle through the unique index on
            // ShortTitleId.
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

                    // Most text columns here are required. An empty string is accepted, but null
                    // is not.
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

                    // char is stored as single-character TEXT, as in Edition.KeyPurpose.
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

                    // bool is stored as INTEGER 0 or 1.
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

                    // The unique index makes the ShortTitle link one-to-one. A second KMID for the
                    // same short title fails on insert.
                    b.HasIndex("ShortTitleId")
                        .IsUnique();

                    b.ToTable("KMID", (string)null);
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

                    b.ToTable("KMIDCaveat", (string)null);
                });

            // Key ids are generated, yet two rows are seeded with ids 1 and 2. New rows get ids
            // above the highest existing id.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Key", b =>
                {
                    b.Property<int>("KeyId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Identifiers held as 64-bit long values are stored in SQLite INTEGER, which
                    // is also 64-bit.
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

                    b.ToTable("Key", (string)null);

                    // These seeded keys exist in every database built from the migrations.
                    // Removing them in a later migration cascades to their ShortTitle and
                    // Tier3Payload rows.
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

            // The navigation to this payload is named Tier2Payload, but it points at the
            // Tier3Payload table.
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

                    b.ToTable("KeySet", (string)null);
                });

            // Only two statuses are seeded, 0 and 1. Segment.KeyStatus must hold one of these ids.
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

                    b.ToTable("KeyStatuses", (string)null);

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

            // The ids jump from 22 to 86 and then run 86 to 88, 99 and 100. They are fixed codes,
            // not positions, and Segment.KeyType stores them directly.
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

                    b.ToTable("KeyTypes", (string)null);

                    // Names must stay unique because of the index above. Adding a row with an
                    // existing name fails the migration.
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

            // This is a separate list from KeyTypes and is numbered independently. The same id can
            // mean different things in the two tables (for example, 8 is TRKEK there and TrKEK
            // here, while 9 differs completely).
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

                    b.ToTable("KeyUses", (string)null);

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

            // Each row belongs to one Segment and is deleted with it. The many integer fields are
            // stored values only, with no lookups behind them.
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

                    b.ToTable("MIDSJTRS", (string)null);
                });

            // Fixed-id lookup referenced by ShortTitle.MaterialType.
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

                    b.ToTable("MaterialTypes", (string)null);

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

            // Only the key is generated. The three required text columns have no length limit.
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

                    b.ToTable("MissionPlan", (string)null);
                });

            // Several property names differ from their column names. BTEKEditionId maps to
            // "BTEKEdition", EncryptionType to "Encryption", and similarly for KS0 and WKEK. Raw
            // SQL must use the column names.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    b.Property<int>("MissionPlanGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The BTEK and WKEK links are required and cascade. The EFEK, GPS, KS0 and
                    // MKEK links are optional.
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

                    b.Property<string>("EncryptionType")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("Encryption");

                    b.Property<string>("EndDate")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("EndDate");

                    // Optional binary data, null when the group has none.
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

                    b.Property<int>("WKEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WKEKEdition");

                    b.Property<int>("WKEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WKEKShortTitle");

                    // Optional reference to a WII row. WiiValues is separate free text that is not
                    // tied to WII.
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

                    b.ToTable("MissionPlanGroup", (string)null);
                });

            // Fixed-id lookup. Edition.NATOOwnership stores one of these ids.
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

                    b.ToTable("Ownerships", (string)null);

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

            // Segments belong to one Edition, and KeyStatus and KeyType hold ids from the seeded
            // lookups.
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

                    // long is stored as 64-bit INTEGER.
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

                    // Required hash bytes. A non-null value is needed, but no length is enforced.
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

                    b.ToTable("Segment", (string)null);
                });

            // KeyId and KeySetId are both optional. A short title may belong to either one, to
            // both, or to neither.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", b =>
                {
                    b.Property<int>("ShortTitleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int?>("KeyId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("KeySetId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MaterialType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NationalShortTitle")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("ShortTitleId");

                    b.HasIndex("KeyId");

                    b.HasIndex("KeySetId");

                    b.HasIndex("MaterialType");

                    b.ToTable("ShortTitle", (string)null);
                });

            // KeyId is unique, so each Key has at most one payload. Any number of payloads may
            // have a null KeyId, because SQLite unique indexes allow repeated nulls.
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

                    // double is stored as REAL, so version comparisons are subject to
                    // floating-point rounding.
                    b.Property<double>("Version")
                        .HasColumnType("REAL");

                    b.HasKey("Tier3PayloadId");

                    b.HasIndex("KeyId")
                        .IsUnique();

                    b.ToTable("Tier3Payload", (string)null);
                });

            // WiiId is not generated, so callers must supply it. Value is unique and at most 16
            // characters.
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

                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("WII", (string)null);
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.BenignFillMessage", b =>
                {
                    // Deleting a Tier3Payload deletes its benign fill messages.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier3Payload")
                        .WithMany("BenignFillMessage")
                        .HasForeignKey("Tier3PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier3Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    // The lookup links from Edition cascade. Deleting a lookup row such as an ALC
                    // deletes every edition that uses it, and through that their caveats, segments
                    // and mission plan groups.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.AccountingLegendCode", "AccountingLegendCodeNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("ALC")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional link with the default delete behaviour for a nullable key, which is
                    // set-null for tracked entities. No navigation exists on Edition.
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

                    // Deleting a ShortTitle deletes its editions.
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
                    // KMID's links to the lookups use Restrict. Deleting an ALC, KeyUse or
                    // Classification row still referenced by a KMID fails instead of cascading,
                    // unlike the same lookups for Edition.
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

                    // OperationalClass is the foreign key into Classifications.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Classification", "ClassificationNavigation")
                        .WithMany()
                        .HasForeignKey("OperationalClass")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // This one-to-one link cascades. Deleting the ShortTitle deletes its KMID.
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
                    // The foreign key column is Tier2PayloadId, and it targets Tier3Payload.
                    // Deleting that payload deletes the key set and, by cascade, its short titles.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier2Payload")
                        .WithMany()
                        .HasForeignKey("Tier2PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier2Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MIDSJTRS", b =>
                {
                    // Deleting a Segment deletes its MIDSJTRS rows.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Segment", "Segment")
                        .WithMany("MIDSJTRS")
                        .HasForeignKey("SegmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Segment");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    // Required edition and short-title links cascade. Deleting a referenced
                    // Edition or ShortTitle deletes the whole mission plan group.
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

                    // The optional links set no delete behaviour. Deleting the referenced row
                    // leaves the group in place, or fails in the database if the key is not
                    // cleared.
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

                    // Groups are deleted with their mission plan.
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

                    // Optional WII link with no collection on the WII side.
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
                    // A Segment is deleted when its Edition is deleted.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "Edition")
                        .WithMany("Segment")
                        .HasForeignKey("EditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // These cascade from the seeded lookups. Removing a KeyStatus or KeyType row
                    // deletes all segments that use it.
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
                    // Both optional parent links cascade. Deleting a Key or a KeySet deletes its
                    // short titles, and in turn their editions and KMID.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeySet", null)
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeySetId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a MaterialType row deletes every short title of that type.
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
                    // The one-to-one link has no navigation back from Key. Deleting the Key
                    // deletes its payload and, from there, its benign fill messages.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithOne()
                        .HasForeignKey("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Key");
                });

            // The blocks below only declare the collection side of relationships already
            // configured above.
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

                    // Marks the dependent KMID as required on the principal side. EF treats a
                    // ShortTitle without its KMID as incomplete when loading or saving the graph.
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
