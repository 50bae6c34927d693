/*
 * Switches two foreign keys to cascading deletes: the one from Repository to Project, and the one
 * from JobExecution to Repository. Up drops each constraint and adds it back under the same name
 * with ReferentialAction.Cascade. Down does the same with Restrict, so applying Up and then Down
 * returns both constraints to their earlier delete rule. BuildTargetModel records the full entity
 * model as it stands once Up has run, including the new Cascade settings on those two
 * relationships. The entity types are referred to by name strings rather than by CLR type.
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
    /// The DbContext attribute ties this migration to BalancerDbContext. The Migration id string
    /// sorts migrations by its leading digits, so its place in the sequence depends on that prefix.
    /// </summary>
    [DbContext(typeof(BalancerDbContext))]
    [Migration("20170324081847_deleteProjectCascade")]
    public class deleteProjectCascade : Migration
    {
        /// <summary>
        /// The migration API has no operation to change a foreign key's delete action in place, so
        /// each constraint is dropped and re-created. After Up, deleting a Project deletes its
        /// Repository rows, and each of those deletions then deletes the repository's JobExecution
        /// rows.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both drops run before either add. The re-created constraints reuse these exact
            // names, so adding one while the old constraint still existed would collide on the
            // name.
            migrationBuilder.DropForeignKey(
                name: "FK_JobExecution_Repository_RepositoryId",
                table: "JobExecution");

            migrationBuilder.DropForeignKey(
                name: "FK_Repository_Project_ProjectId",
                table: "Repository");

            // JobExecution.RepositoryId now cascades, so deleting a Repository row removes every
            // JobExecution that points at it, instead of the delete being refused.
            migrationBuilder.AddForeignKey(
                name: "FK_JobExecution_Repository_RepositoryId",
                table: "JobExecution",
                column: "RepositoryId",
                principalTable: "Repository",
                principalColumn: "RepositoryId",
                onDelete: ReferentialAction.Cascade);

            // Together with the constraint above, this forms the chain Project to Repository to
            // JobExecution. One DELETE on Project can remove rows from all three tables.
            migrationBuilder.AddForeignKey(
                name: "FK_Repository_Project_ProjectId",
                table: "Repository",
                column: "ProjectId",
                principalTable: "Project",
                principalColumn: "ProjectId",
                onDelete: ReferentialAction.Cascade);
        }

        /// <summary>
        /// Down mirrors Up, with Restrict on both constraints. Once Down has run, deleting a
        /// Project that still has repositories, or a Repository that still has job executions, is
        /// rejected by the database.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_JobExecution_Repository_RepositoryId",
                table: "JobExecution");

            migrationBuilder.DropForeignKey(
                name: "FK_Repository_Project_ProjectId",
                table: "Repository");

            // The constraint names, columns and principal tables here match Up exactly; only the
            // delete action differs. Any later edit to one method needs the same edit in the
            // other.
            migrationBuilder.AddForeignKey(
                name: "FK_JobExecution_Repository_RepositoryId",
                table: "JobExecution",
                column: "RepositoryId",
                principalTable: "Repository",
                principalColumn: "RepositoryId",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Repository_Project_ProjectId",
                table: "Repository",
                column: "ProjectId",
                principalTable: "Project",
                principalColumn: "ProjectId",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// Describes every entity, key, index and relationship as it stands after Up. It configures
        /// the model; it does not touch the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // With the IdentityColumn strategy, each int key marked ValueGeneratedOnAdd below
            // becomes a SQL Server identity column. Inserts leave the key to the database.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.1")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Client names must be unique and at most 50 characters. LastIP is limited to 20
            // characters and may be null.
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

                    // The unique index makes the database reject a second Client with the same
                    // Name.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Client");
                });

            // Each ConfigItem belongs to one RepositoryVersion and has one ConfigItemType.
            // DefaultValue is optional, while ConfigValue rows elsewhere hold the per-repository
            // values.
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

                    // Declares a unique constraint over the pair of ConfigItemId and Name, in
                    // addition to the primary key on ConfigItemId alone.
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

                    // AncestorId is nullable, so a JobExecutable may have no ancestor. The
                    // relationship block further down links it to another JobExecutable of the
                    // same table.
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

            // A JobExecution covers the IntervalFrom to IntervalTo range for one ForDate, and
            // belongs to one repository and one executable.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    b.Property<int>("JobExecutionId")
                        .ValueGeneratedOnAdd();

                    // ClientId, StartedAt and FinishedAt are nullable, so a row can exist before
                    // any client has taken it and before it has started or finished.
                    b.Property<int?>("ClientId");

                    b.Property<DateTime?>("FinishedAt");

                    b.Property<DateTime>("ForDate");

                    // The interval bounds are stored as 64-bit integers.
                    // Repository.MaxIntervalSize, by contrast, is a 32-bit int.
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

            // Project names are unique. Every project must reference a ProjectState, since
            // ProjectStateId is a non-nullable int.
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

            // Repository names are unique across all projects, not per project. A repository also
            // points at one RepositoryVersion.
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

                    // Because this index is unique, two projects cannot each hold a repository
                    // with the same Name.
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

                    b.HasIndex("Name")
                        .IsUnique();

                    b.HasIndex("RepositoryTypeId");

                    b.ToTable("RepositoryVersion");
                });

            // Deleting a RepositoryVersion cascades to its ConfigItems. Through the ConfigValue
            // block below, that in turn cascades to the ConfigValue rows for those items.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigItem", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItemType", "ConfigItemType")
                        .WithMany("ConfigItems")
                        .HasForeignKey("ConfigItemTypeId");

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("ConfigItems")
                        .HasForeignKey("RepositoryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // ConfigValue cascades from both ConfigItem and Repository, so a value row goes away
            // when either its item or its repository is deleted. WithMany() without a name means
            // ConfigItem has no collection back to its values.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigValue", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItem", "ConfigItem")
                        .WithMany()
                        .HasForeignKey("ConfigItemId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Repository", "Repository")
                        .WithMany("ConfigValues")
                        .HasForeignKey("RepositoryId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Self-referencing link: Ancestor is the parent JobExecutable and Descendants are its
            // children, joined through the nullable AncestorId.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecutable", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "Ancestor")
                        .WithMany("Descendants")
                        .HasForeignKey("AncestorId");
                });

            // Client is optional here because ClientId is nullable. The JobExecutable and
            // Repository links cascade, so deleting either of those removes the matching job
            // executions.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("JobExecutions")
                        .HasForeignKey("ClientId");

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
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ProjectState", "ProjectState")
                        .WithMany("Projects")
                        .HasForeignKey("ProjectStateId");
                });

            // The Cascade on Project is the relationship that Up changes, and it is the change
            // this target model records.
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

                    // RepositoyVersions is the inverse collection name on RepositoryType as the
                    // model spells it; a navigation with a different spelling would not match this
                    // string.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryType", "RepositoryType")
                        .WithMany("RepositoyVersions")
                        .HasForeignKey("RepositoryTypeId");
                });
        }
    }
}
