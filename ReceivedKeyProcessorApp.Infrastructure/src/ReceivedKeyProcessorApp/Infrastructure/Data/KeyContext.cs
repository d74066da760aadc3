/*
 * Sets up the Entity Framework Core session over the application's SQLite store. It exposes one
 * DbSet per table and maps keys, unique indexes, relationships, delete rules, column limits,
 * database defaults and seed rows. When no options reach the constructor, OnConfiguring picks the
 * database file through GetDatabasePath. That method prefers the static CustomDatabasePath and
 * otherwise uses a folder under the user's local application data. EF Core builds the model from
 * OnModelCreating once and caches it, so the constraints and seed rows declared here are what
 * migrations and any database created from this model will contain.
 */
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using System;
using System.IO;
using ReceivedKeyProcessorApp.Domain.Entities;

namespace ReceivedKeyProcessorApp.Infrastructure.Data
{
    /// <summary>
    /// One instance is a unit of work: entities are tracked here and written together by
    /// SaveChanges. Because CustomDatabasePath is static, changing it affects every later instance
    /// that configures itself, not just the current one.
    /// </summary>
    public class KeyContext : DbContext
    {
        /// <summary>
        /// Each Tier3Payload points to one Key through KeyId. The one-to-one mapping makes KeyId
        /// unique, and deleting that Key deletes the payload.
        /// </summary>
        public DbSet<Tier3Payload> Tier3Payloads { get; set; }
        public DbSet<Key> Keys { get; set; }
        /// <summary>
        /// ShortTitle rows sit in the middle of the cascade chain. Deleting a Key removes its
        /// ShortTitles, and deleting a ShortTitle removes its Editions.
        /// </summary>
        public DbSet<ShortTitle> ShortTitles { get; set; }
        public DbSet<Edition> Editions { get; set; }
        public DbSet<Segment> Segments { get; set; }
        public DbSet<MissionPlan> MissionPlans { get; set; }
        public DbSet<MissionPlanGroup> MissionPlanGroups { get; set; }
        /// <summary>
        /// WiiId is assigned by the code, never generated by the database, and Value must be unique
        /// across rows.
        /// </summary>
        public DbSet<WII> WIIs { get; set; }
        /// <summary>
        /// These lookup sets, down to Caveats, are filled from GetSeedData with fixed ids. Their
        /// Name columns are unique.
        /// </summary>
        public DbSet<MaterialType> MaterialTypes { get; set; }
        public DbSet<KeyType> KeyTypes { get; set; }
        public DbSet<Classification> Classifications { get; set; }
        public DbSet<KeyUse> KeyUses { get; set; }
        public DbSet<KeyStatus> KeyStatuses { get; set; }
        public DbSet<Ownership> Ownerships { get; set; }
        public DbSet<AccountingLegendCode> AccountingLegendCodes { get; set; }
        public DbSet<Caveat> Caveats { get; set; }
        public DbSet<ApplicationSetting> ApplicationSettings { get; set; }
        public DbSet<MIDSJTRSTagTemplate> MIDSJTRSTagTemplates { get; set; }
        public DbSet<KMID> KMIDs { get; set; }
        public DbSet<BenignFillMessage> BenignFillMessages { get; set; }
        public DbSet<EditionCaveat> EditionCaveats { get; set; }
        public DbSet<KMIDCaveat> KMIDCaveats { get; set; }
        public DbSet<KeySet> KeySets { get; set; }
        /// <summary>
        /// The property has the same name as its entity type MIDSJTRS. Each row belongs to one
        /// Segment and is deleted with it.
        /// </summary>
        public DbSet<MIDSJTRS> MIDSJTRS { get; set; }
        
        // ECU Configuration Tables
        public DbSet<EcuInstance> EcuInstances { get; set; }
        /// <summary>
        /// A given ECU instance may hold each Location only once. The same Location on two
        /// different instances is allowed.
        /// </summary>
        public DbSet<EcuLocationAssignment> EcuLocationAssignments { get; set; }
        /// <summary>
        /// Name may repeat across different EquipmentType values, but not within one.
        /// </summary>
        public DbSet<EcuConfiguration> EcuConfigurations { get; set; }
        
        // SOI (Signal/Operating Instructions) Tables
        public DbSet<SoiEditionEntity> SoiEditions { get; set; }
        public DbSet<SoiLoadsetEntity> SoiLoadsets { get; set; }
        public DbSet<SoiFrequencyResourceEntity> SoiFrequencyResources { get; set; }
        public DbSet<SoiHopsetDefinitionEntity> SoiHopsetDefinitions { get; set; }
        public DbSet<SoiEpShareGroupEntity> SoiEpShareGroups { get; set; }
        public DbSet<SoiMwodEntity> SoiMwods { get; set; }


