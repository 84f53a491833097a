// Header tabs: keeps arrows and Home/End on a tab from scrolling the page, and focuses a tab by
// id, for HeaderTabs.razor.cs.
const kept = new WeakMap();

export function keep(list) {
    if (!list || kept.has(list)) return;
    const onKey = event => {
        if (!(event.target instanceof Element) || !event.target.closest("[role=tab]")) return;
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
