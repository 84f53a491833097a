// Keeps Space on the checkbox square from scrolling the page; Checkbox.razor.cs toggles on it.
const kept = new WeakMap();

export function keep(box) {
    if (!box || kept.has(box)) return;
    const onKey = event => {
        if (event.key === " ") event.preventDefault();
    };
    box.addEventListener("keydown", onKey);
    kept.set(box, onKey);
}

export function release(box) {
    const onKey = box && kept.get(box);
    if (!onKey) return;
    box.removeEventListener("keydown", onKey);
    kept.delete(box);
}
