// Splitters between areas, for Splitter.razor.cs. A drag sets the CSS variable (options.variable)
// on the element it controls (#options.controls) live, clamped to the limits, and reports the
// final size (Dragged). The area the splitter divides is observed and its length along the drag
// axis reported (AreaMeasured). Orientation follows the component's own keys: "horizontal" moves
// along the vertical axis (ArrowUp/Down), "vertical" along the horizontal one (ArrowLeft/Right).
const attached = new WeakMap();

function lengthOf(element, horizontal) {
    const rect = element.getBoundingClientRect();
    return Math.round(horizontal ? rect.height : rect.width);
}

export function attach(element, self, options) {
    if (!element) return;
    detach(element);
    const state = { self, options };
    state.onDown = event => {
        if (event.button !== 0) return;
        event.preventDefault();
        const { orientation, side, controls, variable, minimum, maximum } = state.options;
        const horizontal = orientation === "horizontal";
        const target = document.getElementById(controls);
        const start = horizontal ? event.clientY : event.clientX;
        const startSize = state.options.size;
        let size = startSize;
        element.setPointerCapture(event.pointerId);
        element.classList.add("splitter-dragging");
        document.body.classList.add(horizontal ? "resizing-rows" : "resizing-columns");
        const onMove = move => {
            const delta = (horizontal ? move.clientY : move.clientX) - start;
            size = Math.round(Math.min(maximum, Math.max(minimum, side === "after" ? startSize - delta : startSize + delta)));
            target?.style.setProperty(variable, `${size}px`);
        };
        const onUp = () => {
            element.removeEventListener("pointermove", onMove);
            element.removeEventListener("pointerup", onUp);
            element.removeEventListener("pointercancel", onUp);
            element.classList.remove("splitter-dragging");
            document.body.classList.remove("resizing-rows", "resizing-columns");
            if (size !== startSize) state.self.invokeMethodAsync("Dragged", size);
        };
        element.addEventListener("pointermove", onMove);
        element.addEventListener("pointerup", onUp);
        element.addEventListener("pointercancel", onUp);
    };
    element.addEventListener("pointerdown", state.onDown);
    const area = element.parentElement;
    if (area) {
        let last = -1;
        state.observer = new ResizeObserver(() => {
            const length = lengthOf(area, state.options.orientation === "horizontal");
            if (length !== last && length > 0) {
                last = length;
                state.self.invokeMethodAsync("AreaMeasured", length);
            }
        });
        state.observer.observe(area);
    }
    attached.set(element, state);
}

export function update(element, options) {
    const state = element && attached.get(element);
    if (state) state.options = options;
}

export function detach(element) {
    const state = element && attached.get(element);
    if (!state) return;
    element.removeEventListener("pointerdown", state.onDown);
    state.observer?.disconnect();
    attached.delete(element);
}
