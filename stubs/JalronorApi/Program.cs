// Stands in for the maker's account API (sign-in and licences) on 127.0.0.1, on the port given as
// `--port N`. Every sign-in is refused (401, identity.access.invalid_credential), every other
// identity call finds no session (401), every licence request is answered not entitled (403,
// entitlements.license.not_entitled), and nothing ever hands out a token. Answers are in the
// problem shape the client reads: application/problem+json with "status", "code" and "detail".
using System.Net;
using Jalronor.Sdk.Entitlements.Contracts;
using Jalronor.Sdk.Identity.Contracts;

var at = Array.IndexOf(args, "--port");
if (at < 0 || at + 1 >= args.Length || !int.TryParse(args[at + 1], out var port) || port is < 1 or > 65535)
{
    Console.Error.WriteLine("Usage: JalronorApi --port <1-65535>");
    return 2;
}

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
var app = builder.Build();

app.MapPost(IdentityRoutes.SignIn, () =>
    Refusal(StatusCodes.Status401Unauthorized, "identity.access.invalid_credential", "The email or the password is not right."));
app.Map(IdentityRoutes.Prefix + "/{**rest}", () =>
    Refusal(StatusCodes.Status401Unauthorized, "identity.access.no_session", "No session is open."));
app.Map(EntitlementRoutes.Prefix + "/{**rest}", () =>
    Refusal(StatusCodes.Status403Forbidden, "entitlements.license.not_entitled", "The account holds no plan of this product."));

app.Run();
return 0;

static IResult Refusal(int status, string code, string detail) =>
    Results.Problem(detail: detail, statusCode: status, extensions: new Dictionary<string, object?> { ["code"] = code });
