// Fill mode of a field group: the labels column takes the width of the widest label, so the
// controls of every row start on one edge and stretch to the end, for FieldGroup.razor.cs.
const filled = new WeakMap();

function measure(root) {
    const labels = root.querySelectorAll(".labelled-input > label");
    let widest = 0;
    for (const label of labels) {
        const range = document.createRange();
        range.selectNodeContents(label);
        widest = Math.max(widest, Math.ceil(range.getBoundingClientRect().width));
    }
    if (widest > 0 && !root.style.getPropertyValue("--field-group-label-width")) {
        root.style.setProperty("--field-group-label-width", `${widest}px`);
        root.dataset.filledWidth = "true";
    }
}

export function fill(root) {
    if (!root) return;
    release(root);
    root.classList.add("field-group-fill");
    measure(root);
    const observer = new ResizeObserver(() => {
        if (root.dataset.filledWidth === "true") {
            root.style.removeProperty("--field-group-label-width");
            delete root.dataset.filledWidth;
        }
        measure(root);
    });
    observer.observe(root);
    filled.set(root, observer);
}

export function release(root) {
    const observer = root && filled.get(root);
    if (!observer) return;
    observer.disconnect();
    filled.delete(root);
    if (root.dataset.filledWidth === "true") {
        root.style.removeProperty("--field-group-label-width");
        delete root.dataset.filledWidth;
    }
}
