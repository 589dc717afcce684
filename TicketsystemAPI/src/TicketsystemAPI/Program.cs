/*
 * Builds the web host and, before it starts serving, resolves SQLColumnManager from a temporary
 * scope and awaits CreateNewColumns; a failure in that step is caught, so the host still runs.
 * CreateHostBuilder sets the content root and web root from the application base directory and
 * hands service and pipeline setup to Startup.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Services;
using Services.SQL;
using System.IO;

namespace TicketsystemAPI
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var host = CreateHostBuilder(args).Build();
            // SQLColumnManager is registered as scoped, so it needs a scope outside any request;
            // the scope is disposed before RunAsync starts.
            await using (var scope = host.Services.GetRequiredService<IServiceScopeFactory>().CreateAsyncScope())
            {
                try
                {
                    var columnManager = scope.ServiceProvider.GetRequiredService<SQLColumnManager>();
                    // used OnCreateNewColumsn to create missing Columns for Larger Propertys if not exists
                    await columnManager.CreateNewColumns();
                }
                catch(Exception ex) { }
            }
            await host.RunAsync();
            
        }
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseContentRoot(AppContext.BaseDirectory)
                .ConfigureWebHostDefaults(webBuilder =>
               {
                   
                   // The Windows event log provider is only added on Windows, and there System and
                   // Microsoft categories are cut down to errors.
                   if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                   {
                       webBuilder.ConfigureLogging(l => l.AddFilter("System", LogLevel.Error).AddFilter("Microsoft", LogLevel.Error).AddConsole().AddEventLog());
                   }

                   webBuilder.UseStartup<Startup>().UseWebRoot(Path.Combine(AppContext.BaseDirectory, "wwwroot"));
                   Console.WriteLine("WebBuilder => " + Path.Combine(AppContext.BaseDirectory, "wwwroot"));
               });
    }
}
