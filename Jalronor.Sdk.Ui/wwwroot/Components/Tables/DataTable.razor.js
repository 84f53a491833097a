// Forwards the keys and clicks a grid answers (its data-keys and data-clicks) from its rows to
// DataTable.cs, preventing the browser's own reaction; moves focus to a row by id.
const kept = new WeakMap();

function rowOf(grid, target) {
    const row = target instanceof Element ? target.closest(".data-table-item[id]") : null;
    return row && grid.contains(row) ? row : null;
}

function keyName(event) {
    return event.key === " " ? "Space" : event.key;
}

export function keep(grid, self) {
    if (!grid) return;
    release(grid);
    const answers = attribute => (grid.getAttribute(attribute) || "").split(" ").filter(Boolean);
    const onKey = event => {
        if (event.ctrlKey || event.metaKey || event.altKey) return;
        const key = keyName(event);
        if (!answers("data-keys").includes(key)) return;
        const row = rowOf(grid, event.target);
        if (!row || event.target !== row) return;
        event.preventDefault();
        self.invokeMethodAsync("Pressed", row.id, key);
    };
    const onClick = event => {
        if (event.button !== 0 || !answers("data-clicks").includes("click")) return;
        const row = rowOf(grid, event.target);
        if (!row || event.target.closest("button, a, input, select, textarea, .table-cell-resize")) return;
        self.invokeMethodAsync("Clicked", row.id);
    };
    const onDouble = event => {
        if (!answers("data-clicks").includes("dblclick")) return;
        const row = rowOf(grid, event.target);
        if (!row || event.target.closest("button, a, input, select, textarea, .table-cell-resize")) return;
        event.preventDefault();
        window.getSelection()?.removeAllRanges();
        self.invokeMethodAsync("DoubleClicked", row.id);
    };
    grid.addEventListener("keydown", onKey);
    grid.addEventListener("click", onClick);
    grid.addEventListener("dblclick", onDouble);
    kept.set(grid, { onKey, onClick, onDouble });
}

export function focus(grid, rowId) {
    const row = rowId ? document.getElementById(rowId) : null;
    if (!row || !grid?.contains(row)) return;
    row.focus({ preventScroll: true });
    row.scrollIntoView({ block: "nearest" });
}

export function release(grid) {
    const entry = grid && kept.get(grid);
    if (!entry) return;
    grid.removeEventListener("keydown", entry.onKey);
    grid.removeEventListener("click", entry.onClick);
    grid.removeEventListener("dblclick", entry.onDouble);
    kept.delete(grid);
}
