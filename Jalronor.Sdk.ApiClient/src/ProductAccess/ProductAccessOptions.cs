namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The product a license is asked for and the feature it must carry.</summary>
public sealed class ProductAccessOptions
{
    public string Product { get; set; } = string.Empty;

    public string Feature { get; set; } = string.Empty;
}
