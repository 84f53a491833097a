/*
 * Drives the whole cluster screen with bUnit over a Kubernetes API process shared by the
 * collection, using the program's own service registrations. Only the data folder, secret store,
 * browser, window lifetime and file dialog are replaced. The TheCluster fixture starts that
 * process once and points KUBECONFIG at its kubeconfig, so every screen opened through Opened
 * talks to the same cluster. Each test waits until the Pods count has loaded, then clicks through
 * trees, popups, tables, dialogs and editors that it finds by role, label or data attribute.
 * Lookups that can race with rendering sit inside WaitForAssertion and are retried until the
 * element exists or the timeout runs out.
 */
using System.Diagnostics;
using System.Reflection;
using Bunit;
using Jalronor.Sdk.ApiClient.DependencyInjection;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using ZenvoMex.Application.DependencyInjection;
using ZenvoMex.Application.Forwarding;
using ZenvoMex.Contracts.Forwarding;
using ZenvoMex.Infrastructure.DependencyInjection;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using ZenvoMex.Ui.Components.Editor;
using ZenvoMex.Ui.Components.Settings;
using ZenvoMex.Ui.DependencyInjection;
using ZenvoMex.Ui.Screens.Cluster;

namespace ZenvoMex.Ui.Tests;

/// <summary>The cluster screen over the Kubernetes API stand-in, with the program's own services.</summary>
[Collection(nameof(TheCluster))]
public sealed class ClusterScreenTests : UiContext, IAsyncLifetime
{
    /// <summary>
    /// A new temporary folder for each test instance, deleted again in DisposeAsync.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("cluster-screen-").FullName;

