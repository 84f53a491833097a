/*
 * Checks how a text field shows an error. Typing reports the raw text through ValueChanged. With
 * an Error set, the input is marked aria-invalid and points to a message element whose id is the
 * field's Id plus "-error". When the field is read only, the mark and the message are not shown.
 */
using Bunit;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace Jalronor.Sdk.Ui.Tests;

public sealed class FieldTests : KitContext
{
    [Fact]
    public void An_error_marks_the_field_invalid_and_describes_it_unless_the_field_is_read_only()
    {
        string? typed = null;
        var field = Render<TextField>(p => p
            .Add(f => f.Label, "Port").Add(f => f.Value, "80").Add(f => f.Id, "port")
            .Add(f => f.ValueChanged, value => typed = value));
        Assert.Null(field.Find("input").GetAttribute("aria-invalid"));
        Assert.Empty(field.FindAll(".text-field-validation"));

        field.Find("input").Input("8o");
        Assert.Equal("8o", typed);

        // The value is passed back in with the error, as a parent would after checking it.
        field.Render(p => p.Add(f => f.Value, typed).Add(f => f.Error, "Digits only"));
        Assert.Equal("true", field.Find("input").GetAttribute("aria-invalid"));
        Assert.Equal("port-error", field.Find("input").GetAttribute("aria-describedby"));
        Assert.Equal("Digits only", field.Find("#port-error").TextContent);
        Assert.Contains("text-field-invalid", field.Find(".text-field").ClassName);

        // Only ReadOnly is set in this render; the test expects no error mark or message while it
        // is read only.
        field.Render(p => p.Add(f => f.ReadOnly, true));
        Assert.Null(field.Find("input").GetAttribute("aria-invalid"));
        Assert.Empty(field.FindAll(".text-field-validation"));
    }
}
