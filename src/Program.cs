/*
 * Builds the generic host with Worker as its hosted service and hands the host's configuration to
 * ConfigHelper.Config before Run starts Worker, so Worker can read settings from its first step.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service
{
    public class Program
    {
        public static void Main(string[] args)
        {
            IHost host = Host.CreateDefaultBuilder(args)
                .ConfigureServices(services => services.AddHostedService<Worker>())
                .Build();
            ConfigHelper.Config.Configuration = host.Services.GetRequiredService<IConfiguration>();
            host.Run();
        }
    }
}
