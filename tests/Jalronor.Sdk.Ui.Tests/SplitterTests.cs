/*
 * Drives a splitter grip by keyboard and checks each size it reports through OnResize against the
 * minimum, maximum and default in SplitterLimits. It also checks that the End side reverses the
 * arrow direction. When the maximum is set below the minimum, the minimum wins.
 */
using Bunit;
using Jalronor.Sdk.Ui.Components.Shell;

namespace Jalronor.Sdk.Ui.Tests;

public sealed class SplitterTests : KitContext
{
    [Fact]
    public void Keys_resize_within_the_limits_and_a_cramped_maximum_yields_to_the_minimum()
    {
        var sizes = new List<int>();
        var limits = new SplitterLimits { Minimum = 100, Maximum = 300, Default = 200 };
        var splitter = Render<Splitter>(p => p
            .Add(s => s.Size, 290).Add(s => s.Limits, limits).Add(s => s.Controls, "tools")
            .Add(s => s.Variable, "--tool-window-size").Add(s => s.OnResize, size => sizes.Add(size)));
        var grip = splitter.Find("[role=separator]");
        Assert.Equal("300", grip.GetAttribute("aria-valuemax"));

        grip.KeyDown("ArrowRight");
        grip.KeyDown("ArrowLeft");
        grip.KeyDown("Home");
        grip.KeyDown("Enter");
        // Traced from 290: ArrowRight gives 306, clamped to the 300 maximum. ArrowLeft gives 274,
        // a step of 16. Home gives the minimum of 100, and Enter the default of 200.
        Assert.Equal([300, 274, 100, 200], sizes);

        // The area after the divider shrinks as the divider moves towards it.
        splitter.Render(p => p.Add(s => s.Side, SplitterSide.End).Add(s => s.Size, 200));
        splitter.Find("[role=separator]").KeyDown("ArrowRight");
        // On the End side ArrowRight shrinks the size: 200 - 16 = 184.
        Assert.Equal(184, sizes[^1]);

        splitter.Render(p => p.Add(s => s.Limits, limits with { Maximum = 50 }).Add(s => s.Size, 100));
        splitter.Find("[role=separator]").KeyDown("End");
        // A maximum of 50 under a minimum of 100 is raised to 100, so the grip's reported maximum
        // is 100.
        Assert.Equal("100", splitter.Find("[role=separator]").GetAttribute("aria-valuemax"));
        // End asks for 100, which is already the size, so no new size is reported and the last
        // entry stays 184.
        Assert.Equal(184, sizes[^1]);
    }
}
