using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Clusters;

/// <summary>
/// What a read asked of a context says, whether one was found at all.
/// </summary>
public sealed class ContextDeclarationReading
{
    /// <summary>
    /// The constructor is private so that only Found and Failed build a reading: one found always
    /// has a declaration and a success, one failed never has a declaration.
    /// </summary>
    private ContextDeclarationReading(ContextDeclaration? declaration, Result outcome)
    {
        Declaration = declaration;
        Outcome = outcome;
    }

    public ContextDeclaration? Declaration { get; }

    public Result Outcome { get; }

    public static ContextDeclarationReading Found(ContextDeclaration declaration)
    {
        ArgumentNullException.ThrowIfNull(declaration);

        return new ContextDeclarationReading(declaration, Result.Success());
    }

    public static ContextDeclarationReading Failed(Error error) => new(null, Result.Failure(error));
}
