namespace Jalronor.Sdk.Identity.Contracts;

/// <summary>The id of a person's account, as the identity service and a license's claims name it.</summary>
public readonly record struct UserId(Guid Value);
