namespace ZenvoMex.Ui.Screens.Components;

/// <summary>
/// The custom-property contracts of newport, enumerated from
/// newport/src/tokens/_tokens.scss.  Golden cases assert the live host supplies
/// every one of them under identical computed values in light and dark; a real
/// host supplies each group but deliberately narrows where a contract declares
/// that diversity is tolerated (declared inline below where it loosens).
///
/// Deliberate omissions, with the reason stated:
/// - The shadow-color scales (--shadow-color-raised/-floating, 5-8%). They are
///   mode stops with no rendering in the shell, defined but never used; a
///   single authored shadow needs only the elevated colour.
/// - The spacing scale (--spacing-1..15). The shell's stylesheets carry no
///   spacing literal; shell geometry is device pixels, not a declared rhythm.
/// - --surface-input-radius. The retro theme never sets it, so it deliberately
///   stays unloaded in real hosts and matches Bare, which leaves it unset too.
/// </summary>
internal static class ThemeCatalogue
{
    /// <summary>
    /// Grouping follows the role a property serves rather than its kind, so this group also holds
    /// borders, text and footer tokens of the surfaces it names. Each name must keep its leading
    /// "--" and exact spelling, because CSS custom property names are case-sensitive and a variant
    /// spelling is a different, unset property.
    /// </summary>
    public static IReadOnlyList<string> Surfaces { get; } =
    [
        "--surface-main", "--surface-secondary", "--header-surface", "--surface-tooltip",
        "--surface-notification", "--alert-border", "--text-on-notification",
        "--notification-button-border", "--text-on-notification-button",
        "--surface-table", "--surface-popup", "--popup-border", "--popup-footer-fill",
        "--text-popup-footer",
    ];

    /// <summary>
    /// Despite the group name, this group holds control fills and radio and checkbox marks as well
    /// as borders. A new control token goes here only if it belongs to a standard control.
    /// </summary>
    public static IReadOnlyList<string> Lines { get; } =
    [
        // Hairlines, frames, and the standard controls' full-saturation signals.
        "--line", "--toolbar-separator", "--window-edge", "--control-border",
        "--control-border-hover", "--control-border-pressed", "--control-border-disabled",
        "--control-fill", "--button-secondary-fill", "--control-fill-disabled", "--segmented-fill",
        "--segmented-selected-fill", "--segmented-selected-border", "--segmented-focus-border",
        "--radio-fill", "--radio-border", "--radio-border-hover", "--radio-fill-disabled",
        "--radio-border-disabled", "--radio-dot", "--radio-dot-disabled",
        "--checkbox-fill", "--checkbox-border", "--checkbox-border-hover",
        "--checkbox-fill-disabled", "--checkbox-border-disabled", "--checkbox-mark",
        "--checkbox-checked-fill-disabled", "--checkbox-mark-disabled", "--help-fill",
    ];

    /// <summary>
    /// Selection and changed-row highlights are kept apart from Bars, whose inline-selected states
    /// are toolbar-scoped.
    /// </summary>
    public static IReadOnlyList<string> Selection { get; } =
    [
        "--selection-active", "--selection-inactive", "--row-changed",
    ];

    public static IReadOnlyList<string> Texts { get; } =
    [
        "--text-primary", "--text-secondary", "--text-hint", "--text-status-bar",
        "--text-status-bar-selected", "--text-disabled",
        "--text-on-disabled-button", "--text-on-action", "--text-on-header", "--text-on-tooltip",
    ];

    public static IReadOnlyList<string> Action { get; } =
    [
        "--action", "--action-hover", "--action-pressed", "--focus",
        "--link", "--link-on-dark",
    ];

    public static IReadOnlyList<string> Error { get; } =
    [
        "--error-border", "--error-border-focus", "--error-text",
        "--error-fill", "--error-tooltip-border", "--text-on-error-tooltip",
    ];

    public static IReadOnlyList<string> Banners { get; } =
    [
        "--banner-info-fill", "--banner-info-border",
        "--banner-error-fill", "--banner-error-border",
        "--banner-warning-fill", "--banner-warning-border",
        "--banner-success-fill", "--banner-success-border",
    ];

