// A tool window floating over its area, for FloatingToolWindow.razor.cs: dragged by its header
// (the top options.header pixels), resized by its [data-edge] grips, kept inside the area; the
// bounds are reported when a drag ends (Placed) and the area's size whenever it changes
// (AreaMeasured).
const attached = new WeakMap();

function areaOf(element) {
    return element.offsetParent || element.parentElement;
}

export function attach(element, self, options) {
    if (!element) return;
    detach(element);
    const { minimumWidth = 200, minimumHeight = 120, maximumPercent = 90, header = 41 } = options || {};
    const state = { self };
    state.onDown = event => {
        if (event.button !== 0) return;
        const target = event.target instanceof Element ? event.target : null;
        const grip = target?.closest("[data-edge]");
        const rect = element.getBoundingClientRect();
        const moving = !grip && event.clientY - rect.top <= header
            && !target?.closest("button, a, input, select, textarea, [role=tab]");
        if (!grip && !moving) return;
        event.preventDefault();
        const area = areaOf(element);
        const bounds = area.getBoundingClientRect();
        const edge = grip?.dataset.edge ?? "";
        const startX = event.clientX, startY = event.clientY;
        let x = rect.left - bounds.left, y = rect.top - bounds.top, width = rect.width, height = rect.height;
        const maxW = bounds.width * maximumPercent / 100, maxH = bounds.height * maximumPercent / 100;
        const captured = grip || element;
        captured.setPointerCapture(event.pointerId);
        const onMove = move => {
            const dx = move.clientX - startX, dy = move.clientY - startY;
            if (moving) {
                x = Math.min(Math.max(0, rect.left - bounds.left + dx), bounds.width - width);
                y = Math.min(Math.max(0, rect.top - bounds.top + dy), bounds.height - header);
            } else {
                let left = rect.left - bounds.left, top = rect.top - bounds.top, right = left + rect.width, bottom = top + rect.height;
                if (edge.includes("e")) right = Math.min(bounds.width, right + dx);
                if (edge.includes("s")) bottom = Math.min(bounds.height, bottom + dy);
                if (edge.includes("w")) left = Math.max(0, left + dx);
                if (edge.includes("n")) top = Math.max(0, top + dy);
                width = Math.min(maxW, Math.max(minimumWidth, right - left));
                height = Math.min(maxH, Math.max(minimumHeight, bottom - top));
                x = edge.includes("w") ? right - width : left;
                y = edge.includes("n") ? bottom - height : top;
            }
            Object.assign(element.style, { left: `${x}px`, top: `${y}px`, width: `${width}px`, height: `${height}px` });
        };
        const onUp = () => {
            captured.removeEventListener("pointermove", onMove);
            captured.removeEventListener("pointerup", onUp);
            captured.removeEventListener("pointercancel", onUp);
            self.invokeMethodAsync("Placed", Math.round(x), Math.round(y), Math.round(width), Math.round(height));
        };
        captured.addEventListener("pointermove", onMove);
        captured.addEventListener("pointerup", onUp);
        captured.addEventListener("pointercancel", onUp);
    };
    element.addEventListener("pointerdown", state.onDown);
    const area = areaOf(element);
    if (area) {
        state.observer = new ResizeObserver(() => {
            const rect = area.getBoundingClientRect();
            self.invokeMethodAsync("AreaMeasured", Math.round(rect.width), Math.round(rect.height));
        });
        state.observer.observe(area);
    }
    attached.set(element, state);
}

export function detach(element) {
    const state = element && attached.get(element);
    if (!state) return;
    element.removeEventListener("pointerdown", state.onDown);
    state.observer?.disconnect();
    attached.delete(element);
}
