/*
 * Supplies a fixed list of third-party license notices as an array built once and exposed
 * read-only through a static property.
 */
using Jalronor.Sdk.Desktop.About;

namespace ZenvoMex.Application.About
{
    public static class ThirdPartyNotices
    {
        /// <summary>
        /// To add a dependency's notice, add another entry to this array.
        /// </summary>
        public static IReadOnlyList<ThirdPartyNotice> All { get; } = new[]
        {
            new ThirdPartyNotice
            {
                Name = "KubernetesClient",
                Version = "19.0.2",
                License = "Apache-2.0",
                LicenseAddress = new Uri("https://github.com/kubernetes-client/csharp/blob/master/LICENSE"),
                Packages = new[] { "KubernetesClient" },
            },
        };
    }
}
