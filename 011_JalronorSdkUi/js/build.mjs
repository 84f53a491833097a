// Bundles the npm packages the editor and terminal modules hand on to (src/*.js) into
// ../wwwroot/lib/, where the library serves them as _content/Jalronor.Sdk.Ui/lib/*.
// Run by the BuildScriptBundles target of Jalronor.Sdk.Ui.csproj after `npm ci`.
import { build } from "esbuild";
import { fileURLToPath } from "node:url";
import path from "node:path";

const here = path.dirname(fileURLToPath(import.meta.url));

await build({
    entryPoints: [path.join(here, "src/codemirror.js"), path.join(here, "src/xterm.js")],
    outdir: path.join(here, "../wwwroot/lib"),
    bundle: true,
    format: "esm",
    target: "es2022",
    minify: true,
    legalComments: "linked",
    logLevel: "warning",
});
