// The CodeMirror 6 pieces the code editor module (wwwroot/Components/Editor/CodeEditor.razor.js)
// uses, bundled into one ES module: wwwroot/lib/codemirror.js.
export { Annotation, Compartment, EditorSelection, EditorState, RangeSetBuilder, StateEffect, StateField } from "@codemirror/state";
export {
    Decoration, EditorView, WidgetType, crosshairCursor, drawSelection, dropCursor, highlightActiveLine,
    highlightActiveLineGutter, highlightSpecialChars, hoverTooltip, keymap, lineNumbers, rectangularSelection,
} from "@codemirror/view";
export { defaultKeymap, history, historyKeymap, indentWithTab } from "@codemirror/commands";
export {
    bracketMatching, codeFolding, defaultHighlightStyle, foldEffect, foldGutter, foldKeymap, foldable, indentOnInput,
    syntaxHighlighting,
} from "@codemirror/language";
export { RegExpCursor, SearchCursor, SearchQuery } from "@codemirror/search";
export { lintGutter, nextDiagnostic, previousDiagnostic, setDiagnostics } from "@codemirror/lint";
export { autocompletion, closeBrackets, closeBracketsKeymap, completionKeymap } from "@codemirror/autocomplete";
export { json } from "@codemirror/lang-json";
export { yaml } from "@codemirror/lang-yaml";
export { javascript } from "@codemirror/lang-javascript";
export { MergeView, goToNextChunk, goToPreviousChunk } from "@codemirror/merge";
export { showMinimap } from "@replit/codemirror-minimap";
