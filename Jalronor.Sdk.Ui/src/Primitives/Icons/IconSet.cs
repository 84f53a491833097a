using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Ui.Primitives.Icons;

/// <summary>The icons the product carries, read out of the resources of the assemblies that embed them; each glyph is read once and then kept.</summary>
internal sealed partial class IconSet : IIconSet
{
   [LoggerMessage(EventId = 1, Level = LogLevel.Warning, Message = "No icon named '{Name}' is carried by the set of icons, so nothing was drawn in its place.")]
   private static partial void TheGlyphIsMissing(ILogger log, string name);


   /// <summary>The name of a glyph is a path of segments of letters, digits, <c>-</c>, <c>_</c> and <c>@</c>, separated by <c>/</c>, and never a file's: the files are <c>*-light.svg</c> and <c>*-dark.svg</c>, or just <c>*.svg</c>, and answer to it.</summary>
   [GeneratedRegex(@"^[A-Za-z0-9_@][A-Za-z0-9_@-]*(/[A-Za-z0-9_@][A-Za-z0-9_@-]*)*$")]
   private static partial Regex AName();


   /// <summary>
   /// The Lazy makes each name read once even when two renders ask at the same time: GetOrAdd may
   /// build two Lazys, but only the one stored is ever run.
   /// </summary>
   private readonly ConcurrentDictionary<string, Lazy<IconGlyph?>> _read = new(StringComparer.Ordinal);
   private readonly Lazy<IReadOnlyDictionary<string, IconSource>> _names;
   private readonly ILogger<IconSet> _log;


   /// <summary>Carries the icons that each <see cref="EmbeddedIcons"/> says are embedded in its assembly.</summary>
   public IconSet(IEnumerable<EmbeddedIcons> icons, ILogger<IconSet> log)
      : this(Sources(icons), log)
   {
   }

   /// <remarks>Internal so that the set can be asked of without a product around it; the names are read when a glyph is first asked for, not here.</remarks>
   internal IconSet(IEnumerable<IconSource> sources, ILogger<IconSet> log)
   {
      ArgumentNullException.ThrowIfNull(sources);
      ArgumentNullException.ThrowIfNull(log);

      var kept = sources.ToArray();

      // Names are gathered on the first glyph asked for, so a clash between two sources throws
      // then and not when the set is built.
      _names = new Lazy<IReadOnlyDictionary<string, IconSource>>(() => Names(kept));
      _log = log;
   }


   /// <remarks>A glyph is read once and then kept: two <see cref="Icon"/>s of the same name share the answer. An icon that this set does not carry answers <see langword="null"/>, and the log says so the first time it is asked for.</remarks>
   public IconGlyph? Glyph(string name)
   {
      // An empty or blank name is refused before the pattern is tried.
      ArgumentException.ThrowIfNullOrWhiteSpace(name);

      // A name with an extension, a leading '-' or an empty segment such as "a//b" never reaches
      // the files.
      if (!AName().IsMatch(name))
      {
         throw new ArgumentException("'" + name + "' is not a name of the set of icons: a name is a path of segments of letters, digits, '-', '_' and '@', separated by '/', with no extension.", nameof(name));
      }

      var names = _names.Value;

      // A missing glyph is kept as null too, so the warning is logged once per name and not on
      // every render.
      return _read.GetOrAdd(name, key => new Lazy<IconGlyph?>(() => Read(names, key))).Value;
   }


   /// <remarks>A glyph with both a light and a dark file carries both looks; otherwise its single file.</remarks>
   private IconGlyph? Read(IReadOnlyDictionary<string, IconSource> names, string name)
   {
      if (names.TryGetValue(name, out var source))
      {
         var files = source.Files;

         // A light file with no dark one falls through to the single file; with no plain ".svg"
         // beside it, the glyph counts as missing.
         if (files.Contains(name + "-light.svg") && files.Contains(name + "-dark.svg"))
         {
            return new IconGlyph { Markup = source.Read(name + "-light.svg"), DarkMarkup = source.Read(name + "-dark.svg") };
         }

         if (files.Contains(name + ".svg"))
         {
            return new IconGlyph { Markup = source.Read(name + ".svg") };
         }
      }

      TheGlyphIsMissing(_log, name);

      return null;
   }

   /// <remarks>The same embedded icons given twice are read once.</remarks>
   private static IEnumerable<IconSource> Sources(IEnumerable<EmbeddedIcons> icons)
   {
      ArgumentNullException.ThrowIfNull(icons);

      // Distinct relies on the equality of EmbeddedIcons, so the same entry registered twice does
      // not raise a clash with itself.
      return icons.Distinct().Select(IconSource.Embedded);
   }

   private static Dictionary<string, IconSource> Names(IReadOnlyList<IconSource> sources)
   {
      var names = new Dictionary<string, IconSource>(StringComparer.Ordinal);

      foreach (var source in sources)
      {
         // "x-light.svg", "x-dark.svg" and "x.svg" all give "x", so one name is counted once per
         // source; files that are not SVG give no name.
         foreach (var name in source.Files.Select(NameOf).OfType<string>().Distinct(StringComparer.Ordinal))
         {
            if (names.TryGetValue(name, out var owner))
            {
               // The first source to carry a name does not win: any name carried twice stops the
               // whole set.
               throw new InvalidOperationException(
                  $"The icon '{name}' is carried by two sources of the set, {owner.Name} and {source.Name}: a name " +
                  "of the set belongs to one source only, so the icon of the app needs a name the kit does not use.");
            }

            names.Add(name, source);
         }
      }

      return names;
   }

   /// <returns>The name an icon goes by, which is its file without its look and extension; <see langword="null"/> when the file is not an <c>.svg</c>.</returns>
   private static string? NameOf(string path) =>
      path.EndsWith("-light.svg", StringComparison.Ordinal)
         ? path[..^"-light.svg".Length]
         : path.EndsWith("-dark.svg", StringComparison.Ordinal)
            ? path[..^"-dark.svg".Length]
            : path.EndsWith(".svg", StringComparison.Ordinal)
               ? path[..^".svg".Length]
               : null;
}
