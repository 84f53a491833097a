/*
 * Exposes this assembly through one static property, captured once at type initialisation.
 */
using System.Reflection;

namespace ZenvoMex.Application;

public static class ZenmeViapplication
{
    public static Assembly Assembly { get; } = typeof(ZenmeViapplication).Assembly;
}
