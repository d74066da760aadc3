/*
 * Describes the SQLite schema that KeyContext maps to, as EF Core migrations see it: tables for
 * Key, ShortTitle, Edition, Segment, Tier3Payload and MissionPlan. BuildModel first lists each
 * entity's columns and primary key, then the foreign-key links, then the collection navigations on
 * the parent side. Key, ShortTitle, Edition and Segment form a required one-to-many chain with
 * cascading deletes, Tier3Payload points optionally at Key, and MissionPlan has no links. When a
 * migration is added, EF Core compares the current model with this description to work out the
 * schema changes, and then updates this snapshot.
 */
#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Models;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ReceivedKeyProcessorApp.Migrations
{
    /// <summary>
    /// Ties this snapshot to KeyContext, so migration commands for that context compare against it.
    /// </summary>
    [DbContext(typeof(KeyContext))]
    internal class KeyContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are named by their full type name as strings rather than by typeof, so this
        /// description does not bind to the current model classes.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the EF Core version the model was built with.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.8");

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Edition", b =>
                {
                    // EditionId is the primary key (see HasKey below), and ValueGeneratedOnAdd
                    // lets SQLite assign it on insert, so a new Edition is saved with the default
                    // 0 and receives its id from the database.
                    b.Property<int>("EditionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("ALC")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Classification")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CryptoDuration")
                        .HasColumnType("TEXT");

                    b.Property<int>("CryptoUnits")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EditionName")
                        .HasColumnType("TEXT");

                    // Dates are stored as TEXT strings, not DateTime, so SQL ordering and
                    // comparison on them are textual and depend on the format the strings were
                    // written in.
                    b.Property<string>("EffectiveDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("KeyUse")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NATOOwnership")
                        .HasColumnType("INTEGER");

                    // Register is a long but still maps to INTEGER, since a SQLite INTEGER holds
                    // up to 8 bytes.
                    b.Property<long>("Register")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ShortTitleId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SupersessionDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("SupersessionDuration")
                        .HasColumnType("TEXT");

                    b.Property<int>("SupersessionUnits")
                        .HasColumnType("INTEGER");

                    b.HasKey("EditionId");

                    // This index on the foreign key to ShortTitle serves loading a short title's
                    // editions and cascading deletes.
                    b.HasIndex("ShortTitleId");

                    b.ToTable("Edition");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Key", b =>
                {
                    b.Property<int>("KeyId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("IssueDate")
                        .HasColumnType("TEXT");

                    b.HasKey("KeyId");

                    b.ToTable("Key");
                });

            // Several MissionPlan properties map to differently named columns. For example,
            // property BTEKEndEditionId is stored in column BTEKEditionEnd, so raw SQL must use
            // the column names.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.MissionPlan", b =>
                {
                    b.Property<int>("MissionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("MissionId");

                    // The edition and short-title ids in MissionPlan are plain integers with no
                    // declared relationship. The database does not check them, and deleting an
                    // Edition or ShortTitle leaves them as they are.
                    b.Property<int>("BTEKEndEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKEditionEnd");

                    b.Property<int>("BTEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKShortTitle");

                    b.Property<int>("BTEKStartEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("BTEKEditionStart");

                    // EncryptionType is TEXT here, while Segment.EncryptionType is INTEGER, so
                    // values need converting to move between the two.
                    b.Property<string>("EncryptionType")
                        .HasColumnType("TEXT")
                        .HasColumnName("Encryption");

                    b.Property<string>("EndDate")
                        .HasColumnType("TEXT")
                        .HasColumnName("EndDate");

                    b.Property<string>("EquipmentProfile")
                        .HasColumnType("TEXT")
                        .HasColumnName("EquipmentName");

                    b.Property<int>("KS0EditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("KS0Edition");

                    b.Property<int>("KS0ShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("KS0ShortTitle");

                    b.Property<string>("MissionCVLL")
                        .HasColumnType("TEXT")
                        .HasColumnName("MissionCVLL");

                    b.Property<string>("MissionName")
                        .HasColumnType("TEXT")
                        .HasColumnName("MissionName");

                    b.Property<string>("MissionWII")
                        .HasColumnType("TEXT")
                        .HasColumnName("MissionWII");

                    b.Property<string>("StartDate")
                        .HasColumnType("TEXT")
                        .HasColumnName("StartDate");

                    b.Property<int>("WKEKEditionId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WKEKEdition");

                    b.Property<int>("WKEKShortTitleId")
                        .HasColumnType("INTEGER")
                        .HasColumnName("WKEKShortTitle");

                    b.HasKey("MissionId");

                    b.ToTable("MissionPlan");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Segment", b =>
                {
                    b.Property<int>("SegmentId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("ContentEncoding")
                        .HasColumnType("TEXT");

                    b.Property<int>("EditionId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EncryptedKey")
                        .HasColumnType("TEXT");

                    b.Property<int>("EncryptedKeySize")
                        .HasColumnType("INTEGER");

                    b.Property<int>("EncryptionType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("EncryptorSegment")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeySource")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyStatus")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KeyType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Number")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SegmentEffectiveDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("SegmentExpirationDate")
                        .HasColumnType("TEXT");

                    // SegmentHash maps a byte[] to a BLOB column.
                    b.Property<byte[]>("SegmentHash")
                        .HasColumnType("BLOB");

                    b.Property<string>("TextID")
                        .HasColumnType("TEXT");

                    b.Property<int>("UID")
                        .HasColumnType("INTEGER");

                    b.HasKey("SegmentId");

                    b.HasIndex("EditionId");

                    b.ToTable("Segment");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.ShortTitle", b =>
                {
                    b.Property<int>("ShortTitleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // KeyId is a non-nullable int, and with the required relationship below every
                    // ShortTitle must belong to a Key.
                    b.Property<int>("KeyId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MaterialType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NationalShortTitle")
                        .HasColumnType("TEXT");

                    b.HasKey("ShortTitleId");

                    b.HasIndex("KeyId");

                    b.ToTable("ShortTitle");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Tier3Payload", b =>
                {
                    b.Property<int>("Tier3PayloadId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Destination")
                        .HasColumnType("TEXT");

                    // A nullable KeyId makes the link to Key optional, so a payload can be stored
                    // with no Key.
                    b.Property<int?>("KeyId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Origin")
                        .HasColumnType("TEXT");

                    b.Property<string>("Timestamp")
                        .HasColumnType("TEXT");

                    // Version is a double stored as REAL, so a value such as 1.1 comes back as its
                    // nearest floating-point value, not an exact decimal.
                    b.Property<double>("Version")
                        .HasColumnType("REAL");

                    b.HasKey("Tier3PayloadId");

                    b.HasIndex("KeyId");

                    b.ToTable("Tier3Payload");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Edition", b =>
                {
                    // Each Edition needs a ShortTitle, and deleting a ShortTitle cascades to its
                    // Editions and from there to their Segments. Together with the Key link below,
                    // deleting a Key removes its whole chain of short titles, editions and
                    // segments.
                    b.HasOne("ReceivedKeyProcessorApp.Core.Models.ShortTitle", "ShortTitle")
                        .WithMany("Edition")
                        .HasForeignKey("ShortTitleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ShortTitle");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Segment", b =>
                {
                    b.HasOne("ReceivedKeyProcessorApp.Core.Models.Edition", "Edition")
                        .WithMany("Segment")
                        .HasForeignKey("EditionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Edition");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.ShortTitle", b =>
                {
                    // This required, cascading link from ShortTitle to Key is the top of the
                    // delete chain.
                    b.HasOne("ReceivedKeyProcessorApp.Core.Models.Key", "Key")
                        .WithMany("ShortTitle")
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Key");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Tier3Payload", b =>
                {
                    // WithMany() with no argument means Key has no collection of payloads. With no
                    // OnDelete given, EF Core's default for an optional link applies
                    // (ClientSetNull): tracked payloads get KeyId set to null when their Key is
                    // deleted, and the database foreign key carries no delete action of its own.
                    b.HasOne("ReceivedKeyProcessorApp.Core.Models.Key", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId");

                    b.Navigation("Key");
                });

            // These are the parent-side collections filled from the relationships above:
            // Edition.Segment, Key.ShortTitle and ShortTitle.Edition.
            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Edition", b =>
                {
                    b.Navigation("Segment");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.Key", b =>
                {
                    b.Navigation("ShortTitle");
                });

            modelBuilder.Entity("ReceivedKeyProcessorApp.Core.Models.ShortTitle", b =>
                {
                    b.Navigation("Edition");
                });
#pragma warning restore 612, 618
        }
    }
}
