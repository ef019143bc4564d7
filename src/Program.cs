/*
 * Builds and starts the web host. It registers controllers, MediatR handlers from this assembly, a
 * SQLite ApplicationDbContext with scoped repositories and services, the relay settings and link
 * signer as singletons, and a bot client on a named HttpClient. Before serving, it creates the
 * database schema and registers the webhook URL with the bot API, so both must succeed before any
 * request is handled.
 */
using Microsoft.EntityFrameworkCore;
using MidgarDL.Api.ErrorHandler;
using MidgarDL.Api.Models;
using MidgarDL.Api.Persistence;
using MidgarDL.Api.Persistence.Repositories;
using MidgarDL.Api.Services;
using Telegram.Bot;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.ConfigureTelegramBot<Microsoft.AspNetCore.Mvc.JsonOptions>(o => o.JsonSerializerOptions);
builder.Services.AddMediatR(c => c.RegisterServicesFromAssemblyContaining<Program>());
builder.Services.AddDbContext<ApplicationDbContext>(o => o.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddScoped<IUserRepository, UserRepository>();
builder.Services.AddScoped<IMessageHistoryRepository, MessageHistoryRepository>();
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IMessageHistoryService, MessageHistoryService>();
builder.Services.AddSingleton(builder.Configuration.GetSection("RelayConfig").Get<RelayConfig>()!);
builder.Services.AddSingleton<IRelayLinkService, RelayLinkService>();
builder.Services.AddHttpClient<IDownloadService, DownloadService>();
builder.Services.AddHttpClient("telegram");
// The bot client's HTTP traffic goes through the "telegram" named client, so its primary handler
// can be swapped by that name.
builder.Services.AddSingleton<ITelegramBotClient>(sp => new TelegramBotClient(
    new TelegramBotClientOptions(builder.Configuration["BotToken"]!, builder.Configuration["BotApiUrl"]),
    sp.GetRequiredService<IHttpClientFactory>().CreateClient("telegram")));

var app = builder.Build();

// The scope is needed because the DbContext is scoped. EnsureCreated builds tables only when the
// database is absent and never migrates an existing one.
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();

await app.Services.GetRequiredService<ITelegramBotClient>().SetWebhook(app.Configuration["WebhookUrl"]!);

app.UseMiddleware<ExceptionMiddleware>();
app.MapControllers();

app.Run();
