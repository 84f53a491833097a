// Modal dialogs and alerts, for Dialog.razor.cs and Alert.razor.cs: holds the focus inside the
// topmost panel (Tab cycles), submits on Enter in a field (Submit), gives the focus back on
// release; resizes a resizable panel by its [data-edge] grips (Resized) within its minimum and a
// share of the window, and reports the window's size (WindowMeasured).
const held = [];
const attached = new WeakMap();
const FOCUSABLE = "input:not([disabled]):not([type=hidden]), textarea:not([disabled]), select:not([disabled]), "
    + "button:not([disabled]), a[href], [tabindex]:not([tabindex='-1'])";

function visible(element) {
    return element.offsetParent !== null || element.getClientRects().length > 0;
}

function focusables(panel) {
    return Array.from(panel.querySelectorAll(FOCUSABLE)).filter(visible);
}

export function hold(panel, id, self, mainButton) {
    if (!panel) return;
    release(id);
    const entry = { id, panel, self, returnTo: document.activeElement };
    entry.onKey = event => {
        if (held[held.length - 1] !== entry) return;
        if (event.key === "Tab") {
            const all = focusables(panel);
            if (all.length === 0) {
                event.preventDefault();
                panel.focus();
                return;
            }
            const first = all[0], last = all[all.length - 1];
            const at = document.activeElement;
            if (event.shiftKey && (at === first || !panel.contains(at))) {
                event.preventDefault();
                last.focus();
            } else if (!event.shiftKey && (at === last || !panel.contains(at))) {
                event.preventDefault();
                first.focus();
            }
        } else if (event.key === "Enter" && self && !event.shiftKey && !event.altKey && !event.isComposing
            && event.target instanceof HTMLInputElement && panel.contains(event.target)
            && !["checkbox", "radio", "button", "submit"].includes(event.target.type)
            && !event.target.closest("[role=combobox], .dropdown")) {
            event.preventDefault();
            self.invokeMethodAsync("Submit");
        }
    };
    entry.onFocusIn = event => {
        // Focus that wanders outside the topmost dialog (a click on the page behind) comes back.
        if (held[held.length - 1] !== entry) return;
        const target = event.target;
        if (target instanceof Node && !panel.contains(target) && !target.closest?.(".popup, .option-list, .dialog")) {
            panel.focus({ preventScroll: true });
        }
    };
    document.addEventListener("keydown", entry.onKey, true);
    document.addEventListener("focusin", entry.onFocusIn);
    held.push(entry);
    const main = mainButton ? panel.querySelector(mainButton) : null;
    const field = panel.querySelector(".dialog-content input:not([disabled]):not([type=hidden]), .dialog-content textarea:not([disabled])")
        || panel.querySelector("[autofocus]");
    const target = main || field || panel;
    if (!panel.contains(document.activeElement)) target.focus({ preventScroll: true });
}

export function release(id) {
    const index = held.findIndex(entry => entry.id === id);
    if (index < 0) return;
    const [entry] = held.splice(index, 1);
    document.removeEventListener("keydown", entry.onKey, true);
    document.removeEventListener("focusin", entry.onFocusIn);
    const active = document.activeElement;
    const lost = !active || active === document.body || !active.isConnected || entry.panel.contains(active);
    if (lost && entry.returnTo instanceof HTMLElement && entry.returnTo.isConnected) {
        entry.returnTo.focus({ preventScroll: true });
    }
}

export function attach(panel, self, minimumWidth, minimumHeight, maximumPercent = 90) {
    if (!panel) return [window.innerWidth, window.innerHeight];
    detach(panel);
    const state = { self, minimumWidth, minimumHeight, maximumPercent };
    state.onDown = event => {
        const grip = event.target instanceof Element ? event.target.closest("[data-edge]") : null;
        if (!grip || grip.closest(".dialog") !== panel || event.button !== 0) return;
        event.preventDefault();
        const edge = grip.dataset.edge;
        const rect = panel.getBoundingClientRect();
        const startX = event.clientX, startY = event.clientY;
        let width = rect.width, height = rect.height;
        grip.setPointerCapture(event.pointerId);
        const onMove = move => {
            const maxW = window.innerWidth * state.maximumPercent / 100;
            const maxH = window.innerHeight * state.maximumPercent / 100;
            // The panel is centred, so an edge moved by d grows the panel by 2d.
            if (edge.includes("e")) width = Math.min(maxW, Math.max(state.minimumWidth, rect.width + 2 * (move.clientX - startX)));
            if (edge.includes("s")) height = Math.min(maxH, Math.max(state.minimumHeight, rect.height + 2 * (move.clientY - startY)));
            panel.style.width = `${width}px`;
            panel.style.height = `${height}px`;
        };
        const onUp = () => {
            grip.removeEventListener("pointermove", onMove);
            grip.removeEventListener("pointerup", onUp);
            grip.removeEventListener("pointercancel", onUp);
            state.self.invokeMethodAsync("Resized", Math.round(width), Math.round(height));
        };
        grip.addEventListener("pointermove", onMove);
        grip.addEventListener("pointerup", onUp);
        grip.addEventListener("pointercancel", onUp);
    };
    let timer = 0;
    state.onResize = () => {
        clearTimeout(timer);
        timer = setTimeout(() => state.self.invokeMethodAsync("WindowMeasured", window.innerWidth, window.innerHeight), 100);
    };
    panel.addEventListener("pointerdown", state.onDown);
    window.addEventListener("resize", state.onResize);
    attached.set(panel, state);
    return [window.innerWidth, window.innerHeight];
}

export function configure(panel, minimumWidth, minimumHeight) {
    const state = panel && attached.get(panel);
    if (!state) return;
    state.minimumWidth = minimumWidth;
    state.minimumHeight = minimumHeight;
}

export function detach(panel) {
    const state = panel && attached.get(panel);
    if (!state) return;
    panel.removeEventListener("pointerdown", state.onDown);
    window.removeEventListener("resize", state.onResize);
    attached.delete(panel);
}

export function measure(panel) {
    if (!panel) return null;
    const rect = panel.getBoundingClientRect();
    return [Math.round(rect.width), Math.round(rect.height)];
}
