// Editor tabs: keeps the browser from acting on the keys the tab list handles itself (arrows,
// Home/End, and the save and close shortcuts the list marks with data-save and data-close), and
// focuses a tab by id, for EditorTabs.razor.cs.
const kept = new WeakMap();

export function keep(list, isMac) {
    if (!list || kept.has(list)) return;
    const onKey = event => {
        if (!(event.target instanceof Element) || !event.target.closest("[role=tab]")) return;
        const command = isMac ? event.metaKey : event.ctrlKey;
        const key = event.key.toLowerCase();
        if (command && !event.altKey && !event.shiftKey) {
            if ((key === "s" && list.dataset.save === "true") || (key === "w" && list.dataset.close === "true")) {
                event.preventDefault();
            }
            return;
        }
        if (!event.ctrlKey && !event.metaKey && !event.altKey
            && ["ArrowLeft", "ArrowRight", "Home", "End"].includes(event.key)) {
            event.preventDefault();
        }
    };
    list.addEventListener("keydown", onKey);
    kept.set(list, onKey);
}

export function focus(list, tabId) {
    const tab = tabId ? document.getElementById(tabId) : null;
    if (!tab || !list?.contains(tab)) return;
    tab.focus();
    tab.scrollIntoView({ block: "nearest", inline: "nearest" });
}

export function release(list) {
    const onKey = list && kept.get(list);
    if (!onKey) return;
    list.removeEventListener("keydown", onKey);
    kept.delete(list);
}