        /// <summary>
        /// With this constructor no options are supplied, so IsConfigured is false and
        /// OnConfiguring wires up SQLite, console logging, detailed errors and the interceptor.
        /// </summary>
        public KeyContext() { }

        /// <summary>
        /// If the supplied options already name a provider, OnConfiguring adds nothing. That
        /// includes the logging and the exception interceptor, which the caller must then add
        /// itself.
        /// </summary>
        public KeyContext(DbContextOptions<KeyContext> options)
            : base(options) { }

        /// <summary>
        /// Runs each time an instance is set up, before first use, so the path and provider are
        /// settled before any query or save.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Guards against overriding a provider passed in through the options constructor, such
            // as a different connection string given by a host or by tests.
            if (!optionsBuilder.IsConfigured)
            {
                // location of the SQLite database
                string dbPath = GetDatabasePath();
                // Migrations are read from and added to the assembly named in this string.
                // Renaming that assembly without updating the string means migrations are no
                // longer found.
                optionsBuilder.UseSqlite($"Data Source={dbPath}", options => options.MigrationsAssembly("ReceivedKeyProcessorApp.Infrastructure"));
                // At Information level EF Core writes each executed SQL command, along with other
                // events, to standard output.
                optionsBuilder.LogTo(Console.WriteLine, Microsoft.Extensions.Logging.LogLevel.Information);
                // Adds fuller exception messages, for example naming the column when a null is
                // read into a non-nullable property, at a small runtime cost.
                optionsBuilder.EnableDetailedErrors(true);

                // Add EF Core interceptor for better foreign key constraint error handling
                optionsBuilder.AddInterceptors(new EfCoreExceptionInterceptor());
            }
        }

        /// <summary>
        /// Several entities, such as Edition and ShortTitle, are configured in more than one
        /// Entity&lt;T&gt; block. Each block adds to the same entity configuration, so splitting
        /// them changes nothing.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Keeps any configuration from the base DbContext before the mappings below are added.
            base.OnModelCreating(modelBuilder);

            // Ignore the IsExpanded property for entity framework since this value is not saved in the database
            modelBuilder.Entity<Edition>()
                .Ignore(e => e.IsExpanded);

            // ValueGeneratedNever means MaterialTypeId must be set by code or seed data before
            // insert; SQLite will not generate it. The unique Name index makes SaveChanges fail if
            // two rows share a name.
            modelBuilder.Entity<MaterialType>(entity =>
            {
                entity.HasKey(e => e.MaterialTypeId);
                entity.Property(e => e.MaterialTypeId).ValueGeneratedNever();
                entity.HasIndex(e => e.Name).IsUnique();
            });

            // ShortTitle.MaterialType holds the MaterialTypeId of its lookup row, and
            // MaterialTypeNavigation loads that row.
            modelBuilder.Entity<ShortTitle>(entity =>
            {
                // Foreign key relationships
                entity.HasOne(st => st.MaterialTypeNavigation)
                      .WithMany(mt => mt.ShortTitles)
                      .HasForeignKey(st => st.MaterialType);
            });
            
            // Optional relationship between a ShortTitle and a Key
            modelBuilder.Entity<ShortTitle>(entity =>
            {
                // The link to a Key is optional, so a ShortTitle may have no KeyId. When the Key
                // is deleted, its ShortTitles are deleted too rather than left dangling.
                entity.HasOne(st => st.Key)
                      .WithMany(k => k.ShortTitle)
                      .HasForeignKey(st => st.KeyId)
                      .OnDelete(DeleteBehavior.Cascade)
                      .IsRequired(false);
            });

            // Same pattern as MaterialType: app-assigned id and unique Name. KeyType,
            // Classification, KeyUse, KeyStatus, Ownership, AccountingLegendCode and Caveat all
            // follow it.
            modelBuilder.Entity<KeyType>(entity =>
            {
                entity.HasKey(e => e.KeyTypeId);
                entity.Property(e => e.KeyTypeId).ValueGeneratedNever();
                entity.HasIndex(e => e.Name).IsUnique();
            });

