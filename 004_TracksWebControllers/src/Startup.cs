/*
 * Sets up Tracks.Web in two passes. ConfigureServices registers the SQLite balancer context, the
 * by-day strategy, a triple storage factory chosen by configuration, session state, and the
 * controllers from two library assemblies. Configure runs later, with those services built. It
 * migrates the database and seeds the project states. Then it adds routing and session, and sends
 * a bare path to the Project controller's ManageProjects action.
 */
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Tracks.Web.Balancer.Lib.Controllers;
using Tracks.Web.Balancer.Lib.Models;
using Tracks.Web.Balancer.Lib.Strategies;
using Tracks.Web.TripleStore.Lib.Controllers;
using Tracks.Web.TripleStore.Lib.StorageHelpers;

namespace Tracks.Web
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // BalancerDbContext is built with its (options, IConfigurationBuilder) constructor.
            services.AddSingleton<IConfigurationBuilder>(new ConfigurationBuilder().AddConfiguration(Configuration));
            // The connection string comes from the DefaultConnection entry.
            // PendingModelChangesWarning is ignored so that, if the model has changes no migration
            // covers, the warning does not stop Migrate in Configure.
            services.AddDbContext<BalancerDbContext>(options => options
                .UseSqlite(Configuration.GetConnectionString("DefaultConnection"))
                .ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning)));
            services.AddTransient<JobExeStrategyByDay>();

            // A missing or empty FusekiUrl registers an InMemoryStorageFactory. Any other value
            // registers a FusekiStorageFactory for that URL. In both cases one instance is shared
            // by every request.
            string fusekiUrl = Configuration["FusekiUrl"];
            if (string.IsNullOrEmpty(fusekiUrl))
            {
                services.AddSingleton<IStorageFactory>(new InMemoryStorageFactory());
            }
            else
            {
                services.AddSingleton<IStorageFactory>(new FusekiStorageFactory(fusekiUrl));
            }

            // Session state is stored in an IDistributedCache. The in-memory one keeps sessions
            // only inside this process.
            services.AddDistributedMemoryCache();
            services.AddSession();
            // MVC only finds controllers in assemblies it knows about, so the assemblies holding
            // ClientController and RdfGraphController are added as application parts.
            // Newtonsoft.Json handles the JSON bodies.
            services.AddControllersWithViews()
                .AddApplicationPart(typeof(ClientController).Assembly)
                .AddApplicationPart(typeof(RdfGraphController).Assembly)
                .AddNewtonsoftJson();
        }

        public void Configure(IApplicationBuilder app, BalancerDbContext balancerDbContext)
        {
            // Migrate must run before seeding, because the ProjectState queries below need the
            // table to exist.
            balancerDbContext.Database.Migrate();
            // The states are 1 New, 2 Running and 4 Closed. Each row is added only when its id is
            // missing, so a restart adds no duplicates. One SaveChanges then writes whatever was
            // added.
            AddProjectState(balancerDbContext, 1, "New");
            AddProjectState(balancerDbContext, 2, "Running");
            AddProjectState(balancerDbContext, 4, "Closed");
            balancerDbContext.SaveChanges();

            // UseSession sits between UseRouting and UseEndpoints, so the session is loaded before
            // any action runs.
            app.UseRouting();
            app.UseSession();
            app.UseEndpoints(endpoints =>
            {
                // A bare "/" goes to Project/ManageProjects, and id is optional.
                endpoints.MapControllerRoute("default", "{controller=Project}/{action=ManageProjects}/{id?}");
            });
        }

        private static void AddProjectState(BalancerDbContext balancerDbContext, int projectStateId, string name)
        {
            // Any queries the database and does not see rows that were added but not yet saved.
            // That causes no clash here because the three ids differ.
            if (!balancerDbContext.ProjectState.Any(s => s.ProjectStateId == projectStateId))
            {
                balancerDbContext.ProjectState.Add(new ProjectState { ProjectStateId = projectStateId, Name = name });
            }
        }
    }
}
