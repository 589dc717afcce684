/*
 * Sets up the service container and the HTTP pipeline. ConfigureServices reads settings through
 * AppSettingsHelper and decrypts the connection string and JWT secret when "Encrypted" is true. It
 * then sets the static database type and connection string, registers managers, and picks the ISQL
 * and ILicense implementations from configuration. JWT authentication and the customer policy are
 * added only when a license key is present or the server runs standalone. Configure orders the
 * middleware as follows: a setup check with a single-page fallback, then static files, routing,
 * CORS, authentication, controllers and the SignalR hub at /api/ws. It can also advertise the
 * server through DNS service discovery.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Versioning;
using Swashbuckle.AspNetCore.SwaggerUI;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using WebSocketApiController;
using Makaretu.Dns;
using Services;
using Services.policy;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Net.Http.Headers;
using TelviMex.Basic.Daten;
using Services.Scheduler;
using Microsoft.OpenApi.Models;
using Models.Swagger;
using Services.SQL;
using TelviMex.Basic;
using TelviMex.Basic.Logic.Ticket;
using Services.Mailomanagement;

namespace TicketsystemAPI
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
            services.AddControllers();
           
            // Built by hand because the container does not exist yet; the singleton registered
            // later is a separate instance.
            AppSettingsHelper appSettingsHelper = new AppSettingsHelper(Configuration);
            
         
            var ticketConnString = appSettingsHelper.ReadAppSetting("ConnectionStrings:ticketsystem", "");

       
            var jwtSecret = appSettingsHelper.ReadAppSetting("JwtConfig:Secret", "");
            // The decrypted values are captured by the SQL factories and the JWT signing key
            // below. addDefaultFileName and the JWT binding read raw configuration and only test
            // those values for emptiness.
            if (appSettingsHelper.ReadAppSetting("Encrypted",false))
            {
                ticketConnString = AppSettingsHelper.GetDecryptedAppSetting(ticketConnString);
                jwtSecret = AppSettingsHelper.GetDecryptedAppSetting(jwtSecret);
            }



            // In standalone mode settings live in the working directory, otherwise in an
            // "Einstellungen" subfolder of TicketsystemDesktopPath; with that setting empty,
            // Path.Combine yields the relative path "Einstellungen".
            PublicSettings.Initialize(appSettingsHelper.ReadAppSetting<bool>("Standalone:isStandalone", false) ?
            Directory.GetCurrentDirectory() : Path.Combine(appSettingsHelper.ReadAppSetting("TicketsystemDesktopPath",""),"Einstellungen"),true);

            // The match is case-sensitive: "mssql" or any unknown value falls through to MySQL.
            TelviMex.Basic.Daten.db.Ticket.ConnectionType = appSettingsHelper.ReadAppSetting("TicketsystemDBTypes","MYSQL") switch { "MSSQL" => Database.ConnectionTypes.MsSQL, "MYSQL" => Database.ConnectionTypes.MySQL, _ => Database.ConnectionTypes.MySQL };
            
            TelviMex.Basic.Daten.db.Ticket.ConnectionString = ticketConnString;
            
            // Both concrete types are registered so the ISQL factory below can resolve either one;
            // each receives the service provider.
            services.AddScoped(x => new MYSQL(ticketConnString,x));
            services.AddScoped(x => new MSSQL(ticketConnString, x));
            // Chosen as the static ConnectionType above: only "MSSQL" selects MSSQL.
            services.AddScoped<Models.Interfaces.ISQL>(builder => Configuration.GetSection("TicketsystemDBTypes").Value != "MSSQL"
              ? builder.GetRequiredService<MYSQL>()
              : builder.GetRequiredService<MSSQL>());
            
            services.AddScoped<UserManager>();
            // Singletons live for the whole application while scoped managers are created once per
            // request; in Development the default host validates scopes, so a singleton that takes
            // a scoped service fails there.
            services.AddSingleton<Helper>();
            services.AddScoped<TicketManager>();
            services.AddScoped<ArticleManager>();
            services.AddScoped<TicketEditInfoManager>();
            services.AddScoped<AddressManager>();
            services.AddScoped<Files>();
            services.AddScoped<ServerConfigManager>();
            services.AddScoped<Notification>();
            services.AddScoped<BoardManager>();
            services.AddScoped<BoardTemplateManager>();
            services.AddScoped<TicketSaveManager>();
            services.AddScoped<TicketTimelineManager>();
            services.AddScoped<TicketNumberManager>();
            services.AddSingleton<AppSettingsHelper>();
            services.AddScoped<License>();
            services.AddScoped<DashboardManager>();

            services.AddScoped<CustomerLoginService>();
            services.AddScoped<EmailManager>();
            services.AddScoped<LicenseStripe>();
            services.AddScoped<MailmanagementManager>();
            services.AddSingleton<OpenAiManager>();
            services.AddSingleton<WebSocketConnection>();

            // GetValue<bool> yields false for a missing key, so without Standalone:isStandalone
            // the License implementation is used.
            services.AddScoped<Models.Interfaces.ILicense>(builder => Configuration.GetValue<bool>("Standalone:isStandalone")
          ? builder.GetRequiredService<LicenseStripe>()
          : builder.GetRequiredService<License>());
            
            services.AddSingleton<Mail>();
            services.AddScoped<IAuthorizationHandler, Services.policy.CustomerPolicy>();
            // Hosted services start with the host and run alongside request handling.
            services.AddHostedService<DesktopNotifications>();
            services.AddScoped<PaymentService>();
            services.AddSingleton<Microsoft.AspNetCore.Http.IHttpContextAccessor, Microsoft.AspNetCore.Http.HttpContextAccessor>();
            services.AddHostedService<Services.HostedServices.AutomatedReminderService>();
         
            services.AddProblemDetails();
            
         

            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "TicketsystemAPI",
                    Version = "v1",
                    Description = "Die Dokumentation des REST-Servers für das SYRINEX-Ticketsystem"
                });
                c.EnableAnnotations();

                var jwtSecurityScheme = new OpenApiSecurityScheme
                {
                    Scheme = "bearer",
                    BearerFormat = "JWT",
                    Name = "JWT Authentication",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.Http,
                    Description = "Die JWT Authentifizierungs-Header verwendet das Bearer-Schema. \r\n\r\n Geben Sie Ihren JWT token an OHNE vor dem Token 'Bearer' zu schreiben",
                    Reference = new OpenApiReference
                    {
                        Id = "Bearer",
                        Type = ReferenceType.SecurityScheme
                    }
                };
                c.AddSecurityDefinition(jwtSecurityScheme.Reference.Id, jwtSecurityScheme);
                c.OperationFilter<BasicAuthOperationsFilter>();
                c.DocumentFilter<TagDescriptionsDocumentFilter>();
            });
            // GetValue<string> returns null for a missing key, and null differs from "", so a
            // missing LicenseKey still enables authentication; only an explicitly empty key
            // without standalone mode skips it.
            if (Configuration.GetValue<string>("LicenseKey") != "" ||
                Configuration.GetValue<bool>("Standalone:isStandalone"))
            {
                services.AddAuthentication(options =>
                 {
                     options.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                     options.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
                 }
                 ).AddJwtBearer(options =>
             {
                 // Encoding.ASCII turns any non-ASCII character of the secret into '?', so such
                 // secrets lose characters in the key.
                 var key = Encoding.ASCII.GetBytes(jwtSecret);

                 options.RequireHttpsMetadata = false;
                 options.SaveToken = true;
                 // Only the signature and the default lifetime check apply; issuer and audience
                 // are ignored, and a zero ClockSkew rejects a token as soon as its expiry passes
                 // instead of after the default five-minute grace.
                 options.TokenValidationParameters = new TokenValidationParameters
                 {
                     ValidateIssuerSigningKey = true,
                     IssuerSigningKey = new SymmetricSecurityKey(key),
                     ValidateIssuer = false,
                     ValidateAudience = false,
                     ClockSkew = TimeSpan.Zero,
                 };
                 options.Events = new JwtBearerEvents
                 {
                     OnMessageReceived = context =>
                     {
                         // Browser WebSocket clients cannot set an Authorization header, so the
                         // hub accepts the token from the access_token query string.
                         // StartsWithSegments matches "/api/ws" and "/api/ws/negotiate" but not
                         // "/api/wsx"; other paths ignore the query token.
                         var accessToken = context.Request.Query["access_token"];

                         var path = context.HttpContext.Request.Path;
                         if (!string.IsNullOrEmpty(accessToken) && path.StartsWithSegments("/api/ws"))
                         {
                             context.Token = accessToken;
                         }
                         return Task.CompletedTask;
                     }
                 };
             }
         );
                 services.AddAuthorization(options => {
                     // The requirement carries no logic itself; registered IAuthorizationHandler
                     // services decide whether it succeeds.
                     options.AddPolicy("CanCustomerAccess", policyBuilder => {
                         policyBuilder.AddRequirements(new Services.policy.CustomerRequirements());
                 
                     });
                 });
                 

                var appSettingsSection = Configuration.GetSection("JwtConfig");

                // Bound from raw configuration, so an encrypted Secret stays encrypted in this
                // object.
                JWT appSettings = appSettingsSection.Get<JWT>();
                services.AddSingleton(appSettings);
            }
            services.AddApiVersioning(config =>
            {
                config.DefaultApiVersion = new ApiVersion(1, 0);
                config.AssumeDefaultVersionWhenUnspecified = true;
                config.ReportApiVersions = true;
                // The version comes from the X-Version header or the "v" query value; with
                // neither, 1.0 is assumed, and responses report the supported versions.
                config.ApiVersionReader = ApiVersionReader.Combine(
                new HeaderApiVersionReader("X-Version"),
                new QueryStringApiVersionReader("v")
                );
            });


            // Named so UseCors in Configure can select it.
            services.AddCors(o => o.AddPolicy("GlobalPolicy", builder =>
            {
                builder.AllowAnyOrigin()
                       .AllowAnyMethod()
                       .AllowAnyHeader();
            }));
            services.AddScoped<SQLColumnManager>();
            services.AddSignalR();
        }
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, SQLColumnManager columnManager)
        {
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory,"debug.txt"),"hallo");
            // The exception page and Swagger UI are only enabled in the Development environment.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                app.UseSwagger();
                app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json","TicketsystemAPI v1"));
            }
            // Resolving from ApplicationServices works because the accessor is registered as a
            // singleton.
            Helper.configJwt(app.ApplicationServices.GetRequiredService<IHttpContextAccessor>());
            
            // Runs before routing and static files because it may rewrite the request path that
            // those middlewares then see.
            addDefaultFileName(app);
            
            // UseCors must sit between UseRouting and UseEndpoints, and authentication must come
            // before authorization so endpoint policies see the user.
            app.UseRouting();
           

            app.UseCors("GlobalPolicy");

            
            app.UseAuthentication();
            app.UseAuthorization();
            
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapHub<WebSocketApiController.WebSocketConnection>("/api/ws");
            });
            // A missing ServerPort reads as 0; hostname and domain name travel as properties of
            // the advertised profile.
            if(Configuration.GetValue<bool>("ServerFinding:FindAutomatically") == true)
            {
                var sd = new ServiceDiscovery();
            
                // Create a service profile
                var profile = new ServiceProfile(
                instanceName: "local.",
                serviceName: "_TicketsystemAPI._tcp.",
                port: Configuration.GetValue<UInt16>("ServerFinding:ServerPort"),
                addresses: null);
                
                profile.AddProperty("hostname", Configuration.GetValue<String>("ServerFinding:ServerName"));
                profile.AddProperty("domainname", Configuration.GetValue<String>("ServerFinding:DomainName"));
                
                // Advertise makes the service answer discovery queries, and Announce sends it out
                // unasked.
                sd.AnswersContainsAdditionalRecords = true;
                // Advertise the service
                sd.Advertise(profile);
                sd.Announce(profile);
            }
            
          
        }
        void addDefaultFileName(IApplicationBuilder app){
        // Runs on every request, before static files and routing.
        app.Use(async (context, next) =>
            {
                var key = Configuration.GetValue<String>("LicenseKey");

                var connString = Configuration.GetValue<string>("ConnectionStrings:ticketsystem");
                var jwtIssuer = Configuration.GetValue<string>("JwtConfig:Issuer");
                var jwtSecret = Configuration.GetValue<string>("JwtConfig:Secret");

                var isStandalone = Configuration.GetValue<Boolean>("Standalone:isStandalone");
                // Example: non-standalone with an empty LicenseKey, or any mode with an empty
                // connection string, issuer or secret, counts as incomplete setup.
                if (((String.IsNullOrEmpty(key) && !isStandalone) || (String.IsNullOrEmpty(connString) || (String.IsNullOrEmpty(jwtIssuer) || String.IsNullOrEmpty(jwtSecret))))){
                    // Only the root path gets the setup page; other requests carry on even when
                    // setup is incomplete.
                    if(context.Request.Path.Value == "/"){
                        StringBuilder itemAsHtml = new StringBuilder();
                        itemAsHtml.Append(getNoCompleteItem(!String.IsNullOrEmpty(key),"Lizenzschlüssel hinterlegt"));
                        itemAsHtml.Append(getNoCompleteItem(!String.IsNullOrEmpty(connString),"Datenbankverbindung Ticketsystem"));
                        itemAsHtml.Append(getNoCompleteItem(!String.IsNullOrEmpty(jwtIssuer),"Sicherheit(JWT) > Firmenname"));
                        itemAsHtml.Append(getNoCompleteItem(!String.IsNullOrEmpty(jwtSecret),"Sicherheit(JWT) > Passwort"));

                        // The relative path resolves against the working directory, not
                        // AppContext.BaseDirectory.
                        var html = await File.ReadAllTextAsync("static_files/no_complete/no_complete.html");
                        html = html.Replace("{{replaceable}}",itemAsHtml.ToString());

                        context.Response.ContentType = "text/html";
                        await context.Response.WriteAsync(html);
                        return;
                    }
                }
               
                // Single-page fallback example: "/tickets/5" becomes "/index.html", "/" too, while
                // "/app.js" and "/api/tickets" stay. StartsWith is a plain string test, so
                // "/apidocs" is also left alone.
                if(!Path.HasExtension(context.Request.Path.Value))
                {
                    if (!context.Request.Path.Value.StartsWith("/api"))
                    {
                        context.Request.Path = "/index.html";
                    }
                    
                }
                // Call the next delegate/middleware in the pipeline.
                await next();
            });
                
                DefaultFilesOptions options = new DefaultFilesOptions();
            
            // Restricts default documents to index.html alone.
            options.DefaultFileNames.Clear();
            options.DefaultFileNames.Add("index.html");

            // activate static files
            app.UseDefaultFiles(options);
            // The first call serves the web root and the second serves static_files under the
            // working directory. The setup page's "./no_complete/circle-*.png" images come from
            // the second provider.
            app.UseStaticFiles();
            app.UseStaticFiles(new StaticFileOptions{
                FileProvider = new PhysicalFileProvider(
                    Path.Combine(Directory.GetCurrentDirectory(), "static_files")),
            });

            
            
        }
        /// <summary>
        /// Renders one status row of the setup page; for example success false with text "X" gives
        /// class "error", image circle-error.png and heading "X".
        /// </summary>
        private string getNoCompleteItem(bool success, string text){
            string item = "<div class=\"item {{class}}\"><img src=\"./no_complete/circle-{{class}}.png\"><h3>{{text}}</h3></div>";
            item = item.Replace("{{class}}", success ? "success" : "error");
            item = item.Replace("{{text}}", text);
            return item;
        }
        
    }
    
    
}
