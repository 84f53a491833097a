namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>How a <see cref="ProgressBar"/> colours its fill.</summary>
public enum ProgressStatus
{
	/// <summary>The plain fill.</summary>
	None,

	/// <summary>A fill past what is safe, such as a share over the whole.</summary>
	Critical,
}
