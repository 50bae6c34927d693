using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Tracks.Web.Balancer.Lib.Models;

namespace Tracks.Web
{
    public class Program
    {
        public static void Main(string[] args)
        {
            IHost host = CreateHostBuilder(args).Build();
            using (var scope = host.Services.CreateScope())
            {
                BalancerDbContext balancerDbContext = scope.ServiceProvider.GetRequiredService<BalancerDbContext>();
                balancerDbContext.Database.Migrate();
                AddProjectState(balancerDbContext, 1, "New");
                AddProjectState(balancerDbContext, 2, "Running");
                AddProjectState(balancerDbContext, 4, "Closed");
                balancerDbContext.SaveChanges();
            }
            host.Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<Startup>());

        private static void AddProjectState(BalancerDbContext balancerDbContext, int projectStateId, string name)
        {
            if (!balancerDbContext.ProjectState.Any(s => s.ProjectStateId == projectStateId))
            {
                balancerDbContext.ProjectState.Add(new ProjectState { ProjectStateId = projectStateId, Name = name });
            }
        }
    }
}
