using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.ApiClient.DependencyInjection;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Entitlements.Contracts.Licenses;
using Jalronor.Sdk.Identity.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;

namespace Jalronor.Sdk.ApiClient.Tests;

/// <summary>The account as the program composes it, over a fresh application data folder: every
/// licence is refused, and the user's own way in is to declare non-commercial use.</summary>
public sealed class ProductAccessTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder. Dispose
    /// deletes that folder with everything the services wrote into it.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("product-access-").FullName;
    /// <summary>
    /// Incremented through Interlocked by the Counting handler in every HTTP client the factory
    /// builds, so requests sent from several threads are all counted.
    /// </summary>
    int _calls;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public async Task A_fresh_machine_is_signed_out_without_asking_the_API()
    {
        using var api = await AccountApi.StartAsync();
        await using var services = Compose(api.Address);

        Assert.Equal(ProductStanding.SignedOut,
            await services.GetRequiredService<ProductAccess.ProductAccess>().StandingAsync(CancellationToken.None));
        Assert.Equal(0, _calls);
    }

    [Fact]
    public async Task A_sign_in_the_API_refuses_leaves_the_user_signed_out()
    {
        using var api = await AccountApi.StartAsync();
        await using var services = Compose(api.Address);
        var access = services.GetRequiredService<ProductAccess.ProductAccess>();
        await access.StandingAsync(CancellationToken.None);

        var answer = await access.SignInAsync(
            new SignInRequest { Email = "someone@example.org", Password = "a password" }, CancellationToken.None);

        Assert.Equal(ProductRefusal.InvalidCredential, answer.Refusal);
        Assert.Equal(ProductStanding.SignedOut, answer.Standing);
        // The standing check before sign-in and the sign-in together sent one request.
        Assert.Equal(1, _calls);
        Assert.Equal(ProductStanding.SignedOut, await access.StandingAsync(CancellationToken.None));
    }

    [Fact]
    public async Task A_pasted_offline_key_is_refused()
    {
        // With no API the API address setting is null, so none of this test's steps have a server
        // to reach.
        await using var services = Compose(api: null);
        var access = services.GetRequiredService<ProductAccess.ProductAccess>();
        await access.StandingAsync(CancellationToken.None);
        var machine = await services.GetRequiredService<IMachineIdentity>().MachineAsync(CancellationToken.None);
        // Well formed, for this product and machine, but signed by no trusted key.
        var claims = new LicenseClaims
        {
            Tenant = Guid.NewGuid(), User = Guid.NewGuid(), Product = "telnerix", Features = ["telnerix.entitlements"],
            Machine = machine, Nonce = "", IssuedOn = DateTimeOffset.UtcNow, ExpiresOn = DateTimeOffset.UtcNow.AddYears(1),
            LicenseId = Guid.NewGuid(), Activation = "offline",
        };
        // Builds three dot-joined base64url parts: a header, the claims, and 64 random bytes, the
        // length of an ES256 signature. No key can verify that signature.
        var unsigned = string.Join('.', Base64Url.EncodeToString("""{"alg":"ES256","kid":"k"}"""u8),
            Base64Url.EncodeToString(claims.Write()), Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(64)));

        // Text that isn't a token is refused as malformed, while the well-formed token reaches the
        // signature check and is refused there.
        Assert.Equal(OfflineActivationRefusal.Malformed,
            (await access.ActivateOfflineAsync("not a key", CancellationToken.None)).Refusal);
        Assert.Equal(OfflineActivationRefusal.Signature,
            (await access.ActivateOfflineAsync(unsigned, CancellationToken.None)).Refusal);
        Assert.Equal(ProductStanding.SignedOut, await access.StandingAsync(CancellationToken.None));
    }

    [Fact]
    public async Task Non_commercial_use_is_declared_by_the_user_kept_across_a_restart_and_left_again()
    {
        // The first provider is disposed before the second one is built. The secret store is in
        // memory and new with each provider, so only what was written to the folder can carry the
        // declaration across the restart.
        await using (var first = Compose(api: null))
        {
            var access = first.GetRequiredService<ProductAccess.ProductAccess>();
            Assert.Equal(ProductStanding.SignedOut, await access.StandingAsync(CancellationToken.None));
            Assert.Equal(ProductStanding.NonCommercial, await access.UseNonCommercialAsync(CancellationToken.None));
        }

        await using var restarted = Compose(api: null);
        var again = restarted.GetRequiredService<ProductAccess.ProductAccess>();
        var toldSignedOut = 0;
        // Counts how often SignedOut is raised; Task.FromResult turns the new count into the Task
        // the handler returns.
        again.SignedOut += () => Task.FromResult(++toldSignedOut);

        Assert.Equal(ProductStanding.NonCommercial, await again.StandingAsync(CancellationToken.None));
        Assert.Equal(ProductStanding.SignedOut, await again.LeaveNonCommercialAsync(CancellationToken.None));
        Assert.Equal(1, toldSignedOut);
    }

    /// <summary>The account's services as the program registers them, over this test's folder,
    /// counting every request sent to the API.</summary>
    ServiceProvider Compose(Uri? api)
    {
        // When api is null, the API address key is present with a null value. The site address is
        // a fixed loopback address in every test.
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            [ProductAccessServiceCollectionExtensions.ApiBaseAddressKey] = api?.ToString(),
            [JalronorSite.BaseAddressKey] = "http://127.0.0.1/",
        }).Build();
        // The folder, secret store and link opener are test doubles. The four delegates given to
        // AddProductAccess choose the secret-backed session store and the file and hardware parts.
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IAppDataFolder>(new Folder(_folder))
            .AddSingleton<ISecretStore, InMemorySecretStore>()
            .AddSingleton<IExternalLinks, NoBrowser>()
            .AddProductAccess(settings, "telnerix", "telnerix.entitlements",
                services => services.AddSecretApiSessionStore("tests.session"),
                services => services.AddFileNonCommercialUse(),
                services => services.AddHardwareMachineIdentity(),
                services => services.AddFileLicenseStore());
        // ConfigureAll reaches every named HTTP client, so every request from any client passes
        // through Counting.
        services.ConfigureAll<HttpClientFactoryOptions>(options => options.HttpMessageHandlerBuilderActions.Add(
            builder => builder.AdditionalHandlers.Add(new Counting(() => Interlocked.Increment(ref _calls)))));
        // ValidateOnBuild makes a registration that can't be constructed fail when the provider is
        // built. ValidateScopes makes a scoped service resolved from the root provider fail when
        // it is resolved.
        return services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
    }

    sealed class Folder(string path) : IAppDataFolder
    {
        public string Path => path;
    }

    sealed class NoBrowser : IExternalLinks
    {
        /// <summary>
        /// Opens nothing, so no browser starts while the tests run.
        /// </summary>
        public Task OpenAsync(Uri address, CancellationToken cancellationToken) => Task.CompletedTask;
    }

    sealed class Counting(Action counted) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            counted();
            // The count goes up before the request is forwarded, so a request is counted even when
            // sending it fails.
            return base.SendAsync(request, cancellationToken);
        }
    }
}
