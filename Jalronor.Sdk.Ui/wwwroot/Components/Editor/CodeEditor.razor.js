// The code editor of CodeEditor.razor.cs and the comparison of CodeComparison.razor.cs, handed on
// to CodeMirror 6 (bundled in ../../lib/codemirror.js). Edits go to .NET as the whole text
// (Changed); the save, submit, find, replace and compare shortcuts are sent on (Save, Submit,
// Find, Replace, Compare); hover documentation and completion are asked of .NET (Describe,
// Complete); problems, end-of-line hints, search and folding are drawn here. Lines and columns
// count from one, offsets from zero.
import {
    Annotation, Compartment, EditorSelection, EditorState, StateEffect, StateField, Decoration, EditorView,
    WidgetType, crosshairCursor, drawSelection, dropCursor, highlightActiveLine, highlightActiveLineGutter,
    highlightSpecialChars, hoverTooltip, keymap, lineNumbers, rectangularSelection, defaultKeymap, history,
    historyKeymap, indentWithTab, bracketMatching, codeFolding, defaultHighlightStyle, foldEffect, foldGutter,
    foldKeymap, foldable as foldableRange, indentOnInput, syntaxHighlighting, SearchQuery, lintGutter, nextDiagnostic,
    previousDiagnostic, setDiagnostics, autocompletion, closeBrackets, closeBracketsKeymap, completionKeymap,
    json, yaml, javascript, MergeView, goToNextChunk, goToPreviousChunk, showMinimap,
} from "../../lib/codemirror.js";

const editors = new WeakMap();
const comparisons = new WeakMap();
const told = Annotation.define();
const MOST_MATCHES = 10000;

function languageOf(name) {
    switch (name) {
        case "Json": return json();
        case "Yaml": return yaml();
        case "JavaScript": return javascript();
        default: return [];
    }
}

function glyph(host, selector) {
    const found = host.querySelector(selector);
    const copy = found ? found.cloneNode(true) : document.createElement("span");
    copy.removeAttribute("hidden");
    return copy;
}

function attributes(label, invalid) {
    return EditorView.contentAttributes.of({ "aria-label": label ?? "", ...(invalid ? { "aria-invalid": "true" } : {}) });
}

function foldingOf(host, on) {
    if (!on) return [];
    return [
        codeFolding(),
        foldGutter({ markerDOM: open => glyph(host, `[data-fold-glyph="${open ? "open" : "folded"}"]`) }),
        keymap.of(foldKeymap),
    ];
}

function minimapOf(on) {
    if (!on) return [];
    return showMinimap.compute(["doc"], () => ({
        create: () => ({ dom: document.createElement("div") }),
        displayText: "blocks",
        showOverlay: "always",
    }));
}

function readOnlyOf(on) {
    return EditorState.readOnly.of(!!on);
}

/** The offset of a line and column counting from one, kept inside the document. */
function offsetOf(doc, line, column) {
    const at = doc.line(Math.min(Math.max(1, line), doc.lines));
    return Math.min(at.to, at.from + Math.max(0, column - 1));
}

function placeOf(doc, offset) {
    const line = doc.lineAt(offset);
    return { line: line.number, column: offset - line.from + 1 };
}

// ------------------------------------------------------------------ end-of-line hints

class HintWidget extends WidgetType {
    constructor(text) { super(); this.text = text; }
    eq(other) { return other.text === this.text; }
    toDOM() {
        const span = document.createElement("span");
        span.className = "code-editor-hint";
        span.textContent = this.text;
        return span;
    }
    ignoreEvent() { return true; }
}

const setHints = StateEffect.define();
const hintField = StateField.define({
    create: () => Decoration.none,
    update(hints, tr) {
        hints = hints.map(tr.changes);
        for (const effect of tr.effects) {
            if (effect.is(setHints)) hints = effect.value;
        }
        return hints;
    },
    provide: field => EditorView.decorations.from(field),
});