            // Segment.KeyType and Segment.KeyStatus hold ids of lookup rows, not the names.
            modelBuilder.Entity<Segment>(entity =>
            {
                // Foreign key relationships
                entity.HasOne(s => s.KeyTypeNavigation)
                      .WithMany(kt => kt.Segments)
                      .HasForeignKey(s => s.KeyType);
            });
            
            // Classification configuration
            modelBuilder.Entity<Classification>(entity =>
            {
                entity.HasKey(e => e.ClassificationId);
                entity.Property(e => e.ClassificationId).ValueGeneratedNever();
                entity.HasIndex(e => e.Name).IsUnique();
            });

            // Edition.Classification stores a ClassificationId. Classification.Editions lists
            // every Edition using it.
            modelBuilder.Entity<Edition>(entity =>
            {
                entity.HasOne(e => e.ClassificationNavigation)
                      .WithMany(c => c.Editions)
                      .HasForeignKey(e => e.Classification);
            });
            
            // KeyUse configuration
            modelBuilder.Entity<KeyUse>(entity =>
            {
                entity.HasKey(e => e.KeyUseId);
                entity.Property(e => e.KeyUseId).ValueGeneratedNever();
                entity.HasIndex(e => e.Name).IsUnique();
            });

            // Edition.KeyUse is the foreign key column, and KeyUseNavigation loads the matching
            // KeyUse row.
            modelBuilder.Entity<Edition>(entity =>
            {
                entity.HasOne(e => e.KeyUseNavigation)
                      .WithMany(ku => ku.Editions)
                      .HasForeignKey(e => e.KeyUse);
            });
            
            // KeyStatus configuration
            modelBuilder.Entity<KeyStatus>(entity =>
            {
                entity.HasKey(e => e.KeyStatusId);
                entity.Property(e => e.KeyStatusId).ValueGeneratedNever();
                entity.HasIndex(e => e.Name).IsUnique();
            });

            modelBuilder.Entity<Segment>(entity =>
            {
                entity.HasOne(s => s.KeyStatusNavigation)
                      .WithMany(ks => ks.Segments)
                      .HasForeignKey(s => s.KeyStatus);
            });

            // Ownership configuration
            modelBuilder.Entity<Ownership>(entity =>
            {
                entity.HasKey(e => e.OwnershipId);
                entity.Property(e => e.OwnershipId).ValueGeneratedNever();
                entity.HasIndex(e => e.Name).IsUnique();
            });

            modelBuilder.Entity<Edition>(entity =>
            {
                // The foreign key column here is NATOOwnership, not a name that ends in Id, so EF
                // would not find it by convention without this line.
                entity.HasOne(e => e.OwnershipNavigation)
                      .WithMany(o => o.Editions)
                      .HasForeignKey(e => e.NATOOwnership);
            });
            
            // AccountingLegendCode configuration
            modelBuilder.Entity<AccountingLegendCode>(entity =>
            {
                entity.HasKey(e => e.AccountingLegendCodeId);
                entity.Property(e => e.AccountingLegendCodeId).ValueGeneratedNever();
                entity.HasIndex(e => e.Name).IsUnique();
            });

            modelBuilder.Entity<Edition>(entity =>
            {
                // ALC is the column holding the AccountingLegendCodeId.
                entity.HasOne(e => e.AccountingLegendCodeNavigation)
                      .WithMany(alc => alc.Editions)
                      .HasForeignKey(e => e.ALC);
            });

            // Caveat configuration
            modelBuilder.Entity<Caveat>(entity =>
            {
                entity.HasKey(e => e.CaveatId);
                entity.Property(e => e.CaveatId).ValueGeneratedNever();
                entity.HasIndex(e => e.Name).IsUnique();
            });
            
