/*
 * Renders the notification stack over a mocked script module whose measure call reports an
 * overflow, then checks what it shows and how it reports expansion. With four items, the oldest is
 * held back and the error, as the last, gets the alert role. Clicking the expand toggle only
 * raises ExpandedChanged. The expanded state shows once the test renders again with the item's
 * Expanded flag set, so the caller owns that state.
 */
using System.Text.Json;
using Bunit;
using Jalronor.Sdk.Ui.Components.Feedback;

namespace Jalronor.Sdk.Ui.Tests;

public sealed class NotificationTests : KitContext
{
    [Fact]
    public void Only_the_newest_three_show_and_an_overflowing_error_expands()
    {
        var module = JSInterop.SetupModule("./_content/Jalronor.Sdk.Ui/Components/Feedback/NotificationStack.razor.js");
        // Loose mode lets any module call that has no setup below return a default instead of
        // failing the render.
        module.Mode = JSRuntimeMode.Loose;
        // Every measure call gets the same result with overflows set to true, so the error's text
        // counts as too long and the expand toggle is rendered.
        module.Setup<JsonElement?>("measure", _ => true)
            .SetResult(JsonDocument.Parse("""{ "fit": 0, "overflows": true }""").RootElement);
        NotificationExpansion? asked = null;
        NotificationItem[] items =
        [
            .. Enumerable.Range(1, 3).Select(at => new NotificationItem { Key = $"n{at}", Kind = NotificationKind.Info, Title = $"Note {at}" }),
            new() { Key = "failed", Kind = NotificationKind.Error, Title = "Apply failed", Error = "a long refusal" },
        ];

        var stack = Render<NotificationStack>(p => p
            .Add(s => s.Items, items).Add(s => s.ExpandedChanged, expansion => asked = expansion));

        // Four items give three visible titles: Note 1, the oldest, is dropped and the order of
        // Items is kept.
        Assert.Equal(["Note 2", "Note 3", "Apply failed"], stack.FindAll(".notification-title").Select(title => title.TextContent));
        // The band stands for the one held-back item, and the test expects its text to be exactly
        // this key.
        Assert.Equal("NotificationStack_HeldOne", stack.Find(".notification-stack-band").TextContent);
        Assert.Equal("alert", stack.FindAll(".notification")[2].GetAttribute("role"));

        var expand = stack.Find(".notification-expand");
        Assert.Equal("false", expand.GetAttribute("aria-expanded"));
        // The click changes nothing on screen by itself; it only reports the wanted state through
        // ExpandedChanged.
        expand.Click();
        Assert.Equal(new NotificationExpansion { Key = "failed", Expanded = true }, asked);

        // Passing the same four items with the error copied through a with expression and Expanded
        // set is how a caller answers the request.
        stack.Render(p => p.Add(s => s.Items, [.. items[..3], items[3] with { Expanded = true }]));
        Assert.Equal("true", stack.Find(".notification-expand").GetAttribute("aria-expanded"));
        // Once expanded, the error text loses its collapsed class and shows in full.
        Assert.DoesNotContain("notification-error-collapsed", stack.Find(".notification-error").ClassName);
    }
}
