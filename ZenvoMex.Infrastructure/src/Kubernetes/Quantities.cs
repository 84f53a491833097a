using System;
using k8s;
using k8s.Models;
using ZenvoMex.Domain.Metrics;

namespace ZenvoMex.Infrastructure.Kubernetes;

/// <summary>
/// Turns the quantities Kubernetes writes — which it may write in any of several notations — into
/// the whole units the domain counts in.
/// </summary>
internal static class Quantities
{
    /// <summary>The processing power a quantity is worth, rounded up to whole millicores.</summary>
    public static Cpu CpuOf(ResourceQuantity? quantity)
    {
        ArgumentNullException.ThrowIfNull(quantity);

        // Multiplied before rounding so fractional cores keep their millicores: 0.0001 cores
        // becomes 0.1 and rounds up to 1 millicore.
        return Cpu.FromMillicores(WholeOf(quantity.ToDecimal() * 1_000m));
    }

    /// <summary>The storage a quantity is worth, in whole bytes.</summary>
    public static Memory MemoryOf(ResourceQuantity? quantity)
    {
        ArgumentNullException.ThrowIfNull(quantity);

        return Memory.FromBytes(WholeOf(quantity.ToDecimal()));
    }

    /// <summary>
    /// The number a quantity is worth, in whole units — the nodes, for one that counts them —
    /// rounded down, never negative and never more than an <see cref="int"/>.
    /// </summary>
    public static int CountOf(ResourceQuantity? quantity)
    {
        ArgumentNullException.ThrowIfNull(quantity);

        // Floors, unlike WholeOf, so 2.9 counts as 2; a value past int.MaxValue is clamped before
        // the cast so the cast cannot overflow.
        return (int)Math.Clamp(Math.Floor(quantity.ToDecimal()), 0m, int.MaxValue);
    }

    /// <summary>
    /// A whole amount of a unit, rounded up so an amount in use is never counted as none, never
    /// negative and never more than a <see cref="long"/>.
    /// </summary>
    private static long WholeOf(decimal amount) =>
        (long)Math.Clamp(Math.Ceiling(amount), 0m, long.MaxValue);
}
