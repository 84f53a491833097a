/*
 * Drives the context dialog through its checks. The first test shows that an empty name and a name
 * already in Contexts are each refused with the localized message, and that OnAdd stays unfired; a
 * padded new name is then trimmed and sent with the listed cluster and user. The second test
 * registers the desktop machine IO and application services and writes a self-signed certificate
 * PEM to a temp file. It picks the Pem identity and expects the save to be refused with a message
 * that names that file, with no draft sent.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Bunit;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ZenvoMex.Application.DependencyInjection;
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
        // The save button is taken to be the last button the dialog renders.
        void Save() => dialog.FindAll("button").Last().Click();

        Save();
        Assert.Null(added);
        Assert.Contains(text["ContextDialog_Empty"].Value, dialog.Find(".text-field-validation").TextContent);

        dialog.Find("input").Input("kind-dev");
        // The duplicate message is shown as soon as the taken name is typed, before any save.
        Assert.Contains(text["ContextDialog_Duplicate", "kind-dev"].Value, dialog.Find(".text-field-validation").TextContent);
        Save();
        Assert.Null(added);

        // Worked case: " staging " is accepted because its trimmed form is not in Contexts
        // ["kind-dev"]. The draft's Cluster and User are then the only entries of Clusters and
        // Users.
        dialog.Find("input").Input(" staging ");
        Save();
        Assert.Equal("staging", added?.Context.Name);
        Assert.Equal("kind-dev", added?.Context.Cluster);
        Assert.Equal("kind-admin", added?.Context.User);
    }

    [Fact]
    public async Task A_client_certificate_file_without_a_usable_key_is_refused_naming_the_file()
    {
        // Registered before Render so that the dialog's dependencies for reading the chosen file
        // resolve from this container.
        Services.AddDesktopHostKind(DesktopHostKind.Maui).AddDesktopMachineIo();
        Services.AddZenmeViapplication();
        var file = Path.Combine(Directory.CreateTempSubdirectory("context-").FullName, "client.pem");
        using var key = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=me", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        // Only the certificate is exported, not the RSA key, so the file holds no private key to
        // pair with it.
        await File.WriteAllTextAsync(file, certificate.ExportCertificatePem());

        AddContext? added = null;
        var choices = new NewContextChoices { Contexts = [], Clusters = ["kind-dev"], Users = [], Files = ["/home/me/.kube/config"] };
        var dialog = Render<ContextDialog>(p => p.Add(d => d.Choices, choices).Add(d => d.OnAdd, add => added = add));
        dialog.Find("input").Input("staging");
        dialog.Find("[data-field=user-name]").Input("me");
        // The identity dropdown is found by its id suffix, and its ValueChanged is invoked on the
        // renderer's dispatcher. This selects "Pem" without opening the list.
        await dialog.InvokeAsync(() => dialog.FindComponents<Dropdown>().Single(d => d.Instance.Id?.EndsWith("-identity") == true).Instance.ValueChanged.InvokeAsync("Pem"));
        dialog.FindAll("input").Single(input => input.Id?.EndsWith("-certificate") == true).Input(file);

        dialog.FindAll("button").Last().Click();

        var text = Services.GetRequiredService<IStringLocalizer<ContextDialog>>();
        // The refusal may come after an asynchronous file read, so the markup is polled until the
        // message naming the file appears.
        dialog.WaitForAssertion(() => Assert.Contains(text["ContextDialog_ClientCertificate_NoKey", file].Value, dialog.Markup));
        Assert.Null(added);
    }
}
