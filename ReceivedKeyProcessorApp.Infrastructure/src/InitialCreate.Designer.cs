using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ReceivedKeyProcessorApp.Infrastructure.Data;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This records which EF Core tooling produced the model. EF reads this whole method as
            // the schema state after this migration, so hand edits here must stay consistent with
            // the migration's Up and Down steps.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.8");

            // Entities are addressed by full type name strings, so renaming or moving a domain
            // class requires a new migration rather than an edit here.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.ApplicationSetting", b =>
                {
                    // The string primary key is not generated, so the caller must supply a unique
                    // SettingKey. A repeated key fails the insert.
                    b.Property<string>("SettingKey")
                        .HasColumnType("TEXT");

                    // Unlike the template table, ApplicationSetting timestamps have no database
                    // default. An unset DateTime is written as DateTime.MinValue.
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

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.MIDSJTRSTagTemplate", b =>
                {
                    b.Property<int>("TemplateId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The JSON columns are required TEXT. The database does not check that the
                    // contents are valid JSON, only that they are not NULL.
                    b.Property<string>("ControlTagFieldsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // ValueGeneratedOnAdd with a SQL default means EF leaves the column out of the
                    // INSERT when the property still holds its CLR default. SQLite then fills it
                    // with datetime('now'), which is UTC text in the form YYYY-MM-DD HH:MM:SS. A
                    // value set in code is written as given instead.
                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    // The length limit is schema metadata only, because SQLite stores TEXT of any
                    // length.
                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExtensionTagFieldsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // LastUsedAt is the only nullable timestamp here. NULL means the template has
                    // never been used.
                    b.Property<DateTime?>("LastUsedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastUsedValuesJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("TemplateName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    // The default applies on insert only, so later updates leave UpdatedAt
                    // unchanged unless code sets it.
                    b.Property<DateTime>("UpdatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.HasKey("TemplateId");

                    b.ToTable("MIDSJTRSTagTemplates");
                });

            // The lookup tables have no value generation on their key. New rows must carry an
            // explicit id, and id 0 is an ordinary row that other tables may reference.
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

                    // The unique Name index rejects a second lookup row with the same name. Seed
                    // rows within a table must keep distinct names.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("AccountingLegendCodes");

                    // Lookup ids are supplied by hand rather than generated, so the seeded numbers
                    // are the stored keys. There is no row for 3 or 5. An Edition or KMID with ALC
                    // 3 or 5 fails the foreign key check.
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
                    // The BenignFillMessage key is generated on insert. The remaining ints are
                    // plain values with no foreign key, except Tier3PayloadId.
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

                    // UID is a plain integer with no uniqueness constraint, so repeated values are
                    // accepted.
                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UniversalID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("BenignFillMessageId");

                    // The plain index on Tier3PayloadId serves lookups of messages by payload and
                    // the cascade delete.
                    b.HasIndex("Tier3PayloadId");

                    b.ToTable("BenignFillMessage");
                });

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

                    // The seeded ids equal the two-bit values shown in each description: 0 is 00,
                    // 1 is 01, 2 is 10 and 3 is 11. Renumbering these rows would break that
                    // correspondence.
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

                    // Classification id 0 is a real not-applicable row. Ids 0 to 5 are the only
                    // values Edition.Classification and KMID.OperationalClass accept.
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

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    b.Property<int>("EditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ALC")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CaveatId")
                        .HasColumnType("INTEGER");

                    // Classification, ALC, KeyUse and NATOOwnership are int foreign keys named
                    // after the lookup, not suffixed with Id. Their navigations carry the
                    // Navigation suffix instead.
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

                    // Dates on Edition are plain TEXT, not DateTime. Ordering or range queries
                    // compare them as strings and only match time order if every row uses the same
                    // fixed-width format.
                    b.Property<string>("EffectiveDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EquipType")
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipType");

                    b.Property<int>("HandlingRestriction")
                        .HasColumnType("INTEGER")
                        .HasColumnName("HandlingRestriction");

                    // The bool is stored as INTEGER, using 0 for false and 1 for true.
                    b.Property<bool>("IsForeignReleaseable")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IsForeignReleaseable");

                    b.Property<int>("IssueFillControl")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IssueFillControl");

                    // The char property is stored as one-character TEXT.
                    b.Property<char>("KeyPurpose")
                        .HasColumnType("TEXT")
                        .HasColumnName("KeyPurpose");

                    b.Property<int>("KeyUse")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NATOOwnership")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Register")
                        .HasColumnType("INTEGER");

                    // Release and EquipType are the only nullable text columns on Edition, and
                    // every other string here is required.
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

                    // These non-unique indexes cover each foreign key column, so joins and cascade
                    // deletes from lookup rows do not scan the whole Edition table.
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

                    // The index is unique because ShortTitle to KMID is one-to-one, so no two KMID
                    // rows may share a ShortTitleId.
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

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Key", b =>
                {
                    b.Property<int>("KeyId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Nullable 64-bit ids map to SQLite INTEGER, which holds the full long range.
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

                    // The two seeded Key rows carry only IssueDate, and every other Key column
                    // stays NULL. IssueDate uses year-month-day text, which sorts chronologically
                    // as plain strings.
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

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeySet", b =>
                {
                    b.Property<int>("KeySetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // On KeySet, EkmsUID and TRITransactionNumber are required, while the matching
                    // columns on Key are nullable.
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

                    // TRITransactionNumber is an int here but a nullable int on Key.
                    b.Property<int>("TRITransactionNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Tier2PayloadId")
                        .HasColumnType("INTEGER");

                    b.HasKey("KeySetId");

                    b.HasIndex("Tier2PayloadId");

                    b.ToTable("KeySet");
                });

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

                    // Only two statuses are seeded, so Segment.KeyStatus can only be 0 or 1 until
                    // more rows are added. Deleting either row deletes every Segment that uses it.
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

                    // Ids jump from 22 to 86, 87, 88, 99 and 100. Only these values are valid
                    // Segment.KeyType foreign keys, and any other number fails on insert.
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

                    // KeyUse rows are shared by Edition, which cascades, and KMID, which
                    // restricts. Deleting one fails if a KMID uses it.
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

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MIDSJTRS", b =>
                {
                    b.Property<int>("MIDSJTRSID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The MIDSJTRS integer fields are required and default to 0 when unset. Only
                    // the TEXT fields are nullable.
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

                    // SegmentUID is text and separate from the SegmentId foreign key. Nothing in
                    // the schema ties the two together.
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

                    // The SegmentId index supports the cascade from Segment and lookups of a
                    // segment's rows.
                    b.HasIndex("SegmentId");

                    b.ToTable("MIDSJTRS");
                });

            // MaterialType ids 0 to 3 are the only valid ShortTitle.MaterialType values at
            // creation.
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

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlan", b =>
                {
                    // Explicit column names that match the property names change nothing now. They
                    // keep the column names fixed if a property is renamed.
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

                    // MissionId is the key, and MissionPlanGroup.MissionPlanId references it.
                    b.HasKey("MissionId");

                    b.ToTable("MissionPlan");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    b.Property<int>("MissionPlanGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The property is BTEKEditionId, but the column is named BTEKEdition. The same
                    // split applies to the other ShortTitle and Edition references in this table.
                    // Raw SQL and index names must use the column names, while LINQ uses the
                    // property names.
                    b.Property<int>("BTEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKEdition");

                    b.Property<int>("BTEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKShortTitle");

                    // The EncryptionType property is stored in a column named Encryption. Renaming
                    // either side alone breaks the mapping for existing databases.
                    b.Property<string>("EncryptionType")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("Encryption");

                    b.Property<string>("EndDate")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("EndDate");

                    // The KS0 references are nullable, while BTEK and WKEK are required. A group
                    // must name BTEK and WKEK keys but may omit KS0.
                    b.Property<int?>("KS0EditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("KS0Edition");

                    b.Property<int?>("KS0ShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("KS0ShortTitle");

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

                    // WiiId is nullable here, so a group may exist without a WII.
                    b.Property<int?>("WiiId")
                        .HasColumnType("INTEGER");

                    b.HasKey("MissionPlanGroupId");

                    // Each foreign key column has its own non-unique index. Several groups may
                    // share the same Edition or ShortTitle.
                    b.HasIndex("BTEKEditionId");

                    b.HasIndex("BTEKShortTitleId");

                    b.HasIndex("KS0EditionId");

                    b.HasIndex("KS0ShortTitleId");

                    b.HasIndex("MissionPlanId");

                    b.HasIndex("WKEKEditionId");

                    b.HasIndex("WKEKShortTitleId");

                    b.HasIndex("WiiId");

                    b.ToTable("MissionPlanGroup");
                });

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

                    // Ownership ids 0 to 4 are the only valid Edition.NATOOwnership values at
                    // creation. Id 0 is the not-applicable row.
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

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Segment", b =>
                {
                    b.Property<int>("SegmentId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ContentEncoding")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The encryptor and content type columns are nullable, while ContentEncoding
                    // and SegmentData are required.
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

                    // RegisterNumber is a long, unlike the other int counters on Segment.
                    b.Property<long>("RegisterNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SegmentData")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Segment dates are TEXT. Comparisons are lexical, so the format must be
                    // consistent across rows.
                    b.Property<string>("SegmentEffectiveDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SegmentExpirationDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The hash is stored as raw bytes in a required BLOB column, so an empty array
                    // is allowed but NULL is not.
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

                    // Segment UID has no index or unique constraint.
                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.HasKey("SegmentId");

                    // Indexes on EditionId, KeyStatus and KeyType back the three cascading foreign
                    // keys.
                    b.HasIndex("EditionId");

                    b.HasIndex("KeyStatus");

                    b.HasIndex("KeyType");

                    b.ToTable("Segment");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", b =>
                {
                    b.Property<int>("ShortTitleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Both owner keys are nullable, so a ShortTitle may be orphaned without
                    // violating any constraint.
                    b.Property<int?>("KeyId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("KeySetId")
                        .HasColumnType("INTEGER");

                    // The MaterialType property is itself the foreign key to MaterialTypes.
                    // Deleting a MaterialType row deletes every ShortTitle of that type and
                    // everything beneath it.
                    b.Property<int>("MaterialType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NationalShortTitle")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("ShortTitleId");

                    // KeyId and KeySetId are indexed but not unique, so a Key or KeySet can own
                    // many ShortTitles.
                    b.HasIndex("KeyId");

                    b.HasIndex("KeySetId");

                    b.HasIndex("MaterialType");

                    b.ToTable("ShortTitle");
                });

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

                    // KeyId may be NULL, in which case the payload has no Key.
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

                    // Version is a double stored as REAL, so values like 1.1 are subject to binary
                    // floating-point rounding in equality tests.
                    b.Property<double>("Version")
                        .HasColumnType("REAL");

                    b.HasKey("Tier3PayloadId");

                    // The index is unique because each Key has at most one Tier3Payload. NULL
                    // KeyIds do not collide with each other.
                    b.HasIndex("KeyId")
                        .IsUnique();

                    b.ToTable("Tier3Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.WII", b =>
                {
                    // WiiId is not generated, so callers must assign it.
                    b.Property<int>("WiiId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("TEXT")
                        .HasColumnName("Description");

                    // SQLite does not enforce HasMaxLength on TEXT. A Value longer than 9
                    // characters is stored unless code rejects it, but a duplicate Value is still
                    // refused by the unique index.
                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(9)
                        .HasColumnType("TEXT")
                        .HasColumnName("Value");

                    b.HasKey("WiiId");

                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("WII");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.BenignFillMessage", b =>
                {
                    // BenignFillMessages belong to one Tier3Payload and are deleted with it.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier3Payload")
                        .WithMany("BenignFillMessage")
                        .HasForeignKey("Tier3PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier3Payload");
                });

            // Every required lookup link on Edition cascades. Deleting a single
            // AccountingLegendCode, Classification, KeyUse or Ownership row deletes every Edition
            // that uses it. Through further cascades, that also deletes the Edition's
            // EditionCaveats, Segments, the MIDSJTRS rows under those Segments, and any
            // MissionPlanGroup that names the Edition as BTEK or WKEK.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.AccountingLegendCode", "AccountingLegendCodeNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("ALC")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The Caveat link is optional and names no delete behaviour, so EF's default
                    // for optional relationships applies. Tracked Editions get CaveatId set to
                    // null when the Caveat is deleted. There is no navigation from Edition to
                    // Caveat; only Caveat.Editions exists.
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
                    // EditionCaveat stores the caveat as free text, separate from the Caveats
                    // lookup table, and is deleted with its Edition.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "Edition")
                        .WithMany("EditionCaveats")
                        .HasForeignKey("EditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Edition");
                });

            // KMID points at the same lookup tables as Edition, but with Restrict instead of
            // Cascade. Deleting an AccountingLegendCode, KeyUse or Classification row that any
            // KMID still uses is refused. Deleting one that only Editions use removes those
            // Editions. The same lookup row therefore behaves differently depending on which table
            // references it.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMID", b =>
                {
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

                    // OperationalClass is the KMID column that references Classifications.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Classification", "ClassificationNavigation")
                        .WithMany()
                        .HasForeignKey("OperationalClass")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // ShortTitle and KMID form a one-to-one link. The unique index on
                    // KMID.ShortTitleId allows at most one KMID per ShortTitle, and a second
                    // insert for the same ShortTitle fails. Deleting the ShortTitle deletes its
                    // KMID.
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
                    // KMIDCaveat rows are free-text caveats owned by a KMID and are deleted with
                    // it.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KMID", "KMID")
                        .WithMany("KMIDCaveats")
                        .HasForeignKey("KMIDId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KMID");
                });

            // The KeySet foreign key Tier2PayloadId references the Tier3Payload table. Deleting a
            // payload deletes every KeySet that points at it, and through ShortTitle.KeySetId,
            // their ShortTitles and everything below them.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeySet", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier2Payload")
                        .WithMany()
                        .HasForeignKey("Tier2PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier2Payload");
                });

            // MIDSJTRS rows exist only under a Segment and are removed with it.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MIDSJTRS", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Segment", "Segment")
                        .WithMany("MIDSJTRS")
                        .HasForeignKey("SegmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Segment");
                });

            // A MissionPlanGroup reaches Edition and ShortTitle by several routes. Deleting a
            // ShortTitle removes the group directly through BTEKShortTitle or WKEKShortTitle, and
            // again through the Editions that belong to that ShortTitle. SQLite accepts these
            // overlapping cascade paths, so one delete can fan out widely.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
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

                    // KS0 Edition and ShortTitle are optional and use the default delete behaviour
                    // for optional links. Deleting the referenced row only nulls the foreign key
                    // on tracked groups and does not remove the group.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "KS0Edition")
                        .WithMany()
                        .HasForeignKey("KS0EditionId");

                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", "KS0ShortTitle")
                        .WithMany()
                        .HasForeignKey("KS0ShortTitleId");

                    // Deleting a MissionPlan deletes all of its groups.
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

                    // The WII link is optional with default delete behaviour. A group can exist
                    // without a WII, and removing a WII does not cascade to groups.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.WII", "WII")
                        .WithMany()
                        .HasForeignKey("WiiId");

                    b.Navigation("BTEKEdition");

                    b.Navigation("BTEKShortTitle");

                    b.Navigation("KS0Edition");

                    b.Navigation("KS0ShortTitle");

                    b.Navigation("MissionPlan");

                    b.Navigation("WII");

                    b.Navigation("WKEKEdition");

                    b.Navigation("WKEKShortTitle");
                });

            // Segment depends on Edition, KeyStatus and KeyType, and all three links cascade.
            // Removing a KeyType or KeyStatus lookup row deletes matching Segments together with
            // their MIDSJTRS rows.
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

            // A ShortTitle may hang off a Key, a KeySet, both or neither, because both foreign
            // keys are nullable. Deleting either parent cascades to the ShortTitle. From there the
            // cascade continues to its Editions, KMID, Segments and mission plan groups.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // This relationship has no navigation on the ShortTitle side, so code reaches
                    // the owning KeySet only through KeySetId or KeySet.ShortTitle.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeySet", null)
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeySetId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // The cascade from MaterialType reaches Editions, KMID, Segments and mission
                    // plan groups through the ShortTitle.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.MaterialType", "MaterialTypeNavigation")
                        .WithMany("ShortTitles")
                        .HasForeignKey("MaterialType")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Key");

                    b.Navigation("MaterialTypeNavigation");
                });

            // Tier3Payload to Key is one-to-one and optional. The unique index on the nullable
            // KeyId lets many payloads have no Key, since SQLite unique indexes allow repeated
            // NULLs. It also lets any given Key own at most one payload. Deleting the Key deletes
            // its payload and, through the next cascade, its BenignFillMessages.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithOne()
                        .HasForeignKey("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Key");
                });

            // These blocks declare the collection side of relationships configured above. Removing
            // one drops the navigation from the model, not the foreign key.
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

                    // Marking the KMID navigation required makes EF expect each ShortTitle to have
                    // its KMID when both are tracked together. The database itself does not stop a
                    // ShortTitle row from existing without one.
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
