/*
 * Carries one string, DescribedBy, in a record that compares instances by value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;

namespace Jalronor.Sdk.Ui.Primitives.Feedback
{
    public sealed record TooltipTarget
    {
        /// <summary>
        /// The required modifier makes each object initializer set this, and init blocks later
        /// changes.
        /// </summary>
        public required string DescribedBy { get; init; }
    }
}