function hintsOf(doc, hints) {
    const ranges = [];
    for (const hint of hints ?? []) {
        if (hint.line < 1 || hint.line > doc.lines) continue;
        ranges.push(Decoration.widget({ widget: new HintWidget(hint.text), side: 1 }).range(doc.line(hint.line).to));
    }
    return Decoration.set(ranges, true);
}

// ------------------------------------------------------------------ search

const setFind = StateEffect.define();
const matchMark = Decoration.mark({ class: "cm-searchMatch" });
const findField = StateField.define({
    create: () => ({ query: null, matches: [], decorations: Decoration.none }),
    update(value, tr) {
        let query = value.query;
        let changed = false;
        for (const effect of tr.effects) {
            if (effect.is(setFind)) { query = effect.value; changed = true; }
        }
        if (!changed && !tr.docChanged) return value;
        return matchesOf(tr.state, query);
    },
    provide: field => EditorView.decorations.from(field, value => value.decorations),
});

function matchesOf(state, query) {
    if (!query || !query.valid || !query.search) return { query, matches: [], decorations: Decoration.none };
    const matches = [];
    const cursor = query.getCursor(state);
    for (let next = cursor.next(); !next.done && matches.length < MOST_MATCHES; next = cursor.next()) {
        if (next.value.to > next.value.from) matches.push({ from: next.value.from, to: next.value.to });
    }
    return { query, matches, decorations: Decoration.set(matches.map(m => matchMark.range(m.from, m.to))) };
}

function reading(view) {
    const { query, matches } = view.state.field(findField);
    if (!query) return { total: 0, current: 0, invalid: false };
    if (!query.valid) return { total: 0, current: 0, invalid: true };
    const main = view.state.selection.main;
    const at = matches.findIndex(m => m.from === main.from && m.to === main.to);
    return { total: matches.length, current: at + 1, invalid: false };
}

function selectMatch(view, match) {
    view.dispatch({ selection: EditorSelection.single(match.from, match.to), scrollIntoView: true });
}

function step(view, forward) {
    const { matches } = view.state.field(findField);
    if (matches.length === 0) return reading(view);
    const main = view.state.selection.main;
    const match = forward
        ? matches.find(m => m.from >= main.to && !(m.from === main.from && m.to === main.to)) ?? matches[0]
        : [...matches].reverse().find(m => m.to <= main.from) ?? matches[matches.length - 1];
    selectMatch(view, match);
    return reading(view);
}

function cased(found, replacement, preserveCase) {
    if (!preserveCase || !found) return replacement;
    if (found === found.toUpperCase() && found !== found.toLowerCase()) return replacement.toUpperCase();
    if (found === found.toLowerCase()) return replacement.toLowerCase();
    if (found[0] === found[0].toUpperCase()) return replacement.charAt(0).toUpperCase() + replacement.slice(1);
    return replacement;
}

function replacementFor(query, found, replacement, preserveCase) {
    let text = replacement;
    if (query.regexp) {
        try {
            text = found.replace(new RegExp(query.search, query.caseSensitive ? "" : "i"), replacement);
        } catch { text = replacement; }
    }
    return cased(found, text, preserveCase);
}

// ------------------------------------------------------------------ documentation and completion

function documentation(self) {
    return hoverTooltip(async (view, pos) => {
        const { line, column } = placeOf(view.state.doc, pos);
        let said;
        try { said = await self.invokeMethodAsync("Describe", view.state.doc.toString(), line, column); } catch { return null; }
        if (!said) return null;
        return {
            pos,
            above: true,
            create() {
                const dom = document.createElement("div");
                dom.className = `code-editor-documentation code-editor-documentation-${String(said.style ?? "Help").toLowerCase()}`;
                const header = dom.appendChild(document.createElement("div"));
                header.className = "code-editor-documentation-header";
                header.textContent = said.header;
                if (said.hint) {
                    const hint = dom.appendChild(document.createElement("div"));
                    hint.className = "code-editor-documentation-hint";
                    hint.textContent = said.hint;
                }
                if (said.text) {
                    const text = dom.appendChild(document.createElement("div"));
                    text.className = "code-editor-documentation-text";
                    text.textContent = said.text;
                }
                return { dom };
            },
        };
    });
}

