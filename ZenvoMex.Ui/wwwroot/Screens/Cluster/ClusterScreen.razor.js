// Screen-wide shortcuts of the cluster screen (ClusterScreen.ManifestEditing.cs): the open and create
// shortcuts are caught before the browser takes them (its own open-file and new-window) and sent
// to .NET (Press); remember/restore keep the element that had the focus when the kinds list
// opened by shortcut, to give the focus back when it closes.
// The keys come from Keyboard.ForScripts: { isMac, shortcuts: [{ key, command, shift, alt }] },
// a bare list of shortcuts (command then meaning Ctrl or Cmd), or only isMac (Cmd/Ctrl+O and +N).
let listening = null;
let remembered = null;

const openAndCreate = [{ key: "o", command: true }, { key: "n", command: true }];

function shortcutsOf(keys) {
    if (Array.isArray(keys)) return { isMac: null, shortcuts: keys };
    if (keys && typeof keys === "object") {
        return { isMac: keys.isMac ?? null, shortcuts: keys.shortcuts ?? keys.keys ?? openAndCreate };
    }
    return { isMac: !!keys, shortcuts: openAndCreate };
}

function matches(shortcut, event, isMac) {
    const command = isMac === null ? event.ctrlKey || event.metaKey : isMac ? event.metaKey : event.ctrlKey;
    return String(shortcut.key).toLowerCase() === event.key.toLowerCase()
        && !!shortcut.command === command && !!shortcut.shift === event.shiftKey && !!shortcut.alt === event.altKey;
}

export function listen(self, keys) {
    stop();
    const { isMac, shortcuts } = shortcutsOf(keys);
    listening = event => {
        if (!shortcuts.some(shortcut => matches(shortcut, event, isMac))) return;
        event.preventDefault();
        self.invokeMethodAsync("Press", {
            key: event.key, code: event.code, location: event.location, repeat: event.repeat,
            ctrlKey: event.ctrlKey, shiftKey: event.shiftKey, altKey: event.altKey, metaKey: event.metaKey,
            type: event.type,
        });
    };
    document.addEventListener("keydown", listening, true);
}

export function remember() {
    remembered = document.activeElement instanceof HTMLElement ? document.activeElement : null;
}

export function restore() {
    const element = remembered;
    remembered = null;
    if (element && element.isConnected) element.focus();
}

export function stop() {
    if (!listening) return;
    document.removeEventListener("keydown", listening, true);
    listening = null;
}
