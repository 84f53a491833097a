// The keyboard tables of ClusterOverview.razor.cs and ClusterTimeline.razor.cs: keeps the keys
// the table answers from scrolling the page, and scrolls the active row into view. The overview
// calls reveal(table): its active row is drawn. The timeline virtualizes its rows and calls
// reveal(table, place, rowHeight): the row may not be drawn yet, so it is scrolled to by place.
const kept = new WeakMap();
const KEYS = ["ArrowDown", "ArrowUp", "Home", "End", "PageUp", "PageDown", " "];

export function keep(table) {
    if (!table || kept.has(table)) return;
    const onKey = event => {
        if (KEYS.includes(event.key) && !event.ctrlKey && !event.metaKey && !event.altKey) event.preventDefault();
    };
    table.addEventListener("keydown", onKey);
    kept.set(table, onKey);
}

function scroller(element) {
    for (let at = element; at; at = at.parentElement) {
        const overflow = getComputedStyle(at).overflowY;
        if ((overflow === "auto" || overflow === "scroll") && at.scrollHeight > at.clientHeight) return at;
    }
    return element;
}

export function reveal(table, place, rowHeight) {
    if (!table) return;
    if (typeof place === "number" && place >= 0 && rowHeight > 0) {
        const box = scroller(table);
        const header = table.querySelector("[role=row]");
        const head = header ? header.getBoundingClientRect().height : 0;
        const top = (box === table ? 0 : table.offsetTop) + head + place * rowHeight;
        if (top - head < box.scrollTop) box.scrollTop = top - head;
        else if (top + rowHeight > box.scrollTop + box.clientHeight) box.scrollTop = top + rowHeight - box.clientHeight;
        return;
    }
    const id = table.getAttribute("aria-activedescendant");
    const row = id ? document.getElementById(id) : null;
    if (row && table.contains(row)) row.scrollIntoView({ block: "nearest" });
}

export function release(table) {
    const onKey = table && kept.get(table);
    if (!onKey) return;
    table.removeEventListener("keydown", onKey);
    kept.delete(table);
}
