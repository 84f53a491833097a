// Column resizing by the grip at a header cell's edge, for TableCell.razor.cs: a drag reports
// the width it leaves (Dragged); fit measures the widest content of the column.
const kept = new WeakMap();

function cellOf(grip) {
    return grip.closest(".table-cell");
}

export function keep(grip, self, min = 60, max = 1200) {
    if (!grip) return;
    release(grip);
    const onDown = event => {
        if (event.button !== 0) return;
        const cell = cellOf(grip);
        if (!cell) return;
        event.preventDefault();
        event.stopPropagation();
        const startX = event.clientX;
        const startWidth = cell.getBoundingClientRect().width;
        let width = Math.round(startWidth);
        grip.setPointerCapture(event.pointerId);
        document.body.classList.add("resizing-columns");
        const onMove = move => {
            width = Math.round(Math.min(max, Math.max(min, startWidth + move.clientX - startX)));
            cell.style.width = `${width}px`;
            cell.style.minWidth = `${width}px`;
        };
        const onUp = () => {
            grip.removeEventListener("pointermove", onMove);
            grip.removeEventListener("pointerup", onUp);
            grip.removeEventListener("pointercancel", onUp);
            document.body.classList.remove("resizing-columns");
            cell.style.width = "";
            cell.style.minWidth = "";
            if (width !== Math.round(startWidth)) self.invokeMethodAsync("Dragged", width);
        };
        grip.addEventListener("pointermove", onMove);
        grip.addEventListener("pointerup", onUp);
        grip.addEventListener("pointercancel", onUp);
    };
    grip.addEventListener("pointerdown", onDown);
    kept.set(grip, onDown);
}

export function release(grip) {
    const onDown = grip && kept.get(grip);
    if (!onDown) return;
    grip.removeEventListener("pointerdown", onDown);
    kept.delete(grip);
}

/** The width the column needs to show its widest content whole, or 0 when none is measured. */
export function fit(grip) {
    const cell = grip && cellOf(grip);
    const row = cell?.parentElement;
    const table = row?.parentElement;
    if (!cell || !row || !table) return 0;
    const index = Array.prototype.indexOf.call(row.children, cell);
    let widest = 0;
    for (const each of table.children) {
        const other = each.children[index];
        if (!other || other.getAttribute("aria-colspan")) continue;
        const content = other.querySelector(".table-cell-text") || other;
        const style = getComputedStyle(other);
        const padding = parseFloat(style.paddingLeft) + parseFloat(style.paddingRight);
        const inner = Array.from(content.childNodes).reduce((sum, node) => {
            if (node.nodeType === Node.TEXT_NODE) {
                const range = document.createRange();
                range.selectNodeContents(node);
                return sum + range.getBoundingClientRect().width;
            }
            return node instanceof Element ? sum + node.scrollWidth : sum;
        }, 0);
        const extra = other === cell ? grip.offsetWidth : 0;
        widest = Math.max(widest, Math.ceil(inner + padding + extra));
    }
    return widest;
}
