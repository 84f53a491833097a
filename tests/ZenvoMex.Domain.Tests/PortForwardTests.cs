/*
 * Tests port-forward creation: a forward needs a non-blank target name, a remote port from 1 to
 * 65535 and a local port that is 0 or at least 1024, and the text parsers return such a port or
 * null.
 */
using ZenvoMex.Domain.Forwarding;

namespace ZenvoMex.Domain.Tests;

public sealed class PortForwardTests
{
    [Fact]
    public void Forwards_need_a_named_target_and_ports_in_range()
    {
        Assert.NotNull(PortForward.Of(ForwardTargetKind.Pod, "web", "api", 80, 0));
        Assert.NotNull(PortForward.Of(ForwardTargetKind.Service, "web", "api", 65535, 1024));
        Assert.Null(PortForward.Of(ForwardTargetKind.Pod, " ", "api", 80, 0));
        Assert.Null(PortForward.Of(ForwardTargetKind.Pod, "web", "api", 0, 0));
        // 1023 is a nonzero port below 1024, so it is refused.
        Assert.Null(PortForward.Of(ForwardTargetKind.Pod, "web", "api", 80, 1023));

        // Spaces around the number are trimmed, but a leading "+" is refused, as are 0 and 65536.
        Assert.Equal([8080, null, null, null], new[] { " 8080 ", "+80", "0", "65536" }.Select(PortForward.RemotePortOf));
        Assert.Equal([0, null, 1024], new[] { "0", "80", "1024" }.Select(PortForward.LocalPortOf));
    }
}
