/*
 * Carries either a manifest schema with a successful outcome or no schema with a failed outcome.
 * The private constructor leaves Read and Failed as the only ways to build one, so Schema is
 * non-null exactly when Outcome succeeded. Read rejects a null schema.
 */
using Jalronor.Sdk.Domain;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

public sealed class ManifestSchemaReading
{
            public ManifestSchema? Schema
    {
        get;
    }

    public Result Outcome
    {
        get;
    }
    private ManifestSchemaReading(ManifestSchema? schema, Result outcome)
    {
        Schema = schema;
        Outcome = outcome;
    }

    public static ManifestSchemaReading Read(ManifestSchema schema)
    {
        ArgumentNullException.ThrowIfNull(schema);
        return new ManifestSchemaReading(schema, Result.Success());
    }

    public static ManifestSchemaReading Failed(Error error)
    {
        return new ManifestSchemaReading(null, Result.Failure(error));
    }
}
