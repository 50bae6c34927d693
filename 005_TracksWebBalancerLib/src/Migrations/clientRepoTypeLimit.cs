/*
 * Adds a table that links a client to a repository type with a required LimitUntil timestamp, and
 * describes the full data model as it stands after that change. Up creates the table, its primary
 * key, two cascading foreign keys and an index on each foreign-key column, and Down drops the
 * table again. BuildTargetModel gives Entity Framework Core the model snapshot for this point in
 * the migration chain, first declaring each entity's columns, keys and indexes and then, in a
 * second pass, the relationships between them. Up assumes the Client and RepositoryType tables
 * already exist, because both foreign keys point at them.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Tracks.Web.Balancer.Lib.Models;

namespace Tracks.Web.Balancer.Lib.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to BalancerDbContext, and the Migration
    /// attribute's id gives its place in the ordered list of migrations that Entity Framework Core
    /// applies and records as applied.
    /// </summary>
    [DbContext(typeof(BalancerDbContext))]
    [Migration("20170408165604_clientRepoTypeLimit")]
    public class clientRepoTypeLimit : Migration
    {
        /// <summary>
        /// Builds the new table first and then its indexes, because CreateIndex refers to a table
        /// that must already exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ClientRepoTypeLimitId is an identity column, so the database assigns each row's key
            // on insert. LimitUntil is a non-nullable DateTime, so every row must carry a concrete
            // limit time.
            migrationBuilder.CreateTable(
                name: "ClientRepoTypeLimit",
                columns: table => new
                {
                    ClientRepoTypeLimitId = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ClientId = table.Column<int>(nullable: false),
                    LimitUntil = table.Column<DateTime>(nullable: false),
                    RepositoryTypeId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The primary key name follows the PK_<table> pattern used by the other tables
                    // in the model.
                    table.PrimaryKey("PK_ClientRepoTypeLimit", x => x.ClientRepoTypeLimitId);
                    // Cascade means deleting a Client row also deletes that client's limit rows.
                    // For example, deleting client 5 removes every ClientRepoTypeLimit row whose
                    // ClientId is 5.
                    table.ForeignKey(
                        name: "FK_ClientRepoTypeLimit_Client_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Client",
                        principalColumn: "ClientId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a RepositoryType likewise removes every limit row that points at
                    // it, so no limit row is left referring to a missing type.
                    table.ForeignKey(
                        name: "FK_ClientRepoTypeLimit_RepositoryType_RepositoryTypeId",
                        column: x => x.RepositoryTypeId,
                        principalTable: "RepositoryType",
                        principalColumn: "RepositoryTypeId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the foreign-key column so that looking up a client's limits, and the cascade
            // delete from Client, can seek on ClientId instead of scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_ClientRepoTypeLimit_ClientId",
                table: "ClientRepoTypeLimit",
                column: "ClientId");

            // Serves the same purpose as the ClientId index, for lookups and cascades coming from
            // RepositoryType.
            migrationBuilder.CreateIndex(
                name: "IX_ClientRepoTypeLimit_RepositoryTypeId",
                table: "ClientRepoTypeLimit",
                column: "RepositoryTypeId");
        }

        /// <summary>
        /// Reverses Up by dropping the table. SQL Server removes the table's own indexes and
        /// foreign-key constraints along with it, so they need no separate drop, and any limit rows
        /// are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ClientRepoTypeLimit");
        }

        /// <summary>
        /// Describes the whole model after Up has run, including tables this migration does not
        /// touch. It must match the entity classes and the context configuration at this point, or
        /// later migration steps would be worked out against a wrong picture of the schema.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The model-wide value-generation strategy makes the int keys marked
            // ValueGeneratedOnAdd map to SQL Server identity columns.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.1")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Client", b =>
                {
                    b.Property<int>("ClientId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("LastActive");

                    // The MaxLength annotations become column length limits. LastIP holds at most
                    // 20 characters, and a dotted IPv4 address of at most 15 characters fits
                    // within that.
                    b.Property<string>("LastIP")
                        .HasAnnotation("MaxLength", 20);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.HasKey("ClientId");

                    b.ToTable("Client");
                });

            // LogName has a unique index, so two crash rows can never share a log name, while
            // LogPath is required but may repeat.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientCrash", b =>
                {
                    b.Property<int>("ClientCrashId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ClientId");

                    b.Property<DateTime>("Date");

                    b.Property<string>("LogName")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.Property<string>("LogPath")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 500);

                    b.HasKey("ClientCrashId");

                    b.HasIndex("ClientId");

                    b.HasIndex("LogName")
                        .IsUnique();

                    b.ToTable("ClientCrash");
                });

            // These entries mirror the table created in Up, with the same key, columns and two
            // indexes, so the snapshot and the real schema agree.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientRepoTypeLimit", b =>
                {
                    b.Property<int>("ClientRepoTypeLimitId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ClientId");

                    b.Property<DateTime>("LimitUntil");

                    b.Property<int>("RepositoryTypeId");

                    b.HasKey("ClientRepoTypeLimitId");

                    b.HasIndex("ClientId");

                    b.HasIndex("RepositoryTypeId");

                    b.ToTable("ClientRepoTypeLimit");
                });

            // ConfigItem carries both the type and the repository version it belongs to, and each
            // of those foreign keys gets its own index.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigItem", b =>
                {
                    b.Property<int>("ConfigItemId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ConfigItemTypeId");

                    b.Property<string>("DefaultValue")
                        .HasAnnotation("MaxLength", 50);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.Property<int>("RepositoryVersionId");

                    b.HasKey("ConfigItemId");

                    // The alternate key pairs the primary key with Name. Since ConfigItemId alone
                    // is already unique, the pair is unique for every row whatever the Name, and
                    // other entities can reference the pair.
                    b.HasAlternateKey("ConfigItemId", "Name");

                    b.HasIndex("ConfigItemTypeId");

                    b.HasIndex("RepositoryVersionId");

                    b.ToTable("ConfigItem");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigItemType", b =>
                {
                    b.Property<int>("ConfigItemTypeId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("DataType")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.HasKey("ConfigItemTypeId");

                    b.ToTable("ConfigItemType");
                });

            // ConfigValue joins one ConfigItem to one Repository and stores a required Value of up
            // to 512 characters.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigValue", b =>
                {
                    b.Property<int>("ConfigValueId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ConfigItemId");

                    b.Property<int>("RepositoryId");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 512);

                    b.HasKey("ConfigValueId");

                    b.HasIndex("ConfigItemId");

                    b.HasIndex("RepositoryId");

                    b.ToTable("ConfigValue");
                });

            // AncestorId is a nullable int, so a JobExecutable may exist with no ancestor. The
            // self-reference is set up in the relationship section further down.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecutable", b =>
                {
                    b.Property<int>("JobExecutableId")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("AncestorId");

                    b.Property<string>("Instructions")
                        .HasAnnotation("MaxLength", 500);

                    b.Property<string>("JobExecutablePath")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 500);

                    b.Property<string>("JobExecutableVersion")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.HasKey("JobExecutableId");

                    b.HasIndex("AncestorId");

                    b.ToTable("JobExecutable");
                });

            // StartedAt and FinishedAt are nullable, so an execution row can exist before it
            // starts or finishes. ClientId is nullable too, so a row need not name a client.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    b.Property<int>("JobExecutionId")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("ClientId");

                    b.Property<DateTime?>("FinishedAt");

                    b.Property<DateTime>("ForDate");

                    // IntervalFrom and IntervalTo are stored as 64-bit integers, not as DateTime
                    // values like ForDate.
                    b.Property<long>("IntervalFrom");

                    b.Property<long>("IntervalTo");

                    b.Property<int>("JobExecutableId");

                    b.Property<int>("RepositoryId");

                    b.Property<DateTime?>("StartedAt");

                    b.HasKey("JobExecutionId");

                    b.HasIndex("ClientId");

                    b.HasIndex("JobExecutableId");

                    b.HasIndex("RepositoryId");

                    b.ToTable("JobExecution");
                });

            // The unique index on Name rejects a second Project with the same name at the database
            // level.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Project", b =>
                {
                    b.Property<int>("ProjectId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.Property<int>("ProjectStateId");

                    b.HasKey("ProjectId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.HasIndex("ProjectStateId");

                    b.ToTable("Project");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ProjectState", b =>
                {
                    b.Property<int>("ProjectStateId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.HasKey("ProjectStateId");

                    b.ToTable("ProjectState");
                });

            // Repository names are unique, and each repository references both a Project and a
            // RepositoryVersion. MaxIntervalSize is a plain required int.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
                {
                    b.Property<int>("RepositoryId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("MaxIntervalSize");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.Property<int>("ProjectId");

                    b.Property<int>("RepositoryVersionId");

                    b.HasKey("RepositoryId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.HasIndex("ProjectId");

                    b.HasIndex("RepositoryVersionId");

                    b.ToTable("Repository");
                });

            // RepositoryType requires both a Name and a Strategy string of up to 50 characters. It
            // is the principal for the new limit table and for RepositoryVersion.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.RepositoryType", b =>
                {
                    b.Property<int>("RepositoryTypeId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.Property<string>("Strategy")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.HasKey("RepositoryTypeId");

                    b.ToTable("RepositoryType");
                });

            // RepositoryVersion names are unique across the table, and each version references one
            // JobExecutable and one RepositoryType.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", b =>
                {
                    b.Property<int>("RepositoryVersionId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("JobExecutableId");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.Property<int>("RepositoryTypeId");

                    b.HasKey("RepositoryVersionId");

                    b.HasIndex("JobExecutableId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.HasIndex("RepositoryTypeId");

                    b.ToTable("RepositoryVersion");
                });

            // Relationships are declared in a second pass after all entities exist, so each HasOne
            // can name its principal entity by its full type name.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientCrash", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("ClientCrash")
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The two navigation collections named ClientRepoTypeLimits, on Client and on
            // RepositoryType, are what code uses to reach the new rows from either side. Both
            // cascade settings match the foreign keys created in Up.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientRepoTypeLimit", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("ClientRepoTypeLimits")
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryType", "RepositoryType")
                        .WithMany("ClientRepoTypeLimits")
                        .HasForeignKey("RepositoryTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigItem", b =>
                {
                    // This relationship gives no OnDelete, unlike the RepositoryVersion
                    // relationship right below it, which cascades.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItemType", "ConfigItemType")
                        .WithMany("ConfigItems")
                        .HasForeignKey("ConfigItemTypeId");

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("ConfigItems")
                        .HasForeignKey("RepositoryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigValue", b =>
                {
                    // WithMany() with no argument means ConfigItem has no collection navigation
                    // back to its values. The relationship is reachable only from the ConfigValue
                    // side.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItem", "ConfigItem")
                        .WithMany()
                        .HasForeignKey("ConfigItemId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Repository", "Repository")
                        .WithMany("ConfigValues")
                        .HasForeignKey("RepositoryId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecutable", b =>
                {
                    // A JobExecutable can point at another JobExecutable as its Ancestor, and the
                    // principal sees its dependents through Descendants, forming a tree through
                    // the nullable AncestorId.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "Ancestor")
                        .WithMany("Descendants")
                        .HasForeignKey("AncestorId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    // The foreign key uses the nullable ClientId, so this relationship is
                    // optional, and no OnDelete is given for it.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("JobExecutions")
                        .HasForeignKey("ClientId");

                    // Deleting a JobExecutable or a Repository cascades to their JobExecution
                    // rows. JobExecutable exposes no collection of executions.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                        .WithMany()
                        .HasForeignKey("JobExecutableId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Repository", "Repository")
                        .WithMany("JobExecutions")
                        .HasForeignKey("RepositoryId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Project", b =>
                {
                    // Each project refers to one ProjectState, reached through the Projects
                    // collection on the state side, with no OnDelete given.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ProjectState", "ProjectState")
                        .WithMany("Projects")
                        .HasForeignKey("ProjectStateId");
                });

            // Deleting a Project cascades to its repositories. The RepositoryVersion link gives no
            // OnDelete.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Project", "Project")
                        .WithMany("Repositories")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("Repositories")
                        .HasForeignKey("RepositoryVersionId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                        .WithMany("RepositoryVersions")
                        .HasForeignKey("JobExecutableId");

                    // The collection name RepositoyVersions is used exactly as written, and it
                    // must match the navigation property of that name on RepositoryType.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryType", "RepositoryType")
                        .WithMany("RepositoyVersions")
                        .HasForeignKey("RepositoryTypeId");
                });
        }
    }
}
