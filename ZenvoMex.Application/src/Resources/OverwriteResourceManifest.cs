/*
 * A command to replace one cluster resource with edited YAML. It names the context, the resource
 * the text must describe, and whether the write is forced.
 */
using Jalronor.Sdk.Application.Commands;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

public sealed record OverwriteResourceManifest : ICommand<ResourceApplication>
{
        public required string Context
    {
        get;
        init;
    }

        public required ResourceIdentity Resource
    {
        get;
        init;
    }

        public required string Yaml
    {
        get;
        init;
    }

    /// <summary>
    /// Force defaults to false when not set.
    /// </summary>
    public bool Force
    {
        get;
        init;
    }
}
