// The terminal screen of Terminal.razor.cs, handed on to xterm.js (bundled in ../../lib/xterm.js):
// keystrokes go to .NET already encoded (Typed), the screen fits its host and reports its size
// in cells (Resized), and output arrives as bytes (write).
import { FitAddon, Terminal as Screen } from "../../lib/xterm.js";

const screens = new WeakMap();

export function mount(host, self, label, isMac, scrollback = 5000) {
    if (!host || screens.has(host)) return;
    const screen = new Screen({
        scrollback,
        convertEol: false,
        cursorBlink: true,
        macOptionIsMeta: isMac,
        fontFamily: "ui-monospace, SFMono-Regular, Menlo, Consolas, 'DejaVu Sans Mono', monospace",
        fontSize: 13,
        theme: { background: getComputedStyle(host).backgroundColor || "#1e1f22" },
    });
    const fit = new FitAddon();
    screen.loadAddon(fit);
    screen.open(host);
    screen.textarea?.setAttribute("aria-label", label);
    const typed = screen.onData(data => self.invokeMethodAsync("Typed", data));
    const binary = screen.onBinary(data => self.invokeMethodAsync("Typed", data));
    let last = "";
    const refit = () => {
        if (!host.isConnected || host.clientWidth === 0 || host.clientHeight === 0) return;
        try { fit.fit(); } catch { return; }
        const size = `${screen.cols}x${screen.rows}`;
        if (size !== last) {
            last = size;
            self.invokeMethodAsync("Resized", screen.cols, screen.rows);
        }
    };
    const observer = new ResizeObserver(() => requestAnimationFrame(refit));
    observer.observe(host);
    refit();
    screens.set(host, { screen, observer, typed, binary });
}

export function write(host, bytes) {
    const entry = host && screens.get(host);
    if (!entry || !bytes) return;
    return new Promise(resolve => entry.screen.write(bytes instanceof Uint8Array ? bytes : new Uint8Array(bytes), resolve));
}

export function focus(host) {
    screens.get(host)?.screen.focus();
}

export function dispose(host) {
    const entry = host && screens.get(host);
    if (!entry) return;
    screens.delete(host);
    entry.observer.disconnect();
    entry.typed.dispose();
    entry.binary.dispose();
    entry.screen.dispose();
}
