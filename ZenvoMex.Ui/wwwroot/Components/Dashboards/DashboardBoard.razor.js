// Opens the board's metrics source dropdown (found by its id) for DashboardBoard.razor.cs, the
// way a person would: focus it and click it.
export function open(sourceId) {
    const box = sourceId ? document.getElementById(sourceId) : null;
    if (!box) return;
    const target = box.matches("button, [role=combobox], [tabindex]")
        ? box
        : box.querySelector("button, [role=combobox], [tabindex]") || box;
    target.scrollIntoView({ block: "nearest" });
    target.focus();
    target.click();
}
