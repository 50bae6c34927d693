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
            services.AddDbContext<BalancerDbContext>(options => options
                .UseSqlite(Configuration.GetConnectionString("DefaultConnection"))
                .ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning)));
            services.AddTransient<JobExeStrategyByDay>();

            string fusekiUrl = Configuration["FusekiUrl"];
            if (string.IsNullOrEmpty(fusekiUrl))
            {
                services.AddSingleton<IStorageFactory>(new InMemoryStorageFactory());
            }
            else
            {
                services.AddSingleton<IStorageFactory>(new FusekiStorageFactory(fusekiUrl));
            }

            services.AddDistributedMemoryCache();
            services.AddSession();
            services.AddControllersWithViews()
                .AddApplicationPart(typeof(ClientController).Assembly)
                .AddApplicationPart(typeof(RdfGraphController).Assembly)
                .AddNewtonsoftJson();
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseRouting();
            app.UseSession();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute("default", "{controller=Project}/{action=ManageProjects}/{id?}");
            });
        }
    }
}
