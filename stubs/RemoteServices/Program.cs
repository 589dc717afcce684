// Stand-in for the remote services the server talks to (they can't be had here): one small program that
// answers on this machine what the server's clients send. Each service is one file beside this one.
// Listens on http://127.0.0.1:5090 and https://localhost:5091 (appsettings.json "Urls" beside the program; --urls
// changes them).
var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();

app.MapStripe();
app.MapOpenAI();
app.MapMicrosoftGraph();
app.MapOneSignal();

app.Run();