function completion(host, self) {
    return autocompletion({
        icons: false,
        addToOptions: [{
            render: option => glyph(host, `[data-completion-glyph="${option.type === "value" ? "value" : "field"}"]`),
            position: 20,
        }],
        override: [async context => {
            const { line, column } = placeOf(context.state.doc, context.pos);
            let offered;
            try { offered = await self.invokeMethodAsync("Complete", context.state.doc.toString(), line, column); } catch { return null; }
            if (!offered || !offered.options?.length) return null;
            return {
                from: offsetOf(context.state.doc, offered.line, offered.column),
                options: offered.options.map(option => ({
                    label: option.label,
                    apply: option.insert,
                    detail: option.detail ?? undefined,
                    type: option.isValue ? "value" : "field",
                })),
                validFor: /^[\w.\-/]*$/,
            };
        }],
        tooltipClass: () => "code-editor-completion",
    });
}

// ------------------------------------------------------------------ folding of named blocks

/** Folds the blocks whose key paths ("metadata.managedFields") are named, by indentation. */
function foldNamed(view, paths) {
    if (!paths || paths.length === 0) return;
    const wanted = new Set(paths);
    const doc = view.state.doc;
    const stack = [];
    const effects = [];
    for (let number = 1; number <= doc.lines; number++) {
        const line = doc.line(number);
        const match = /^(\s*)(?:-\s+)?"?([^":#\s][^":]*?)"?\s*:/.exec(line.text);
        if (!match) continue;
        const indent = match[1].length;
        while (stack.length > 0 && stack[stack.length - 1].indent >= indent) stack.pop();
        stack.push({ indent, key: match[2] });
        const path = stack.map(each => each.key).join(".");
        if (!wanted.has(path)) continue;
        const range = foldableRange(view.state, line.from, line.to);
        if (range) effects.push(foldEffect.of(range));
    }
    if (effects.length > 0) view.dispatch({ effects });
}

// ------------------------------------------------------------------ the editor

export function mount(host, value, language, label, readOnly, invalid, selectionFrom, selectionTo, isMac, phrases,
    self, folded, assists, minimap, foldable) {
    if (!host || editors.has(host)) return;
    assists ??= {};
    const modifier = isMac ? "Meta" : "Ctrl";
    const compartments = {
        language: new Compartment(), readOnly: new Compartment(), attributes: new Compartment(),
        minimap: new Compartment(), folding: new Compartment(),
    };
    const selected = view => view.state.sliceDoc(view.state.selection.main.from, view.state.selection.main.to);
    const shortcuts = [
        { key: `${modifier}-s`, run: view => { self.invokeMethodAsync("Save", view.state.doc.toString()); return true; } },
        { key: `${modifier}-Enter`, run: view => { self.invokeMethodAsync("Submit", view.state.doc.toString()); return true; } },
    ];
    if (assists.finds) shortcuts.push({ key: `${modifier}-f`, run: view => { self.invokeMethodAsync("Find", selected(view)); return true; } });
    if (assists.replaces) shortcuts.push({ key: `${modifier}-r`, run: view => { self.invokeMethodAsync("Replace", selected(view)); return true; } });
    if (assists.compares) shortcuts.push({ key: `${modifier}-d`, run: () => { self.invokeMethodAsync("Compare"); return true; } });

    const extensions = [
        EditorState.phrases.of(phrases ?? {}),
        lineNumbers(),
        highlightActiveLineGutter(),
        highlightSpecialChars(),
        history(),
        drawSelection(),
        dropCursor(),
        EditorState.allowMultipleSelections.of(true),
        indentOnInput(),
        syntaxHighlighting(defaultHighlightStyle, { fallback: true }),
        bracketMatching(),
        closeBrackets(),
        rectangularSelection(),
        crosshairCursor(),
        highlightActiveLine(),
        lintGutter(),
        hintField,
        findField,
        keymap.of(shortcuts),
        keymap.of([...closeBracketsKeymap, ...defaultKeymap, ...historyKeymap, ...completionKeymap, indentWithTab]),
        compartments.language.of(languageOf(language)),
        compartments.readOnly.of(readOnlyOf(readOnly)),
        compartments.attributes.of(attributes(label, invalid)),
        compartments.minimap.of(minimapOf(minimap)),
        compartments.folding.of(foldingOf(host, foldable)),
        EditorView.updateListener.of(update => {
            if (update.docChanged && !update.transactions.some(tr => tr.annotation(told))) {
                self.invokeMethodAsync("Changed", update.state.doc.toString());
            }
            if (update.docChanged && update.state.field(findField).query) {
                self.invokeMethodAsync("Found", reading(update.view));
            }
        }),
    ];
    if (assists.documents) extensions.push(documentation(self));
    if (assists.completes) extensions.push(completion(host, self));

    const length = (value ?? "").length;
    const from = Math.min(Math.max(0, selectionFrom ?? 0), length);
    const to = Math.min(Math.max(0, selectionTo ?? from), length);
    const view = new EditorView({
        state: EditorState.create({ doc: value ?? "", selection: EditorSelection.single(from, to), extensions }),
        parent: host,
    });
    editors.set(host, { view, compartments });
    foldNamed(view, folded);
    // A selection given at the start is there to be typed over, so the editor takes the keyboard.
    if (selectionFrom != null) {
        view.dispatch({ effects: EditorView.scrollIntoView(from, { y: "center" }) });
        view.focus();
    }
}