            // Edition–ShortTitle one‐to‐many
            modelBuilder.Entity<Edition>(entity =>
            {
                // Cascades from ShortTitle to Edition. Traced from the top, deleting Key 1 deletes
                // its ShortTitles, then their Editions, and through the EditionCaveat mapping
                // below, those Editions' caveats.
                entity.HasOne(e => e.ShortTitle)
                      .WithMany(st => st.Edition)
                      .HasForeignKey(e => e.ShortTitleId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // WII configuration
            modelBuilder.Entity<WII>(entity =>
            {
                // Value is unique, so two WII rows with the same Value make SaveChanges fail even
                // with different ids.
                entity.HasKey(e => e.WiiId);
                entity.Property(e => e.WiiId).ValueGeneratedNever();
                entity.HasIndex(e => e.Value).IsUnique();
            });

            // MissionPlanGroup – configure foreign key relationships
            modelBuilder.Entity<MissionPlanGroup>(entity =>
            {
                // MissionPlan relationship to MPG
                entity.HasOne(mpg => mpg.MissionPlan)
                      .WithMany(mp => mp.MissionGroups)
                      .HasForeignKey(mpg => mpg.MissionPlanId)
                      .OnDelete(DeleteBehavior.Cascade);
                
                // ShortTitle relationships
                entity.HasOne(mpg => mpg.KS0ShortTitle)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.KS0ShortTitleId)
                      .IsRequired(false);

                // Edition relationships
                entity.HasOne(mpg => mpg.KS0Edition)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.KS0EditionId)
                      .IsRequired(false);

                // WII relationships
                entity.HasOne(mpg => mpg.WII)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.WiiId)
                      .IsRequired(false);

                // MKEK ShortTitle and Edition relationships
                entity.HasOne(mpg => mpg.MKEKShortTitle)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.MKEKShortTitleId)
                      .IsRequired(false);

                // These ShortTitle and Edition links use WithMany() with no inverse collection, so
                // nothing on ShortTitle or Edition lists the groups. Being optional with no
                // OnDelete set, they use EF's ClientSetNull. Deleting a referenced row clears the
                // id only in groups EF has loaded. Otherwise SQLite rejects the delete on its
                // foreign key.
                entity.HasOne(mpg => mpg.MKEKEdition)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.MKEKEditionId)
                      .IsRequired(false);

