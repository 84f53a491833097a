// Keeps a field's validation tooltip beside its box (below or above), for ValidationTooltip.cs.
const held = new WeakMap();

function placeTooltip(box, tooltip, below) {
    const rect = box.getBoundingClientRect();
    tooltip.style.position = "fixed";
    tooltip.style.left = `${Math.max(0, rect.left)}px`;
    tooltip.style.minWidth = "0";
    tooltip.style.maxWidth = `${Math.max(rect.width, 200)}px`;
    const height = tooltip.offsetHeight;
    let top = below ? rect.bottom + 4 : rect.top - height - 4;
    if (top < 0) top = rect.bottom + 4;
    if (top + height > window.innerHeight) top = Math.max(0, rect.top - height - 4);
    tooltip.style.top = `${top}px`;
}

export function hold(box, tooltip, below) {
    if (!box || !tooltip) return;
    letGo(box);
    const update = () => placeTooltip(box, tooltip, below);
    update();
    window.addEventListener("scroll", update, true);
    window.addEventListener("resize", update);
    held.set(box, { tooltip, update });
}

export function letGo(box) {
    const entry = box && held.get(box);
    if (!entry) return;
    window.removeEventListener("scroll", entry.update, true);
    window.removeEventListener("resize", entry.update);
    entry.tooltip.style.position = "";
    entry.tooltip.style.left = "";
    entry.tooltip.style.top = "";
    held.delete(box);
}
