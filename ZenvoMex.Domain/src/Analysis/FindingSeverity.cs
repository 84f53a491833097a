/*
 * Finding severity levels, numbered from Error at zero to Information at two.
 */
namespace ZenvoMex.Domain.Analysis;

public enum FindingSeverity
{
    Error = 0,

    /// <summary>Warns.</summary>
    Warning = 1,

    /// <summary>Advisory.</summary>
    Information = 2,
}
