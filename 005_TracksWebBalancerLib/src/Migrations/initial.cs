/*
 * Creates, and in reverse removes, a schema of eleven tables: clients, projects and their states,
 * repositories with their types and versions, job executables, job executions, and configuration
 * items, item types and values. Up creates the tables in dependency order, so each foreign key
 * points at a table that already exists, and adds every index only after all tables exist. Down
 * drops each table only after every table that references it is gone. BuildTargetModel describes
 * the same schema as an entity model, which Entity Framework Core keeps as the snapshot it
 * compares against when the next migration is generated. All three parts must therefore agree on
 * columns, keys and delete rules.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Tracks.Web.Balancer.Lib.Models;

namespace Tracks.Web.Balancer.Lib.Migrations
{
    /// <summary>
    /// Binds this migration to BalancerDbContext, so the tools apply it only for that context. The
    /// Migration id fixes its place in the ordered list of migrations and is the key written to the
    /// migrations history table once it has been applied.
    /// </summary>
    [DbContext(typeof(BalancerDbContext))]
    [Migration("20170225125409_initial")]
    public class initial : Migration
    {
        /// <summary>Table up</summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The first five tables reference no other table (JobExecutable refers only to
            // itself), so they come first. Every key column here and below is an identity column,
            // so the database assigns ids on insert and callers leave them unset. LastIP may be
            // null, while Name is required, holds at most 50 characters and is made unique further
            // down.
            migrationBuilder.CreateTable("Client",
                table => new {
                    ClientId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    LastActive = table.Column<DateTime>(nullable: false),
                    LastIP = table.Column<string>(maxLength: 20, nullable: true),
                    Name = table.Column<string>(maxLength: 50, nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_Client", x => x.ClientId);
                });

            migrationBuilder.CreateTable("ConfigItemType",
                table => new {
                    ConfigItemTypeId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    DataType = table.Column<string>(maxLength: 50, nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_ConfigItemType", x => x.ConfigItemTypeId);
                });

            // JobExecutablePath allows up to 500 characters, well above the 50-character limit
            // used by most other text columns. AncestorId is nullable, so rows with no ancestor
            // are the roots of a tree built from this same table.
            migrationBuilder.CreateTable("JobExecutable",
                table => new {
                    JobExecutableId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    AncestorId = table.Column<int>(nullable: true),
                    JobExecutablePath = table.Column<string>(maxLength: 500, nullable: false),
                    JobExecutableVersion = table.Column<string>(maxLength: 50, nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_JobExecutable", x => x.JobExecutableId);
                    // The key refers back to JobExecutable itself. Under Restrict, deleting an
                    // executable fails while any other row still names it in AncestorId.
                    table.ForeignKey(
                        name: "FK_JobExecutable_JobExecutable_AncestorId",
                        column: x => x.AncestorId,
                        principalTable: "JobExecutable",
                        principalColumn: "JobExecutableId",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable("ProjectState",
                table => new {
                    ProjectStateId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    Name = table.Column<string>(maxLength: 50, nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_ProjectState", x => x.ProjectStateId);
                });

            // Both Name and Strategy are required and hold at most 50 characters; nothing in this
            // migration makes either one unique.
            migrationBuilder.CreateTable("RepositoryType",
                table => new {
                    RepositoryTypeId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    Strategy = table.Column<string>(maxLength: 50, nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_RepositoryType", x => x.RepositoryTypeId);
                });

            // Created after ProjectState because of its foreign key. ProjectStateId is not
            // nullable, so every project must carry a state.
            migrationBuilder.CreateTable("Project",
                table => new {
                    ProjectId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    ProjectStateId = table.Column<int>(nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_Project", x => x.ProjectId);
                    // Restrict means a ProjectState row cannot be deleted while any Project still
                    // uses it.
                    table.ForeignKey(
                        name: "FK_Project_ProjectState_ProjectStateId",
                        column: x => x.ProjectStateId,
                        principalTable: "ProjectState",
                        principalColumn: "ProjectStateId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Needs both JobExecutable and RepositoryType to exist first. Each version names
            // exactly one executable and one type, since neither key column is nullable.
            migrationBuilder.CreateTable("RepositoryVersion",
                table => new {
                    RepositoryVersionId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    JobExecutableId = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    RepositoryTypeId = table.Column<int>(nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_RepositoryVersion", x => x.RepositoryVersionId);
                    // Under Restrict, an executable cannot be deleted while a RepositoryVersion
                    // refers to it. This also blocks the cascade from JobExecutable to
                    // JobExecution further down.
                    table.ForeignKey(
                        name: "FK_RepositoryVersion_JobExecutable_JobExecutableId",
                        column: x => x.JobExecutableId,
                        principalTable: "JobExecutable",
                        principalColumn: "JobExecutableId",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict blocks deleting a RepositoryType that versions still use.
                    table.ForeignKey(
                        name: "FK_RepositoryVersion_RepositoryType_RepositoryTypeId",
                        column: x => x.RepositoryTypeId,
                        principalTable: "RepositoryType",
                        principalColumn: "RepositoryTypeId",
                        onDelete: ReferentialAction.Restrict);
                });

            // DefaultValue is optional with at most 50 characters, whereas the ConfigValue.Value
            // column defined further down allows 512.
            migrationBuilder.CreateTable("ConfigItem",
                table => new {
                    ConfigItemId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ConfigItemTypeId = table.Column<int>(nullable: false),
                    DefaultValue = table.Column<string>(maxLength: 50, nullable: true),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    RepositoryVersionId = table.Column<int>(nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_ConfigItem", x => x.ConfigItemId);
                    // The alternate key pairs ConfigItemId with Name. Name by itself gets no
                    // unique index in this table, unlike the Name columns of Client, Project,
                    // Repository and RepositoryVersion.
                    table.UniqueConstraint("AK_ConfigItem_ConfigItemId_Name", x => new { x.ConfigItemId, x.Name });
                    table.ForeignKey(
                        name: "FK_ConfigItem_ConfigItemType_ConfigItemTypeId",
                        column: x => x.ConfigItemTypeId,
                        principalTable: "ConfigItemType",
                        principalColumn: "ConfigItemTypeId",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade deletes a version's items together with it. For example, deleting
                    // RepositoryVersion 3, which owns items 10 and 11, also removes those items
                    // and, through FK_ConfigValue_ConfigItem_ConfigItemId, every ConfigValue with
                    // ConfigItemId 10 or 11. This happens only if no Repository row has
                    // RepositoryVersionId 3, because that key is Restrict.
                    table.ForeignKey(
                        name: "FK_ConfigItem_RepositoryVersion_RepositoryVersionId",
                        column: x => x.RepositoryVersionId,
                        principalTable: "RepositoryVersion",
                        principalColumn: "RepositoryVersionId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Comes after Project and RepositoryVersion, which it references. MaxIntervalSize is a
            // required int, while the interval bounds in JobExecution are long.
            migrationBuilder.CreateTable("Repository",
                table => new {
                    RepositoryId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    MaxIntervalSize = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    ProjectId = table.Column<int>(nullable: false),
                    RepositoryVersionId = table.Column<int>(nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_Repository", x => x.RepositoryId);
                    // A project with repositories cannot be deleted; its repositories must be
                    // removed or moved first.
                    table.ForeignKey(
                        name: "FK_Repository_Project_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Project",
                        principalColumn: "ProjectId",
                        onDelete: ReferentialAction.Restrict);
                    // A version cannot be deleted while any repository uses it, which in practice
                    // gates the ConfigItem cascade described above.
                    table.ForeignKey(
                        name: "FK_Repository_RepositoryVersion_RepositoryVersionId",
                        column: x => x.RepositoryVersionId,
                        principalTable: "RepositoryVersion",
                        principalColumn: "RepositoryVersionId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created after Client, JobExecutable and Repository. ClientId, StartedAt and
            // FinishedAt are nullable, so a row can be stored with no client and no start or
            // finish time. ForDate and both interval bounds are always required, and the bounds
            // are stored as bigint.
            migrationBuilder.CreateTable("JobExecution",
                table => new {
                    JobExecutionId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ClientId = table.Column<int>(nullable: true),
                    FinishedAt = table.Column<DateTime>(nullable: true),
                    ForDate = table.Column<DateTime>(nullable: false),
                    IntervalFrom = table.Column<long>(nullable: false),
                    IntervalTo = table.Column<long>(nullable: false),
                    JobExecutableId = table.Column<int>(nullable: false),
                    RepositoryId = table.Column<int>(nullable: false),
                    StartedAt = table.Column<DateTime>(nullable: true) },
                constraints: table => {
                    table.PrimaryKey("PK_JobExecution", x => x.JobExecutionId);
                    // Restrict stops deleting a Client that still has executions. Rows whose
                    // ClientId is null do not count.
                    table.ForeignKey(
                        name: "FK_JobExecution_Client_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Client",
                        principalColumn: "ClientId",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a JobExecutable removes its executions. The delete itself still
                    // fails while a RepositoryVersion or a descendant executable refers to it,
                    // because those keys are Restrict.
                    table.ForeignKey(
                        name: "FK_JobExecution_JobExecutable_JobExecutableId",
                        column: x => x.JobExecutableId,
                        principalTable: "JobExecutable",
                        principalColumn: "JobExecutableId",
                        onDelete: ReferentialAction.Cascade);
                    // A repository with executions cannot be deleted. That also prevents the
                    // Repository-to-ConfigValue cascade from firing for it.
                    table.ForeignKey(
                        name: "FK_JobExecution_Repository_RepositoryId",
                        column: x => x.RepositoryId,
                        principalTable: "Repository",
                        principalColumn: "RepositoryId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created last, because it references both ConfigItem and Repository. Value is
            // required and holds at most 512 characters.
            migrationBuilder.CreateTable("ConfigValue",
                table => new {
                    ConfigValueId = table.Column<int>(nullable: false).Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ConfigItemId = table.Column<int>(nullable: false),
                    RepositoryId = table.Column<int>(nullable: false),
                    Value = table.Column<string>(maxLength: 512, nullable: false) },
                constraints: table => {
                    table.PrimaryKey("PK_ConfigValue", x => x.ConfigValueId);
                    // Removing a ConfigItem, directly or through the RepositoryVersion cascade,
                    // removes its values.
                    table.ForeignKey(
                        name: "FK_ConfigValue_ConfigItem_ConfigItemId",
                        column: x => x.ConfigItemId,
                        principalTable: "ConfigItem",
                        principalColumn: "ConfigItemId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a repository with no executions also removes all of its ConfigValue
                    // rows.
                    table.ForeignKey(
                        name: "FK_ConfigValue_Repository_RepositoryId",
                        column: x => x.RepositoryId,
                        principalTable: "Repository",
                        principalColumn: "RepositoryId",
                        onDelete: ReferentialAction.Cascade);
                });

            // The unique index makes inserting a second client with an existing Name fail at the
            // database.
            migrationBuilder.CreateIndex("IX_Client_Name",
                "Client",
                "Name",
                unique: true);

            // The following non-unique indexes cover each foreign key column, supporting lookups
            // and joins from a parent row to its dependents.
            migrationBuilder.CreateIndex("IX_ConfigItem_ConfigItemTypeId",
                "ConfigItem",
                "ConfigItemTypeId");

            migrationBuilder.CreateIndex("IX_ConfigItem_RepositoryVersionId",
                "ConfigItem",
                "RepositoryVersionId");

            migrationBuilder.CreateIndex("IX_ConfigValue_ConfigItemId",
                "ConfigValue",
                "ConfigItemId");

            migrationBuilder.CreateIndex("IX_ConfigValue_RepositoryId",
                "ConfigValue",
                "RepositoryId");

            // Lets the database find the descendants of an executable by AncestorId.
            migrationBuilder.CreateIndex("IX_JobExecutable_AncestorId",
                "JobExecutable",
                "AncestorId");

            migrationBuilder.CreateIndex("IX_JobExecution_ClientId",
                "JobExecution",
                "ClientId");

            migrationBuilder.CreateIndex("IX_JobExecution_JobExecutableId",
                "JobExecution",
                "JobExecutableId");

            migrationBuilder.CreateIndex("IX_JobExecution_RepositoryId",
                "JobExecution",
                "RepositoryId");

            // Project names are unique across the whole table.
            migrationBuilder.CreateIndex("IX_Project_Name",
                "Project",
                "Name",
                unique: true);

            migrationBuilder.CreateIndex("IX_Project_ProjectStateId",
                "Project",
                "ProjectStateId");

            // Repository names are unique across all projects, not just within one project.
            migrationBuilder.CreateIndex("IX_Repository_Name",
                "Repository",
                "Name",
                unique: true);

            migrationBuilder.CreateIndex("IX_Repository_ProjectId",
                "Repository",
                "ProjectId");

            migrationBuilder.CreateIndex("IX_Repository_RepositoryVersionId",
                "Repository",
                "RepositoryVersionId");

            migrationBuilder.CreateIndex("IX_RepositoryVersion_JobExecutableId",
                "RepositoryVersion",
                "JobExecutableId");

            // Version names are unique across all repository types.
            migrationBuilder.CreateIndex("IX_RepositoryVersion_Name",
                "RepositoryVersion",
                "Name",
                unique: true);

            migrationBuilder.CreateIndex("IX_RepositoryVersion_RepositoryTypeId",
                "RepositoryVersion",
                "RepositoryTypeId");
        }

        /// <summary>Table down</summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // ConfigValue and JobExecution reference other tables and are referenced by none, so
            // they go first. Dropping a table removes its own indexes and outgoing foreign keys.
            migrationBuilder.DropTable("ConfigValue");

            migrationBuilder.DropTable("JobExecution");

            migrationBuilder.DropTable("ConfigItem");

            // Client can go once JobExecution, its only dependent, is gone.
            migrationBuilder.DropTable("Client");

            // Repository goes only after ConfigValue and JobExecution, which both point at it, and
            // before Project and RepositoryVersion, which it points at.
            migrationBuilder.DropTable("Repository");

            migrationBuilder.DropTable("ConfigItemType");

            migrationBuilder.DropTable("Project");

            // RepositoryVersion is dropped after ConfigItem and Repository, its two dependents.
            migrationBuilder.DropTable("RepositoryVersion");

            migrationBuilder.DropTable("ProjectState");

            // JobExecutable's own self-reference does not block its drop. Its other dependents,
            // RepositoryVersion and JobExecution, were removed earlier.
            migrationBuilder.DropTable("JobExecutable");

            migrationBuilder.DropTable("RepositoryType");
        }

        /// <summary>Build target model</summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The model-wide identity strategy matches the identity annotation placed on each key
            // column in Up.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.0-rtm-22752")
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // This first pass declares each entity's properties, key, indexes and table name.
            // Relationships are added in a second pass, so every HasOne names an entity type that
            // is already in the model.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.Client", b =>
                {
                    b.Property<int>("ClientId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("LastActive");

                    // No IsRequired call leaves LastIP nullable, matching nullable: true in Up.
                    b.Property<string>("LastIP")
                        .HasMaxLength(20);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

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

                    // DefaultValue is likewise nullable because IsRequired is absent.
                    b.Property<string>("DefaultValue")
                        .HasMaxLength(50);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int>("RepositoryVersionId");

                    b.HasKey("ConfigItemId");

                    // Mirrors AK_ConfigItem_ConfigItemId_Name. Changing one without the other
                    // makes the next generated migration differ from the database.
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
                        .HasMaxLength(50);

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
                        .HasMaxLength(512);

                    b.HasKey("ConfigValueId");

                    b.HasIndex("ConfigItemId");

                    b.HasIndex("RepositoryId");

                    b.ToTable("ConfigValue");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecutable", b =>
                {
                    b.Property<int>("JobExecutableId")
                        .ValueGeneratedOnAdd();

                    // int? is what makes AncestorId a nullable column.
                    b.Property<int?>("AncestorId");

                    b.Property<string>("JobExecutablePath")
                        .IsRequired()
                        .HasMaxLength(500);

                    b.Property<string>("JobExecutableVersion")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("JobExecutableId");

                    b.HasIndex("AncestorId");

                    b.ToTable("JobExecutable");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    b.Property<int>("JobExecutionId")
                        .ValueGeneratedOnAdd();

                    // The nullable types here correspond to the three nullable columns in Up.
                    b.Property<int?>("ClientId");

                    b.Property<DateTime?>("FinishedAt");

                    b.Property<DateTime>("ForDate");

                    // long properties map to the bigint interval columns.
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
                        .HasMaxLength(50);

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
                        .HasMaxLength(50);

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
                        .HasMaxLength(50);

                    b.Property<int>("ProjectId");

                    b.Property<int>("RepositoryVersionId");

                    b.HasKey("RepositoryId");

                    // Matches the unique IX_Repository_Name index.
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
                        .HasMaxLength(50);

                    b.Property<string>("Strategy")
                        .IsRequired()
                        .HasMaxLength(50);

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
                        .HasMaxLength(50);

                    b.Property<int>("RepositoryTypeId");

                    b.HasKey("RepositoryVersionId");

                    b.HasIndex("JobExecutableId");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.HasIndex("RepositoryTypeId");

                    b.ToTable("RepositoryVersion");
                });

            // From here, relationships are added to entities already declared above.
            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigItem", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.ConfigItemType", "ConfigItemType")
                        .WithMany("ConfigItems")
                        .HasForeignKey("ConfigItemTypeId");

                    // The four relationships marked Cascade in this model are exactly the four
                    // foreign keys that Up creates with Cascade.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("ConfigItems")
                        .HasForeignKey("RepositoryVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.ConfigValue", b =>
                {
                    // WithMany() takes no name, so ConfigItem has no collection of its values.
                    // Values are reached from the ConfigValue side or through
                    // Repository.ConfigValues.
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
                    // Ancestor and Descendants are the two ends of the self-referencing tree over
                    // AncestorId.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "Ancestor")
                        .WithMany("Descendants")
                        .HasForeignKey("AncestorId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.JobExecution", b =>
                {
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Client", "Client")
                        .WithMany("JobExecutions")
                        .HasForeignKey("ClientId");

                    // JobExecutable exposes no collection of its executions; only JobExecution
                    // holds the navigation.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.JobExecutable", "JobExecutable")
                        .WithMany()
                        .HasForeignKey("JobExecutableId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Repository.JobExecutions is the inverse of this navigation, while
                    // Client.JobExecutions above covers the same rows from the client side.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.Repository", "Repository")
                        .WithMany("JobExecutions")
                        .HasForeignKey("RepositoryId");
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
                        .HasForeignKey("ProjectId");

                    // Repository links to both a Project and a RepositoryVersion. Each side
                    // exposes a Repositories collection as its inverse.
                    b.HasOne("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", "RepositoryVersion")
                        .WithMany("Repositories")
                        .HasForeignKey("RepositoryVersionId");
                });

            modelBuilder.Entity("Tracks.Web.Balancer.Lib.Models.RepositoryVersion", b =>
                {
                    // RepositoryVersion sits between JobExecutable and RepositoryType, and both
                    // have a collection back to it under the names given here.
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
