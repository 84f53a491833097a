// The cluster list of ClusterList.cs: keeps its navigation keys (and, when it has a menu, the
// context-menu key) from reaching the browser, and scrolls its active item into view.
const kept = new WeakMap();
const KEYS = ["ArrowDown", "ArrowUp", "ArrowLeft", "ArrowRight", "Home", "End", " "];

export function keep(list, hasMenu) {
    if (!list || kept.has(list)) return;
    const onKey = event => {
        if (event.ctrlKey || event.metaKey || event.altKey) return;
        if (KEYS.includes(event.key) || (hasMenu && (event.key === "ContextMenu" || (event.key === "F10" && event.shiftKey)))) {
            event.preventDefault();
        }
    };
    list.addEventListener("keydown", onKey);
    kept.set(list, onKey);
}

export function reveal(list) {
    const id = list?.getAttribute("aria-activedescendant");
    const item = id ? document.getElementById(id) : null;
    if (item && list.contains(item)) item.scrollIntoView({ block: "nearest", inline: "nearest" });
}
