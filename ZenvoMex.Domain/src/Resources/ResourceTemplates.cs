/*
 * Builds the starting YAML manifest for a resource kind. For joins a header of apiVersion, kind,
 * metadata name and, for namespaced kinds, a namespace line with a kind-specific body from the
 * read-only Bodies table. In the body it fills in the name and namespace placeholders. The result
 * records where the name sits, so the name can be selected directly.
 */
namespace ZenvoMex.Domain.Resources;


/// <summary>The blank manifest a Create pane starts from, per resource kind.</summary>
/// <remarks>A kind with a body here gets a complete starting manifest and a proposed name.
/// Every other kind gets only the header every resource carries, with the name left empty.
/// <para>Where the name sits is recorded in <see cref="ResourceTemplate.NameStart"/> and <see cref="ResourceTemplate.NameLength"/>, so the pane can select it without searching the text.</para></remarks>
public static class ResourceTemplates
{
    /// <summary>The namespace the header proposes when none is given.</summary>
    public const string DefaultNamespace = "default";

    /// <summary>
    /// Placeholder replaced with the proposed name; matched literally and case-sensitively.
    /// </summary>
    private const string Name = "{name}";
    private const string Namespace = "{namespace}";

    /// <summary>
    /// Keyed by kind name with ordinal, case-sensitive lookup. The Pods body starts indented, so it
    /// continues the metadata mapping the header opened. ServiceAccounts and Namespaces map to
    /// empty strings: they still count as whole and get a proposed name, but no body is appended.
    /// </summary>
    private static readonly Dictionary<string, string> Bodies = new(StringComparer.Ordinal)
    {
        [ResourceKinds.Pods.Name] = """
  labels:
    app: {name}
spec:
  containers:
    - name: nginx
      image: nginx:1.27
      ports:
        - containerPort: 80
""",
        [ResourceKinds.Deployments.Name] = """
spec:
  replicas: 1
  selector:
    matchLabels:
      app: {name}
  template:
    metadata:
      labels:
        app: {name}
    spec:
      containers:
        - name: nginx
          image: nginx:1.27
          ports:
            - containerPort: 80
""",
        [ResourceKinds.StatefulSets.Name] = """
spec:
  serviceName: {name}
  replicas: 1
  selector:
    matchLabels:
      app: {name}
  template:
    metadata:
      labels:
        app: {name}
    spec:
      containers:
        - name: nginx
          image: nginx:1.27
          ports:
            - containerPort: 80
          volumeMounts:
            - name: data
              mountPath: /usr/share/nginx/html
  volumeClaimTemplates:
    - metadata:
        name: data
      spec:
        accessModes:
          - ReadWriteOnce
        resources:
          requests:
            storage: 1Gi
""",
        [ResourceKinds.DaemonSets.Name] = """
spec:
  selector:
    matchLabels:
      app: {name}
  template:
    metadata:
      labels:
        app: {name}
    spec:
      containers:
        - name: nginx
          image: nginx:1.27
          ports:
            - containerPort: 80
""",
        [ResourceKinds.Jobs.Name] = """
spec:
  template:
    spec:
      restartPolicy: Never
      containers:
        - name: busybox
          image: busybox:1.36
          command:
            - sh
            - -c
            - echo hello
""",
        [ResourceKinds.CronJobs.Name] = """
spec:
  schedule: "*/5 * * * *"
  jobTemplate:
    spec:
      template:
        spec:
          restartPolicy: Never
          containers:
            - name: busybox
              image: busybox:1.36
              command:
                - sh
                - -c
                - echo hello
""",
        [ResourceKinds.HorizontalPodAutoscalers.Name] = """
spec:
  scaleTargetRef:
    apiVersion: apps/v1
    kind: Deployment
    name: novo-deployment
  minReplicas: 1
  maxReplicas: 3
  metrics:
    - type: Resource
      resource:
        name: cpu
        target:
          type: Utilization
          averageUtilization: 80
""",
        [ResourceKinds.Services.Name] = """
spec:
  type: ClusterIP
  selector:
    app: {name}
  ports:
    - port: 80
      targetPort: 80
""",
        [ResourceKinds.Ingresses.Name] = """
spec:
  rules:
    - http:
        paths:
          - path: /
            pathType: Prefix
            backend:
              service:
                name: novo-service
                port:
                  number: 80
""",
        [ResourceKinds.NetworkPolicies.Name] = """
spec:
  podSelector: {}
  policyTypes:
    - Ingress
""",
        [ResourceKinds.ConfigMaps.Name] = """
data:
  key: value
""",
        [ResourceKinds.Secrets.Name] = """
type: Opaque
data:
  key: dmFsdWU=
""",
        [ResourceKinds.PersistentVolumeClaims.Name] = """
spec:
  accessModes:
    - ReadWriteOnce
  resources:
    requests:
      storage: 1Gi
""",
        [ResourceKinds.PersistentVolumes.Name] = """
spec:
  capacity:
    storage: 1Gi
  accessModes:
    - ReadWriteOnce
  hostPath:
    path: /mnt/data
""",
        [ResourceKinds.ServiceAccounts.Name] = string.Empty,
        [ResourceKinds.Roles.Name] = """
rules:
  - apiGroups:
      - ""
    resources:
      - pods
    verbs:
      - get
      - list
      - watch
""",
        [ResourceKinds.RoleBindings.Name] = """
subjects:
  - kind: ServiceAccount
    name: default
    namespace: {namespace}
roleRef:
  apiGroup: rbac.authorization.k8s.io
  kind: Role
  name: novo-role
""",
        [ResourceKinds.ClusterRoles.Name] = """
rules:
  - apiGroups:
      - ""
    resources:
      - pods
    verbs:
      - get
      - list
      - watch
""",
        [ResourceKinds.ClusterRoleBindings.Name] = """
subjects:
  - kind: ServiceAccount
    name: default
    namespace: {namespace}
roleRef:
  apiGroup: rbac.authorization.k8s.io
  kind: ClusterRole
  name: novo-clusterrole
""",
        [ResourceKinds.Namespaces.Name] = string.Empty,
    };

