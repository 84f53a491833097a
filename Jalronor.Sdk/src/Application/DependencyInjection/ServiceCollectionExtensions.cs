/*
 * Wires an assembly's handlers into the container. The dispatcher is added as scoped. Then each
 * non-abstract ApplicationHandlersAttribute subclass in the assembly is created and handed the
 * collection. Last, each closed concrete class is registered transiently under each handler
 * interface it implements.
 */
using System.Reflection;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Application.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// The open definitions a closed interface is matched against; an interface not built from one
    /// of these is passed over.
    /// </summary>
    static readonly Type[] HandlerTypes =
    [
        typeof(IQueryHandler<,>), typeof(IStreamQueryHandler<,>), typeof(ICommandHandler<>),
        typeof(ICommandHandler<,>), typeof(IStreamCommandHandler<,>),
    ];

    /// <summary>
    /// Registers the dispatcher and every handler of <paramref name="assembly"/>: those its
    /// <see cref="ApplicationHandlersAttribute"/> registers and every other concrete class that
    /// implements a handler interface.
    /// </summary>
    public static IServiceCollection AddApplication(this IServiceCollection services, Assembly assembly)
    {
        services.TryAddScoped<IDispatcher, Dispatcher>();
        var types = assembly.GetTypes();
        foreach (var registrar in types.Where(type => !type.IsAbstract && typeof(ApplicationHandlersAttribute).IsAssignableFrom(type)))
        {
            ((ApplicationHandlersAttribute)Activator.CreateInstance(registrar, nonPublic: true)!).Register(services);
        }

        // Open generic classes are passed over, so only classes with every type argument fixed are
        // registered.
        foreach (var type in types.Where(type => type is { IsClass: true, IsAbstract: false, ContainsGenericParameters: false }))
        {
            foreach (var contract in type.GetInterfaces().Where(contract => contract.IsGenericType && HandlerTypes.Contains(contract.GetGenericTypeDefinition())))
            {
                // TryAdd keeps the first registration of a contract. One made earlier by a
                // registrar, or by the caller before this call, is not replaced by a scanned
                // class.
                services.TryAddTransient(contract, type);
            }
        }

        return services;
    }
}
