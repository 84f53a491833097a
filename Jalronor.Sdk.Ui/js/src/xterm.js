// xterm.js and its fit add-on for the terminal module (wwwroot/Components/Terminals/Terminal.razor.js),
// bundled into wwwroot/lib/xterm.js; its stylesheet goes to wwwroot/lib/xterm.css.
import "@xterm/xterm/css/xterm.css";
export { Terminal } from "@xterm/xterm";
export { FitAddon } from "@xterm/addon-fit";
