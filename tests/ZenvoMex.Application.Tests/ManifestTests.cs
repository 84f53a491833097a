/*
 * Queries manifest handling through the dispatcher. It counts YAML documents and validates broken
 * text, where both broken samples must count as null and give a single syntax problem. It also
 * decodes a Secret for editing, where text values are decoded and values that aren't text are kept
 * in base64 and listed by key.
 */
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Tests;

public sealed class ManifestTests
{
    /// <summary>
    /// Two documents separated by a --- line.
    /// </summary>
    const string TwoDocuments = """
        apiVersion: v1
        kind: ConfigMap
        metadata:
          name: a
        ---
        apiVersion: v1
        kind: ConfigMap
        metadata:
          name: b
        """;

    /// <summary>
    /// An unclosed flow sequence, so the text can't be parsed.
    /// </summary>
    const string Broken = "kind: [ConfigMap\n";

    // YamlDotNet's scanner answers this one with an InvalidOperationException, not a YamlException.
    const string BrokenBeforeMoreLines = "data:\n  greeting: [hello\n  retries: \"3\"\n";

    [Fact]
    public async Task Documents_are_counted_and_a_broken_text_is_a_syntax_problem()
    {
        await using var app = new TheApplication();

        Assert.Equal(2, await app.Dispatcher.QueryAsync(new CountManifestDocuments { Yaml = TwoDocuments }));
        // Unparseable text gives null instead of a count.
        Assert.Null(await app.Dispatcher.QueryAsync(new CountManifestDocuments { Yaml = Broken }));

        // A syntax problem comes back even though no real cluster context is named.
        var problems = await app.Dispatcher.QueryAsync(new ValidateResourceManifest { Context = "none", Yaml = Broken });
        Assert.Equal(ManifestProblemKind.Syntax, Assert.Single(problems!).Kind);

        Assert.Null(await app.Dispatcher.QueryAsync(new CountManifestDocuments { Yaml = BrokenBeforeMoreLines }));
        problems = await app.Dispatcher.QueryAsync(new ValidateResourceManifest { Context = "none", Yaml = BrokenBeforeMoreLines });
        Assert.Equal(ManifestProblemKind.Syntax, Assert.Single(problems!).Kind);
    }

    [Fact]
    public async Task A_secret_is_decoded_for_editing_with_its_binary_values_kept_and_named()
    {
        await using var app = new TheApplication();
        // Secret data values are base64; text holds the UTF-8 bytes of hello, and raw holds bytes
        // that aren't valid UTF-8.
        var secret = $"""
            apiVersion: v1
            kind: Secret
            metadata:
              name: s
            data:
              text: {Convert.ToBase64String("hello"u8)}
              raw: {Convert.ToBase64String([0xff, 0x00, 0xfe])}
            """;

        var decoded = await app.Dispatcher.QueryAsync(new DecodeSecretManifest { Yaml = secret });

        // The text value appears decoded.
        Assert.Contains("hello", decoded!.Yaml);
        // The raw value stays base64 in the YAML and is the only key listed as binary.
        Assert.Contains(Convert.ToBase64String([0xff, 0x00, 0xfe]), decoded.Yaml);
        Assert.Equal("raw", Assert.Single(decoded.Binary).Key);
        // A text holding two documents is not decoded, and the result is null.
        Assert.Null(await app.Dispatcher.QueryAsync(new DecodeSecretManifest { Yaml = TwoDocuments }));
    }
}