function viewOf(host) {
    return host ? editors.get(host)?.view : undefined;
}

function reconfigure(host, name, extension) {
    const entry = host && editors.get(host);
    if (entry) entry.view.dispatch({ effects: entry.compartments[name].reconfigure(extension) });
}

export function speak(host, language) { reconfigure(host, "language", languageOf(language)); }

export function edit(host, readOnly) { reconfigure(host, "readOnly", readOnlyOf(readOnly)); }

export function mark(host, invalid) {
    const view = viewOf(host);
    if (!view) return;
    reconfigure(host, "attributes", attributes(view.contentDOM.getAttribute("aria-label"), invalid));
}

export function name(host, label) {
    const view = viewOf(host);
    if (!view) return;
    reconfigure(host, "attributes", attributes(label, view.contentDOM.getAttribute("aria-invalid") === "true"));
}

export function map(host, minimap) { reconfigure(host, "minimap", minimapOf(minimap)); }

export function foldable(host, on) { reconfigure(host, "folding", foldingOf(host, on)); }

export function write(host, changes, before, after) {
    const view = viewOf(host);
    if (!view) return;
    const spec = view.state.doc.toString() === before
        ? (changes ?? []).map(([from, to, insert]) => ({ from, to, insert }))
        : { from: 0, to: view.state.doc.length, insert: after };
    view.dispatch({ changes: spec, annotations: told.of(true) });
}

export function problems(host, list) {
    const view = viewOf(host);
    if (!view) return;
    const doc = view.state.doc;
    const diagnostics = (list ?? []).map(problem => {
        const from = offsetOf(doc, problem.line, problem.column);
        let to = offsetOf(doc, problem.endLine, problem.endColumn);
        if (to <= from) to = Math.min(doc.length, from + 1);
        return { from, to: Math.max(from, to), severity: problem.severity === "warning" ? "warning" : "error", message: problem.message };
    });
    view.dispatch(setDiagnostics(view.state, diagnostics));
}

export function hints(host, list) {
    const view = viewOf(host);
    if (view) view.dispatch({ effects: setHints.of(hintsOf(view.state.doc, list)) });
}

