using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Clusters;
using ZenvoMex.Ui.Components.Clusters;

namespace ZenvoMex.Ui.Tests;

public sealed class ContextDialogTests : UiContext
{
    [Fact]
    public void Adding_refuses_an_empty_or_taken_name_and_sends_the_draft_once_it_is_right()
    {
        AddContext? added = null;
        var choices = new NewContextChoices
        {
            Contexts = ["kind-dev"], Clusters = ["kind-dev"], Users = ["kind-admin"], Files = ["/home/me/.kube/config"],
        };
        var dialog = Render<ContextDialog>(p => p.Add(d => d.Choices, choices).Add(d => d.OnAdd, add => added = add));
        var text = Services.GetRequiredService<IStringLocalizer<ContextDialog>>();
        void Save() => dialog.FindAll("button").Last().Click();

        Save();
        Assert.Null(added);
        Assert.Contains(text["ContextDialog_Empty"].Value, dialog.Find(".text-field-validation").TextContent);

        dialog.Find("input").Input("kind-dev");
        Assert.Contains(text["ContextDialog_Duplicate", "kind-dev"].Value, dialog.Find(".text-field-validation").TextContent);
        Save();
        Assert.Null(added);

        dialog.Find("input").Input(" staging ");
        Save();
        Assert.Equal("staging", added?.Context.Name);
        Assert.Equal("kind-dev", added?.Context.Cluster);
        Assert.Equal("kind-admin", added?.Context.User);
    }
}
