/*
 * Builds the Error values that failed resource operations settle with, each carrying one of the
 * fixed codes below, the caller's message and a single subject. The overloads differ only in what
 * that subject is: a ResourceKind gives its Name, a ResourceType its Kind, and the string
 * overloads the object's own name. Every builder throws ArgumentNullException on a null argument
 * rather than building a partial Error.
 */
using System;
using Jalronor.Sdk.Domain;

namespace ZenvoMex.Domain.Resources;

/// <summary>The errors a failed operation on a resource settles with.</summary>
/// <remarks>
/// One constructor for each answer a cluster gives, and one code per answer, across every kind alike. A
/// kind that carried its own messages would have to restate all of these, and a code it could mistype.
/// </remarks>
public static class ResourceErrors
{
    /// <summary>
    /// These codes are public constants so a caller can match a settled error by its code rather
    /// than by its message text.
    /// </summary>
    public const string ForbiddenCode = "resource.forbidden";
    public const string NotServedCode = "resource.not-served";
    public const string NotFoundCode = "resource.not-found";
    public const string FailedCode = "resource.failed";
    public const string UnknownTypeCode = "resource.unknown-type";
    public const string ChangedCode = "resource.changed";
    public const string AlreadyExistsCode = "resource.already-exists";
    public const string InvalidCode = "resource.invalid";
    public const string ConflictCode = "resource.conflict";

    /// <summary>
    /// The subject is kind.Name, the listing name: for ResourceKinds.Deployments that is
    /// "Deployments".
    /// </summary>
    public static Error Forbidden(ResourceKind kind, string message) => Of(ForbiddenCode, kind, message);
    public static Error NotServed(ResourceKind kind, string message) => Of(NotServedCode, kind, message);
    public static Error NotFound(ResourceKind kind, string message) => Of(NotFoundCode, kind, message);
    public static Error Failed(ResourceKind kind, string message) => Of(FailedCode, kind, message);

    /// <summary>
    /// The subject here is type.Kind, the manifest kind, so the same Deployments kind passed
    /// through its Type reads "Deployment" instead of "Deployments". There is no NotServed overload
    /// for a type.
    /// </summary>
    public static Error Forbidden(ResourceType type, string message) => Of(ForbiddenCode, type, message);
    public static Error NotFound(ResourceType type, string message) => Of(NotFoundCode, type, message);
    public static Error Failed(ResourceType type, string message) => Of(FailedCode, type, message);

    /// <summary>The manifest names a kind that this cluster serves no definition of.</summary>
    public static Error UnknownType(string apiVersion, string kind)
    {
        ArgumentNullException.ThrowIfNull(apiVersion);
        ArgumentNullException.ThrowIfNull(kind);

        // Unlike the other builders, this one composes the message from its two arguments and
        // makes kind the subject. The apiVersion appears only in the text.
        return new()
        {
            Code = UnknownTypeCode,
            Message = $"The cluster serves no kind '{kind}' in '{apiVersion}'.",
            Subjects = [kind],
        };
    }

    /// <summary>
    /// These take the name of one object, which becomes the sole subject, for answers about that
    /// object rather than about its kind.
    /// </summary>
    public static Error Changed(string name, string message) => Named(ChangedCode, name, message);
    public static Error AlreadyExists(string name, string message) => Named(AlreadyExistsCode, name, message);
    public static Error Invalid(string name, string message) => Named(InvalidCode, name, message);
    public static Error Conflict(string name, string message) => Named(ConflictCode, name, message);

    private static Error Named(string code, string name, string message)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(message);

        return new() { Code = code, Message = message, Subjects = [name] };
    }

    private static Error Of(string code, ResourceType type, string message)
    {
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(message);

        return new() { Code = code, Message = message, Subjects = [type.Kind] };
    }

    private static Error Of(string code, ResourceKind kind, string message)
    {
        ArgumentNullException.ThrowIfNull(kind);
        ArgumentNullException.ThrowIfNull(message);

        return new() { Code = code, Message = message, Subjects = [kind.Name] };
    }
}
