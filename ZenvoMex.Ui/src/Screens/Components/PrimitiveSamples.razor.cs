/*
 * Builds a static gallery of UI primitives by writing the render tree by hand, in nine sections.
 * Each section is a titled group holding a row or column of sample controls. Interactive samples
 * read private fields that live only as long as this component instance. Their callbacks write
 * those fields, and because each callback is created with this component as receiver, the
 * component re-renders and the new value flows back in as a parameter. Disabled samples either
 * take literal values or read a field owned by a live sample. Element ids and radio group names
 * are prefixed with Region so several instances can share one page.
 */
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using ZenvoMex.Ui.Components.Help;

namespace ZenvoMex.Ui.Screens.Components;

/// <summary>
/// Telnerix's own primitive samples: buttons, toolbar, stripe, status bar items, fields, checkboxes,
/// radio buttons, progress and feedback. Each group shows its members against one another, with static
/// copies for the disabled and error states so the whole surface is visible at once. None of the values
/// are persisted; there is no real handler behind any of them, so they exist purely to look at.
/// </summary>
public class PrimitiveSamples : ComponentBase
{
    /// <summary>
    /// Stamped as a valueless attribute on every plain element this component emits, including the
    /// raw span markup, so styles keyed to that attribute match them. Child components opened here
    /// do not receive it.
    /// </summary>
    private const string Scope = "b-0e7rj2ehp1";

    /// <summary>
    /// Supplies every visible string. The container sets it before the first render, which is why
    /// the null-forgiving default is never read. For a key with no resource, IStringLocalizer
    /// returns the key name itself as Value.
    /// </summary>
    [Inject]
    private IStringLocalizer<ComponentsScreen> Text { get; set; } = null!;

    /// <summary>
    /// Only used by the Help sample, to build its click handler.
    /// </summary>
    [Inject]
    private Jalronor.Sdk.Desktop.Ui.Components.Help.HelpTopics Topics { get; set; } = null!;

    /// <summary>
    /// Which region this sample occupies, disambiguating the input id it stamps. Every region renders its
    /// own copy of the same fields at once, so without this their `id`s (now always set, for the
    /// accessibility gate) all collide and every `<label for>` matches the first field that shares the
    /// id; the tooltip then sits over one of those inputs and reads as anchored to the wrong field.
    /// </summary>
    [Parameter, EditorRequired] public required string Region { get; set; }

    /// <summary>
    /// Each toggle flag here is flipped by one sample's OnClick and read back as that sample's
    /// Toggled, Selected or Expanded parameter on the next render. The initial values decide which
    /// samples start in the on state.
    /// </summary>
    private bool _following = true;
    private bool _breadcrumbSelected = true;
    private bool _widgetPressed;
    private bool _resources = true;
    private bool _logs;
    /// <summary>
    /// Shared by the editable replicas field and its disabled copy. Typing into the first field
    /// updates the disabled one on the re-render that follows.
    /// </summary>
    private string _replicas = "3";
    /// <summary>
    /// Starts as "-1" so the error sample shows a bad-looking value next to its message. The Error
    /// text is passed unconditionally, so it shows whatever the value becomes.
    /// </summary>
    private string _invalid = "-1";
    private string _search = "kind";
    private bool _askBeforeRestart = true;
    private bool _askBeforeDiscard;
    /// <summary>
    /// Index of the selected radio: 0, 1 or 2. Each radio is Checked when this equals its own
    /// index, so exactly one is checked at a time.
    /// </summary>
    private int _propagation;

