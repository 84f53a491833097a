namespace Jalronor.Sdk.Application.Queries;

/// <summary>A request answered once with a <typeparamref name="TResult"/>.</summary>
public interface IQuery<TResult>;

/// <summary>A request answered by a stream of items.</summary>
public interface IStreamQuery<TItem>;

/// <summary>Marks a query whose use is counted as the use of a feature.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class CountedAsFeatureAttribute : Attribute;
