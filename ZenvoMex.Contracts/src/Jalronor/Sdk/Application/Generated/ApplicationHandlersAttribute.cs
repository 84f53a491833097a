namespace Jalronor.Sdk.Application.Generated;

using System.CodeDom.Compiler;

using Jalronor.Sdk.Application.DependencyInjection;

using Microsoft.Extensions.DependencyInjection;

[GeneratedCode("Jalronor.Sdk.Application.Generators", "1.0")]
internal sealed class ApplicationHandlersAttribute : Jalronor.Sdk.Application.DependencyInjection.ApplicationHandlersAttribute
{
    public override void Register(IServiceCollection services)
    {

    }
}
