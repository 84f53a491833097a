// Selection and input filtering for TextField.razor.cs.
const selecting = new WeakMap();
const filtering = new WeakMap();

export function select(input) {
    input?.select?.();
}

export function selectOnFocus(input, on) {
    if (!input) return;
    const old = selecting.get(input);
    if (old) {
        input.removeEventListener("focus", old);
        selecting.delete(input);
    }
    if (!on) return;
    const onFocus = () => input.select();
    input.addEventListener("focus", onFocus);
    selecting.set(input, onFocus);
    // A dialog may have focused the field before this listener was added.
    if (document.activeElement === input) input.select();
}

export function digitsOnly(input, on) {
    if (!input) return;
    const old = filtering.get(input);
    if (old) {
        input.removeEventListener("beforeinput", old);
        filtering.delete(input);
    }
    if (!on) {
        input.removeAttribute("inputmode");
        return;
    }
    input.setAttribute("inputmode", "numeric");
    const onInput = event => {
        // Lets through only what may be in a number: digits, a sign, a decimal separator.
        if (event.data && !/^[0-9.,+\-]*$/.test(event.data)) event.preventDefault();
    };
    input.addEventListener("beforeinput", onInput);
    filtering.set(input, onInput);
}
