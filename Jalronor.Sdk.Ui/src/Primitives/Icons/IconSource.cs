namespace Jalronor.Sdk.Ui.Primitives.Icons;

/// <summary>A source of icons and how to read the files of it.</summary>
internal sealed class IconSource
{
   /// <summary>The icons embedded in an assembly under a prefix, each named by its path after the prefix, with <c>/</c> between its folders.</summary>
   public static IconSource Embedded(EmbeddedIcons icons)
   {
      var assembly = icons.Assembly;
      // Only resources under the prefix are kept, and the prefix is cut off, so "Icons.loader.svg"
      // under the prefix "Icons." is the file "loader.svg".
      var resources = assembly.GetManifestResourceNames()
         .Where(resource => resource.StartsWith(icons.Prefix, StringComparison.Ordinal))
         .ToDictionary(
            resource => resource[icons.Prefix.Length..].Replace('\\', '/'),
            resource => resource,
            StringComparer.Ordinal
         );

      return new IconSource
      {
         Name = icons.Prefix + " in " + assembly.GetName().Name,
         Files = resources.Keys,
         Read = path => Text(assembly, resources[path])
      };
   }

   private static string Text(System.Reflection.Assembly assembly, string resource)
   {
      // Every path in Files was listed by the assembly itself, so a stream is expected for it.
      using var stream = assembly.GetManifestResourceStream(resource)!;
      using var text = new StreamReader(stream);

      return text.ReadToEnd();
   }


   /// <summary>A name for the source, cited when two sources carry an icon of the same name.</summary>
   public required string Name { get; init; }

   /// <summary>The path of each file out of the root of the source, with <c>/</c> between its folders and its extension kept.</summary>
   public required IReadOnlyCollection<string> Files { get; init; }

   /// <summary>Reads the text of a file by its path in <see cref="Files"/>.</summary>
   public required Func<string, string> Read { get; init; }
}
