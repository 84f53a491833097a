// Floating panels (menus, lists) for Popup.razor.cs: closes the panel (CloseAsync) on a press
// outside it, on focus leaving it and on Escape pressed outside it; resizes it by its grip
// (ResizedAsync); measures it for PopupPlacement; focuses it and scrolls rows into view.
const panels = new Map();
const MARGIN = 8;

function outsideOf(entry, target) {
    if (!(target instanceof Node)) return true;
    if (entry.panel.contains(target)) return false;
    const anchor = entry.anchorId ? document.getElementById(entry.anchorId) : null;
    return !(anchor && anchor.contains(target));
}

export function open(panel, id, self, anchorId) {
    if (!panel) return;
    release(id, null);
    const entry = { panel, self, anchorId, closing: false };
    const close = () => {
        if (entry.closing || !panels.has(id)) return;
        entry.closing = true;
        self.invokeMethodAsync("CloseAsync");
    };
    entry.onPointer = event => {
        if (outsideOf(entry, event.target)) close();
    };
    entry.onFocusOut = event => {
        const next = event.relatedTarget;
        // Focus moving nowhere (a click on plain page) is left to the pointer handler.
        if (next && outsideOf(entry, next)) close();
    };
    entry.onKey = event => {
        if (event.key === "Escape" && outsideOf(entry, event.target)) close();
    };
    entry.onGrip = event => {
        const grip = event.target instanceof Element ? event.target.closest(".popup-grip") : null;
        if (!grip || !panel.contains(grip) || grip.closest(".popup") !== panel || event.button !== 0) return;
        event.preventDefault();
        const rect = panel.getBoundingClientRect();
        const startX = event.clientX, startY = event.clientY;
        let width = rect.width, height = rect.height;
        grip.setPointerCapture(event.pointerId);
        const onMove = move => {
            width = Math.max(120, Math.min(window.innerWidth - rect.left - MARGIN, rect.width + move.clientX - startX));
            height = Math.max(60, Math.min(window.innerHeight - rect.top - MARGIN, rect.height + move.clientY - startY));
            panel.style.width = `${width}px`;
            panel.style.height = `${height}px`;
        };
        const onUp = () => {
            grip.removeEventListener("pointermove", onMove);
            grip.removeEventListener("pointerup", onUp);
            grip.removeEventListener("pointercancel", onUp);
            self.invokeMethodAsync("ResizedAsync", Math.round(width), Math.round(height));
        };
        grip.addEventListener("pointermove", onMove);
        grip.addEventListener("pointerup", onUp);
        grip.addEventListener("pointercancel", onUp);
    };
    document.addEventListener("pointerdown", entry.onPointer, true);
    document.addEventListener("keydown", entry.onKey, true);
    panel.addEventListener("focusout", entry.onFocusOut);
    panel.addEventListener("pointerdown", entry.onGrip);
    panels.set(id, entry);
}

export function anchor(id, anchorId) {
    const entry = panels.get(id);
    if (entry) entry.anchorId = anchorId;
}

export function measure(panel, anchorId) {
    if (!panel) return null;
    const rect = panel.getBoundingClientRect();
    const at = anchorId ? document.getElementById(anchorId) : null;
    const box = at?.getBoundingClientRect();
    const cells = panel.querySelector(".popup-cells");
    const first = cells?.querySelector("[role=menuitem], [role=menuitemcheckbox], [role=menuitemradio], [role=option]");
    const edge = first ? first.getBoundingClientRect().top - rect.top : 4;
    return {
        width: rect.width,
        height: rect.height,
        viewportWidth: document.documentElement.clientWidth || window.innerWidth,
        viewportHeight: document.documentElement.clientHeight || window.innerHeight,
        margin: MARGIN,
        edge: Math.max(0, edge),
        anchor: box ? { left: box.left, top: box.top, right: box.right, bottom: box.bottom } : null,
    };
}

export function enter(panel) {
    if (!panel) return;
    panel.classList.add("popup-entered");
    if (!panel.contains(document.activeElement)) {
        const search = panel.querySelector(".popup-search input");
        (search || panel).focus({ preventScroll: true });
    }
}

export function reveal(panel, rowId) {
    const row = rowId ? document.getElementById(rowId) : null;
    if (row && panel?.contains(row)) row.scrollIntoView({ block: "nearest" });
}

export function release(id, trigger) {
    const entry = panels.get(id);
    if (!entry) return;
    panels.delete(id);
    document.removeEventListener("pointerdown", entry.onPointer, true);
    document.removeEventListener("keydown", entry.onKey, true);
    entry.panel.removeEventListener("focusout", entry.onFocusOut);
    entry.panel.removeEventListener("pointerdown", entry.onGrip);
    const active = document.activeElement;
    const hadFocus = !active || active === document.body || entry.panel.contains(active) || !active.isConnected;
    if (hadFocus && trigger instanceof HTMLElement && trigger.isConnected) trigger.focus({ preventScroll: true });
}
