using Bunit;
using Jalronor.Sdk.Desktop.Ui.Components.Account;
using Jalronor.Sdk.Desktop.Ui.Screens.Account;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Tests;

public sealed class AccountGateTests : ShellContext
{
    [Fact]
    public void The_program_stays_behind_the_gate_until_the_user_declares_non_commercial_use()
    {
        var gate = Gate(program => program.AddMarkupContent(0, "<p id=\"program\">the program</p>"));

        gate.WaitForAssertion(() => Assert.Equal("signed-out", StateOf(gate)));
        Assert.Empty(gate.FindAll("#program"));

        Press<SignInPanel>(gate, "SignIn_NonCommercial");
        Assert.Equal("non-commercial", StateOf(gate));
        Assert.Empty(gate.FindAll("#program"));

        Press<NonCommercialPanel>(gate, "NonCommercial_Use");
        gate.WaitForAssertion(() => Assert.Equal("the program", gate.Find("#program").TextContent));
    }

    [Fact]
    public void Leaving_non_commercial_use_from_the_account_menu_closes_the_gate_again()
    {
        var gate = Gate(program =>
        {
            program.OpenComponent<AccountMenu>(0);
            program.CloseComponent();
        });
        gate.WaitForAssertion(() => Assert.Equal("signed-out", StateOf(gate)));
        Press<SignInPanel>(gate, "SignIn_NonCommercial");
        Press<NonCommercialPanel>(gate, "NonCommercial_Use");
        gate.WaitForAssertion(() => gate.Find(".account-menu button").Click());

        var signIn = Services.GetRequiredService<IStringLocalizer<AccountMenu>>()["AccountMenu_SignIn"].Value;
        gate.FindAll("[role=menuitem]").Single(line => line.TextContent.Contains(signIn)).Click();

        gate.WaitForAssertion(() => Assert.Equal("signed-out", StateOf(gate)));
    }

    [Fact]
    public async Task Offline_activation_shows_the_machine_code_to_take_to_the_site()
    {
        var gate = Gate(program => program.AddMarkupContent(0, "<p id=\"program\">the program</p>"));
        gate.WaitForAssertion(() => Assert.Equal("signed-out", StateOf(gate)));

        Press<SignInPanel>(gate, "SignIn_Offline");

        var code = await Services.GetRequiredService<Jalronor.Sdk.ApiClient.ProductAccess.ProductAccess>().OfflineMachineCodeAsync();
        gate.WaitForAssertion(() => Assert.Contains(gate.FindAll("textarea, input"), field => field.GetAttribute("value") == code || field.TextContent == code));
        Assert.Empty(gate.FindAll("#program"));
    }

    private IRenderedComponent<AccountGate> Gate(RenderFragment program) => Render<AccountGate>(parameters => parameters
        .Add(g => g.Product, "Product")
        .Add(g => g.Brand, (RenderFragment)(brand => brand.AddContent(0, "brand")))
        .Add(g => g.ChildContent, program));

    private static string? StateOf(IRenderedComponent<AccountGate> gate) =>
        gate.Find(".account-gate").GetAttribute("data-state");
}