    public ClusterScreenTests(TheCluster cluster)
    {
        // The fixture is taken only so that xUnit has started the cluster process and set
        // KUBECONFIG before the services are built. Its value is not used.
        _ = cluster;
        // Only the base address setting is provided here. It is passed to the update and account
        // registrations below.
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            [JalronorSite.BaseAddressKey] = "http://127.0.0.1/",
        }).Build();
        // Browser and Picked are field initializers, so they already exist at this point even
        // though they are declared further down.
        Services.AddSingleton<IAppDataFolder>(new Folder(_folder))
            .AddSingleton<ISecretStore, InMemorySecretStore>()
            .AddSingleton<IExternalLinks>(Browser)
            .AddSingleton<IDesktopLifetime, StaysOpen>()
            .AddDesktopHostKind(DesktopHostKind.Maui)
            .AddDesktopMachineIo()
            .AddSingleton<IFileDialogs>(Picked);
        // The program's own desktop, application, infrastructure and account registrations follow.
        // The account's session store, non-commercial use, machine identity and license store are
        // chosen through the lambdas.
        Services.AddDesktopSettings().AddDesktopReopening().AddDesktopUpdates(settings)
            .AddZenmeViapplication().AddTelnerixInfrastructure()
            .AddZenmeViaccount(settings,
                services => services.AddSecretApiSessionStore("tests.session"),
                services => services.AddFileNonCommercialUse(),
                services => services.AddHardwareMachineIdentity(),
                services => services.AddFileLicenseStore());
        // Rendering as interactive lets components that check RendererInfo behave as they do in
        // the running program.
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
    }

    /// <summary>The screen of the stand-in's cluster, once its kinds are counted.</summary>
    IRenderedComponent<ClusterScreen> Opened()
    {
        var screen = Render<ClusterScreen>(parameters => parameters.Add(screen => screen.Context, TheCluster.Context));
        // The Pods hint counts as loaded only when it is all digits, such as "3". A missing hint
        // becomes "" and keeps the wait going for up to 20 seconds.
        screen.WaitForAssertion(() => Assert.Matches(@"^\d+$", Node(screen, "Pods").QuerySelector(".tree-node-hint")?.TextContent.Trim() ?? ""), TimeSpan.FromSeconds(20));
        return screen;
    }

    [Fact]
    public void Opening_a_cluster_shows_its_kinds_with_counts_and_a_kind_lists_its_resources()
    {
        var screen = Opened();

        // Double-clicking a kind node opens its resource list, and the pod's name shows once the
        // list has been read.
        Node(screen, "Pods").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("web-6d8f7c9b5-x2k9p", screen.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void The_overview_and_the_topology_draw_what_they_read()
    {
        var screen = Opened();

        // Each page reads asynchronously, so the waits allow up to 20 seconds for node-a and then
        // a PersistentVolumeClaim to be drawn.
        Node(screen, "Overview").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("node-a", screen.Markup), TimeSpan.FromSeconds(20));
        Node(screen, "Topology").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("PersistentVolumeClaim", screen.Markup), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public void The_overviews_tiles_open_the_warnings_on_the_timeline_and_the_recommendations_of_the_analysis()
    {
        var screen = Opened();
        // The expected texts come from the components' localizers, so the checks hold in any
        // language.
        var timeline = Services.GetRequiredService<IStringLocalizer<ZenvoMex.Ui.Components.Timeline.ClusterTimeline>>();
        var findings = Services.GetRequiredService<IStringLocalizer<ZenvoMex.Ui.Components.Analysis.ClusterFindings>>();

        Node(screen, "Overview").DoubleClick();
        // The recent-warnings tile's link must open the timeline with its toolbar showing the
        // warnings-and-errors filter.
        screen.WaitForElement(".cluster-overview-recent-warnings .link", TimeSpan.FromSeconds(20)).Click();
        screen.WaitForAssertion(() => Assert.Contains(timeline["Timeline_WarningsAndErrors"].Value, screen.Find(".cluster-timeline .toolbar").TextContent), TimeSpan.FromSeconds(10));

        // The overview is opened again before its second tile is used.
        Node(screen, "Overview").DoubleClick();
        screen.WaitForElement(".cluster-overview-slack .link", TimeSpan.FromSeconds(20)).Click();
        // The slack tile's link must open the findings with the recommendation category as the
        // checked radio.
        screen.WaitForAssertion(() => Assert.Equal(findings["Findings_CategoryRecommendation"].Value, screen.Find(".cluster-findings [role=radio][aria-checked=true]").TextContent.Trim()), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_dashboard_is_created_renamed_given_a_chart_edited_and_removed_and_deleted()
    {
        var screen = Opened();
        var text = Services.GetRequiredService<IStringLocalizer<ClusterScreen>>();

        // Dashboards are created from the context menu of the Dashboards node.
        Node(screen, text["Cluster_Dashboards"]).ContextMenu();
        Line(screen, text["Cluster_NewDashboard"]).Click();
        // The submit button is clicked only once it is no longer disabled.
        screen.WaitForAssertion(() => Assert.False(Button(screen, text["Cluster_NewDashboard_Submit"]).HasAttribute("disabled")));
        Button(screen, text["Cluster_NewDashboard_Submit"]).Click();
        // A new board is named with the suggestion formatted with 1, and its tree node must
        // appear.
        screen.WaitForAssertion(() => Node(screen, text["Cluster_DashboardSuggestion", 1]), TimeSpan.FromSeconds(5));
        // The board's source chooser shows the sources its tab reads once they are read.
        screen.WaitForElement(".dashboard-board .toolbar-dropdown", TimeSpan.FromSeconds(10));

        Node(screen, text["Cluster_DashboardSuggestion", 1]).ContextMenu();
        Line(screen, text["Cluster_RenameDashboard"]).Click();
        // Refused while typing past the rule's limit, as the command would refuse it.
        screen.WaitForElement("[data-field=dashboard-name]").Input(new string('n', 90));
        screen.WaitForAssertion(() => Assert.Contains(text["Cluster_Dashboard_NameTooLong"].Value, screen.Markup));
        // Input replaces the field's value, so the long name is gone and submitting becomes
        // possible again.
        screen.Find("[data-field=dashboard-name]").Input("Team board");
        screen.WaitForAssertion(() => Assert.False(Button(screen, text["Cluster_RenameDashboard_Submit"]).HasAttribute("disabled")));
        Button(screen, text["Cluster_RenameDashboard_Submit"]).Click();
        screen.WaitForAssertion(() => Node(screen, "Team board"), TimeSpan.FromSeconds(5));

        // To add a chart, the title and query are filled in, and Test runs the query before
        // Confirm.
        screen.WaitForElement("[data-action=add-chart]").Click();
        screen.WaitForElement("[data-field=title]").Input("Requests");
        screen.WaitForElement("[data-field=query]").Input("sum(rate(container_cpu_usage_seconds_total[5m]))");
        screen.WaitForElement("[data-action=test]").Click();
        // The test draw must show an element marked data-series="1" before the chart is confirmed.
        screen.WaitForElement(".dashboard-chart-dialog-test [data-series=\"1\"]", TimeSpan.FromSeconds(10));
        screen.WaitForElement("[data-action=confirm]").Click();
        screen.WaitForAssertion(() => Assert.Single(screen.FindAll("[data-action=edit]")), TimeSpan.FromSeconds(5));

        // Editing the only chart changes the title the board shows. Removing the chart needs a
        // confirmation.
        screen.Find("[data-action=edit]").Click();
        screen.WaitForElement("[data-field=title]").Input("CPU");
        screen.WaitForElement("[data-action=confirm]").Click();
        screen.WaitForAssertion(() => Assert.Equal("CPU", screen.Find(".dashboard-board-chart-title").TextContent.Trim()), TimeSpan.FromSeconds(5));
        screen.Find(".dashboard-board-chart [data-action=remove]").Click();
        screen.WaitForElement("[data-action=confirm]").Click();
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll("[data-action=edit]")), TimeSpan.FromSeconds(5));

        // The context menu is opened on the renderer's dispatcher.
        await screen.InvokeAsync(() => Node(screen, "Team board").ContextMenu());
        Line(screen, text["Cluster_DeleteDashboard"]).Click();
        screen.WaitForElement("[data-action=confirm]").Click();
        // The board counts as deleted once no tree label reads Team board.
        screen.WaitForAssertion(() => Assert.DoesNotContain(screen.FindAll("[role=treeitem] .tree-node-label"), label => label.TextContent.Trim() == "Team board"), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task An_analysis_lists_the_findings_ignoring_one_hides_it_and_learn_more_opens_its_page()
    {
        var screen = Opened();
        var text = Services.GetRequiredService<IStringLocalizer<ClusterScreen>>();
        var findings = Services.GetRequiredService<IStringLocalizer<ZenvoMex.Ui.Components.Analysis.ClusterFindings>>();
        // Reads the count that the findings panel puts in data-findings, or 0 while that attribute
        // is missing.
        int Shown() => int.Parse(screen.Find(".cluster-findings").GetAttribute("data-findings") ?? "0");

        // The analysis opens from the side stripe button whose aria-label is the localized name.
        screen.Find($".stripe-button[aria-label=\"{text["Cluster_Analysis"]}\"]").Click();
        // Waits until the analysis has produced at least one finding.
        screen.WaitForAssertion(() => Assert.True(Shown() > 0), TimeSpan.FromSeconds(20));
        var before = Shown();

        // Tree items without aria-expanded are leaves, so this picks the first finding rather than
        // a group.
        screen.FindAll(".cluster-findings [role=treeitem]").First(node => !node.HasAttribute("aria-expanded")).ContextMenu();
        Line(screen, findings["Findings_IgnoreResource"]).Click();
        // Ignoring the resource must hide exactly one finding: for example, 5 before gives 4
        // after.
        screen.WaitForAssertion(() => Assert.Equal(before - 1, Shown()), TimeSpan.FromSeconds(10));

        // Clicking the finding shows its details, which include the learn-more action.
        await screen.InvokeAsync(() => screen.FindAll(".cluster-findings [role=treeitem]").First(node => !node.HasAttribute("aria-expanded")).Click());
        screen.WaitForElement("[data-action=learn-more]").Click();
        // OpenedLinks records the link instead of opening it, and exactly one link must have been
        // opened.
        screen.WaitForAssertion(() => Assert.StartsWith("https://kubernetes.io/docs/", Assert.Single(Browser.Opened).ToString()));
    }

    [Fact]
    public async Task Switching_asks_to_stop_the_forwards_and_to_discard_edits_a_refused_switch_says_so_and_closing_leaves()
    {
        var kubeconfig = Environment.GetEnvironmentVariable("KUBECONFIG")!;
        // The first server: line of the fixture's kubeconfig gives the cluster's address, which
        // the added context reuses.
        var server = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(kubeconfig), @"server: (\S+)").Groups[1].Value;
        var more = Path.Combine(_folder, "more-contexts");
        File.WriteAllText(more, $"apiVersion: v1\nkind: Config\nclusters:\n- name: again\n  cluster:\n    server: {server}\n- name: gone\n  cluster:\n    server: http://127.0.0.1:1\n"
            + "users:\n- name: again\n  user:\n    token: stand-in-token\ncontexts:\n- name: stand-in-b\n  context:\n    cluster: again\n    user: again\n"
            + "- name: gone\n  context:\n    cluster: gone\n    user: again\n");
        // Both files are listed in KUBECONFIG. The finally block restores the fixture's single
        // path for the other tests.
        Environment.SetEnvironmentVariable("KUBECONFIG", kubeconfig + Path.PathSeparator + more);
        try
        {
            var screen = Opened();
            var text = Services.GetRequiredService<IStringLocalizer<ClusterScreen>>();
            var navigation = Services.GetRequiredService<NavigationManager>();
            void SwitchTo(string line)
            {
                screen.Find(".header-dropdown-project").Click();
                Line(screen, line).Click();
            }

            // A running forward and an edited manifest are the two things the switch must ask
            // about.
            await Dispatcher.SendAsync(new StartPortForward { Context = TheCluster.Context, Kind = ForwardTargetKind.Pod, Namespace = "shop", Name = "db-0", RemotePort = 5432, LocalPort = 0 });
            // The status bar's widgets list the active forward.
            screen.WaitForAssertion(() => Assert.Contains("port forward", screen.Find(".status-bar-widgets").TextContent), TimeSpan.FromSeconds(10));
            Node(screen, "Pods").DoubleClick();
            Row(screen, "db-0").DoubleClick();
            var editor = screen.WaitForComponent<ManifestEditor>();
            screen.WaitForAssertion(() => Assert.Contains("postgres", editor.Instance.Yaml), TimeSpan.FromSeconds(10));
            // Raising YamlChanged with extra text leaves the editor holding an unsaved change.
            await screen.InvokeAsync(() => editor.Instance.YamlChanged.InvokeAsync(editor.Instance.Yaml + "# edited\n"));

            // The switch first asks to stop the forwards and then to discard the edit. Each
            // confirm button is retried until it appears.
            SwitchTo("stand-in-b");
            screen.WaitForAssertion(() => Button(screen, text["Cluster_StopForwards_Confirm"]).Click(), TimeSpan.FromSeconds(5));
            screen.WaitForAssertion(() => Button(screen, text["Cluster_Discard_Confirm"]).Click(), TimeSpan.FromSeconds(5));
            // Once both are confirmed, the address moves to the new context's route and the
            // forward is gone from the status bar.
            screen.WaitForAssertion(() => Assert.EndsWith("/clusters/stand-in-b", navigation.Uri), TimeSpan.FromSeconds(20));
            screen.WaitForAssertion(() => Assert.DoesNotContain("port forward", screen.Find(".status-bar-widgets").TextContent));
            // A cluster never opened before starts without the tabs of the one left.
            screen.WaitForAssertion(() => Assert.Empty(screen.FindComponents<ManifestEditor>()));

            SwitchTo("gone");
            // Switching to gone must fail with a banner naming it, and the banner's button
            // dismisses it.
            screen.WaitForAssertion(() => Assert.Contains("gone", screen.Find(".banner").TextContent), TimeSpan.FromSeconds(20));
            screen.Find(".banner button").Click();
            screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".banner")));

            // Close Cluster in the same dropdown returns to the base URI.
            SwitchTo("Close Cluster");
            screen.WaitForAssertion(() => Assert.Equal(navigation.BaseUri, navigation.Uri), TimeSpan.FromSeconds(10));
        }
        finally { Environment.SetEnvironmentVariable("KUBECONFIG", kubeconfig); }
    }

    [Fact]
    public void The_namespace_is_chosen_in_the_header_and_the_breadcrumb_and_the_server_entry_opens_the_nodes()
    {
        var screen = Opened();
        Node(screen, "Pods").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("web-6d8f7c9b5-x2k9p", screen.Markup), TimeSpan.FromSeconds(10));

        // The header has two dropdowns, and leaving out the project one picks the namespace
        // chooser.
        screen.Find(".main-toolbar-start .header-dropdown:not(.header-dropdown-project)").Click();
        // Choosing monitoring replaces the list: its prometheus pods appear and the web pod goes.
        Line(screen, "monitoring").Click();
        screen.WaitForAssertion(() => Assert.Contains("prometheus-", screen.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("web-6d8f7c9b5-x2k9p", screen.Markup);
        // The breadcrumb's namespace entry offers All namespaces, which brings both back.
        screen.Find("#namespace").Click();
        Line(screen, "All namespaces").Click();
        screen.WaitForAssertion(() => Assert.Contains("web-6d8f7c9b5-x2k9p", screen.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("prometheus-", screen.Markup);

        // The server entry's popup shows the cluster's version and has a line that opens the nodes
        // list.
        screen.Find("#cluster-server").Click();
        Assert.Contains("v1.31.0", screen.WaitForElement(".popup").TextContent);
        Line(screen, "Open Nodes").Click();
        screen.WaitForAssertion(() => Assert.Contains("node-a", screen.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task The_keys_make_a_resource_open_a_file_and_delete_open_or_show_the_menu_of_a_row()
    {
        // The file dialog replacement returns this two-document file when Ctrl+O asks for one.
        Picked.Path = Path.Combine(_folder, "two.yaml");
        File.WriteAllText(Picked.Path, "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: first\n---\napiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: second\n");
        var screen = Opened();
        // Sends Ctrl plus the key straight to the screen's Press handler on the renderer's
        // dispatcher.
        Task Press(string key) => screen.InvokeAsync(() => screen.Instance.Press(new KeyboardEventArgs { Key = key, CtrlKey = true }));

        // Ctrl+N offers kinds to create, and the partial search is enough to list
        // PersistentVolumeClaim. Choosing it opens an editor with a manifest of that kind.
        await Press("n");
        screen.WaitForElement(".popup-search input").Input("persistentvolumecl");
        screen.WaitForAssertion(() => Line(screen, "PersistentVolumeClaim").Click(), TimeSpan.FromSeconds(10));
        screen.WaitForAssertion(() => Assert.Contains("kind: PersistentVolumeClaim", screen.FindComponent<ManifestEditor>().Instance.Yaml), TimeSpan.FromSeconds(10));
        // Ctrl+O opens the picked file, and some open editor must hold its second document.
        await Press("o");
        screen.WaitForAssertion(() => Assert.Contains(screen.FindComponents<ManifestEditor>(), editor => editor.Instance.Yaml.Contains("name: second")), TimeSpan.FromSeconds(10));

        Node(screen, "Pods").DoubleClick();
        // A single click selects db-0, so the grid's key handlers act on it.
        Row(screen, "db-0").Click();
        // Delete asks for a confirmation that names the pod, and Cancel keeps the pod.
        screen.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "Delete" });
        screen.WaitForAssertion(() => Assert.Contains("db-0", screen.Find("[role=dialog],[role=alertdialog]").TextContent));
        screen.FindAll("[role=dialog] button,[role=alertdialog] button").First(button => button.TextContent.Trim() == "Cancel").Click();
        // The ContextMenu key opens the row's menu, Escape closes it, and Enter opens the row's
        // manifest.
        screen.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "ContextMenu" });
        screen.WaitForAssertion(() => Line(screen, "Forward Port…"));
        screen.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        screen.Find("[role=grid]").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        screen.WaitForAssertion(() => Assert.Contains(screen.FindComponents<ManifestEditor>(), editor => editor.Instance.Yaml.Contains("name: db-0")), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void The_tree_opens_the_timeline_marking_now_and_a_file_and_collapses_every_branch()
    {
        Picked.Path = Path.Combine(_folder, "one.yaml");
        File.WriteAllText(Picked.Path, "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: only\n");
        var screen = Opened();

        // The timeline must show a BackOff event and a marker for the current time.
        Node(screen, "Timeline").DoubleClick();
        screen.WaitForAssertion(() => Assert.Contains("BackOff", screen.Markup), TimeSpan.FromSeconds(20));
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".time-lanes-now")));
        // The open-file action uses Picked, which here holds a single-document file.
        screen.Find("[data-action=open-file]").Click();
        screen.WaitForAssertion(() => Assert.Contains("name: only", screen.FindComponent<ManifestEditor>().Instance.Yaml), TimeSpan.FromSeconds(10));
        // After collapse-all the Pods node is no longer drawn, because its branch is closed.
        screen.Find("[data-action=collapse-all]").Click();
        screen.WaitForAssertion(() => Assert.DoesNotContain(screen.FindAll("[role=treeitem] .tree-node-label"), label => label.TextContent.Trim() == "Pods"));
    }

    [Fact]
    public void Log_tabs_switch_and_close_a_workload_log_is_saved_merged_and_a_search_without_a_match_says_so()
    {
        // The log download is written to this path through PickedFile.SaveAsync.
        Picked.Path = Path.Combine(_folder, "web.log");
        var screen = Opened();
        // Finds a header tab by its label text. First throws when no tab matches.
        AngleSharp.Dom.IElement Tab(string label) => screen.FindAll(".header-tab").First(tab => tab.QuerySelector(".header-tab-label")?.TextContent.Trim() == label);
        void OpenTheLogOf(string kind, string name)
        {
            Node(screen, kind).DoubleClick();
            // Retried until the named row is listed, then the row's context menu is opened.
            screen.WaitForAssertion(() => screen.FindAll("[role=row]").First(row => row.QuerySelector(".resource-table-name")?.TextContent.Trim() == name).ContextMenu(), TimeSpan.FromSeconds(10));
            // The first call waits until the Logs line is shown, and the click then runs on the
            // renderer's dispatcher.
            Line(screen, "Logs");
            screen.InvokeAsync(() => Line(screen, "Logs").Click());
        }

        OpenTheLogOf("Deployments", "web");
        OpenTheLogOf("Pods", "db-0");
        // The log opened last is the selected tab.
        screen.WaitForAssertion(() => Assert.Equal("true", Tab("db-0").GetAttribute("aria-selected")));
        Tab("Deployment/web").Click();
        screen.WaitForAssertion(() => Assert.Equal("true", Tab("Deployment/web").GetAttribute("aria-selected")));
        // Closing db-0 leaves only the workload's tab.
        Tab("db-0").QuerySelector(".tab-close")!.Click();
        screen.WaitForAssertion(() => Assert.Single(screen.FindAll(".header-tab")));

        // The workload log must hold the request lines of both its pods.
        screen.WaitForAssertion(() => Assert.Contains("GET /products", screen.Find(".log-view").TextContent), TimeSpan.FromSeconds(10));
        screen.WaitForAssertion(() => Assert.Contains("GET /cart", screen.Find(".log-view").TextContent), TimeSpan.FromSeconds(10));
        // The downloaded file must contain both pods' lines as shown, each starting with the end
        // of a pod name, such as x2k9p from web-6d8f7c9b5-x2k9p.
        screen.Find(".log-view [data-action=download]").Click();
        screen.WaitForAssertion(() =>
        {
            var saved = File.ReadAllText(Picked.Path);
            Assert.Contains("q7m4t GET /cart 200 8ms", saved);
            Assert.Contains("x2k9p GET /products 200 12ms", saved);
        }, TimeSpan.FromSeconds(10));

        // Ctrl+F on the log view opens its search. A query with no match must report a total of 0
        // and say No results.
        screen.Find(".log-view").KeyDown(new KeyboardEventArgs { Key = "f", CtrlKey = true });
        screen.WaitForElement(".log-view-search input").Input("no such line");
        screen.WaitForAssertion(() => Assert.Equal("0", screen.Find(".log-view-search").GetAttribute("data-total")), TimeSpan.FromSeconds(5));
        Assert.Contains("No results", screen.Find(".log-view-search").TextContent);
    }

    [Fact]
    public void The_log_defaults_chosen_in_the_settings_dialog_are_kept_and_a_newly_opened_log_starts_with_them()
    {
        var closed = false;
        // The settings pages are rendered alone, and closed turns true when OnClose is raised.
        var settings = Render<TelnerixSettingsPages>(parameters => parameters.Add(pages => pages.OnClose, () => closed = true));
        var logs = Services.GetRequiredService<IStringLocalizer<TelnerixSettingsPages>>()["TelnerixSettingsPages_Logs"].Value;
        settings.WaitForAssertion(() => settings.FindAll("[role=treeitem]").Single(item => item.TextContent.Contains(logs)).Click());
        // Soft wrap and timestamps are both switched on before OK saves and closes.
        settings.Find("[data-field=soft-wrap] .checkbox-row").Click();
        settings.Find("[data-field=timestamps] .checkbox-row").Click();
        var ok = Services.GetRequiredService<IStringLocalizer<SettingsDialog>>()["SettingsDialog_Ok"].Value;
        settings.FindAll("button").Single(button => button.TextContent.Trim() == ok).Click();
        settings.WaitForAssertion(() => Assert.True(closed));

        // The screen opens only after the settings were saved, so a newly opened log must start
        // from them.
        var screen = Opened();
        Node(screen, "Pods").DoubleClick();
        // The usage read on the table's first showing draws its rows and menu again: a click is tried again on the new ones.
        AtRow(screen, "db-0", row => row.ContextMenu());
        screen.WaitForAssertion(() => Line(screen, "Logs").Click());
        // Both toggles must show as pressed in the new log view.
        screen.WaitForAssertion(() => Assert.Equal("true", screen.Find(".log-view [data-action=soft-wrap]").GetAttribute("aria-pressed")), TimeSpan.FromSeconds(10));
        Assert.Equal("true", screen.Find(".log-view [data-action=timestamps]").GetAttribute("aria-pressed"));
    }

    [Fact]
    public void A_pods_table_shows_its_usage_at_once_and_a_rows_menu_copies_its_manifest()
    {
        // The clipboard module's writeText call is answered with true and recorded, so its
        // argument can be checked.
        var clipboard = JSInterop.SetupModule("./_content/Jalronor.Sdk.Ui/clipboard.js");
        clipboard.Setup<bool>("writeText", _ => true).SetResult(true);
        var screen = Opened();

        Node(screen, "Pods").DoubleClick();
        // A CPU value must be in the table on its first showing.
        screen.WaitForElement(".resource-table-cpu .resource-table-value", TimeSpan.FromSeconds(10));
        AtRow(screen, "db-0", row => row.ContextMenu());
        screen.WaitForAssertion(() => Line(screen, "Copy").Click());
        screen.WaitForAssertion(() => Line(screen, "YAML").Click());
        // The single writeText call must have received the pod's YAML.
        screen.WaitForAssertion(() => Assert.Contains("name: db-0", (string)clipboard.Invocations["writeText"].Single().Arguments[0]!), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task The_manifest_editor_deletes_its_resource_and_opens_a_workloads_metrics()
    {
        var screen = Opened();
        // A deployment is first created through the dispatcher, and a null Refusal means it was
        // accepted.
        Assert.Null((await Dispatcher.SendAsync(new ZenvoMex.Application.Resources.CreateResourceFromManifest { Context = TheCluster.Context, Namespace = "shop", Yaml = "apiVersion: apps/v1\nkind: Deployment\nmetadata:\n  name: short-lived\n" })).Refusal);

        Node(screen, "Deployments").DoubleClick();
        AtRow(screen, "short-lived", row => row.DoubleClick());
        screen.WaitForElement(".manifest-editor [data-action=delete]", TimeSpan.FromSeconds(10)).Click();
        screen.WaitForElement("[data-action=confirm]").Click();
        // No row or tab may still name the deleted deployment.
        screen.WaitForAssertion(() => Assert.DoesNotContain(screen.FindAll("[role=row],[role=tab]"), each => each.TextContent.Contains("short-lived")), TimeSpan.FromSeconds(10));

        Node(screen, "Deployments").DoubleClick();
        AtRow(screen, "web", row => row.DoubleClick());
        // The editor's metrics action opens a page titled with the workload's name.
        screen.WaitForElement(".manifest-editor [data-action=metrics]", TimeSpan.FromSeconds(10)).Click();
        screen.WaitForAssertion(() => Assert.Contains("Metrics: web", screen.Markup), TimeSpan.FromSeconds(10));
    }

    /// <summary>The open popup's line labelled <paramref name="label"/>.</summary>
    static AngleSharp.Dom.IElement Line(IRenderedComponent<ClusterScreen> screen, string label) =>
        screen.WaitForElements(".popup-line-label").First(line => line.TextContent.Trim() == label).Closest("[role]")!;

    /// <summary>The table's row that names <paramref name="name"/>, once it is listed.</summary>
    static AngleSharp.Dom.IElement Row(IRenderedComponent<ClusterScreen> screen, string name)
    {
        // row stays null until a matching row is listed. First throws in the meantime, so
        // WaitForAssertion retries for up to 10 seconds.
        AngleSharp.Dom.IElement? row = null;
        screen.WaitForAssertion(() => row = screen.FindAll("[role=row]").First(each => each.TextContent.Contains(name)), TimeSpan.FromSeconds(10));
        return row!;
    }

    /// <summary>Does <paramref name="act"/> to the row that names <paramref name="name"/>, again where the table was drawn anew in between.</summary>
    static void AtRow(IRenderedComponent<ClusterScreen> screen, string name, Action<AngleSharp.Dom.IElement> act)
    {
        // Waits for the row with the longer timeout, then looks it up again inside each retry, so
        // the action hits the current element after a redraw.
        Row(screen, name);
        screen.WaitForAssertion(() => act(Row(screen, name)));
    }

    /// <summary>The button that reads <paramref name="label"/>.</summary>
    static AngleSharp.Dom.IElement Button(IRenderedComponent<ClusterScreen> screen, string label) =>
        screen.FindAll("button").First(button => button.TextContent.Trim() == label);

    /// <summary>The resources tree's entry labelled <paramref name="label"/>.</summary>
    static AngleSharp.Dom.IElement Node(IRenderedComponent<ClusterScreen> screen, string label) =>
        screen.FindAll("[role=treeitem]").First(node => node.QuerySelector(".tree-node-label")?.TextContent.Trim() == label);

    /// <summary>
    /// There is nothing to prepare before a test.
    /// </summary>
    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    /// <summary>Some of the program's services only dispose asynchronously.</summary>
    async Task IAsyncLifetime.DisposeAsync()
    {
        // The test context and its services are disposed before the folder is deleted.
        await DisposeAsync();
        Directory.Delete(_folder, recursive: true);
    }

    /// <summary>
    /// Hands every service this test's temporary folder.
    /// </summary>
    sealed record Folder(string Path) : IAppDataFolder;

    /// <summary>Stands in for the file dialog: the user picks <see cref="Path"/>.</summary>
    internal sealed class PickedFile : IFileDialogs
    {
        public string? Path { get; set; }

        /// <summary>
        /// Returns the picked path whatever file kinds are asked for, or null while no path is set.
        /// </summary>
        public Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken) => Task.FromResult<string?>(Path);

        public async Task<string?> SaveAsync(string suggestedName, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken)
        {
            // Without a picked path the call acts like a dismissed dialog: nothing is written and
            // null is returned.
            if (Path is null) return null;
            // The file is created or overwritten, filled by the caller's writer and closed before
            // the path is returned, so the test can read it at once.
            await using (var file = File.Create(Path)) await write(file, cancellationToken);
            return Path;
        }
    }

    /// <summary>Stands in for the browser: keeps the addresses it is asked to open.</summary>
    sealed class OpenedLinks : IExternalLinks
    {
        /// <summary>
        /// Addresses in the order they were opened.
        /// </summary>
        public List<Uri> Opened { get; } = [];

        public Task OpenAsync(Uri address, CancellationToken cancellationToken)
        {
            Opened.Add(address);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Registered as the IExternalLinks singleton, so tests can read what the screen opened.
    /// </summary>
    readonly OpenedLinks Browser = new();

    /// <summary>
    /// Registered as IFileDialogs. Tests set Path before the screen asks for a file.
    /// </summary>
    readonly PickedFile Picked = new();

    /// <summary>Stands in for the window's lifetime: the test's window is never closed.</summary>
    sealed class StaysOpen : IDesktopLifetime
    {
        public void Quit()
        {
        }

        /// <summary>
        /// Every close request is answered with false.
        /// </summary>
        public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) => Task.FromResult(false);

        /// <summary>
        /// The guard is not kept, so it is never called. The CancellationTokenSource only serves as
        /// the disposable to return.
        /// </summary>
        public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose) => new CancellationTokenSource();
    }
}

/// <summary>The Kubernetes API stand-in, one process for every test, found by the program through KUBECONFIG.</summary>
public sealed class TheCluster : IAsyncLifetime
{
    /// <summary>
    /// The context that every test opens the screen on.
    /// </summary>
    public const string Context = "stand-in";

    readonly string _folder = Directory.CreateTempSubdirectory("ui-tests-").FullName;
    Process? _server;

    public async Task InitializeAsync()
    {
        // The path to the API server's assembly comes from assembly metadata keyed KubernetesApi.
        // Single throws if that entry is missing or repeated.
        var dll = typeof(TheCluster).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(each => each.Key == "KubernetesApi").Value!;
        var kubeconfig = Path.Combine(_folder, "config");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        // The server gets port 0 and the kubeconfig path. The switching test later reads the
        // server address from that file.
        foreach (var each in new[] { dll, "--port", "0", "--kubeconfig", kubeconfig }) start.ArgumentList.Add(each);
        _server = Process.Start(start)!;
        // Startup gets 30 seconds, after which the read is cancelled and throws.
        using var waiting = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // Reads output lines until one starts with "listening on " or the output ends.
        while (await _server.StandardOutput.ReadLineAsync(waiting.Token) is { } line && !line.StartsWith("listening on ", StringComparison.Ordinal))
        {
        }

        // The remaining output is drained into Stream.Null, so the server never blocks on a full
        // output pipe.
        _ = _server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        // KUBECONFIG is set only once the server is listening, so every test class built after
        // this finds the cluster.
        Environment.SetEnvironmentVariable("KUBECONFIG", kubeconfig);
    }

    public async Task DisposeAsync()
    {
        // Kills the server along with any child processes and waits for it to exit before its
        // folder is removed.
        _server!.Kill(entireProcessTree: true);
        await _server.WaitForExitAsync();
        _server.Dispose();
        Directory.Delete(_folder, recursive: true);
    }
}

/// <summary>
/// Binds the fixture to the collection named after TheCluster, so the tests share one server. Tests
/// in one collection do not run in parallel, which matters because KUBECONFIG is process-wide and
/// one test changes it.
/// </summary>
[CollectionDefinition(nameof(TheCluster))]
public sealed class TheClusterCollection : ICollectionFixture<TheCluster>;
