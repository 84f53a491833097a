/*
 * Tests manifest handling on hand-built node trees and raw YAML. Reading keeps the one named
 * document, strips fields the server writes and checks the name. Validation against a schema
 * returns problems ordered by line. The outline of YAML text finds the type at a line, then
 * describes fields and suggests fields or values from a schema read out of an OpenAPI document.
 */
using System.Text.Json;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Domain.Tests;

public sealed class ManifestTests
{
    /// <summary>
    /// Each span covers one column on a single line, so problems can be compared by their start
    /// line.
    /// </summary>
    static ManifestSpan At(int line, int column) => new()
    {
        Start = new() { Line = line, Column = column }, End = new() { Line = line, Column = column + 1 },
    };

    /// <summary>
    /// Every scalar starts at column 10; plain false marks a quoted scalar, so "3" is then a string
    /// rather than an integer.
    /// </summary>
    static ManifestScalar S(string text, int line = 1, bool plain = true) => new() { Text = text, IsPlain = plain, Span = At(line, 10) };

    static ManifestField F(string name, ManifestNode value, int line = 1, int column = 1) => new() { Name = name, Value = value, NameSpan = At(line, column) };

    /// <summary>
    /// A mapping takes its first field's name span, or null when it has no fields.
    /// </summary>
    static ManifestMapping M(params ManifestField[] fields) => new() { Fields = fields, Span = fields.Length > 0 ? fields[0].NameSpan : null };

    /// <summary>
    /// A Deployment with the server-set uid and resourceVersion in its metadata and a status block,
    /// so that stripping can be observed.
    /// </summary>
    static ManifestMapping Document(string name) => M(
        F("apiVersion", S("apps/v1")), F("kind", S("Deployment")),
        F("metadata", M(F("name", S(name)), F("uid", S("123")), F("resourceVersion", S("7")))),
        F("status", M(F("replicas", S("1")))));

    [Fact]
    public void Reading_keeps_one_named_document_and_strips_what_the_server_writes()
    {
        // The empty mapping is passed over, so the one named document is read.
        var read = ResourceManifest.From([M(), Document("web-1.prod")]);
        var manifest = read.Manifest!;
        Assert.Equal(("web-1.prod", "7"), (manifest.Name, manifest.ResourceVersion));
        Assert.Null(manifest.Body["status"]);
        // The uid is removed from metadata, but the resourceVersion "7" is still read into the
        // manifest.
        Assert.Null(((ManifestMapping)manifest.Body["metadata"]!)["uid"]);
        // A different resource version still declares the same thing; a different namespace does
        // not.
        Assert.True(manifest.AtVersion("8").DeclaresTheSameAs(manifest));
        Assert.False(manifest.InNamespace("default").DeclaresTheSameAs(manifest));
        Assert.Equal("default", manifest.InNamespace("default").Namespace);

        // Two named documents are refused.
        Assert.Equal("manifest.several-documents", ResourceManifest.From([Document("a"), Document("b")]).Outcome.Error!.Code);
        // The upper-case name "Web" is refused as malformed, and the name is reported as the
        // subject.
        var malformed = ResourceManifest.From([Document("Web")]).Outcome.Error!;
        Assert.Equal(("manifest.malformed-name", "Web"), (malformed.Code, malformed.Subjects[0]));
        // Without metadata.name the error names that path.
        Assert.Equal(["metadata.name"], ResourceManifest.From([M(F("apiVersion", S("v1")), F("kind", S("Pod")))]).Outcome.Error!.Subjects);
        // The empty mapping gets no number; the scalar is document 2 and yields no manifest.
        Assert.Equal([(1, "a"), (2, null)], ManifestReading.Each([M(), Document("a"), S("x")]).Select(each => (each.Number, each.Reading.Manifest?.Name)));
    }

