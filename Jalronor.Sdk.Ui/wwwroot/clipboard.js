// Copies text to the system clipboard for Clipboard.cs.
export async function writeText(text) {
    try {
        await navigator.clipboard.writeText(text);
        return true;
    } catch {
        // Refused (no permission, no focus, insecure context): fall back to a hidden text area.
        const area = document.createElement("textarea");
        area.value = text;
        area.setAttribute("readonly", "");
        area.style.position = "fixed";
        area.style.opacity = "0";
        document.body.appendChild(area);
        area.select();
        let copied = false;
        try { copied = document.execCommand("copy"); } catch { copied = false; }
        area.remove();
        return copied;
    }
}
