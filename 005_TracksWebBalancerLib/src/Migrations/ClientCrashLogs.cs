/*
 * Adds a ClientCrash table to the balancer database, with one row for each crash log recorded
 * against a client: the client it belongs to, a date, and the log's name and path. Up builds the
 * table, its foreign key to Client and two indexes. Down removes all of that again.
 * BuildTargetModel records the whole entity model as it stands once Up has run, including the new
 * entity and its link from Client. Entity Framework Core finds the class through its two
 * attributes and runs Up or Down when the database is moved forward or back past this migration.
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
    /// The DbContext attribute ties this migration to BalancerDbContext. The Migration attribute
    /// gives the identifier that Entity Framework stores in its history table and orders migrations
    /// by. If that identifier changes, a database that has already been migrated sees this as a new
    /// step that has not been applied.
    /// </summary>
    [DbContext(typeof(BalancerDbContext))]
    [Migration("20170330163546_ClientCrash-Logs")]
    public class ClientCrashLogs : Migration
    {
        /// <summary>
        /// The table is created first and the indexes after it, because each CreateIndex call names
        /// the table and columns that CreateTable has just defined.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ClientCrashId is an identity column, so the database assigns it on insert. Every
            // other column is non-nullable, and the two strings are capped at 50 and 500
            // characters, so a 51-character log name does not fit its column.
            migrationBuilder.CreateTable(
                name: "ClientCrash",
                columns: table => new
                {
                    ClientCrashId = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ClientId = table.Column<int>(nullable: false),
                    Date = table.Column<DateTime>(nullable: false),
                    LogName = table.Column<string>(maxLength: 50, nullable: false),
                    LogPath = table.Column<string>(maxLength: 500, nullable: false)
                },
                constraints: table =>
                {
                    // The key is the generated ClientCrashId alone, so two crashes for the same
                    // client with the same Date are still separate rows.
                    table.PrimaryKey("PK_ClientCrash", x => x.ClientCrashId);
                    // Every ClientCrash row must point at an existing Client. With cascade delete,
                    // deleting a client that has three crash rows also deletes those three rows.
                    table.ForeignKey(
                        name: "FK_ClientCrash_Client_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Client",
                        principalColumn: "ClientId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes ClientId, so that finding one client's crashes, or cascading a delete to
            // them, can use the index instead of the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_ClientCrash_ClientId",
                table: "ClientCrash",
                column: "ClientId");

            // The unique index stops any two crash rows from sharing a LogName, even rows for
            // different clients, so inserting a name that is already present fails.
            migrationBuilder.CreateIndex(
                name: "IX_ClientCrash_LogName",
                table: "ClientCrash",
                column: "LogName",
                unique: true);
        }

        /// <summary>
        /// Reverses Up by dropping ClientCrash. The table's key, foreign key and both indexes go
        /// with it, so they need no separate drop calls, and any crash rows stored in the table are
        /// lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ClientCrash");
        }

        /// <summary>
        /// Records the model as it stands after this migration. It issues no schema commands, so
        /// editing it changes nothing in the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Makes identity columns the SQL Server default for generating the keys that the
            // entities below mark ValueGeneratedOnAdd.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.1")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Client has a required Name of up to 50 characters, an optional LastIP of up to 20
            // characters and a non-nullable LastActive date.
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

                    // Client names are unique across the table, so no two clients can share a
                    // Name.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Client");
                });

            // Matches the columns, key and indexes that Up creates, so the recorded model and the
            // schema agree.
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

                    // ConfigItemId alone is already the primary key, so this pair can never
                    // repeat. Because of that, the alternate key does not stop two items from
                    // sharing a Name: items 1 and 2 may both be named A.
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

                    // Values are stored as strings of up to 512 characters, whatever the item's
                    // type. The type itself is kept in a separate ConfigItemType row, whose
                    // DataType holds up to 50 characters.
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

                    // AncestorId is nullable, so an executable may have no ancestor. Together with
                    // the self-relationship declared further down, each row can point to another
                    // JobExecutable row.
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

                    // ClientId, StartedAt and FinishedAt are nullable, so an execution row can be
                    // stored with no client and without start or finish times. ForDate and the two
                    // interval bounds must always be set.
                    b.Property<int?>("ClientId");

                    b.Property<DateTime?>("FinishedAt");

                    b.Property<DateTime>("ForDate");

                    // IntervalFrom and IntervalTo are 64-bit, while Repository.MaxIntervalSize is
                    // a 32-bit int.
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

                    b.Property<int>("MaxIntervalSize");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 50);

                    b.Property<int>("ProjectId");

                    b.Property<int>("RepositoryVersionId");

                    b.HasKey("RepositoryId");

                    // Repository names are unique across their table, as are the names of
                    // projects, clients and repository versions.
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

            // Relationships are declared in a second pass, after every entity has its properties
            // and keys. Each one names its principal type and the navigation on both ends.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ClientCrash", b =>
                {
                    // Links each crash to its Client through ClientId with cascade delete,
                    // matching the foreign key that Up creates. Client exposes the crashes as a
                    // collection named ClientCrash.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("ClientCrash")
                        .HasForeignKey("ClientId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigItem", b =>
                {
                    // No delete behavior is stated for the ConfigItemType link. The
                    // RepositoryVersion link cascades, so deleting a version also removes its
                    // config items.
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
                    // WithMany() has no name here, so ConfigItem has no collection of its values.
                    // Both links cascade, so deleting either the config item or the repository
                    // removes the values attached to it.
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
                    // Ancestor and Descendants are the two ends of one link. For example, the
                    // Descendants of executable 5 are every row whose AncestorId is 5.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "Ancestor")
                        .WithMany("Descendants")
                        .HasForeignKey("AncestorId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    // This link is optional because ClientId is nullable. Deleting the execution's
                    // executable or its repository cascades to the execution.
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
                    // Each project refers to one ProjectState row, and a state lists its Projects.
                    // No delete behavior is stated for this link.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ProjectState", "ProjectState")
                        .WithMany("Projects")
                        .HasForeignKey("ProjectStateId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Repository", b =>
                {
                    // Deleting a project cascades to its repositories. Through the ConfigValue and
                    // JobExecution links above, it then also removes those repositories' config
                    // values and executions.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Project", "Project")
                        .WithMany("Repositories")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // No delete behavior is stated for this link, so deleting a repository version
                    // is not declared to cascade to the repositories that use it.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("Repositories")
                        .HasForeignKey("RepositoryVersionId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", b =>
                {
                    // A repository version refers to one executable and one repository type, and
                    // neither link states a delete behavior. The collection on RepositoryType is
                    // named RepositoyVersions, and navigation from a type uses that name.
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
