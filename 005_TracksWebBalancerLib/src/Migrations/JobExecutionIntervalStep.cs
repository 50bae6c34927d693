/*
 * Adds a required integer IntervalStep column to the Repository table and removes it again on
 * rollback. Up and Down are exact inverses of that one schema change. EF Core's migrator picks Up
 * or Down depending on whether the database is moving past this migration or back before it.
 * BuildTargetModel records the whole entity model as it stands once Up has run, which EF Core
 * reads as this migration's target model. It first declares each entity's columns, keys and
 * indexes. A second pass then wires the foreign-key relationships, naming entities by type-name
 * strings rather than CLR types.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using Tracks.Web.Balancer.Lib.Models;

namespace Tracks.Web.Balancer.Lib.Migrations
{
    /// <summary>
    /// DbContext ties this migration to BalancerDbContext, so it is only discovered for that
    /// context. The Migration identifier is what EF Core writes to its history table once applied
    /// and sorts on to order migrations. Renaming it makes an applied database look as if this step
    /// had never run.
    /// </summary>
    [DbContext(typeof(BalancerDbContext))]
    [Migration("20170413124215_JobExecution-IntervalStep")]
    public class JobExecutionIntervalStep : Migration
    {
        /// <summary>
        /// Forward step: runs once when the database is migrated past this identifier, inside the
        /// migrator's handling of the whole migration.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing rows need a value. defaultValue 0 gives
            // every Repository row present when Up runs an IntervalStep of 0. It also gives the
            // column a database default, so inserts that omit it get 0 too.
            migrationBuilder.AddColumn<int>(
                name: "IntervalStep",
                table: "Repository",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Rollback step: the exact inverse of Up, run when the database is migrated back to before
        /// this identifier.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards every stored IntervalStep value. Rolling back and then forward
            // again leaves every row at 0, not at its earlier value.
            migrationBuilder.DropColumn(
                name: "IntervalStep",
                table: "Repository");
        }

        /// <summary>
        /// Snapshot of the full model after Up. It has to describe the schema as it really is after
        /// this step; a mismatch here would be carried into later model comparisons.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The model-level identity strategy makes every int key marked ValueGeneratedOnAdd
            // below an SQL Server identity column filled by the database on insert.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.1")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // A MaxLength annotation caps the column length. IsRequired makes the column
            // non-nullable; string properties without it may hold null.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Client", b =>
                {
                    b.Property<int>("ClientId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("LastActive");

                    // LastIP has no IsRequired, so it may be null; the cap of 20 only bounds its
                    // length when set.
                    b.Property<string>("LastIP")
                        .HasAnnotation("MaxLength", 20);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.HasKey("ClientId");

                    b.ToTable("Client");
                });

            // ClientCrash rows are owned by a Client through ClientId; the cascade rule is set in
            // the relationship pass further down.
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

                    // The unique index means no two crash rows may share a LogName, across all
                    // clients; a second insert with the same name fails in the database.
                    b.HasIndex("LogName")
                        .IsUnique();

                    b.ToTable("ClientCrash");
                });

            // One row per limit entry linking a Client to a RepositoryType, with LimitUntil as a
            // timestamp. Nothing here stops duplicate client/type pairs, since neither index is
            // unique.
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

            // ConfigItem belongs to a RepositoryVersion and has a ConfigItemType; its Name is
            // required and capped at 50.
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

                    // ConfigItemId is already the primary key, so the pair is unique anyway. The
                    // alternate key makes the (ConfigItemId, Name) pair usable as a principal key,
                    // and a key's columns may not be null.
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

            // Holds the value of one ConfigItem for one Repository. Value is required, so an empty
            // setting must be stored as an empty string rather than null.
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

            // AncestorId is a nullable int, so an executable may have no ancestor. The
            // self-reference is wired in the relationship pass.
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

            // ClientId, StartedAt and FinishedAt are nullable, so a row can exist with no client
            // assigned and neither timestamp set. IntervalFrom and IntervalTo are 64-bit.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    b.Property<int>("JobExecutionId")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("ClientId");

                    b.Property<DateTime?>("FinishedAt");

                    b.Property<DateTime>("ForDate");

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

            // Repository is the table Up alters. Its unique Name index rejects two repositories
            // with the same name.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
                {
                    b.Property<int>("RepositoryId")
                        .ValueGeneratedOnAdd();

                    // IntervalStep must stay in the snapshot in step with the AddColumn in Up. Its
                    // int type and non-nullability match the column created there.
                    b.Property<int>("IntervalStep");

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

            // RepositoryType requires both Name and Strategy, each at most 50 characters.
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

            // Name is unique across all repository versions, not just within one RepositoryType.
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

            // Relationship pass. Cascade here means deleting a Client also deletes its ClientCrash
            // rows in the database.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientCrash", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("ClientCrash")
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientRepoTypeLimit", b =>
                {
                    // Both principals cascade: deleting either the Client or the RepositoryType
                    // removes the limit rows that reference it.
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
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItemType", "ConfigItemType")
                        .WithMany("ConfigItems")
                        .HasForeignKey("ConfigItemTypeId");

                    // Deleting a RepositoryVersion cascades to its ConfigItems. Through the
                    // ConfigValue rule below, this also reaches the values stored for those items.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("ConfigItems")
                        .HasForeignKey("RepositoryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigValue", b =>
                {
                    // WithMany() with no argument means ConfigItem has no collection navigation
                    // back to its values. The link is only navigable from ConfigValue.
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
                    // Self-referencing, optional relationship on the nullable AncestorId. One
                    // executable can be the Ancestor of many Descendants.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "Ancestor")
                        .WithMany("Descendants")
                        .HasForeignKey("AncestorId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    // ClientId is nullable, so the Client link is optional. An execution can be
                    // stored before any client has been assigned to it.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("JobExecutions")
                        .HasForeignKey("ClientId");

                    // JobExecutable has no collection navigation to its executions. Deleting an
                    // executable still cascades to every JobExecution that references it.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                        .WithMany()
                        .HasForeignKey("JobExecutableId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a Repository cascades to its JobExecutions, just as the ConfigValue
                    // rule above cascades to its ConfigValues.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Repository", "Repository")
                        .WithMany("JobExecutions")
                        .HasForeignKey("RepositoryId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Project gets its state from ProjectState through the required ProjectStateId; one
            // state can be shared by many projects.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Project", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ProjectState", "ProjectState")
                        .WithMany("Projects")
                        .HasForeignKey("ProjectStateId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
                {
                    // The cascades chain. Deleting a Project removes its Repositories. Each of
                    // those deletions then removes that repository's ConfigValues and
                    // JobExecutions.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Project", "Project")
                        .WithMany("Repositories")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // A Repository points at one RepositoryVersion. The non-nullable
                    // RepositoryVersionId makes the link required.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("Repositories")
                        .HasForeignKey("RepositoryVersionId");
                });

            // Every RepositoryVersion requires both a JobExecutable and a RepositoryType, since
            // both foreign keys are non-nullable ints.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                        .WithMany("RepositoryVersions")
                        .HasForeignKey("JobExecutableId");

                    // Links each version to its RepositoryType. A type can have many versions, and
                    // the collection navigation is named as it stands here.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryType", "RepositoryType")
                        .WithMany("RepositoyVersions")
                        .HasForeignKey("RepositoryTypeId");
                });
        }
    }
}
