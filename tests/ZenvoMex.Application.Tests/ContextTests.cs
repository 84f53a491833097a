/*
 * Points the KUBECONFIG variable at a config file written in the test folder and drives context
 * queries and commands through the dispatcher. The first test checks listing order, flagging of
 * missing references and the current context. It also checks the refusals of AddContext, what is
 * written back, and that a missing file is reported. The second checks reading a context for
 * editing, renaming it, and removing it without removing its cluster or user. Each test clears the
 * variable in finally, since environment variables are shared by the whole process.
 */
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Clusters;

namespace ZenvoMex.Application.Tests;

public sealed class ContextTests
{
    [Fact]
    public async Task Contexts_are_read_sorted_with_what_is_missing_and_a_new_one_is_checked_before_it_is_written()
    {
        await using var app = new TheApplication();
        var file = Path.Combine(app.Folder, "config");
        // Two contexts listed out of order. Zeta is complete and current, and alpha names a
        // cluster, gone, that the file doesn't define.
        File.WriteAllText(file, """
            apiVersion: v1
            kind: Config
            clusters:
            - name: one
              cluster:
                server: https://127.0.0.1:6443
            users:
            - name: me
              user:
                token: abc
            contexts:
            - name: zeta
              context:
                cluster: one
                user: me
            - name: alpha
              context:
                cluster: gone
                user: me
            current-context: zeta
            """);
        Environment.SetEnvironmentVariable("KUBECONFIG", file);
        try
        {
            var listed = await app.Dispatcher.QueryAsync(new ListClusterContexts());
            // Contexts come back sorted by name, not in file order.
            Assert.Equal(["alpha", "zeta"], listed.Contexts.Select(context => context.Name));
            // The missing cluster is reported as a reason with its kind and name, not as an error.
            Assert.Equal((IncompleteReasonKind.Cluster, "gone"), (listed.Contexts[0].Reason!.Kind, listed.Contexts[0].Reason!.Name));
            Assert.True(listed.Contexts[1].IsCurrent && listed.Contexts[1].Reason is null);

            var draft = new ContextDraft { Name = "zeta", Cluster = "one", User = "me", File = file };
            // A name that is already taken is refused; the user check is tried on a separate
            // draft.
            Assert.Equal(ContextRefusalKind.DuplicateName, (await app.Dispatcher.SendAsync(new AddContext { Context = draft })).Refusal?.Kind);
            // A user not found in the file is refused even when the name is free.
            Assert.Equal(ContextRefusalKind.UnknownUser, (await app.Dispatcher.SendAsync(new AddContext { Context = draft with { Name = "beta", User = "nobody" } })).Refusal?.Kind);
            Assert.Equal("beta", (await app.Dispatcher.SendAsync(new AddContext { Context = draft with { Name = "beta" } })).Name);
            // The accepted context is written to the file, so a new listing includes beta.
            Assert.Equal(["alpha", "beta", "zeta"], (await app.Dispatcher.QueryAsync(new ListClusterContexts())).Contexts.Select(context => context.Name));

            Environment.SetEnvironmentVariable("KUBECONFIG", Path.Combine(app.Folder, "absent"));
            // A KUBECONFIG path with no file yields a Missing value instead of a failure.
            Assert.NotNull((await app.Dispatcher.QueryAsync(new ListClusterContexts())).Missing);
        }
        finally
        {
            Environment.SetEnvironmentVariable("KUBECONFIG", null);
        }
    }

    [Fact]
    public async Task An_edited_context_is_written_back_and_a_removed_one_leaves_its_cluster_and_user()
    {
        await using var app = new TheApplication();
        var file = Path.Combine(app.Folder, "config");
        File.WriteAllText(file, """
            apiVersion: v1
            kind: Config
            clusters:
            - name: one
              cluster:
                server: https://127.0.0.1:6443
            users:
            - name: me
              user:
                token: abc
            contexts:
            - name: zeta
              context:
                cluster: one
                user: me
            """);
        Environment.SetEnvironmentVariable("KUBECONFIG", file);
        try
        {
            var read = (await app.Dispatcher.QueryAsync(new GetContextForEdit { Context = "zeta" })).Context!;
            // The read context carries the file it was found in as its path.
            Assert.Equal(("one", "me", file), (read.Cluster, read.User, read.Path));

            // Renames zeta to zed and adds a namespace in one command.
            var edited = await app.Dispatcher.SendAsync(new EditContext { Context = "zeta", Name = "zed", Cluster = "one", User = "me", Namespace = "shop" });
            Assert.Null(edited.Refusal);
            Assert.Equal("shop", (await app.Dispatcher.QueryAsync(new GetContextForEdit { Context = "zed" })).Context!.Namespace);

            Assert.Null((await app.Dispatcher.SendAsync(new RemoveContext { Context = "zed" })).Refusal);
            // Removing the only context empties the list.
            Assert.Empty((await app.Dispatcher.QueryAsync(new ListClusterContexts())).Contexts);
            // The cluster and user entries stay in the file after their context is removed.
            Assert.Contains("name: one", File.ReadAllText(file));
            Assert.Contains("name: me", File.ReadAllText(file));
        }
        finally
        {
            Environment.SetEnvironmentVariable("KUBECONFIG", null);
        }
    }
}
