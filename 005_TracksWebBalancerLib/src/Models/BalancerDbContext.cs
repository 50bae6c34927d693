/*
 * Maps the balancer's entities to a SQL Server database through Entity Framework Core. Options
 * passed to the constructor take precedence, and when none of them chose a provider, OnConfiguring
 * falls back to the built-in connection constant. OnModelCreating adds rules on top of the data
 * annotations on the entity classes: which deletes cascade, which are refused, and which columns
 * must be unique. The DbSet properties expose one table per entity for queries and inserts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using System.Security.Principal;

namespace Tracks.Web.Balancer.Lib.Models
{
    public class BalancerDbContext : DbContext
    {
        /// <summary>
        /// Used only by OnConfiguring, when no provider has been chosen through the constructor's
        /// options.
        /// </summary>
        public const string defaultConnection = @"Data Source=.\SQLEXPRESS;Initial Catalog=BalancerDb;Integrated Security=True;";

        /// <summary>
        /// With this constructor the options are empty, so OnConfiguring supplies the default
        /// connection.
        /// </summary>
        public BalancerDbContext() { }

        /// <summary>
        /// The options go to the base context, and a null builder is skipped.
        /// </summary>
        public BalancerDbContext(DbContextOptions<BalancerDbContext> options, IConfigurationBuilder builder)
            : base(options)
        {
            if (builder != null)
            {
                var configurationRoot = builder.Build();
                string conn = configurationRoot.GetConnectionString("DefaultConnection");
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // IsConfigured is true once the constructor's options have already chosen a provider,
            // so this fallback never overrides them.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlServer(defaultConnection);
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Restrict means a RepositoryType, ProjectState or JobExecutable cannot be deleted
            // while rows still point at it. Its dependents must be removed or pointed elsewhere
            // first.
            modelBuilder.Entity<RepositoryVersion>()
                .HasOne(c => c.RepositoryType)
                .WithMany(r => r.RepositoyVersions)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Project>()
                .HasOne(c => c.ProjectState)
                .WithMany(r => r.Projects)
                .OnDelete(DeleteBehavior.Restrict);

            // A JobExecutable can name another one as its Ancestor. The foreign key is nullable,
            // so a root has none, and an ancestor that still has descendants cannot be deleted.
            modelBuilder.Entity<JobExecutable>()
                .HasOne<JobExecutable>(j => j.Ancestor)
                .WithMany(j => j.Descendants)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<RepositoryVersion>()
                .HasOne<JobExecutable>(j => j.JobExecutable)
                .WithMany(r => r.RepositoryVersions)
                .OnDelete(DeleteBehavior.Restrict);

            // Name is unique across all repository versions, so saving a second version with the
            // same name fails at SaveChanges.
            modelBuilder.Entity<RepositoryVersion>()
                .HasIndex(p => p.Name)
                .IsUnique();


            // Deleting a Repository deletes its job executions, while a Client that still has
            // executions cannot be deleted.
            modelBuilder.Entity<JobExecution>()
                .HasOne<Repository>(j => j.Repository)
                .WithMany(r => r.JobExecutions)
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<JobExecution>()
                .HasOne<Client>(j => j.Client)
                .WithMany(c => c.JobExecutions)
                .OnDelete(DeleteBehavior.Restrict);

            // The key and the name together become an alternate key, which the database enforces
            // as a unique constraint. Since ConfigItemId alone is already unique, every pair is
            // too.
            modelBuilder.Entity<ConfigItem>()
                .HasAlternateKey(c => new
                {
                    c.ConfigItemId,
                    c.Name
                });


            modelBuilder.Entity<ConfigValue>()
                .HasOne<Repository>(c => c.Repository)
                .WithMany(r => r.ConfigValues)
                .OnDelete(DeleteBehavior.Cascade);


            modelBuilder.Entity<ConfigItem>()
                .HasOne<ConfigItemType>(c => c.ConfigItemType)
                .WithMany(r => r.ConfigItems)
                .OnDelete(DeleteBehavior.Restrict);


            // Deleting a RepositoryVersion deletes its ConfigItems, but the Restrict rule on
            // Repository below refuses the delete while any Repository still uses that version.
            modelBuilder.Entity<ConfigItem>()
               .HasOne<RepositoryVersion>(c => c.RepositoryVersion)
               .WithMany(r => r.ConfigItems)
               .OnDelete(DeleteBehavior.Cascade);



            modelBuilder.Entity<Repository>()
                .HasIndex(r => r.Name)
                .IsUnique();

            // Deleting a Project removes its repositories, and through the cascades above it also
            // removes their job executions and config values.
            modelBuilder.Entity<Repository>()
                .HasOne<Project>(r => r.Project)
                .WithMany(p => p.Repositories)
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Repository>()
                .HasOne<RepositoryVersion>(r => r.RepositoryVersion)
                .WithMany(p => p.Repositories)
                .OnDelete(DeleteBehavior.Restrict);

            modelBuilder.Entity<Project>()
                .HasIndex(p=> p.Name)
                .IsUnique();

            // Crash records are deleted with their Client. LogName is unique, so two crashes
            // cannot share a log name.
            modelBuilder.Entity<ClientCrash>()
                .HasOne<Client>(j => j.Client)
                .WithMany(r => r.ClientCrash)
                .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<ClientCrash>()
                .HasIndex(c => c.LogName)
                .IsUnique();


        }

        /// <summary>
        /// Relationships not configured above, such as JobExecution to JobExecutable and
        /// ClientRepoTypeLimit to Client and RepositoryType, follow EF Core conventions and the
        /// annotations on the entities.
        /// </summary>
        public DbSet<RepositoryType> RepositoryType { get; set; }

        public DbSet<ProjectState> ProjectState { get; set; }

        public DbSet<JobExecutable> JobExecutable { get; set; }

        public DbSet<RepositoryVersion> RepositoryVersion { get; set; }

        public DbSet<ConfigItemType> ConfigItemType { get; set; }

        public DbSet<ConfigItem> ConfigItem { get; set; }

        public DbSet<Project> Project { get; set; }

        public DbSet<Repository> Repository { get; set; }

        public DbSet<ConfigValue> ConfigValue { get; set; }

        public DbSet<JobExecution> JobExecution { get; set; }

        public DbSet<Client> Client { get; set; }

        public DbSet<ClientCrash> ClientCrash { get; set; }

        public DbSet<ClientRepoTypeLimit> ClientRepoTypeLimit { get; set; }
    }
}
