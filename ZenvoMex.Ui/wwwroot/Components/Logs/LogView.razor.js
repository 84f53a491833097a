// The log lines of LogView.razor.cs: a scroll away from the end stops following
// (LeftTheEndAsync), the number of monospace columns that fit the lines is reported whenever the
// view changes width (ColumnsChangedAsync), and rows are revealed or the end scrolled to.
const followed = new WeakMap();

function columnsOf(text) {
    const probe = document.createElement("span");
    probe.className = "log-view-content";
    probe.style.cssText = "position:absolute;visibility:hidden;white-space:pre";
    probe.textContent = "0".repeat(100);
    const lines = text.querySelector(".log-view-lines") || text;
    lines.appendChild(probe);
    const width = probe.getBoundingClientRect().width / 100;
    probe.remove();
    const style = getComputedStyle(text);
    const inner = text.clientWidth - parseFloat(style.paddingLeft) - parseFloat(style.paddingRight);
    return width > 0 ? Math.max(0, Math.floor(inner / width)) : 0;
}

function atTheEnd(text) {
    return text.scrollTop + text.clientHeight >= text.scrollHeight - 4;
}

export function follow(text, self, root) {
    if (!text) return;
    forget(text);
    const state = { self, ending: false, lastTop: text.scrollTop };
    state.onScroll = () => {
        const up = text.scrollTop < state.lastTop;
        state.lastTop = text.scrollTop;
        if (state.ending) {
            if (atTheEnd(text)) state.ending = false;
            return;
        }
        if (up && !atTheEnd(text)) self.invokeMethodAsync("LeftTheEndAsync");
    };
    let columns = -1;
    state.observer = new ResizeObserver(() => {
        const now = columnsOf(text);
        if (now !== columns) {
            columns = now;
            self.invokeMethodAsync("ColumnsChangedAsync", now);
        }
    });
    state.observer.observe(root || text);
    text.addEventListener("scroll", state.onScroll, { passive: true });
    followed.set(text, state);
}

export function reveal(text, row, lineHeight) {
    if (!text) return;
    const lines = text.querySelector(".log-view-lines");
    const offset = lines ? lines.offsetTop : 0;
    const top = offset + row * lineHeight;
    if (top < text.scrollTop || top + lineHeight > text.scrollTop + text.clientHeight) {
        text.scrollTop = Math.max(0, top - (text.clientHeight - lineHeight) / 2);
    }
}

export function end(text) {
    if (!text) return;
    const state = followed.get(text);
    if (state) state.ending = true;
    text.scrollTop = text.scrollHeight;
    // A virtualized list grows as it is scrolled; the end is asked for once more after it has.
    requestAnimationFrame(() => {
        text.scrollTop = text.scrollHeight;
        // Already at the end, setting the place fires no scroll to clear this; the next scroll up leaves the end.
        if (state) {
            state.lastTop = text.scrollTop;
            state.ending = false;
        }
    });
}

export function forget(text) {
    const state = text && followed.get(text);
    if (!state) return;
    text.removeEventListener("scroll", state.onScroll);
    state.observer.disconnect();
    followed.delete(text);
}
