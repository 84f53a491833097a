// Stands in for a Kubernetes API server on 127.0.0.1: the REST paths, discovery, lists, watches,
// writes and deletes that the program's gateway sends, over resources held in memory (Store),
// seeded from cluster.json beside it. Started with
//   dotnet run --project stubs/KubernetesApi -- --port N --kubeconfig PATH [--data FILE] [--token T]
// it writes a kubeconfig pointing at itself and prints "listening on http://127.0.0.1:PORT".
using System.Text.Json.Nodes;
using KubernetesApi;

var settings = new Dictionary<string, string>();
for (var at = 0; at + 1 < args.Length; at += 2) settings[args[at].TrimStart('-')] = args[at + 1];
var port = int.Parse(settings.GetValueOrDefault("port") ?? Environment.GetEnvironmentVariable("KUBERNETES_API_PORT") ?? "0");
var token = settings.GetValueOrDefault("token") ?? "stand-in-token";
var data = JsonNode.Parse(File.ReadAllText(settings.GetValueOrDefault("data") ?? Path.Combine(AppContext.BaseDirectory, "cluster.json")))!;

var store = new Store();
store.Seed(data["objects"]!.AsArray());
var pods = new Pods(store, data);
await pods.ListenAsync();

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
app.UseWebSockets();
app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization != "Bearer " + token)
        await Api.StatusAsync(context, 401, "Unauthorized", "Unauthorized");
    else
        await next();
});
var api = new Api(store, pods, new Metrics(store));
app.Run(api.HandleAsync);
await app.StartAsync();

var address = app.Urls.First().Replace("localhost", "127.0.0.1");
if (settings.GetValueOrDefault("kubeconfig") is { } kubeconfig)
{
    kubeconfig = Path.GetFullPath(kubeconfig);
    Directory.CreateDirectory(Path.GetDirectoryName(kubeconfig)!);
    File.WriteAllText(kubeconfig, $"""
        apiVersion: v1
        kind: Config
        clusters:
        - name: stand-in
          cluster:
            server: {address}
        users:
        - name: stand-in
          user:
            token: {token}
        contexts:
        - name: stand-in
          context:
            cluster: stand-in
            user: stand-in
            namespace: shop
        current-context: stand-in

        """);
}

Console.WriteLine("listening on " + address);
await app.WaitForShutdownAsync();