    /// <summary>
    /// Every OpenElement or OpenComponent is matched by a Close call in strict nesting order. Each
    /// section closes its inner row div and then the section itself. A missing or extra Close
    /// shifts every later section into the wrong parent. The literal sequence numbers are what the
    /// renderer's diff uses to pair frames between renders, so each call site keeps its own fixed
    /// number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Buttons
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "components-group");
        builder.AddAttribute(2, "data-buttons");
        // Adds the scope attribute with no value, as a bare HTML attribute.
        builder.AddAttribute(3, Scope);
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "components-group-title");
        builder.AddAttribute(6, Scope);
        // Uses .Value to pass the plain string rather than the LocalizedString object.
        builder.AddContent(7, Text["Components_Buttons"].Value);
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "components-row");
        builder.AddAttribute(11, Scope);

        // None of these buttons gets an OnClick, so clicking them changes nothing.
        builder.OpenComponent<Button>(12);
        builder.AddComponentParameter(13, "Label", Text["Components_Button_Primary"].Value);
        builder.AddComponentParameter(14, "Variant", ButtonVariant.Primary);
        builder.CloseComponent();

        builder.OpenComponent<Button>(16);
        builder.AddComponentParameter(17, "Label", Text["Components_Button_Secondary"].Value);
        builder.CloseComponent();

        // Same labels and variants as the two buttons above, with Disabled added, so each enabled
        // and disabled pair sits side by side.
        builder.OpenComponent<Button>(19);
        builder.AddComponentParameter(20, "Label", Text["Components_Button_Primary"].Value);
        builder.AddComponentParameter(21, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(22, "Disabled", true);
        builder.CloseComponent();

        builder.OpenComponent<Button>(24);
        builder.AddComponentParameter(25, "Label", Text["Components_Button_Secondary"].Value);
        builder.AddComponentParameter(26, "Disabled", true);
        builder.CloseComponent();

        builder.OpenComponent<Link>(28);
        builder.AddComponentParameter(29, "Label", Text["Components_Link"].Value);
        builder.CloseComponent();

        builder.OpenComponent<Help>(31);
        builder.AddComponentParameter(32, "Label", Text["Components_Help"].Value);
        // HelpFor is called on every render, and the delegate it returns becomes the click
        // handler. Creating the callback with this as receiver also re-renders this component
        // after each click.
        builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create(this, Topics.HelpFor(TelnerixHelp.Kubernetes)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Toolbar
        builder.OpenElement(35, "section");
        builder.AddAttribute(36, "class", "components-group");
        builder.AddAttribute(37, "data-toolbar");
        builder.AddAttribute(38, Scope);
        builder.OpenElement(39, "h3");
        builder.AddAttribute(40, "class", "components-group-title");
        builder.AddAttribute(41, Scope);
        builder.AddContent(42, Text["Components_Toolbar"].Value);
        builder.CloseElement();
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "components-row components-toolbar");
        builder.AddAttribute(46, Scope);

        builder.OpenComponent<ToolbarButton>(47);
        builder.AddComponentParameter(48, "Icon", "general/search");
        builder.AddComponentParameter(49, "Label", Text["Components_Toolbar_Search"].Value);
        builder.CloseComponent();

        builder.OpenComponent<ToolbarSeparator>(51);
        builder.CloseComponent();

        builder.OpenComponent<ToolbarButton>(53);
        builder.AddComponentParameter(54, "Icon", "general/search");
        builder.AddComponentParameter(55, "Label", Text["Components_Toolbar_Follow"].Value);
        builder.AddComponentParameter(56, "Toggled", _following);
        // The lambda only flips the flag. The EventCallback's receiver then triggers a re-render,
        // which passes the new _following value back as Toggled.
        builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create(this, () => _following = !_following));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Stripe
        builder.OpenElement(59, "section");
        builder.AddAttribute(60, "class", "components-group");
        builder.AddAttribute(61, "data-stripe");
        builder.AddAttribute(62, Scope);
        builder.OpenElement(63, "h3");
        builder.AddAttribute(64, "class", "components-group-title");
        builder.AddAttribute(65, Scope);
        builder.AddContent(66, Text["Components_Stripe"].Value);
        builder.CloseElement();
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "components-stripe");
        builder.AddAttribute(70, Scope);

        builder.OpenComponent<StripeButton>(71);
        builder.AddComponentParameter(72, "Icon", "general/search");
        builder.AddComponentParameter(73, "Label", Text["Components_Stripe_Resources"].Value);
        builder.AddComponentParameter(74, "Selected", _resources);
        // The two stripe buttons toggle independently, so both, one or neither can be selected at
        // once.
        builder.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create(this, () => _resources = !_resources));
        builder.CloseComponent();

        builder.OpenComponent<StripeButton>(77);
        builder.AddComponentParameter(78, "Icon", "general/search");
        builder.AddComponentParameter(79, "Label", Text["Components_Stripe_Logs"].Value);
        builder.AddComponentParameter(80, "Selected", _logs);
        builder.AddComponentParameter(81, "OnClick", EventCallback.Factory.Create(this, () => _logs = !_logs));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Status bar items
        builder.OpenElement(83, "section");
        builder.AddAttribute(84, "class", "components-group");
        builder.AddAttribute(85, "data-status-bar-items");
        builder.AddAttribute(86, Scope);
        builder.OpenElement(87, "h3");
        builder.AddAttribute(88, "class", "components-group-title");
        builder.AddAttribute(89, Scope);
        builder.AddContent(90, Text["Components_StatusBar"].Value);
        builder.CloseElement();
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "components-row components-status-bar");
        builder.AddAttribute(94, Scope);

        // A breadcrumb with no Expanded or OnClick, so it stays in one fixed state and ignores
        // clicks.
        builder.OpenComponent<StatusBarItem>(95);
        builder.AddComponentParameter(96, "Kind", StatusBarItemKind.Breadcrumb);
        builder.AddComponentParameter(97, "Text", Text["Components_StatusBar_Context"].Value);
        builder.CloseComponent();

        builder.OpenComponent<StatusBarItem>(99);
        builder.AddComponentParameter(100, "Kind", StatusBarItemKind.Breadcrumb);
        builder.AddComponentParameter(101, "Text", Text["Components_StatusBar_Namespace"].Value);
        builder.AddComponentParameter(102, "Expanded", _breadcrumbSelected);
        // Flips _breadcrumbSelected, which is fed back as Expanded. It starts true, so this crumb
        // first renders expanded.
        builder.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create(this, () => _breadcrumbSelected = !_breadcrumbSelected));
        builder.CloseComponent();

        // No Kind is passed, so this item uses whatever default StatusBarItem has. It toggles
        // _widgetPressed, which starts false.
        builder.OpenComponent<StatusBarItem>(105);
        builder.AddComponentParameter(106, "Text", Text["Components_StatusBar_Version"].Value);
        builder.AddComponentParameter(107, "Expanded", _widgetPressed);
        builder.AddComponentParameter(108, "OnClick", EventCallback.Factory.Create(this, () => _widgetPressed = !_widgetPressed));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Fields
        builder.OpenElement(110, "section");
        builder.AddAttribute(111, "class", "components-group");
        builder.AddAttribute(112, "data-fields");
        builder.AddAttribute(113, Scope);
        builder.OpenElement(114, "h3");
        builder.AddAttribute(115, "class", "components-group-title");
        builder.AddAttribute(116, Scope);
        builder.AddContent(117, Text["Components_Fields"].Value);
        builder.CloseElement();
        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "components-fields");
        builder.AddAttribute(121, Scope);

        builder.OpenElement(122, "label");
        builder.AddAttribute(123, "class", "components-field-label");
        // The label's for and the field's Id are built from the same suffix. For example, with
        // Region "left", both become "left-replicas", which ties this label to this field only.
        builder.AddAttribute(124, "for", Region + "-replicas");
        builder.AddAttribute(125, Scope);
        builder.AddContent(126, Text["Components_Field_Label"].Value);
        builder.CloseElement();
        builder.OpenComponent<TextField>(128);
        // Must stay identical to the for value above. Changing one without the other detaches the
        // label from its input.
        builder.AddComponentParameter(129, "Id", Region + "-replicas");
        builder.AddComponentParameter(130, "Label", Text["Components_Field_Label_Name"].Value);
        builder.AddComponentParameter(131, "Hint", Text["Components_Field_Hint"].Value);
        builder.AddComponentParameter(132, "Value", _replicas);
        builder.AddComponentParameter(133, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _replicas = value));
        builder.CloseComponent();

        builder.OpenElement(135, "label");
        builder.AddAttribute(136, "class", "components-field-label");
        builder.AddAttribute(137, "for", Region + "-replicas-invalid");
        builder.AddAttribute(138, Scope);
        builder.AddContent(139, Text["Components_Field_Label"].Value);
        builder.CloseElement();
        builder.OpenComponent<TextField>(141);
        builder.AddComponentParameter(142, "Id", Region + "-replicas-invalid");
        builder.AddComponentParameter(143, "Label", Text["Components_Field_Label_Name"].Value);
        // Unlike the first field, this one gets Error instead of Hint and binds its own field, so
        // editing it never affects the other samples.
        builder.AddComponentParameter(144, "Error", Text["Components_Field_Error"].Value);
        builder.AddComponentParameter(145, "Value", _invalid);
        builder.AddComponentParameter(146, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _invalid = value));
        builder.CloseComponent();

        builder.OpenElement(148, "label");
        builder.AddAttribute(149, "class", "components-field-label");
        builder.AddAttribute(150, "for", Region + "-replicas-disabled");
        builder.AddAttribute(151, Scope);
        builder.AddContent(152, Text["Components_Field_Label"].Value);
        builder.CloseElement();
        builder.OpenComponent<TextField>(154);
        builder.AddComponentParameter(155, "Id", Region + "-replicas-disabled");
        builder.AddComponentParameter(156, "Label", Text["Components_Field_Label_Name"].Value);
        // The disabled copy reads _replicas but has no ValueChanged, so it shows only what the
        // first field last wrote.
        builder.AddComponentParameter(157, "Value", _replicas);
        builder.AddComponentParameter(158, "Disabled", true);
        builder.CloseComponent();

        // An empty span stands in the label slot that precedes each of the three text fields. This
        // keeps the search field in the same label-then-field sequence. The Scope name is
        // concatenated in as a bare attribute, because raw markup bypasses AddAttribute.
        builder.AddMarkupContent(159, "<span class=\"components-field-label\" " + Scope + "></span>");
        builder.OpenComponent<SearchField>(160);
        builder.AddComponentParameter(161, "Label", Text["Components_Search_Placeholder"].Value);
        builder.AddComponentParameter(162, "Placeholder", Text["Components_Search_Placeholder"].Value);
        builder.AddComponentParameter(163, "Value", _search);
        builder.AddComponentParameter(164, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Checkboxes
        builder.OpenElement(166, "section");
        builder.AddAttribute(167, "class", "components-group");
        builder.AddAttribute(168, "data-checkboxes");
        builder.AddAttribute(169, Scope);
        builder.OpenElement(170, "h3");
        builder.AddAttribute(171, "class", "components-group-title");
        builder.AddAttribute(172, Scope);
        builder.AddContent(173, Text["Components_Checkboxes"].Value);
        builder.CloseElement();
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "components-checkboxes");
        builder.AddAttribute(177, Scope);

        builder.OpenComponent<Checkbox>(178);
        builder.AddComponentParameter(179, "Label", Text["Components_Checkbox_Restart"].Value);
        builder.AddComponentParameter(180, "Checked", _askBeforeRestart);
        builder.AddComponentParameter(181, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _askBeforeRestart = value));
        builder.CloseComponent();

        builder.OpenComponent<Checkbox>(183);
        builder.AddComponentParameter(184, "Label", Text["Components_Checkbox_Discard"].Value);
        builder.AddComponentParameter(185, "Checked", _askBeforeDiscard);
        builder.AddComponentParameter(186, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _askBeforeDiscard = value));
        builder.CloseComponent();

        builder.OpenComponent<Checkbox>(188);
        builder.AddComponentParameter(189, "Label", Text["Components_Checkbox_Restart"].Value);
        // The disabled checkboxes take literal Checked values rather than fields, one on and one
        // off. They never change.
        builder.AddComponentParameter(190, "Checked", true);
        builder.AddComponentParameter(191, "Disabled", true);
        builder.CloseComponent();

        builder.OpenComponent<Checkbox>(193);
        builder.AddComponentParameter(194, "Label", Text["Components_Checkbox_Discard"].Value);
        builder.AddComponentParameter(195, "Disabled", true);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Radio buttons
        builder.OpenElement(197, "section");
        builder.AddAttribute(198, "class", "components-group");
        builder.AddAttribute(199, "data-radios");
        builder.AddAttribute(200, Scope);
        builder.OpenElement(201, "h3");
        builder.AddAttribute(202, "class", "components-group-title");
        builder.AddAttribute(203, Scope);
        builder.AddContent(204, Text["Components_Radios"].Value);
        builder.CloseElement();
        builder.OpenElement(206, "div");
        builder.AddAttribute(207, "class", "components-radios");
        builder.AddAttribute(208, Scope);

        builder.OpenComponent<RadioButton>(209);
        // Every radio in this instance shares one name. Browsers group radio inputs by name, so
        // without the Region prefix the radios of different instances would join one group, and
        // checking one would uncheck the others.
        builder.AddComponentParameter(210, "Name", Region + "-propagation");
        builder.AddComponentParameter(211, "Label", Text["Components_Radio_Background"].Value);
        builder.AddComponentParameter(212, "Hint", Text["Components_Radio_Hint"].Value);
        // Checked is derived from _propagation, so selecting radio 1 sets it to 1. The next render
        // then passes false, true, false across the three radios.
        builder.AddComponentParameter(213, "Checked", _propagation == 0);
        builder.AddComponentParameter(214, "OnSelect", EventCallback.Factory.Create(this, () => _propagation = 0));
        builder.CloseComponent();

        builder.OpenComponent<RadioButton>(216);
        builder.AddComponentParameter(217, "Name", Region + "-propagation");
        builder.AddComponentParameter(218, "Label", Text["Components_Radio_Foreground"].Value);
        builder.AddComponentParameter(219, "Checked", _propagation == 1);
        builder.AddComponentParameter(220, "OnSelect", EventCallback.Factory.Create(this, () => _propagation = 1));
        builder.CloseComponent();

        builder.OpenComponent<RadioButton>(222);
        builder.AddComponentParameter(223, "Name", Region + "-propagation");
        builder.AddComponentParameter(224, "Label", Text["Components_Radio_Orphan"].Value);
        builder.AddComponentParameter(225, "Checked", _propagation == 2);
        builder.AddComponentParameter(226, "Disabled", true);
        builder.AddComponentParameter(227, "OnSelect", EventCallback.Factory.Create(this, () => _propagation = 2));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Progress
        builder.OpenElement(229, "section");
        builder.AddAttribute(230, "class", "components-group");
        builder.AddAttribute(231, "data-progress");
        builder.AddAttribute(232, Scope);
        builder.OpenElement(233, "h3");
        builder.AddAttribute(234, "class", "components-group-title");
        builder.AddAttribute(235, Scope);
        builder.AddContent(236, Text["Components_Progress"].Value);
        builder.CloseElement();
        builder.OpenElement(238, "div");
        builder.AddAttribute(239, "class", "components-progress");
        builder.AddAttribute(240, Scope);
        // Renders three bars at 0, 2 and 3 out of 3, which shows empty, two-thirds and full. The
        // same sequence numbers are repeated on each pass, which is how looped frames are written.
        foreach (var step in new[] { 0, 2, 3 })
        {
            builder.OpenComponent<ProgressBar>(241);
            // The cast and the 3d literal box these values as double rather than int. Component
            // parameters arrive as object, and a boxed int does not unbox to double.
            builder.AddComponentParameter(242, "Value", (double?)step);
            builder.AddComponentParameter(243, "Maximum", 3d);
            // The localizer indexer formats the resource with step and 3 as arguments. For step 2,
            // the label is built from 2 and 3.
            builder.AddComponentParameter(244, "Label", Text["Components_Progress_Label", step, 3].Value);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Feedback
        builder.OpenElement(246, "section");
        builder.AddAttribute(247, "class", "components-group");
        builder.AddAttribute(248, "data-feedback");
        builder.AddAttribute(249, Scope);
        builder.OpenElement(250, "h3");
        builder.AddAttribute(251, "class", "components-group-title");
        builder.AddAttribute(252, Scope);
        builder.AddContent(253, Text["Components_Feedback"].Value);
        builder.CloseElement();

        builder.OpenElement(255, "div");
        builder.AddAttribute(256, "class", "components-row");
        builder.AddAttribute(257, Scope);
        builder.OpenComponent<Loader>(258);
        builder.CloseComponent();
        builder.OpenComponent<Hint>(260);
        builder.AddComponentParameter(261, "Text", Text["Components_Hint"].Value);
        builder.CloseComponent();
        builder.OpenComponent<Tooltip>(263);
        builder.AddComponentParameter(264, "Text", Text["Components_Tooltip"].Value);
        // ChildContent is a fragment taking a TooltipTarget and returning a render fragment. The
        // inner builder, anchor, is a separate builder, so its sequence numbers form their own
        // range apart from the outer ones.
        builder.AddAttribute(265, "ChildContent", (RenderFragment<TooltipTarget>)(target => anchor =>
        {
            anchor.OpenComponent<Button>(266);
            anchor.AddComponentParameter(267, "Label", Text["Components_Tooltip_Anchor"].Value);
            anchor.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(269, "div");
        builder.AddAttribute(270, "class", "components-row");
        builder.AddAttribute(271, Scope);
        // Emits one icon per ProjectColor member, so adding a member to that enum adds an icon
        // here without any edit.
        foreach (var color in Enum.GetValues<ProjectColor>())
        {
            builder.OpenComponent<ProjectIcon>(272);
            builder.AddComponentParameter(273, "Initials", "Kq");
            builder.AddComponentParameter(274, "Color", color);
            builder.CloseComponent();
        }
        // One extra icon, at Large size in a single fixed color, for comparing size against the
        // default icons above.
        builder.OpenComponent<ProjectIcon>(275);
        builder.AddComponentParameter(276, "Initials", "Kq");
        builder.AddComponentParameter(277, "Color", ProjectColor.Violet);
        builder.AddComponentParameter(278, "Size", ProjectIconSize.Large);
        builder.CloseComponent();
        builder.CloseElement();

        // Closes the feedback section. The two row divs inside it were already closed after their
        // own contents.
        builder.CloseElement();
    }
}
