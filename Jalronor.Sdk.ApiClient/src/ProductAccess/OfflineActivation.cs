namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>What taking a license key carried in by hand came to; no refusal when it was taken.</summary>
public sealed record OfflineActivation
{
    public OfflineActivationRefusal? Refusal { get; init; }
}

/// <summary>Why a license key carried in by hand is not one this machine holds.</summary>
public enum OfflineActivationRefusal
{
    Malformed,
    Signature,
    OtherProduct,
    NoFeature,
    OtherMachine,
    NotOffline,
    OtherCode,
    Expired,
    ClockBehind,
    Unreadable,
}