    [Fact]
    public void Validation_reports_types_unknown_missing_and_disallowed_fields_in_line_order()
    {
        var schema = new ManifestSchema
        {
            Type = ManifestValueType.Object,
            Required = ["image"],
            Properties = new Dictionary<string, ManifestSchema>
            {
                ["replicas"] = new() { Type = ManifestValueType.Integer },
                ["restartPolicy"] = new() { Type = ManifestValueType.String, Allowed = ["Always", "Never"] },
                ["port"] = new() { Type = ManifestValueType.IntegerOrString },
            },
        };
        // "always" differs from Always only in case, the quoted "3" is not an integer, a plain 80
        // fits IntegerOrString and "extra" is not in the schema.
        var document = M(F("restartPolicy", S("always", 1), 1), F("replicas", S("3", 2, plain: false), 2), F("port", S("80", 3), 3), F("extra", S("1", 4), 4));

        var problems = ManifestValidation.Of(document, schema);

        Assert.Equal(
            [(ManifestProblemKind.MissingField, 1), (ManifestProblemKind.NotAllowed, 1), (ManifestProblemKind.WrongType, 2), (ManifestProblemKind.UnknownField, 4)],
            problems.Select(problem => (problem.Kind, problem.Span.Start.Line)).ToList());
        // A second run, its allowed values read into lists of their own, finds the same problems.
        var again = schema with { Properties = schema.Properties.ToDictionary(each => each.Key, each => each.Value with { Allowed = [.. each.Value.Allowed] }) };
        Assert.Equal(problems, ManifestValidation.Of(document, again));
    }

    [Fact]
    public void Outline_finds_the_type_and_gives_help_and_suggestions_from_the_published_schema()
    {
        // PodSpec points to itself through "next", and the Pod's spec reference carries its own
        // description alongside the target's generic one.
        using var openApi = JsonDocument.Parse("""
            {"components":{"schemas":{
              "Pod":{"x-kubernetes-group-version-kind":[{"group":"","version":"v1","kind":"Pod"}],
                     "properties":{"apiVersion":{"type":"string"},"kind":{"type":"string"},"spec":{"$ref":"#/components/schemas/PodSpec","description":"What the pod runs."}}},
              "PodSpec":{"description":"generic","required":["containers"],"properties":{
                "restartPolicy":{"type":"string","enum":["Always","Never"]},
                "containers":{"type":"array","items":{"properties":{"port":{"oneOf":[{"type":"string"},{"type":"integer"}]}}}},
                "next":{"$ref":"#/components/schemas/PodSpec"}}}}}}
            """);
        // Finds the schema whose x-kubernetes-group-version-kind entry matches group "", version
        // v1 and kind Pod.
        var schema = OpenApiSchemas.Of(openApi.RootElement, "", "v1", "Pod")!;
        var outline = ManifestOutline.Of("apiVersion: v1\nkind: Pod\nspec:\n  restartPolicy: \n  \n---\napiVersion: apps/v1\nkind: Deployment\n");

        Assert.Equal(("v1", "Pod"), (outline.TypeAt(4).ApiVersion, outline.TypeAt(4).Kind));
        Assert.Equal("Deployment", outline.TypeAt(8).Kind);

        var help = outline.Describe(new() { Line = 3, Column = 2 }, schema)!;
        Assert.Equal(("spec", ManifestValueType.Object, "What the pod runs."), (help.Path, help.Type, help.Description));
        // Column 6 is past "spec:", so nothing is described.
        Assert.Null(outline.Describe(new() { Line = 3, Column = 6 }, schema));

        var fields = outline.Suggest(new() { Line = 5, Column = 3 }, schema)!;
        Assert.Equal(["containers:\n    - ", "next: "], fields.Items.Select(item => item.Insert).ToList());
        // Column 18 is just after "  restartPolicy: ", the value position, so the enum values are
        // offered.
        Assert.Equal(["Always", "Never"], outline.Suggest(new() { Line = 4, Column = 18 }, schema)!.Items.Select(item => item.Text));
        // A oneOf of string and integer reads as IntegerOrString.
        Assert.Equal(ManifestValueType.IntegerOrString, schema.Properties["spec"].Properties["containers"].Items!.Properties["port"].Type);
        // The self-reference through "next" is read as ManifestSchema.Any.
        Assert.Same(ManifestSchema.Any, schema.Properties["spec"].Properties["next"]);
    }
}
