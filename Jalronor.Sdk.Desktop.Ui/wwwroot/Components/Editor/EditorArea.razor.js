// Dragging editor tabs, for EditorArea.razor.cs: a tab dragged along a tab strip is placed at an
// index ("tabs"), over the other group moves there ("group"), over the right or bottom part of
// its own group splits it ("right", "down"); .NET hears where it is (DragOverAsync), the drop
// (DropAsync) and a drag let go of by Escape or leaving the window (CancelDrag).
const listening = new WeakMap();
const THRESHOLD = 5;

function tabsOf(group) {
    return Array.from(group.querySelectorAll(".editor-tabs .editor-tab"));
}

function zoneAt(area, drag, x, y) {
    const under = document.elementFromPoint(x, y);
    const group = under?.closest(".editor-area-group");
    if (!group || !area.contains(group)) return { zone: "none", index: -1 };
    const at = Number(group.dataset.group);
    const strip = under.closest(".editor-tabs");
    if (strip) {
        if (at !== drag.fromGroup) return { zone: "group", index: -1 };
        const tabs = tabsOf(group);
        let index = tabs.findIndex(tab => {
            const rect = tab.getBoundingClientRect();
            return x < rect.left + rect.width / 2;
        });
        if (index < 0) index = tabs.length;
        // Dropped after itself, a tab keeps its place: the index counts the others.
        if (index > drag.fromIndex) index--;
        return { zone: "tabs", index };
    }
    if (at !== drag.fromGroup) return { zone: "group", index: -1 };
    const rect = group.getBoundingClientRect();
    if (x > rect.left + rect.width * 2 / 3) return { zone: "right", index: -1 };
    if (y > rect.top + rect.height * 2 / 3) return { zone: "down", index: -1 };
    return { zone: "none", index: -1 };
}

export function listen(element, self, isMac) {
    if (!element) return;
    release(element);
    let drag = null;
    const end = () => {
        window.removeEventListener("pointermove", onMove, true);
        window.removeEventListener("pointerup", onUp, true);
        window.removeEventListener("pointercancel", onCancel, true);
        document.body.classList.remove("dragging-tab");
    };
    const onMove = event => {
        if (!drag) return;
        if (!drag.started) {
            if (Math.abs(event.clientX - drag.x) < THRESHOLD && Math.abs(event.clientY - drag.y) < THRESHOLD) return;
            drag.started = true;
            document.body.classList.add("dragging-tab");
        }
        const { zone, index } = zoneAt(element, drag, event.clientX, event.clientY);
        if (zone === drag.zone && index === drag.index) return;
        drag.zone = zone;
        drag.index = index;
        self.invokeMethodAsync("DragOverAsync", drag.fromGroup, drag.fromIndex, zone, index);
    };
    const onUp = () => {
        const started = drag?.started;
        drag = null;
        end();
        if (!started) return;
        // The click that follows the drop is not a choice of the tab.
        const swallow = event => event.stopPropagation();
        window.addEventListener("click", swallow, { capture: true, once: true });
        setTimeout(() => window.removeEventListener("click", swallow, true), 0);
        self.invokeMethodAsync("DropAsync");
    };
    const onCancel = () => {
        const started = drag?.started;
        drag = null;
        end();
        if (started) self.invokeMethodAsync("CancelDrag");
    };
    const onDown = event => {
        if (event.button !== 0 || drag) return;
        const tab = event.target instanceof Element ? event.target.closest(".editor-tab") : null;
        if (!tab || event.target.closest("button")) return;
        const group = tab.closest(".editor-area-group");
        if (!group || !element.contains(group)) return;
        drag = {
            fromGroup: Number(group.dataset.group), fromIndex: tabsOf(group).indexOf(tab),
            x: event.clientX, y: event.clientY, started: false, zone: null, index: null,
        };
        window.addEventListener("pointermove", onMove, true);
        window.addEventListener("pointerup", onUp, true);
        window.addEventListener("pointercancel", onCancel, true);
    };
    const onKey = event => {
        if (event.key === "Escape" && drag?.started) {
            event.preventDefault();
            onCancel();
        }
    };
    const onLeave = event => {
        if (!event.relatedTarget && drag?.started) onCancel();
    };
    element.addEventListener("pointerdown", onDown);
    window.addEventListener("keydown", onKey, true);
    document.addEventListener("pointerout", onLeave);
    listening.set(element, { onDown, onKey, onLeave, end });
}

export function release(element) {
    const entry = element && listening.get(element);
    if (!entry) return;
    element.removeEventListener("pointerdown", entry.onDown);
    window.removeEventListener("keydown", entry.onKey, true);
    document.removeEventListener("pointerout", entry.onLeave);
    entry.end();
    listening.delete(element);
}
