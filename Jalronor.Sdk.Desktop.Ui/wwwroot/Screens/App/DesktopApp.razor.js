// Page-wide shortcuts and theme classes for DesktopApp.razor.cs: Ctrl/Cmd+, (settings) and, when
// the frame steps between tabs, Ctrl+Tab are caught before any field takes them and sent to .NET
// (Press); apply puts the theme classes on the document element.
let listening = null;
let applied = [];

function pressOf(event) {
    return {
        key: event.key, code: event.code, location: event.location, repeat: event.repeat,
        ctrlKey: event.ctrlKey, shiftKey: event.shiftKey, altKey: event.altKey, metaKey: event.metaKey,
        type: event.type,
    };
}

export function listen(self, hasTabStep) {
    stop();
    const onKey = event => {
        const settings = event.key === "," && (event.ctrlKey || event.metaKey) && !event.altKey;
        const tab = hasTabStep && event.key === "Tab" && event.ctrlKey && !event.altKey && !event.metaKey;
        if (!settings && !tab) return;
        event.preventDefault();
        event.stopPropagation();
        self.invokeMethodAsync("Press", pressOf(event));
    };
    document.addEventListener("keydown", onKey, true);
    listening = onKey;
}

export function stop() {
    if (!listening) return;
    document.removeEventListener("keydown", listening, true);
    listening = null;
}

export function apply(classes) {
    const root = document.documentElement;
    for (const each of applied) root.classList.remove(each);
    applied = (classes ?? []).filter(Boolean);
    for (const each of applied) root.classList.add(each);
}
