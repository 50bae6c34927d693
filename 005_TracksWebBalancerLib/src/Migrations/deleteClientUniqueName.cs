/*
 * Drops the unique index on the Client table's Name column, so several client rows may share a
 * name, and Down puts it back as a unique index. BuildTargetModel records the whole model as it
 * stands once this migration has run, and Entity Framework compares that snapshot with the current
 * model when a later migration is generated. The snapshot works in two passes: first every
 * entity's columns, keys, indexes and table names, then the relationships between them. Up and
 * Down must stay mirror images so that the database can be moved either way.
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
    /// The DbContext attribute binds this migration to BalancerDbContext. The Migration attribute
    /// supplies the identifier that Entity Framework sorts on to order migrations and stores in its
    /// history table once the migration is applied.
    /// </summary>
    [DbContext(typeof(BalancerDbContext))]
    [Migration("20170406075220_deleteClientUniqueName")]
    public class deleteClientUniqueName : Migration
    {
      /// <summary>
      /// Applying the migration only removes the index. The Name column and its data stay as they
      /// are.
      /// </summary>
      protected override void Up(MigrationBuilder migrationBuilder)
      {
          // The index is found by name and table alone. Once it is gone, inserting a client whose
          // Name already exists, for example a second row named "a", no longer fails.
          migrationBuilder.DropIndex(
              name: "IX_Client_Name",
              table: "Client");
      }

      /// <summary>
      /// Reverting the migration restores the same index, under the same name, on the same column.
      /// </summary>
      protected override void Down(MigrationBuilder migrationBuilder)
      {
          // Because the index is unique, rollback fails while the table holds duplicates. Two rows
          // both named "a" would make CreateIndex throw, so those duplicates must be merged or
          // renamed before the rollback is run.
          migrationBuilder.CreateIndex(
              name: "IX_Client_Name",
              table: "Client",
              column: "Name",
              unique: true);
      }

      /// <summary>
      /// Entity types are named by string rather than by CLR type, so the snapshot keeps describing
      /// this exact schema even if the model classes change later.
      /// </summary>
      protected override void BuildTargetModel(ModelBuilder modelBuilder)
      {
        // The IdentityColumn strategy makes SQL Server generate every int key marked
        // ValueGeneratedOnAdd below.
        modelBuilder
            .HasAnnotation("ProductVersion", "1.0.1")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Client", b =>
            {
                // With the identity strategy, the database assigns ClientId on insert, so new rows
                // are saved with the key left at its default.
                b.Property<int>("ClientId")
                    .ValueGeneratedOnAdd();

                b.Property<DateTime>("LastActive");

                // LastIP is not marked required, so it is a nullable column, limited to 20
                // characters by the length annotation.
                b.Property<string>("LastIP")
                    .HasAnnotation("MaxLength", 20);

                // Name stays required and is limited to 50 characters, but no index on it appears
                // here. That matches what Up leaves behind.
                b.Property<string>("Name")
                    .IsRequired()
                    .HasAnnotation("MaxLength", 50);

                b.HasKey("ClientId");

                b.ToTable("Client");
            });

        modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientCrash", b =>
            {
                b.Property<int>("ClientCrashId")
                    .ValueGeneratedOnAdd();

                // ClientId is a non-nullable int, so every crash row must point to a client. The
                // cascade rule further down removes the crash rows when their client is deleted.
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

                // LogName carries a unique index, so two crash records cannot share the same log
                // name.
                b.HasIndex("LogName")
                    .IsUnique();

                b.ToTable("ClientCrash");
            });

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

                // The alternate key adds a unique constraint over the pair ConfigItemId and Name.
                // Since ConfigItemId is already the primary key on its own, every such pair is
                // already distinct.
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

        modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecutable", b =>
            {
                b.Property<int>("JobExecutableId")
                    .ValueGeneratedOnAdd();

                // AncestorId is a nullable int, so a JobExecutable row may have no ancestor. It is
                // the foreign key for the self-reference declared in the relationship pass.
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

        modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
            {
                b.Property<int>("JobExecutionId")
                    .ValueGeneratedOnAdd();

                // ClientId is nullable here, so a JobExecution row can exist with no client
                // attached. This makes the Client relationship below optional.
                b.Property<int?>("ClientId");

                // FinishedAt and StartedAt are nullable, so a row can hold neither timestamp, only
                // one, or both.
                b.Property<DateTime?>("FinishedAt");

                b.Property<DateTime>("ForDate");

                // IntervalFrom and IntervalTo are long, which SQL Server stores as bigint.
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

                // Unlike Client after this migration, Project keeps a unique index on Name, so
                // duplicate project names are still rejected.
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

                b.Property<int>("MaxIntervalSize");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasAnnotation("MaxLength", 50);

                b.Property<int>("ProjectId");

                b.Property<int>("RepositoryVersionId");

                b.HasKey("RepositoryId");

                // Repository names are unique across the whole table, not only within one project.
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

                // RepositoryVersion names are likewise unique table-wide.
                b.HasIndex("Name")
                    .IsUnique();

                b.HasIndex("RepositoryTypeId");

                b.ToTable("RepositoryVersion");
            });

        // The second pass wires the foreign keys declared above to navigation properties. The
        // first string names the related entity, the second names the navigation on this side, and
        // WithMany names the collection on the other side.
        modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientCrash", b =>
            {
                // Deleting a Client also deletes all of its ClientCrash rows.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                    .WithMany("ClientCrash")
                    .HasForeignKey("ClientId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

        modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigItem", b =>
            {
                b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItemType", "ConfigItemType")
                    .WithMany("ConfigItems")
                    .HasForeignKey("ConfigItemTypeId");

                // Deleting a RepositoryVersion also deletes its ConfigItems.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                    .WithMany("ConfigItems")
                    .HasForeignKey("RepositoryVersionId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

        modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigValue", b =>
            {
                // WithMany with no argument means ConfigItem has no collection navigation back to
                // its values. The foreign key and cascade still apply: deleting a ConfigItem
                // removes its ConfigValue rows.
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
                // Ancestor and Descendants link JobExecutable rows to one another. Because
                // AncestorId is nullable, a row can stand as a root with no ancestor.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "Ancestor")
                    .WithMany("Descendants")
                    .HasForeignKey("AncestorId");
            });

        modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
            {
                // This relationship is optional because ClientId is nullable. No cascade is set on
                // it here.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                    .WithMany("JobExecutions")
                    .HasForeignKey("ClientId");

                // Deleting a JobExecutable cascades to its JobExecution rows, even though
                // JobExecutable has no collection for them.
                b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                    .WithMany()
                    .HasForeignKey("JobExecutableId")
                    .OnDelete(DeleteBehavior.Cascade);

                // Deleting a Repository removes its JobExecutions, and the rule on ConfigValue
                // above removes its ConfigValues too.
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
                // Deleting a Project cascades to its Repositories, and from each of them on to
                // their JobExecutions and ConfigValues.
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
                // RepositoryVersion requires a JobExecutable and a RepositoryType, since both
                // foreign keys are non-nullable ints. No delete behaviour is given for either
                // relationship here.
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
