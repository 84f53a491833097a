// Keeps a shift-click on a sortable header (which adds the column to the sort) from selecting
// the text of the header row.
const kept = new WeakMap();

export function keep(button) {
    if (!button || kept.has(button)) return;
    const onDown = event => {
        if (event.shiftKey || event.detail > 1) event.preventDefault();
    };
    button.addEventListener("mousedown", onDown);
    kept.set(button, onDown);
}

export function release(button) {
    const onDown = button && kept.get(button);
    if (!onDown) return;
    button.removeEventListener("mousedown", onDown);
    kept.delete(button);
}
