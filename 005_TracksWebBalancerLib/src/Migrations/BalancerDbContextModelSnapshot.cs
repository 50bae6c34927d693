/*
 * Describes the full relational schema of the balancer database as EF Core model metadata, which
 * the EF Core migration tooling compares against the current model when it computes the next
 * migration. BuildModel works in two passes: it first declares every entity's columns, keys,
 * indexes and table, then wires foreign-key relationships between them. Relationships refer to
 * entities and navigations by string name, so those strings must match the model classes exactly.
 * Editing this by hand changes what later migrations think the database already contains, so it
 * must stay in step with the applied migrations.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Tracks.Web.Balancer.Lib.Models;

namespace Tracks.Web.Balancer.Lib.Migrations
{
    [DbContext(typeof(BalancerDbContext))]
    partial class BalancerDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are addressed by full type name rather than CLR type, so this runs without
        /// touching the model classes' current shape.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // The identity-column strategy makes every int key declared with ValueGeneratedOnAdd
            // an IDENTITY column on SQL Server, so inserts leave the key at zero and read back the
            // database-assigned value.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.1")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Client rows track when and from where a client was last seen; crashes,
            // repository-type limits and job executions hang off ClientId.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Client", b =>
            {
                b.Property<int>("ClientId")
                    .ValueGeneratedOnAdd();

                b.Property<DateTime>("LastActive");

                b.Property<string>("LastIP")
                    .HasAnnotation("MaxLength", 20);

                b.Property<string>("Name")
                    .IsRequired()
                    .HasAnnotation("MaxLength", 50);

                b.HasKey("ClientId");

                b.ToTable("Client");
            });

            // One row per crash log reported by a client, pointing to the stored log through
            // LogPath.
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

                // The unique index means two crash rows can never share a LogName, even across
                // different clients; inserting a duplicate fails at the database.
                b.HasIndex("LogName")
                    .IsUnique();

                b.ToTable("ClientCrash");
            });

            // Links a client to a repository type with an expiry in LimitUntil; the schema puts no
            // unique index on the ClientId and RepositoryTypeId pair, so several rows for one pair
            // are allowed.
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

            // A named setting defined per repository version, typed through ConfigItemType, with
            // an optional default; actual per-repository values live in ConfigValue.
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

                // Declares a second unique key over the id and name pair, backed by its own unique
                // constraint in addition to the primary key.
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

            // Holds the value of one ConfigItem for one Repository; Value is required, so a
            // missing setting is a missing row, not an empty column.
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

            // Executables form a tree through the nullable AncestorId; a root executable has no
            // ancestor.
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

            // One scheduled unit of work for a repository and executable, covering IntervalFrom to
            // IntervalTo for ForDate.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
            {
                b.Property<int>("JobExecutionId")
                    .ValueGeneratedOnAdd();

                // Nullable ClientId, StartedAt and FinishedAt let a row exist before any client
                // picks it up; all three are null until work is assigned and begun.
                b.Property<int?>("ClientId");

                b.Property<DateTime?>("FinishedAt");

                b.Property<DateTime>("ForDate");

                // Interval bounds are 64-bit, unlike the int IntervalStep and MaxIntervalSize on
                // Repository.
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

                // Project names are unique across the table, as are Repository and
                // RepositoryVersion names below.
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

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
            {
                b.Property<int>("RepositoryId")
                    .ValueGeneratedOnAdd();

                // IntervalStep and MaxIntervalSize are plain ints with no range constraint; any
                // bounds on them must be enforced by application code.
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

            // Ties a named version to its repository type and the executable that serves it;
            // repositories and config items both point here.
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

            // Second pass: relationships are declared only after every entity above exists, since
            // each HasOne names its target entity by string.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientCrash", b =>
            {
                // Deleting a Client cascades to its crash rows; the same holds for its
                // ClientRepoTypeLimit rows below.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                    .WithMany("ClientCrash")
                    .HasForeignKey("ClientId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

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
                // Unlike the cascading links, this one states no delete behaviour.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItemType", "ConfigItemType")
                    .WithMany("ConfigItems")
                    .HasForeignKey("ConfigItemTypeId");

                // Deleting a RepositoryVersion removes its ConfigItems, and through the next block
                // their ConfigValues too.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                    .WithMany("ConfigItems")
                    .HasForeignKey("RepositoryVersionId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigValue", b =>
            {
                // WithMany() with no argument means ConfigItem has no collection navigation back
                // to its values; the link is only navigable from ConfigValue.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItem", "ConfigItem")
                    .WithMany()
                    .HasForeignKey("ConfigItemId")
                    .OnDelete(DeleteBehavior.Cascade);

                // A ConfigValue can be removed by two routes: deleting its Repository or deleting
                // its ConfigItem.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.Repository", "Repository")
                    .WithMany("ConfigValues")
                    .HasForeignKey("RepositoryId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecutable", b =>
            {
                // Self-reference: each executable may name one Ancestor, and the Ancestor sees it
                // in Descendants; no delete behaviour is stated for this link.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "Ancestor")
                    .WithMany("Descendants")
                    .HasForeignKey("AncestorId");
            });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
            {
                // Optional link matching the nullable ClientId; no cascade is declared, unlike
                // Client's crash and limit rows.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                    .WithMany("JobExecutions")
                    .HasForeignKey("ClientId");

                // As with ConfigItem, JobExecutable exposes no collection of executions.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                    .WithMany()
                    .HasForeignKey("JobExecutableId")
                    .OnDelete(DeleteBehavior.Cascade);

                // Example cascade: deleting a Project removes its Repositories, and each removed
                // Repository takes its JobExecutions and ConfigValues with it.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.Repository", "Repository")
                    .WithMany("JobExecutions")
                    .HasForeignKey("RepositoryId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Project", b =>
            {
                b.HasOne("Tracks.Web.Balancer.Lib.Models.ProjectState", "ProjectState")
                    .WithMany("Projects")
                    .HasForeignKey("ProjectStateId");
            });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
            {
                b.HasOne("Tracks.Web.Balancer.Lib.Models.Project", "Project")
                    .WithMany("Repositories")
                    .HasForeignKey("ProjectId")
                    .OnDelete(DeleteBehavior.Cascade);

                // No delete behaviour is stated for this link, so deleting a RepositoryVersion is
                // not declared to cascade to the repositories using it.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                    .WithMany("Repositories")
                    .HasForeignKey("RepositoryVersionId");
            });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", b =>
            {
                // The inverse navigation names in this block must match the collection properties
                // on JobExecutable and RepositoryType exactly as spelled, or the model will not
                // bind them.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                    .WithMany("RepositoryVersions")
                    .HasForeignKey("JobExecutableId");

                b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryType", "RepositoryType")
                    .WithMany("RepositoyVersions")
                    .HasForeignKey("RepositoryTypeId");
            });
        }
    }
}
