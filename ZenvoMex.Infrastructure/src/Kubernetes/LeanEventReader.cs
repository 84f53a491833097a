using System.Text.Json;
using ZenvoMex.Application.Resources;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Turns one line of a lean watch - its change and the resource it carries, raw - into the
/// application's event; <see langword="null"/> passes the line over.
/// </summary>
internal delegate ValueTask<ResourceEvent?> LeanEventReader(ResourceEventKind change, JsonElement resource, CancellationToken token);
