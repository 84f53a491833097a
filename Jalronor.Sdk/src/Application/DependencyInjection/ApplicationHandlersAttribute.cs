using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Application.DependencyInjection;

/// <summary>The hook through which an assembly registers its own handlers.</summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, Inherited = false)]
public abstract class ApplicationHandlersAttribute : Attribute
{
    public abstract void Register(IServiceCollection services);
}
