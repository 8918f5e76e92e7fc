// Stand-in for the service's backend API: serves every call ApiClient makes under /api/v1/, over
// HTTPS on 127.0.0.1 only, with the state in StubState. Errors are ApiErrorDto {"message","code"}.
using System.Net;
using JalbeRel.Contracts.Auth;
using JalbeRel.Contracts.Common;
using JalbeRel.Contracts.Devices;
using JalbeRel.Contracts.Payments;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace JalbeRel.Stubs.Api;

public static class StubApi
{
    public static WebApplication Build(StubState state, int port)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var certificate = StubCertificate.LoadOrCreateTrusted();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen =>
        {
            listen.Protocols = HttpProtocols.Http1;
            listen.UseHttps(certificate);
        }));

        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            try
            {
                await next(context);
            }
            catch (StubApiException error)
            {
                context.Response.StatusCode = error.StatusCode;
                await context.Response.WriteAsJsonAsync(new ApiErrorDto(error.Message, error.Code));
            }
        });

        StubState.Account Caller(HttpContext context) => state.Authenticate(context.Request.Headers.Authorization);

        var api = app.MapGroup("/api/v1");
        api.MapPost("auth/register", (RegisterRequestDto request) => state.Register(request.Email, request.Password));
        api.MapPost("auth/login", (LoginRequestDto request) => state.Login(request.Email, request.Password));
        api.MapPost("auth/refresh", (RefreshRequestDto request) => state.Refresh(request.RefreshToken));
        api.MapPost("auth/logout", (HttpContext context) =>
        {
            state.Logout(context.Request.Headers.Authorization);
            return Results.NoContent();
        });
        api.MapGet("me", (HttpContext context) => StubState.Me(Caller(context)));
        api.MapGet("subscription", (HttpContext context) => state.Subscription(Caller(context)));
        api.MapPost("trial/activate", (HttpContext context) => state.ActivateTrial(Caller(context)));
        api.MapGet("devices", (HttpContext context) => state.Devices(Caller(context)));
        api.MapPost("devices/register", (HttpContext context, RegisterDeviceRequestDto request) =>
            state.RegisterDevice(Caller(context), request));
        api.MapDelete("devices/{id:long}", (HttpContext context, long id) =>
        {
            state.RemoveDevice(Caller(context), id);
            return Results.NoContent();
        });
        api.MapPost("payments/create-link", (HttpContext context, CreatePaymentLinkRequestDto request) =>
            StubState.CreatePaymentLink(Caller(context), request.PlanCode));
        api.MapGet("vpn/config", (HttpContext context, string? device_uuid, string? transport) =>
            state.VpnConfig(Caller(context), device_uuid, transport));
        return app;
    }
}
