// Roving focus in a row of buttons (a toolbar, a stripe), for RovingFocus.cs: the arrow keys of
// the row's orientation move the focus between its buttons, Home and End to the ends, and only
// the focused button is a tab stop.
const roving = new WeakMap();

function buttonsOf(row) {
    return Array.from(row.querySelectorAll("button:not([disabled]), [role=button]:not([aria-disabled=true])"))
        .filter(button => button.offsetParent !== null);
}

function stopAt(row, target) {
    for (const button of buttonsOf(row)) button.tabIndex = button === target ? 0 : -1;
}

export function rove(row, orientation) {
    if (!row) return;
    release(row);
    const next = orientation === "vertical" ? "ArrowDown" : "ArrowRight";
    const previous = orientation === "vertical" ? "ArrowUp" : "ArrowLeft";
    const onKey = event => {
        if (event.ctrlKey || event.metaKey || event.altKey) return;
        const buttons = buttonsOf(row);
        const at = buttons.indexOf(document.activeElement);
        if (at < 0 || buttons.length === 0) return;
        let to;
        if (event.key === next) to = (at + 1) % buttons.length;
        else if (event.key === previous) to = (at - 1 + buttons.length) % buttons.length;
        else if (event.key === "Home") to = 0;
        else if (event.key === "End") to = buttons.length - 1;
        else return;
        event.preventDefault();
        stopAt(row, buttons[to]);
        buttons[to].focus();
    };
    const onFocus = event => {
        const button = buttonsOf(row).find(each => each === event.target);
        if (button) stopAt(row, button);
    };
    row.addEventListener("keydown", onKey);
    row.addEventListener("focusin", onFocus);
    const buttons = buttonsOf(row);
    if (buttons.length > 0 && !buttons.some(button => button.tabIndex === 0)) stopAt(row, buttons[0]);
    roving.set(row, { onKey, onFocus });
}

export function release(row) {
    const entry = row && roving.get(row);
    if (!entry) return;
    row.removeEventListener("keydown", entry.onKey);
    row.removeEventListener("focusin", entry.onFocus);
    roving.delete(row);
}
