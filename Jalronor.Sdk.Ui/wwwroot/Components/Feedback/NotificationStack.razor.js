// The notification stack: moves focus to the successor of a notification that went (or to the
// fallback element), and measures how many links fit on one line and whether an error runs past
// two lines, for NotificationStack.razor.cs.
const watched = new WeakMap();

export function watch(stack) {
    if (!stack || watched.has(stack)) return;
    // Remembers which notification held the focus last, since by the time restore runs the
    // element that had it is gone and the focus has fallen to the body.
    const onFocus = event => {
        const item = event.target instanceof Element ? event.target.closest("[data-notification]") : null;
        if (item && stack.contains(item)) watched.set(stack, item.dataset.notification);
    };
    stack.addEventListener("focusin", onFocus);
    stack.addEventListener("focusout", event => {
        // Focus leaving for elsewhere forgets the notification; a notification that left the page
        // with the focus in it is kept, for restore to find its successor.
        const item = event.target instanceof Element ? event.target.closest("[data-notification]") : null;
        setTimeout(() => {
            if ((!item || item.isConnected) && !stack.contains(document.activeElement)) watched.set(stack, null);
        }, 0);
    });
    watched.set(stack, null);
}

export function restore(stack, successors, fallbackId) {
    if (!stack) return;
    const focused = watched.get(stack);
    const active = document.activeElement;
    const lost = !active || active === document.body || !active.isConnected;
    if (!focused || !(focused in successors) || !lost) return;
    const successor = successors[focused];
    const target = successor
        ? stack.querySelector(`[data-notification="${CSS.escape(successor)}"]`)
        : null;
    const focusable = target?.querySelector("button, a[href], [tabindex]:not([tabindex='-1'])");
    if (focusable) {
        focusable.focus();
        watched.set(stack, successor);
    } else if (fallbackId) {
        document.getElementById(fallbackId)?.focus();
        watched.set(stack, null);
    }
}

export function measure(element) {
    if (!element) return null;
    let fit = 0;
    const actions = element.querySelector(".notification-actions");
    const links = element.querySelector(".notification-links");
    if (actions && links) {
        const available = actions.clientWidth;
        let used = 0;
        for (const child of actions.children) {
            if (child !== links) used += child.getBoundingClientRect().width + 8;
        }
        for (const link of links.children) {
            used += link.getBoundingClientRect().width + 8;
            if (used > available) break;
            fit++;
        }
    }
    let overflows = false;
    const error = element.querySelector(".notification-error");
    if (error) {
        const style = getComputedStyle(error);
        const line = parseFloat(style.lineHeight) || parseFloat(style.fontSize) * 1.4 || 18;
        const clamp = error.style.webkitLineClamp;
        error.style.webkitLineClamp = "unset";
        overflows = error.scrollHeight > line * 2 + 1;
        error.style.webkitLineClamp = clamp;
    }
    return { fit, overflows };
}
