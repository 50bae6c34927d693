/*
 * An EF Core migration that adds an optional Instructions text column, up to 500 characters, to
 * the JobExecutable table, and can remove it again. Up and Down are exact opposites, so the schema
 * can move forward or back across this step. BuildTargetModel records the whole BalancerDbContext
 * model as it stands once Up has run: first every entity's columns, keys and indexes, then, in a
 * second pass, the foreign-key relationships between them. That target model has to match the
 * entity classes, or the next generated migration will pick up the difference as a change.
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
    /// The DbContext attribute ties this migration to BalancerDbContext, and EF Core applies
    /// migrations in the order of the id in the Migration attribute, so renaming that id changes
    /// where this step runs in the chain.
    /// </summary>
    [DbContext(typeof(BalancerDbContext))]
    [Migration("20170316164115_jobExecutableInstructions")]
    public class jobExecutableInstructions : Migration
    {
        /// <summary>
        /// The column is nullable, so existing JobExecutable rows get NULL and no default value or
        /// data fill is needed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "Instructions",
                table: "JobExecutable",
                maxLength: 500,
                nullable: true);
        }

        /// <summary>
        /// Reverses Up; dropping the column discards any instructions already stored in it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Instructions",
                table: "JobExecutable");
        }

        /// <summary>
        /// Describes the model after Up has run; the JobExecutable entry below includes
        /// Instructions, while every other table is as before.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // With the IdentityColumn strategy, each int key marked ValueGeneratedOnAdd below
            // becomes a SQL Server identity column that the database numbers.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.1")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Client", b =>
                {
                    b.Property<int>("ClientId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("LastActive");

                    // LastIP is optional and capped at 20 characters; Name is required, and the
                    // unique index on it means no two clients can share a name.
                    b.Property<string>("LastIP")
                        .HasAnnotation("MaxLength", 20);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.HasKey("ClientId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Client");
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

                    // The alternate key places a unique constraint on the pair of ConfigItemId and
                    // Name.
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

                    // Value allows 512 characters, wider than the 50-character limit on the other
                    // Name and value columns in this model.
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

                    // AncestorId is nullable, so a JobExecutable can stand without an ancestor;
                    // the self-reference is wired up further down.
                    b.Property<int?>("AncestorId");

                    // Matches Up: no IsRequired and a 500-character limit, which corresponds to
                    // nullable: true and maxLength: 500.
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

                    // ClientId, StartedAt and FinishedAt are nullable, so an execution row can
                    // exist with no client and no start or finish time. ForDate and the two long
                    // interval bounds are always set.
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

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
                {
                    b.Property<int>("RepositoryId")
                        .ValueGeneratedOnAdd();

                    // Each Repository carries an int MaxIntervalSize and must point to both a
                    // Project and a RepositoryVersion, since those foreign keys are non-nullable
                    // ints.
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

            // Every RepositoryVersion names one JobExecutable and one RepositoryType; its Name is
            // unique across all versions.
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

            // Relationships are declared only after every entity above exists, so each HasOne can
            // refer to its target type by name.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigItem", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItemType", "ConfigItemType")
                        .WithMany("ConfigItems")
                        .HasForeignKey("ConfigItemTypeId");

                    // With cascade delete, removing a RepositoryVersion also removes its
                    // ConfigItems. Through the ConfigValue relationship below, it then removes
                    // those items' ConfigValues as well.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("ConfigItems")
                        .HasForeignKey("RepositoryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigValue", b =>
                {
                    // WithMany() with no argument means ConfigItem has no collection navigation
                    // back to its values. A ConfigValue is deleted when either its ConfigItem or
                    // its Repository is deleted.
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
                    // A self-referencing one-to-many: each JobExecutable may point to one Ancestor
                    // and lists its Descendants. Because AncestorId is optional, the executables
                    // form a tree whose root rows have a null ancestor.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "Ancestor")
                        .WithMany("Descendants")
                        .HasForeignKey("AncestorId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    // The Client link is optional because ClientId is nullable; a client's
                    // executions are reached through its JobExecutions collection.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("JobExecutions")
                        .HasForeignKey("ClientId");

                    // Deleting a JobExecutable cascades to the JobExecution rows that use it.
                    // JobExecutable keeps no navigation collection for them.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                        .WithMany()
                        .HasForeignKey("JobExecutableId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Repository", "Repository")
                        .WithMany("JobExecutions")
                        .HasForeignKey("RepositoryId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Project", b =>
                {
                    // Every Project must reference a ProjectState through the non-nullable
                    // ProjectStateId, and each state lists its Projects.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ProjectState", "ProjectState")
                        .WithMany("Projects")
                        .HasForeignKey("ProjectStateId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
                {
                    // A Project groups Repositories, and the same RepositoryVersion can be shared
                    // by many repositories.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Project", "Project")
                        .WithMany("Repositories")
                        .HasForeignKey("ProjectId");

                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("Repositories")
                        .HasForeignKey("RepositoryVersionId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", b =>
                {
                    // A JobExecutable can serve many RepositoryVersions, and a RepositoryType
                    // groups versions through the collection named here.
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
