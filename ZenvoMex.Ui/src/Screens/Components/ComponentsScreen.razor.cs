/*
 * Code-behind for the page routed at /components, supplying its localizer and one theme colour
 * group whose localized title labels the CSS custom property token it lists.
 */
using System.Collections.Generic;

using Jalronor.Sdk.Desktop.Ui.Screens.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Screens.Components
{
    /// <summary>
    /// Components screen — displays common UI controls used throughout the application.
    /// </summary>
    [Route("/components")]
    public partial class ComponentsScreen
    {
        /// <summary>
        /// Filled in by the framework's dependency injection before rendering; the null-forgiving
        /// initializer only silences nullable warnings.
        /// </summary>
        [Inject] private IStringLocalizer<ComponentsScreen> Text { get; set; } = null!;

        /// <summary>
        /// Expression-bodied, so every read builds a new array and re-reads the title through the
        /// localizer.
        /// </summary>
        private IReadOnlyList<ThemeColourGroup> AppColours => new[]
        {
            new ThemeColourGroup
            {
                Title = Text["Components_Colours_Selection"],
                Tokens = new[] { "--row-changed" }
            }
        };
    }
}
