/*
 * Tests user registration and admin control through the webhook. A first message registers the
 * chat as inactive and notifies the super admin. Admin button presses switch the user's state,
 * while presses from anyone else are ignored. Commands get answers, and internal failures still
 * leave the webhook answering 200. The last test calls ExceptionMiddleware directly with a
 * throwing next step and checks that the exception's ActorId receives its message.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using MidgarDL.Api.ErrorHandler;
using MidgarDL.Api.ErrorHandler.Exceptions;
using MidgarDL.Api.Models.Enum;
using Telegram.Bot;
using Xunit;

namespace MidgarDL.Api.Tests;

public class UserJobsTests
{
    [Fact]
    public async Task FirstMessage_RegistersChatInactive_AndTellsSuperAdminOnce()
    {
        using var app = new BotApp();

        await app.SendText(42, "hello");

        Assert.Equal(UserStateEnum.Inactive, app.UserOf(42)!.State);
        // Only the admin notice is sent, and the inactive chat itself gets no reply.
        var notice = Assert.Single(app.Telegram.Sent("sendMessage"));
        Assert.Equal(BotApp.SuperAdmin, (long)notice["chat_id"]!);
        Assert.Contains("New user joined", (string)notice["text"]!);
        var buttons = notice["reply_markup"]!["inline_keyboard"]![0]!.AsArray();
        Assert.Equal(["accept-user|42", "reject-user|42"], buttons.Select(b => (string)b!["callback_data"]!));

        // A second message from the same chat adds no new notice, so the count stays at one.
        await app.SendText(42, "hello again");

        Assert.Single(app.Telegram.Sent("sendMessage"));
    }

    [Fact]
    public async Task SuperAdminButtons_ChangeUserState_OthersAreIgnored()
    {
        using var app = new BotApp();
        await app.SendText(42, "hello");

        await app.Press(BotApp.SuperAdmin, "accept-user|42");
        Assert.Equal(UserStateEnum.Active, app.UserOf(42)!.State);
        Assert.Equal("User state changed", (string)app.Telegram.Sent("answerCallbackQuery").Last()["text"]!);

        await app.SendText(42, "/start");
        var greeting = app.Telegram.Sent("sendMessage").Last();
        Assert.Equal(42, (long)greeting["chat_id"]!);
        Assert.Contains("download link", (string)greeting["text"]!);

        await app.Press(BotApp.SuperAdmin, "reject-user|42");
        Assert.Equal(UserStateEnum.Inactive, app.UserOf(42)!.State);

        // The count is taken before a non-admin press, to show that press got no answer.
        var answers = app.Telegram.Sent("answerCallbackQuery").Count();
        await app.Press(5, "accept-user|42");
        Assert.Equal(UserStateEnum.Inactive, app.UserOf(42)!.State);
        Assert.Equal(answers, app.Telegram.Sent("answerCallbackQuery").Count());

        // Data without the "|chatId" part is answered with "Invalid Command".
        await app.Press(BotApp.SuperAdmin, "accept-user");
        Assert.Equal("Invalid Command", (string)app.Telegram.Sent("answerCallbackQuery").Last()["text"]!);
    }

    [Fact]
    public async Task UnknownCommand_IsAnswered()
    {
        using var app = new BotApp();
        await app.Activate(42);

        await app.SendText(42, "/foo");

        Assert.Equal("❌ Unknown command", (string)app.Telegram.Sent("sendMessage").Last()["text"]!);
    }

    [Fact]
    public async Task AcceptForUnknownChat_FailsInside_WebhookStillAnswers200()
    {
        using var app = new BotApp();

        // Chat 777 never wrote, so it has no user row. The failure is handled inside, and no
        // callback answer is sent.
        var response = await app.Press(BotApp.SuperAdmin, "accept-user|777");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Null(app.UserOf(777));
        Assert.Empty(app.Telegram.Sent("answerCallbackQuery"));
    }

    [Fact]
    public async Task ErrorWithActor_TellsTheActorItsMessage()
    {
        var telegram = new RecordingTelegramHandler();
        // The next step throws at once, so only the middleware's error path runs. ActorId picks
        // the chat that receives the message.
        var middleware = new ExceptionMiddleware(_ => throw new NotFoundException("User not found") { ActorId = 42 },
            new TelegramBotClient("123456:test", new HttpClient(telegram)), NullLogger<ExceptionMiddleware>.Instance);

        await middleware.InvokeAsync(new DefaultHttpContext());

        var reply = Assert.Single(telegram.Sent("sendMessage"));
        Assert.Equal(42, (long)reply["chat_id"]!);
        Assert.Equal("User not found", (string)reply["text"]!);
    }
}