                // EFEK ShortTitle and Edition relationships
                entity.HasOne(mpg => mpg.EFEKShortTitle)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.EFEKShortTitleId)
                      .IsRequired(false);

                // The EFEK pair follows the same optional, no-cascade rule as the MKEK pair above.
                entity.HasOne(mpg => mpg.EFEKEdition)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.EFEKEditionId)
                      .IsRequired(false);

                // GPS ShortTitle and Edition relationships
                entity.HasOne(mpg => mpg.GPSShortTitle)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.GPSShortTitleId)
                      .IsRequired(false);

                // The GPS pair is optional too. Clearing GPSEditionId leaves GPSShortTitleId
                // untouched, since the two columns are separate keys.
                entity.HasOne(mpg => mpg.GPSEdition)
                      .WithMany()
                      .HasForeignKey(mpg => mpg.GPSEditionId)
                      .IsRequired(false);
            });

            // MissionPlan – configure navigations
            modelBuilder.Entity<MissionPlan>(entity =>
            {
                // Describes the same MissionPlanId relationship from the MissionPlan side.
                // Deleting a MissionPlan deletes all its groups, while the ShortTitles, Editions
                // and WII they point to stay.
                entity.HasMany(mp => mp.MissionGroups)
                      .WithOne(mpg => mpg.MissionPlan)
                      .HasForeignKey(mpg => mpg.MissionPlanId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // Seed data
            modelBuilder.Entity<MaterialType>().HasData(MaterialType.GetSeedData());
            // HasData rows become part of migrations and of databases created from the model. Each
            // row needs its key value set, and changing the seed lists calls for a new migration
            // that inserts, updates or deletes rows matched by id.
            modelBuilder.Entity<KeyType>().HasData(KeyType.GetSeedData());
            modelBuilder.Entity<Classification>().HasData(Classification.GetSeedData());
            modelBuilder.Entity<KeyUse>().HasData(KeyUse.GetSeedData());
            modelBuilder.Entity<KeyStatus>().HasData(KeyStatus.GetSeedData());
            modelBuilder.Entity<Ownership>().HasData(Ownership.GetSeedData());
            modelBuilder.Entity<AccountingLegendCode>().HasData(AccountingLegendCode.GetSeedData());
            modelBuilder.Entity<Caveat>().HasData(Caveat.GetSeedData());

            // Two Key rows with fixed ids 1 and 2 exist from the first migration on, so other
            // seeded or test rows can reference them. IssueDate is stored as plain text.
            modelBuilder.Entity<Key>().HasData(new Key
            {
                KeyId = 1,
                IssueDate = "2024-11-30"
            });
            // Removing either seeded Key in a later migration would cascade to any ShortTitles and
            // Tier3Payloads linked to it.
            modelBuilder.Entity<Key>().HasData(new Key
            {
                KeyId = 2,
                IssueDate = "2024-12-15"
            });
            
            // MIDSJTRSTagTemplate configuration (KeyDb only)
            modelBuilder.Entity<MIDSJTRSTagTemplate>(entity =>
            {
                // SQLite does not enforce these lengths, so longer strings are stored as given.
                // Only the Required flags turn into NOT NULL columns.
                entity.HasKey(e => e.TemplateId);
                entity.Property(e => e.TemplateName).IsRequired().HasMaxLength(100);
                entity.Property(e => e.Description).HasMaxLength(500);
                entity.Property(e => e.ControlTagFieldsJson).IsRequired();
                entity.Property(e => e.ExtensionTagFieldsJson).IsRequired();
                entity.Property(e => e.LastUsedValuesJson).IsRequired();
                // If TemplateKind is null at insert, EF leaves the column out and SQLite stores
                // MIDS. Any value the code sets is kept as is.
                entity.Property(e => e.TemplateKind).IsRequired().HasMaxLength(8).HasDefaultValue("MIDS");
                
                // Default values - set at database level
                entity.Property(e => e.CreatedAt).HasDefaultValueSql("datetime('now')"); // Set when first inserted
                // Both defaults apply only at insert, and only when the property still holds its
                // CLR default. SQLite's datetime('now') yields UTC text, and later updates do not
                // touch UpdatedAt unless code sets it.
                entity.Property(e => e.UpdatedAt).HasDefaultValueSql("datetime('now')"); // Set when first inserted
                
                // Optional usage tracking
                entity.Property(e => e.LastUsedAt);
            });

            // ECU Configuration Entities
            // EcuInstance configuration
            modelBuilder.Entity<EcuInstance>(entity =>
            {
                // Name is capped at 16 characters in the model and must be unique across
                // instances.
                entity.HasKey(e => e.EcuInstanceId);
                entity.Property(e => e.Name).IsRequired().HasMaxLength(16);
                entity.Property(e => e.EquipmentType).IsRequired().HasMaxLength(32);
                entity.HasIndex(e => e.Name).IsUnique();
                
                // Auto-populate timestamps
                entity.Property(e => e.CreatedAt).HasDefaultValueSql("datetime('now')");
                entity.Property(e => e.UpdatedAt).HasDefaultValueSql("datetime('now')");
            });

            // EcuLocationAssignment configuration
            modelBuilder.Entity<EcuLocationAssignment>(entity =>
            {
                // Location is limited to 8 and KeyType to 4 characters in the model. As with the
                // other lengths, SQLite does not enforce these.
                entity.HasKey(e => e.AssignmentId);
                entity.Property(e => e.Location).IsRequired().HasMaxLength(8);
                entity.Property(e => e.KeyType).IsRequired().HasMaxLength(4);
                
                // Unique constraint on (EcuInstanceId, Location) per spec
                entity.HasIndex(e => new { e.EcuInstanceId, e.Location }).IsUnique();
                
                // Single-column index on the instance id, alongside the composite unique index
                // above.
                entity.HasIndex(e => e.EcuInstanceId);
            });

            // EcuConfiguration configuration
            modelBuilder.Entity<EcuConfiguration>(entity =>
            {
                // ConfigJson is required, so an EcuConfiguration saved without its JSON fails as a
                // NOT NULL violation.
                entity.HasKey(e => e.ConfigurationId);
                entity.Property(e => e.Name).IsRequired().HasMaxLength(100);
                entity.Property(e => e.EquipmentType).IsRequired().HasMaxLength(32);
                entity.Property(e => e.ConfigJson).IsRequired();
                
                // Unique constraint on (Name, EquipmentType) per spec
                entity.HasIndex(e => new { Name = e.Name, EquipmentType = e.EquipmentType }).IsUnique();
                
                // Auto-populate timestamps
                entity.Property(e => e.CreatedAt).HasDefaultValueSql("datetime('now')");
                // Timestamps follow the same insert-only default rule as the template table.
                entity.Property(e => e.UpdatedAt).HasDefaultValueSql("datetime('now')");
            });

            // ----------------------------
            //  Tier2 JSON ↔ SQLite Relationships
            // ----------------------------

            // 1) Tier3Payload → Key (one‐to‐one, Tier3Payload.KeyId must be unique)
            modelBuilder.Entity<Tier3Payload>(entity =>
            {
                // HasForeignKey<Tier3Payload> puts the key on the payload side and EF adds a
                // unique index on KeyId. A second payload for the same Key therefore fails on
                // save.
                entity.HasOne(t => t.Key)
                      .WithOne()
                      .HasForeignKey<Tier3Payload>(t => t.KeyId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // 2) ShortTitle → KMID (one‐to‐one, KMID.ShortTitleId must be unique)

            // KMID configuration
            modelBuilder.Entity<KMID>(entity =>
            {
                // ShortTitle relationship
                entity.HasOne(k => k.ShortTitle)
                      .WithMany()
                      .HasForeignKey(k => k.ShortTitleId)
                      .OnDelete(DeleteBehavior.Cascade);

                // AccountingLegendCode relationship
                entity.HasOne(k => k.AccountingLegendCodeNavigation)
                      .WithMany()
                      .HasForeignKey(k => k.ALC)
                      .OnDelete(DeleteBehavior.Restrict);

                // KeyUse relationship
                entity.HasOne(k => k.KeyUseNavigation)
                      .WithMany()
                      .HasForeignKey(k => k.KeyUse)
                      .OnDelete(DeleteBehavior.Restrict);

                // Classification relationship
                entity.HasOne(k => k.ClassificationNavigation)
                      .WithMany()
                      .HasForeignKey(k => k.OperationalClass)
                      .OnDelete(DeleteBehavior.Restrict);
            });

            // BenignFillMessage configuration
            modelBuilder.Entity<BenignFillMessage>(entity =>
            {
                // Tier3Payload relationship
                entity.HasOne(b => b.Tier3Payload)
                      .WithMany()
                      .HasForeignKey(b => b.Tier3PayloadId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // EditionCaveat configuration
            modelBuilder.Entity<EditionCaveat>(entity =>
            {
                // Edition relationship
                entity.HasOne(e => e.Edition)
                      .WithMany(ed => ed.EditionCaveats)
                      .HasForeignKey(e => e.EditionId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // KMIDCaveat configuration
            modelBuilder.Entity<KMIDCaveat>(entity =>
            {
                // KMID relationship
                entity.HasOne(k => k.KMID)
                      .WithMany(km => km.KMIDCaveats)
                      .HasForeignKey(k => k.KMIDId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // KeySet → ShortTitle (one‐to‐many)
            modelBuilder.Entity<KeySet>(entity =>
            {
                // Tier2Payload relationship
                entity.HasOne(k => k.Tier2Payload)
                      .WithMany()
                      .HasForeignKey(k => k.Tier2PayloadId)
                      .OnDelete(DeleteBehavior.Cascade);

                // ShortTitle relationship (one-to-many)
                entity.HasMany(k => k.ShortTitle)
                      .WithOne()
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // ShortTitle configuration
            modelBuilder.Entity<ShortTitle>(entity =>
            {
                // KMID relationship (one-to-one)
                entity.HasOne(st => st.KMID)
                      .WithOne(k => k.ShortTitle)
                      .HasForeignKey<KMID>(k => k.ShortTitleId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // Tier3Payload configuration
            modelBuilder.Entity<Tier3Payload>(entity =>
            {
                // BenignFillMessage relationship (one-to-many)
                entity.HasMany(t => t.BenignFillMessage)
                      .WithOne(b => b.Tier3Payload)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            // MIDSJTRS → Segment (one‐to‐many)
            // MIDSJTRS configuration
            modelBuilder.Entity<MIDSJTRS>(entity =>
            {
                // Segment relationship
                entity.HasOne(m => m.Segment)
                      .WithMany(s => s.MIDSJTRS)
                      .HasForeignKey(m => m.SegmentId)
                      .OnDelete(DeleteBehavior.Cascade);
            });
        }

        /// <summary>
        /// Returns the custom path unchanged, without creating its folder. Only the default
        /// location has its folder created here.
        /// </summary>
        private string GetDatabasePath()
        {
            // Tests set CustomDatabasePath to point every self-configuring context at another
            // file. Setting it back to empty restores the default.
            if (!string.IsNullOrEmpty(CustomDatabasePath))
            {
                return CustomDatabasePath;
            }

            // Try default location
            string folderPath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "ReceivedKeyProcessorApp");
            // Directory.CreateDirectory also builds missing parent folders and does nothing if the
            // folder exists. The Exists check only skips that call.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // For example, on Windows this gives keys.db inside a ReceivedKeyProcessorApp folder
            // under LocalAppData. On Linux .NET maps LocalApplicationData to ~/.local/share.
            return Path.Combine(folderPath, "keys.db");

        }

        // Public property to allow the test to set a custom database path.
        // When set, OnConfiguring will use this path instead of the default.
        public static string CustomDatabasePath { get; set; } = string.Empty;

    }
}
