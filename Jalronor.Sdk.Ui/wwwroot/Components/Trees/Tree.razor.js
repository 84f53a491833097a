// Keeps the tree's keys from scrolling the page or opening the browser's find, and scrolls the
// active row into view, for Tree.razor.cs.
const kept = new WeakMap();
const MOVES = ["ArrowDown", "ArrowUp", "ArrowLeft", "ArrowRight", "Home", "End", " ", "PageUp", "PageDown"];

export function keep(tree, isMac) {
    if (!tree || kept.has(tree)) return;
    const onKey = event => {
        const command = isMac ? event.metaKey : event.ctrlKey;
        if (MOVES.includes(event.key) && !command && !event.altKey) {
            event.preventDefault();
        } else if (command && event.key.toLowerCase() === "f" && tree.dataset.find === "true") {
            event.preventDefault();
        }
    };
    tree.addEventListener("keydown", onKey);
    kept.set(tree, onKey);
}

export function reveal(tree, rowId) {
    const row = rowId ? document.getElementById(rowId) : null;
    if (!row || !tree?.contains(row)) return;
    // Only the tree's own box scrolls, never the page around it.
    const box = tree.getBoundingClientRect(), at = row.getBoundingClientRect();
    if (at.top < box.top) tree.scrollTop -= box.top - at.top;
    else if (at.bottom > box.bottom) tree.scrollTop += at.bottom - box.bottom;
}

export function release(tree) {
    const onKey = tree && kept.get(tree);
    if (!onKey) return;
    tree.removeEventListener("keydown", onKey);
    kept.delete(tree);
}
