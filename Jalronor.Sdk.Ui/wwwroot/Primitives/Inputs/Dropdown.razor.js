// Dropdown, Combobox, ToolbarDropdown: keep arrow keys and Space from scrolling the page;
// OptionList: place the floating option list beside its anchor inside the viewport.
const kept = new WeakMap();
const placed = new WeakMap();
const MARGIN = 4;

export function keep(box) {
    if (!box || kept.has(box)) return;
    const onKey = event => {
        if (["ArrowDown", "ArrowUp", " "].includes(event.key) && !event.altKey) event.preventDefault();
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

function anchorElement(anchor) {
    if (!anchor) return null;
    if (typeof anchor === "string") return document.getElementById(anchor);
    return anchor;
}

function position(anchor, list) {
    const at = anchorElement(anchor);
    if (!at || !list.isConnected) return;
    const rect = at.getBoundingClientRect();
    list.style.position = "fixed";
    list.style.minWidth = `${rect.width}px`;
    list.style.maxHeight = "";
    const spaceBelow = window.innerHeight - rect.bottom - MARGIN;
    const spaceAbove = rect.top - MARGIN;
    const height = list.scrollHeight;
    let top;
    if (height <= spaceBelow || spaceBelow >= spaceAbove) {
        top = rect.bottom + 2;
        list.style.maxHeight = `${Math.max(60, spaceBelow - 2)}px`;
    } else {
        list.style.maxHeight = `${Math.max(60, spaceAbove - 2)}px`;
        top = Math.max(MARGIN, rect.top - Math.min(height, spaceAbove - 2) - 2);
    }
    const width = list.offsetWidth;
    const left = Math.max(MARGIN, Math.min(rect.left, window.innerWidth - width - MARGIN));
    list.style.left = `${left}px`;
    list.style.top = `${top}px`;
    list.style.zIndex = "1000";
}

export function place(anchor, list) {
    if (!list) return;
    unplace(list);
    const update = () => position(anchor, list);
    update();
    window.addEventListener("scroll", update, true);
    window.addEventListener("resize", update);
    placed.set(list, update);
}

export function unplace(list) {
    const update = list && placed.get(list);
    if (!update) return;
    window.removeEventListener("scroll", update, true);
    window.removeEventListener("resize", update);
    placed.delete(list);
}
