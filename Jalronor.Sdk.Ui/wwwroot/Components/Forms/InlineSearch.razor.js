// The inline search bar: keeps Enter, F3 and Escape inside the bar from reaching the browser,
// and closes the bar (Close) on Escape in the area it searches, for InlineSearch.razor.cs.
const kept = new WeakMap();

export function keep(root, self) {
    if (!root) return;
    release(root);
    const onKey = event => {
        if (event.key === "F3" || event.key === "Escape"
            || (event.key === "Enter" && event.target instanceof HTMLInputElement)) {
            event.preventDefault();
        }
    };
    const area = root.parentElement;
    const onAreaKey = event => {
        if (event.key !== "Escape" || event.defaultPrevented || root.contains(event.target)) return;
        if (!root.isConnected) return;
        event.preventDefault();
        self.invokeMethodAsync("Close");
    };
    root.addEventListener("keydown", onKey);
    area?.addEventListener("keydown", onAreaKey);
    kept.set(root, { onKey, area, onAreaKey });
}

export function release(root) {
    const entry = root && kept.get(root);
    if (!entry) return;
    root.removeEventListener("keydown", entry.onKey);
    entry.area?.removeEventListener("keydown", entry.onAreaKey);
    kept.delete(root);
}
