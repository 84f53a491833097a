// A click on a label focuses the control it names (For), including controls that are not native
// form fields (a dropdown box, a checkbox square), for LabelledInput.razor.cs.
const attached = new WeakMap();

export function attach(label) {
    if (!label || attached.has(label)) return;
    const onClick = event => {
        const id = label.getAttribute("for");
        const control = id ? document.getElementById(id) : null;
        if (!control) return;
        if (control instanceof HTMLInputElement || control instanceof HTMLTextAreaElement
            || control instanceof HTMLSelectElement || control instanceof HTMLButtonElement) {
            return; // the browser's own label behaviour handles these
        }
        event.preventDefault();
        control.focus();
    };
    label.addEventListener("click", onClick);
    attached.set(label, onClick);
}

export function detach(label) {
    const onClick = label && attached.get(label);
    if (!onClick) return;
    label.removeEventListener("click", onClick);
    attached.delete(label);
}
