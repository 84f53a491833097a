/*
 * Answers a port-listing query: it maps the wire target kind to the domain kind, reads the ports
 * through the cluster gateway, and returns either a refusal built from the gateway's error or each
 * port's number and name.
 */
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Forwarding;

namespace ZenvoMex.Application.Forwarding;

/// <summary>Reads the port set through the Clusters gateway and shapes it for the wire.</summary>
internal sealed class ListForwardablePortsHandler(IClusterGateway gateway)
    : IQueryHandler<ListForwardablePorts, ForwardablePortList>
{
    public async Task<ForwardablePortList> HandleAsync(
        ListForwardablePorts query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var reading = await gateway.ListPortsAsync(
            query.Context,
            ForwardTargets.Of(query.Kind),
            query.Namespace,
            query.Name,
            cancellationToken);

        // An error in the outcome takes precedence, so only Refusal is set and the port list is
        // not read; otherwise only Ports is set.
        return reading.Outcome.Error is { } error
            ? new ForwardablePortList { Refusal = PortForwardRefusals.Of(error) }
            : new ForwardablePortList
            {
                Ports = [.. reading.Ports.Select(port => new ForwardablePortView { Number = port.Number, Name = port.Name })],
            };
    }
}
