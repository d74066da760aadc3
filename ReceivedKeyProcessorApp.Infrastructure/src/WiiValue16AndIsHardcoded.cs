/*
 * Changes the database schema behind KeyContext by one step. Up adds a non-null boolean
 * IsHardcoded column to the WII table, with false as its default, and Down drops that column
 * again. The Entity Framework Core migrator calls these methods and orders migrations by the id in
 * the Migration attribute. BuildTargetModel creates nothing in the database. It describes the
 * whole entity model as it stands after Up, and Entity Framework Core reads that description
 * through the migration's TargetModel instead of from the live entity classes. The description
 * works in two passes: first it maps each entity's columns, keys, indexes, table names and seed
 * rows, then it links the entities through foreign keys, delete behaviors and navigations.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ReceivedKeyProcessorApp.Infrastructure.Data;

#nullable disable

namespace ReceivedKeyProcessorApp.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(KeyContext))]
    [Migration("20261106012922_WiiValue16AndIsHardcoded")]
    public class WiiValue16AndIsHardcoded : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing WII rows need a value for the new NOT NULL column, so the default of false
            // fills them in. SQLite rejects ADD COLUMN with NOT NULL unless it also has a non-null
            // default, so this step would fail on a populated table without defaultValue. The bool
            // is stored as INTEGER, so false becomes 0 and true becomes 1. Only this column
            // changes here: the Value column's 16-character limit and its unique index appear in
            // the target model below, but this Up does not touch them.
            migrationBuilder.AddColumn<bool>(
                name: "IsHardcoded",
                table: "WII",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up by removing IsHardcoded from WII, and every stored flag is lost. Running
            // Up again recreates the column with false in every row, so a row that was marked true
            // does not get its value back after a Down followed by an Up.
            migrationBuilder.DropColumn(
                name: "IsHardcoded",
                table: "WII");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.8");

            // The primary key is the string SettingKey and has no value generation, so the caller
            // must supply a unique key for every row. CreatedAt and UpdatedAt have no database
            // default here, unlike the template entity below, so the application has to set them.
            // Otherwise they are stored as the DateTime default value, written as text.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.ApplicationSetting", b =>
                {
                    b.Property<string>("SettingKey")
                        .HasColumnType("TEXT");

                    // SQLite has no date type, so DateTime values are stored in TEXT columns.
                    // Entity Framework Core converts them to and from strings when it reads and
                    // writes them.
                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // IsRequired makes the column NOT NULL. Saving a setting whose Description or
                    // SettingValue is null fails, but an empty string is accepted.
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

            // Tag templates get integer keys generated by the database. The field lists and
            // last-used values are kept as JSON strings in TEXT columns, so the schema never sees
            // their inner structure and any parsing happens in application code.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Entities.MIDSJTRSTagTemplate", b =>
                {
                    b.Property<int>("TemplateId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Both field-list columns are required, so a template with no fields must
                    // still store a non-null string in them.
                    b.Property<string>("ControlTagFieldsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // ValueGeneratedOnAdd together with default SQL means that Entity Framework
                    // Core leaves the column out of the INSERT when the property still holds
                    // DateTime's default value. SQLite then stores datetime('now'), a UTC text
                    // timestamp, and the saved value is read back into the entity. If a property
                    // value is set explicitly, that value is written instead.
                    b.Property<DateTime>("CreatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    // HasMaxLength(500) describes the column to the model, but SQLite does not
                    // enforce TEXT lengths, so longer text reaches the database unchanged unless
                    // something else checks it.
                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExtensionTagFieldsJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Nullable, so a template that has never been used keeps NULL here instead of
                    // a fake timestamp.
                    b.Property<DateTime?>("LastUsedAt")
                        .HasColumnType("TEXT");

                    // Unlike LastUsedAt, this column is required, so even an unused template must
                    // hold a non-null string.
                    b.Property<string>("LastUsedValuesJson")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("TemplateName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    // Has the same default as CreatedAt, but only on insert. Later saves do not
                    // refresh UpdatedAt through the database, so an update keeps whatever value
                    // the entity carries.
                    b.Property<DateTime>("UpdatedAt")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasDefaultValueSql("datetime('now')");

                    b.HasKey("TemplateId");

                    b.ToTable("MIDSJTRSTagTemplates");
                });

            // The lookup tables from here on use explicit integer keys with no value generation,
            // and their rows come from HasData. Migrations own those seed rows: a later change to
            // one of the anonymous objects turns into update, insert or delete operations in the
            // next migration. These codes skip numbers, using 0, 1, 2, 4, 6 and 7, so a reference
            // to 3 or 5 has no matching row.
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

                    // Names must be distinct across the table, so inserting a second row named
                    // like an existing one fails at the database on the unique index.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("AccountingLegendCodes");

                    // Seed rows are anonymous objects that set only scalar columns. Every required
                    // column has to appear in each object, or adding the migration that owns the
                    // data fails validation.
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

            // Each fill message belongs to one Tier3Payload through the required Tier3PayloadId.
            // The index on that column supports loading all messages of a payload, and the
            // relationship pass below makes deleting the payload delete these messages.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.BenignFillMessage", b =>
                {
                    b.Property<int>("BenignFillMessageId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The explicit column name equals the property name, so this mapping does not
                    // change the column. It only fixes the name if the property is renamed later.
                    b.Property<string>("ContentEncoding")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ContentEncoding");

                    b.Property<string>("Data")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Sizes are kept as separate integer columns next to their string data. The
                    // database does not check them against the stored strings, so any agreement
                    // between the two is up to the writer.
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

                    // Stores the foreign key, which is required because it is a non-nullable int.
                    // A message whose Tier3PayloadId matches no payload is rejected wherever the
                    // database enforces foreign keys.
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

            // Four seeded caveat rows, where each id matches the two-bit pattern in its
            // description: 0 is 00, 1 is 01, 2 is 10 and 3 is 11. Code that turns those bits into
            // a CaveatId can use the number directly, for example bits 10 give id 2.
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

            // Classification ids 0 through 5 are seeded. Edition.Classification and
            // KMID.OperationalClass both point at this table, so a value outside 0–5 has no row to
            // reference.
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

            // An Edition stores its lookups as plain integer foreign keys: ALC, Classification,
            // KeyUse, NATOOwnership and ShortTitleId. CaveatId is the only nullable link. Because
            // the key is generated on add, SQLite assigns new EditionIds on insert.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    b.Property<int>("EditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ALC")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CaveatId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Classification")
                        .HasColumnType("INTEGER");

                    // Durations are kept as a text value next to an integer unit. Supersession
                    // uses the same pair below, and the schema does not fix which units are
                    // allowed.
                    b.Property<string>("CryptoDuration")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("CryptoUnits")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EditionName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The effective and supersession dates are required TEXT, not DateTime, so
                    // whatever string the application writes is stored as is. Ordering or
                    // comparing them in SQL is a text comparison.
                    b.Property<string>("EffectiveDate")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // EquipType and Release have no IsRequired, so they can be NULL, unlike most
                    // string columns on this entity.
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

                    // A char property stored in a TEXT column holds a single character. Entity
                    // Framework Core converts it to and from a one-character string.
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

                    // Each foreign-key column gets its own index, which speeds up joins and the
                    // cascade deletes set up in the relationship pass.
                    b.HasIndex("ALC");

                    b.HasIndex("CaveatId");

                    b.HasIndex("Classification");

                    b.HasIndex("KeyUse");

                    b.HasIndex("NATOOwnership");

                    b.HasIndex("ShortTitleId");

                    b.ToTable("Edition");
                });

            // Stores caveat text on an edition as a free string, not as an id in the Caveats
            // table. Its only link is the required EditionId, and deleting the edition deletes
            // these rows.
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

            // KMID rows carry many required text and integer fields. The unique index on
            // ShortTitleId below means that at most one KMID exists for each ShortTitle, which
            // matches the one-to-one relationship set later.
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

                    // Entity Framework Core gives every required string the NOT NULL constraint,
                    // so each of these fields must be filled, even if only with an empty string,
                    // before a KMID can be saved.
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

                    // Holds the declared size of EncryptedKey as a separate integer. The schema
                    // does not link it to the length of the stored text.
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

                    // OperationalClass is a foreign key to Classifications, not to its own table.
                    // Its relationship below uses Restrict, so a classification still used by a
                    // KMID cannot be deleted through it.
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

                    // A bool stored as INTEGER, so test keys are 1 and all other keys are 0.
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

                    // Unique across all KMIDs: inserting a second KMID for the same ShortTitleId
                    // fails, and this keeps the one-to-one link with ShortTitle in the database.
                    b.HasIndex("ShortTitleId")
                        .IsUnique();

                    b.ToTable("KMID");
                });

            // Like EditionCaveat, but attached to a KMID. Caveats are free strings, each row needs
            // an existing KMIDId, and the rows are deleted together with their KMID.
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

            // Keys have a generated integer id. Two rows are seeded with only KeyId and IssueDate,
            // so their other columns, which are all nullable, stay NULL. After the seeded ids 1
            // and 2, SQLite gives later inserts higher keys, so the first key the application adds
            // on an otherwise empty table gets id 3.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Key", b =>
                {
                    b.Property<int>("KeyId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // A nullable 64-bit value stored as SQLite INTEGER, which holds the full range
                    // of long. NULL means no value was recorded.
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

            // A KeySet has required scalar fields, including a non-nullable EkmsUID, where Key's
            // is nullable. Each KeySet points through Tier2PayloadId at a row of the Tier3Payload
            // entity, as the relationship pass below shows, and deleting that payload deletes the
            // KeySet.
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

            // Two statuses are seeded, with ids 0 and 1. Segment.KeyStatus references this table,
            // so every segment's status must be one of these rows, or one added later.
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

            // Twenty-eight key types are seeded: ids 0 through 22, then 86, 87, 88, 99 and 100.
            // Segment.KeyType must match one of them, so a segment with KeyType 50 has no matching
            // row and is rejected where foreign keys are enforced. Names are unique and limited to
            // 100 characters in the model.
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

            // Twelve key uses are seeded, with ids 0 through 11. Edition.KeyUse and KMID.KeyUse
            // both refer to them. Deleting a use cascades to its Editions but is blocked while a
            // KMID refers to it.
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

            // MIDSJTRS rows hang off a Segment through the required SegmentId and are deleted with
            // it. Their string fields have no IsRequired, so they are nullable. Their integer
            // fields are NOT NULL and store 0 when left at the default.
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

            // Four material types are seeded, with ids 0 through 3. ShortTitle.MaterialType is a
            // required foreign key into this table, and deleting a type cascades to its
            // ShortTitles.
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

            // Mission plans use a generated integer key and three required text fields. Each
            // explicit column name matches its property, so these mappings add no renames.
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

            // A group ties a MissionPlan to pairs of Edition and ShortTitle references, one pair
            // for each prefix. The BTEK and WKEK pairs are non-nullable ints and therefore always
            // set. The EFEK, GPS, KS0 and MKEK pairs, and WiiId, are nullable. Several properties
            // are stored under different column names, so raw SQL must use the column names and
            // LINQ must use the property names.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    b.Property<int>("MissionPlanGroupId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The property BTEKEditionId maps to the column BTEKEdition. The same
                    // shortening applies to BTEKShortTitle, KS0Edition, KS0ShortTitle, WKEKEdition
                    // and WKEKShortTitle, while the EFEK, GPS and MKEK columns keep the Id suffix.
                    b.Property<int>("BTEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKEdition");

                    b.Property<int>("BTEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKShortTitle");

                    // CvllValues and WiiValues are optional text columns next to the required
                    // MissionCVLL. They are stored as given; the schema does not say how they are
                    // formatted.
                    b.Property<string>("CvllValues")
                        .HasColumnType("TEXT")
                        .HasColumnName("CvllValues");

                    b.Property<int?>("EFEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EFEKEditionId");

                    b.Property<int?>("EFEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("EFEKShortTitleId");

                    // The property EncryptionType is stored in a column named Encryption, a
                    // required TEXT column.
                    b.Property<string>("EncryptionType")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("Encryption");

                    b.Property<string>("EndDate")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("EndDate");

                    // Raw bytes in a nullable BLOB column, so a group can have no GPS data at all.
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

                    // A nullable link to a WII row, which leaves a group without a WII allowed.
                    // The relationship further down sets no delete behavior.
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

                    // The indexes cover each reference column on the group, one index per foreign
                    // key, so lookups and deletes through any of these links can use an index.
                    b.HasIndex("WiiId");

                    b.ToTable("MissionPlanGroup");
                });

            // Five ownership values are seeded, with ids 0 through 4. Edition.NATOOwnership is the
            // foreign key that points here.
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

            // A Segment belongs to one Edition and carries a required KeyStatus and KeyType, both
            // foreign keys to seeded lookup tables. EncryptorSegment is a non-null int, while the
            // other encryptor fields are optional text.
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

                    // Stored as a 64-bit long, unlike most integer columns in this model, which
                    // are 32-bit.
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

                    // Required BLOB, so every segment must carry a non-null byte array here. A
                    // zero-length array meets the NOT NULL rule.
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

            // KeyId and KeySetId are both nullable, so a ShortTitle may belong to a Key, to a
            // KeySet, to both or to neither. MaterialType is required. Each ShortTitle has at most
            // one KMID and any number of Editions.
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

                    b.ToTable("ShortTitle");
                });

            // Payload rows carry required text fields and enum-like integers. Version is a double
            // stored as REAL, so a value such as 1.5 keeps its fraction.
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

                    b.Property<double>("Version")
                        .HasColumnType("REAL");

                    b.HasKey("Tier3PayloadId");

                    // Unique on a nullable column: at most one payload can point at any given Key.
                    // SQLite treats NULLs in a unique index as distinct, so many payloads can have
                    // no KeyId at the same time.
                    b.HasIndex("KeyId")
                        .IsUnique();

                    b.ToTable("Tier3Payload");
                });

            // The WII key has no value generation, so inserting a row requires an explicit WiiId.
            // Value is required, unique and limited to 16 characters in the model. Description is
            // limited to 255.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.WII", b =>
                {
                    b.Property<int>("WiiId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("TEXT")
                        .HasColumnName("Description");

                    // This mapping matches the column that Up adds: a bool stored as INTEGER,
                    // where existing rows read as false after the upgrade.
                    b.Property<bool>("IsHardcoded")
                        .HasColumnType("INTEGER")
                        .HasColumnName("IsHardcoded");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("TEXT")
                        .HasColumnName("Value");

                    b.HasKey("WiiId");

                    // No two WII rows may share a Value. Adding a second row with an existing
                    // Value fails at the database, even when the Description differs.
                    b.HasIndex("Value")
                        .IsUnique();

                    b.ToTable("WII");
                });

            // Relationship pass. Each block below configures the foreign keys that an entity
            // declared above depends on. Cascade means that deleting the principal row also
            // deletes the dependent rows. Optional relationships with no OnDelete get Entity
            // Framework Core's default for optional links, which sets the key to null only on
            // loaded entities.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.BenignFillMessage", b =>
                {
                    // Deleting a Tier3Payload deletes all of its BenignFillMessage rows, and the
                    // payload's collection is named BenignFillMessage.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier3Payload")
                        .WithMany("BenignFillMessage")
                        .HasForeignKey("Tier3PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier3Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Edition", b =>
                {
                    // These Edition links all cascade. Deleting a lookup row, such as an
                    // AccountingLegendCode, deletes every Edition that uses it and, further down,
                    // those Editions' Segments, EditionCaveats and MIDSJTRS rows.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.AccountingLegendCode", "AccountingLegendCodeNavigation")
                        .WithMany("Editions")
                        .HasForeignKey("ALC")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // There is no navigation on the Edition side, only the Editions collection on
                    // Caveat. The key is optional and has no OnDelete, so deleting a loaded Caveat
                    // sets CaveatId to null on loaded Editions. If the Editions are not loaded,
                    // the database decides whether the delete is allowed.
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

                    // ShortTitle to Edition is one-to-many here, with a cascade. For example,
                    // deleting ShortTitle 5 deletes every Edition with ShortTitleId 5, then their
                    // Segments, then those Segments' MIDSJTRS rows.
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
                    // Every EditionCaveat requires its Edition, and the caveat rows go away when
                    // the Edition is deleted.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Edition", "Edition")
                        .WithMany("EditionCaveats")
                        .HasForeignKey("EditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Edition");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KMID", b =>
                {
                    // KMID's links to lookups use Restrict, unlike Edition's cascades. Deleting an
                    // AccountingLegendCode, KeyUse or Classification that any KMID still
                    // references is refused instead of removing the KMID.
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

                    // OperationalClass is the foreign key column, and ClassificationNavigation is
                    // the matching navigation name, so code and SQL refer to this relationship by
                    // different names.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Classification", "ClassificationNavigation")
                        .WithMany()
                        .HasForeignKey("OperationalClass")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // One-to-one, with KMID as the dependent that holds ShortTitleId. Deleting the
                    // ShortTitle deletes its KMID, and that cascades on to the KMIDCaveats.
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
                    // KMIDCaveats require an existing KMID and are removed together with it.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KMID", "KMID")
                        .WithMany("KMIDCaveats")
                        .HasForeignKey("KMIDId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KMID");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.KeySet", b =>
                {
                    // The navigation is named Tier2Payload but targets the Tier3Payload entity.
                    // There is no collection on the payload side. Deleting a payload deletes each
                    // KeySet pointing at it, and through the ShortTitle link below, those KeySets'
                    // ShortTitles.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "Tier2Payload")
                        .WithMany()
                        .HasForeignKey("Tier2PayloadId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Tier2Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MIDSJTRS", b =>
                {
                    // Segment to MIDSJTRS, with a cascade: removing a Segment removes its MIDSJTRS
                    // rows, and the Segment side exposes them as the MIDSJTRS collection.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Segment", "Segment")
                        .WithMany("MIDSJTRS")
                        .HasForeignKey("SegmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Segment");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.MissionPlanGroup", b =>
                {
                    // The BTEK and WKEK pairs are required and cascade, so deleting a referenced
                    // Edition or ShortTitle deletes the whole MissionPlanGroup, not just one
                    // reference.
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

                    // The EFEK, GPS, KS0 and MKEK references are optional and have no delete
                    // behavior set. Deleting their Edition or ShortTitle only nulls these keys on
                    // groups that are already loaded. Otherwise the result depends on how the
                    // database handles the foreign key.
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

                    // Groups belong to one MissionPlan, listed as MissionGroups, and deleting the
                    // plan deletes all of its groups.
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

                    // An optional link to WII with no inverse collection. Deleting a WII row that
                    // groups still reference succeeds only if those groups are loaded and get
                    // their WiiId set to null, or if the database is not enforcing foreign keys.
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
                    // A Segment depends on its Edition, KeyStatus and KeyType, all with cascades.
                    // Deleting the seeded KeyStatus 0 would delete every Segment in that status.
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
                    // KeyId is nullable, but the relationship still cascades: deleting a Key
                    // deletes its ShortTitles rather than setting their KeyId to null, and that
                    // deletion spreads to their Editions, KMIDs and the rows below them.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // There is no navigation on ShortTitle, only KeySet's ShortTitle collection.
                    // Deleting a KeySet deletes the ShortTitles that point at it.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.KeySet", null)
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeySetId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Required: every ShortTitle needs a MaterialType row, and deleting that type
                    // deletes its ShortTitles.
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
                    // One-to-one with no navigation on Key. The payload holds KeyId, and deleting
                    // the Key deletes its single payload, which then deletes that payload's fill
                    // messages and KeySets.
                    b.HasOne("ReceivedKeyProcessorApp.Domain.Models.Key", "Key")
                        .WithOne()
                        .HasForeignKey("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", "KeyId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Key");
                });

            // Principal-side pass. These blocks declare the collection or reference navigations
            // that the relationships above named in WithMany or WithOne, so both ends of each link
            // are known to the model.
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

            // An Edition exposes two collections, EditionCaveats and Segment, the ones its
            // cascades above reach.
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

            // KeySet lists its ShortTitles, while ShortTitle has no navigation back to KeySet,
            // only the KeySetId column.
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

            // ShortTitle's KMID reference is marked required on the principal side. The model
            // expects each ShortTitle to have its one-to-one KMID, and the unique index keeps it
            // to one.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.ShortTitle", b =>
                {
                    b.Navigation("Edition");

                    b.Navigation("KMID")
                        .IsRequired();
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Domain.Models.Tier3Payload", b =>
                {
                    // Completes the Tier3Payload end of the BenignFillMessage relationship, so a
                    // loaded payload can list its messages.
                    b.Navigation("BenignFillMessage");
                });
#pragma warning restore 612, 618
        }
    }
}
