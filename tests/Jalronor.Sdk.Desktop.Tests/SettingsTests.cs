/*
 * Checks that desktop settings persist across starts that share one app folder. Each start is
 * disposed before the next is built, so the next one reads only what was written to disk. Three
 * kinds of state are covered: a typed settings section (including a damaged file), confirmations
 * the user chose to skip, and the stored culture applied at startup.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Localization.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed record Sample(string Name, int Size);

[JsonSerializable(typeof(Sample))]
internal sealed partial class SampleJson : JsonSerializerContext;

public sealed class SettingsTests
{
    /// <summary>
    /// The value a section falls back to when nothing readable is stored.
    /// </summary>
    static readonly Sample TheDefault = new("none", 0);

    /// <summary>
    /// The section is registered with the source-generated type info from SampleJson.
    /// </summary>
    static void Sections(IServiceCollection services) =>
        services.AddDesktopSettings().AddDesktopSettingsSection("sample", SampleJson.Default.Sample, TheDefault);

    [Fact]
    public async Task A_saved_section_is_in_force_at_the_next_start_and_a_bad_file_gives_the_default()
    {
        var folder = Desktop.NewFolder();
        var saved = new Sample("kept", 3);
        // The first provider is disposed at the end of this block, before the next start reads the
        // folder.
        await using (var first = Desktop.Start(folder, Sections))
        {
            await using var scope = first.CreateAsyncScope();
            await scope.ServiceProvider.GetRequiredService<IDispatcher>().SendAsync(new SaveDesktopSettingsSection<Sample>(saved));
        }

        await using (var next = Desktop.Start(folder, Sections))
        {
            await using var scope = next.CreateAsyncScope();
            // A watch yields the value in force as its first item, so one MoveNextAsync is enough
            // to see what the new start loaded.
            var watched = scope.ServiceProvider.GetRequiredService<IDispatcher>().Stream(new WatchDesktopSettingsSection<Sample>());
            await using var items = watched.GetAsyncEnumerator();
            Assert.True(await items.MoveNextAsync());
            Assert.Equal(saved, items.Current);
        }

        // Damages the file that the previous start wrote.
        File.WriteAllText(Path.Combine(folder, "settings.json"), "{ not json");
        await using var afterTheDamage = Desktop.Start(folder, Sections);
        // The state can be read from the root provider, and the bad file makes it fall back to
        // TheDefault.
        Assert.Equal(TheDefault, afterTheDamage.GetRequiredService<DesktopSettingsSectionState<Sample>>().Current);
        // Exactly one renamed copy is expected; the part between "settings.json." and
        // ".unreadable" is matched by a wildcard.
        Assert.Single(Directory.GetFiles(folder, "settings.json.*.unreadable"));
    }

    [Fact]
    public async Task A_confirmation_is_no_longer_asked_once_the_user_skips_it_even_after_a_restart()
    {
        var folder = Desktop.NewFolder();
        // "restart" may be skipped by the user; "discard" is always asked, so CanSkip is false for
        // it.
        var restart = new DesktopConfirmation { Key = "restart", Skipping = DesktopConfirmationSkipping.Skippable };
        var discard = new DesktopConfirmation { Key = "discard", Skipping = DesktopConfirmationSkipping.AlwaysAsked };
        // Only "restart" is registered, yet "discard" is still asked after a restart, as the last
        // assertion shows.
        void Register(IServiceCollection services) =>
            services.AddDesktopConfirmations(confirmations => confirmations.Skippable<SettingsTests>(restart, "Label", "askBeforeRestart", "Hint"));

        await using (var first = Desktop.Start(folder, Register))
        {
            var confirmations = first.GetRequiredService<DesktopConfirmations>();
            Assert.True(confirmations.ShouldAsk(restart));
            Assert.False(confirmations.CanSkip(discard));
            // SkipAsync writes the choice to the folder, so the next start also stops asking.
            await confirmations.SkipAsync(restart, CancellationToken.None);
            Assert.False(confirmations.ShouldAsk(restart));
        }

        await using var next = Desktop.Start(folder, Register);
        Assert.False(next.GetRequiredService<DesktopConfirmations>().ShouldAsk(restart));
        Assert.True(next.GetRequiredService<DesktopConfirmations>().ShouldAsk(discard));
    }

    [Fact]
    public async Task The_stored_culture_is_put_in_force_at_start()
    {
        var folder = Desktop.NewFolder();
        static void Register(IServiceCollection services) => services.AddDesktopSettings().AddJalronorStoredCulture();
        // The current cultures are process and thread state shared with other tests, so they are
        // saved here and put back in finally.
        var (culture, uiCulture) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
        try
        {
            await using (var first = Desktop.Start(folder, Register))
            {
                await using var scope = first.CreateAsyncScope();
                await scope.ServiceProvider.GetRequiredService<IDispatcher>()
                    .SendAsync(new SaveDesktopSettings(DesktopSettings.Default with { Culture = "fr-FR" }));
            }

            await using var next = Desktop.Start(folder, Register);
            // UseJalronorCultureAsync must be called to apply the stored culture; building the
            // provider alone does not apply it.
            await next.UseJalronorCultureAsync();
            Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
            Assert.Equal("fr-FR", CultureInfo.DefaultThreadCurrentCulture?.Name);
        }
        finally
        {
            (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, uiCulture);
            // Clears the process-wide defaults that UseJalronorCultureAsync set, so later tests
            // start without them.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }
}
