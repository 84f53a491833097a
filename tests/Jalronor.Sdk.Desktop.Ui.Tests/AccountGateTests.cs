/*
 * Checks the account gate, which shows its child program only after the user chooses how to use
 * the product. The gate's current step is read from the data-state attribute of .account-gate. The
 * first state is reached asynchronously, so each test first waits for "signed-out". No API can be
 * reached in this context, so the only way through is declaring non-commercial use or going
 * offline. Buttons are found by their localized labels.
 */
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

        // The program stays absent in both the "signed-out" and "non-commercial" steps; only
        // confirming use reveals it.
        gate.WaitForAssertion(() => Assert.Equal("signed-out", StateOf(gate)));
        Assert.Empty(gate.FindAll("#program"));

        Press<SignInPanel>(gate, "SignIn_NonCommercial");
        Assert.Equal("non-commercial", StateOf(gate));
        Assert.Empty(gate.FindAll("#program"));

        Press<NonCommercialPanel>(gate, "NonCommercial_Use");
        // Waited for because the gate opens asynchronously after the declaration.
        gate.WaitForAssertion(() => Assert.Equal("the program", gate.Find("#program").TextContent));
    }

    [Fact]
    public void Leaving_non_commercial_use_from_the_account_menu_closes_the_gate_again()
    {
        // The program is an AccountMenu, so the menu is only present once the gate is open.
        var gate = Gate(program =>
        {
            program.OpenComponent<AccountMenu>(0);
            program.CloseComponent();
        });
        gate.WaitForAssertion(() => Assert.Equal("signed-out", StateOf(gate)));
        Press<SignInPanel>(gate, "SignIn_NonCommercial");
        Press<NonCommercialPanel>(gate, "NonCommercial_Use");
        // Clicking is retried until the menu's button exists, which is once the gate has opened.
        gate.WaitForAssertion(() => gate.Find(".account-menu button").Click());

        var signIn = Services.GetRequiredService<IStringLocalizer<AccountMenu>>()["AccountMenu_SignIn"].Value;
        // The sign-in item leaves non-commercial use, so the gate returns to "signed-out".
        gate.FindAll("[role=menuitem]").Single(line => line.TextContent.Contains(signIn)).Click();

        gate.WaitForAssertion(() => Assert.Equal("signed-out", StateOf(gate)));
    }

    [Fact]
    public async Task Offline_activation_shows_the_machine_code_to_take_to_the_site()
    {
        var gate = Gate(program => program.AddMarkupContent(0, "<p id=\"program\">the program</p>"));
        gate.WaitForAssertion(() => Assert.Equal("signed-out", StateOf(gate)));

        Press<SignInPanel>(gate, "SignIn_Offline");

        // The expected code comes from the same ProductAccess service the gate uses, so the test
        // does not depend on this machine's value.
        var code = await Services.GetRequiredService<Jalronor.Sdk.ApiClient.ProductAccess.ProductAccess>().OfflineMachineCodeAsync();
        // The code may appear as a field's value attribute or as its text, so either is accepted.
        gate.WaitForAssertion(() => Assert.Contains(gate.FindAll("textarea, input"), field => field.GetAttribute("value") == code || field.TextContent == code));
        Assert.Empty(gate.FindAll("#program"));
    }

    [Fact]
    public void Enter_in_a_field_signs_in_and_enter_on_a_link_only_follows_the_link()
    {
        var sent = 0;
        var signedUp = 0;
        var panel = Render<SignInPanel>(parameters => parameters
            .Add(p => p.Product, "Product")
            .Add(p => p.OnSignIn, (Jalronor.Sdk.Identity.Contracts.SignInRequest _) => sent++)
            .Add(p => p.OnSignUp, () => signedUp++));
        // The first input takes the address and the second the password.
        panel.FindAll("input")[0].Input("ada@example.com");
        panel.FindAll("input")[1].Input("secret");

        var signUp = Services.GetRequiredService<IStringLocalizer<SignInPanel>>()["SignIn_SignUp"].Value;
        var link = panel.FindAll("a, button").Single(each => each.TextContent.Trim() == signUp);
        // bUnit throws when no handler listens to keys on the link or the show-password button or above them; none should.
        Record.Exception(() => link.KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" }));
        // The reveal button is the password field's show-password control.
        Record.Exception(() => panel.Find(".text-field-reveal").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" }));
        link.Click();
        // Clicking the link signs up once and sends no sign-in request.
        Assert.Equal((0, 1), (sent, signedUp));

        // Enter in the password field submits the sign-in.
        panel.FindAll("input")[1].KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" });
        Assert.Equal(1, sent);
    }

    private IRenderedComponent<AccountGate> Gate(RenderFragment program) => Render<AccountGate>(parameters => parameters
        .Add(g => g.Product, "Product")
        .Add(g => g.Brand, (RenderFragment)(brand => brand.AddContent(0, "brand")))
        .Add(g => g.ChildContent, program));

    /// <summary>
    /// Returns null if the gate element has no data-state attribute.
    /// </summary>
    private static string? StateOf(IRenderedComponent<AccountGate> gate) =>
        gate.Find(".account-gate").GetAttribute("data-state");
}