export function find(host, text, matchCase, regex) {
    const view = viewOf(host);
    if (!view) return { total: 0, current: 0, invalid: false };
    const query = new SearchQuery({ search: text ?? "", caseSensitive: !!matchCase, regexp: !!regex });
    view.dispatch({ effects: setFind.of(query) });
    const { matches } = view.state.field(findField);
    if (!query.valid) return { total: 0, current: 0, invalid: true };
    if (matches.length === 0) return reading(view);
    const head = view.state.selection.main.from;
    selectMatch(view, matches.find(m => m.from >= head) ?? matches[0]);
    return reading(view);
}

export function next(host) {
    const view = viewOf(host);
    return view ? step(view, true) : { total: 0, current: 0, invalid: false };
}

export function previous(host) {
    const view = viewOf(host);
    return view ? step(view, false) : { total: 0, current: 0, invalid: false };
}

export function replace(host, replacement, preserveCase) {
    const view = viewOf(host);
    if (!view) return { total: 0, current: 0, invalid: false };
    const { query, matches } = view.state.field(findField);
    if (!query || !query.valid || view.state.readOnly) return reading(view);
    const main = view.state.selection.main;
    const match = matches.find(m => m.from === main.from && m.to === main.to);
    if (!match) return step(view, true);
    const insert = replacementFor(query, view.state.sliceDoc(match.from, match.to), replacement ?? "", preserveCase);
    view.dispatch({ changes: { from: match.from, to: match.to, insert }, selection: EditorSelection.cursor(match.from + insert.length) });
    return step(view, true);
}

export function replaceAll(host, replacement, preserveCase) {
    const view = viewOf(host);
    if (!view) return 0;
    const { query, matches } = view.state.field(findField);
    if (!query || !query.valid || matches.length === 0 || view.state.readOnly) return 0;
    const changes = matches.map(m => ({
        from: m.from, to: m.to,
        insert: replacementFor(query, view.state.sliceDoc(m.from, m.to), replacement ?? "", preserveCase),
    }));
    view.dispatch({ changes });
    return changes.length;
}

export function stopFinding(host) {
    const view = viewOf(host);
    if (view) view.dispatch({ effects: setFind.of(null) });
}

export function nextProblem(host) {
    const view = viewOf(host);
    if (view) nextDiagnostic(view);
}

export function previousProblem(host) {
    const view = viewOf(host);
    if (view) previousDiagnostic(view);
}

export function focus(host) {
    viewOf(host)?.focus();
}

export function dispose(host) {
    const entry = host && editors.get(host);
    if (!entry) return;
    editors.delete(host);
    entry.view.destroy();
}

// ------------------------------------------------------------------ the comparison

export function compare(host, before, after, language, beforeLabel, afterLabel, self) {
    if (!host) return;
    uncompare(host);
    const side = label => [
        EditorState.readOnly.of(true),
        EditorView.editable.of(false),
        lineNumbers(),
        syntaxHighlighting(defaultHighlightStyle, { fallback: true }),
        languageOf(language),
        EditorView.contentAttributes.of({ "aria-label": label ?? "" }),
    ];
    const labels = host.appendChild(document.createElement("div"));
    labels.className = "code-comparison-labels";
    for (const text of [beforeLabel, afterLabel]) {
        const span = labels.appendChild(document.createElement("span"));
        span.className = "code-comparison-label";
        span.textContent = text ?? "";
    }
    const merge = new MergeView({
        a: { doc: before ?? "", extensions: side(beforeLabel) },
        b: { doc: after ?? "", extensions: side(afterLabel) },
        parent: host,
        highlightChanges: true,
        gutter: true,
    });
    comparisons.set(host, { merge, labels });
    self?.invokeMethodAsync("Compared", merge.chunks.length);
}

export function nextChange(host) {
    const entry = host && comparisons.get(host);
    if (entry) goToNextChunk(entry.merge.b);
}

export function previousChange(host) {
    const entry = host && comparisons.get(host);
    if (entry) goToPreviousChunk(entry.merge.b);
}

export function uncompare(host) {
    const entry = host && comparisons.get(host);
    if (!entry) return;
    comparisons.delete(host);
    entry.merge.destroy();
    entry.labels.remove();
}