    /// <summary>The manifest a Create pane starts from for <paramref name="kind"/>.</summary>
    /// <param name="namespace">The namespace the pane proposes, or <see langword="null" /> or empty for the default.</param>
    public static ResourceTemplate For(ResourceKind kind, string? @namespace)
    {
        // Throws before any property of kind is read.
        ArgumentNullException.ThrowIfNull(kind);

        // Only null or "" fall back to the default; a whitespace-only namespace is kept as given.
        var home = string.IsNullOrEmpty(@namespace) ? DefaultNamespace : @namespace;
        // Custom kinds never get a body, even when their name matches a table key.
        var whole = !kind.IsCustom && Bodies.ContainsKey(kind.Name);
        // For example, a ManifestKind of "Deployment" gives "novo-deployment"; kinds that are not
        // whole get an empty name.
        var proposedName = whole ? $"novo-{kind.ManifestKind.ToLowerInvariant()}" : string.Empty;

        // The banner ends exactly where the name begins, so its length is the name's offset. For
        // example, with apiVersion "v1" and kind "Pod" the banner is 43 characters long, so
        // NameStart is 43.
        var banner = $"apiVersion: {kind.ApiVersion}\nkind: {kind.ManifestKind}\nmetadata:\n  name: ";
        // Cluster-scoped kinds get no namespace line; the head always ends in a newline, so a body
        // starts on its own line.
        var head = banner + proposedName + "\n" + (kind.IsNamespaced ? "  namespace: " + home + "\n" : string.Empty);

        var body = whole ? Bodies[kind.Name] : string.Empty;
        // Raw literals carry the source file's line endings, so they are normalised to "\n" to
        // match the header. A trailing newline is added because the literals end without one. An
        // empty body returns the head alone.
        var yaml = body.Length == 0 ? head : head + body.ReplaceLineEndings("\n").Replace(Name, proposedName, StringComparison.Ordinal)
            .Replace(Namespace, home, StringComparison.Ordinal) + "\n";

        // NameLength is 0 when no name is proposed, which leaves an empty selection at the name's
        // position.
        return new ResourceTemplate { Yaml = yaml, NameStart = banner.Length, NameLength = proposedName.Length, IsWhole = whole };
    }
}
