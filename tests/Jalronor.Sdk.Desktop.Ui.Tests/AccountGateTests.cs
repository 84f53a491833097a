using Bunit;
using Jalronor.Sdk.Desktop.Ui.Components.Account;
using Jalronor.Sdk.Desktop.Ui.Screens.Account;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Tests;

public sealed class AccountGateTests : ShellContext
{
    [Fact]
    public void The_program_stays_behind_the_gate_until_the_user_declares_non_commercial_use()
    {
        var gate = Render<AccountGate>(parameters => parameters
            .Add(g => g.Product, "Product")
            .Add(g => g.Brand, (RenderFragment)(brand => brand.AddContent(0, "brand")))
            .AddChildContent("<p id=\"program\">the program</p>"));

        gate.WaitForAssertion(() => Assert.Equal("signed-out", gate.Find(".account-gate").GetAttribute("data-state")));
        Assert.Empty(gate.FindAll("#program"));

        Press<SignInPanel>(gate, "SignIn_NonCommercial");
        Assert.Equal("non-commercial", gate.Find(".account-gate").GetAttribute("data-state"));
        Assert.Empty(gate.FindAll("#program"));

        Press<NonCommercialPanel>(gate, "NonCommercial_Use");
        gate.WaitForAssertion(() => Assert.Equal("the program", gate.Find("#program").TextContent));
    }
}