    /// <summary>
    /// "--header-hover" and "--notification-hover" are keys of LaidOn, so a host may satisfy them
    /// by falling back to their surfaces.
    /// </summary>
    public static IReadOnlyList<string> Bars { get; } =
    [
        "--toolbar-hover", "--toolbar-pressed", "--inline-selected", "--inline-selected-hover",
        "--inline-selected-pressed", "--stripe-selected-hover", "--header-hover",
        "--notification-hover", "--scrollbar", "--scrollbar-hover",
        "--progress-track", "--progress-fill",
    ];

    /// <summary>
    /// Several tooltip text tokens live here, not in Texts, because they belong to editor tooltips.
    /// Each name should appear in only one group so it is checked once.
    /// </summary>
    public static IReadOnlyList<string> Editor { get; } =
    [
        "--editor-text", "--editor-keyword", "--editor-string", "--editor-number", "--editor-comment",
        "--editor-metadata", "--editor-constant", "--editor-error", "--editor-warning",
        "--editor-warning-fill", "--editor-tooltip-error-fill", "--editor-tooltip-error-border",
        "--editor-tooltip-warning-fill", "--editor-tooltip-warning-border", "--text-inspection-count",
        "--editor-folded", "--text-on-tooltip-header", "--text-on-help-tooltip", "--text-hint-on-tooltip",
        "--completion-match",
    ];

    public static IReadOnlyList<string> Differences { get; } =
    [
        "--diff-added-fill", "--diff-added-border", "--diff-added-mark",
        "--diff-removed-fill", "--diff-removed-border", "--diff-removed-mark",
        "--diff-changed-fill", "--diff-changed-border", "--diff-changed-mark",
    ];

    /// <summary>
    /// Sixteen palette entries, eight normal and eight bright in matching order, follow the four
    /// base terminal tokens. A name added to one half needs its counterpart in the other.
    /// </summary>
    public static IReadOnlyList<string> Terminal { get; } =
    [
        "--terminal-background", "--terminal-text", "--terminal-cursor", "--terminal-selection",
        "--terminal-black", "--terminal-red", "--terminal-green", "--terminal-yellow",
        "--terminal-blue", "--terminal-magenta", "--terminal-cyan", "--terminal-white",
        "--terminal-bright-black", "--terminal-bright-red", "--terminal-bright-green",
        "--terminal-bright-yellow", "--terminal-bright-blue", "--terminal-bright-magenta",
        "--terminal-bright-cyan", "--terminal-bright-white",
    ];

    /// <summary>
    /// The established pairings the contract declares where inheriting them is
    /// a theme's legitimate reading: a header or notification hover laid on its
    /// own surface, the secondary button fill laid on the main surface.  A
    /// host may load either side of a pair just to descend to its own
    /// neighbour; golden cases assert the descent instead.
    /// </summary>
    public static IReadOnlyDictionary<string, string> LaidOn { get; } =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["--header-hover"] = "--header-surface",
            ["--notification-hover"] = "--surface-notification",
            ["--button-secondary-fill"] = "--surface-main",
        };

    /// <summary>
    /// These tokens and the radii and shadows below hold font, length and shadow values rather than
    /// colours. They are still compared as computed strings in light and dark.
    /// </summary>
    public static IReadOnlyList<string> Type { get; } =
    [
        "--type-h1", "--type-h2", "--type-default", "--type-default-semibold",
        "--type-paragraph", "--type-medium", "--type-medium-semibold",
        "--type-editor", "--type-editor-small",
    ];

    public static IReadOnlyList<string> Radii { get; } =
    [
        "--radius-2", "--radius-3", "--radius-control", "--radius-stripe", "--radius-overlay",
    ];

    /// <summary>
    /// Only the composed shadows are listed. The colour scales feeding them are left out, as the
    /// type summary states.
    /// </summary>
    public static IReadOnlyList<string> Shadows { get; } =
    [
        "--shadow-dialog", "--shadow-popup", "--shadow-tooltip", "--shadow-notification",
    ];

    /// <summary>The theme identities a host periodically retints through.</summary>
    public static IReadOnlyList<string> Identities { get; } =
    [
        "amber", "rust", "olive", "grass", "ocean", "sky", "cobalt", "violet", "plum",
    ];
}
