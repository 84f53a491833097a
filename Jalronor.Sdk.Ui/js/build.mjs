// Bundles the npm packages the editor and terminal modules hand on to (src/*.js) into
// ../wwwroot/lib/, where the library serves them as _content/Jalronor.Sdk.Ui/lib/*.
// Run by the BuildScriptBundles target of Jalronor.Sdk.Ui.csproj when the bundle is missing or
// older than its inputs: installs the locked packages (npm ci) when node_modules is missing or
// older than package-lock.json, then bundles with esbuild. Builds of several projects that
// reference the library may run this at once, so one at a time holds a lock folder.
import { execSync } from "node:child_process";
import fs from "node:fs";
import path from "node:path";
import { fileURLToPath } from "node:url";

const here = path.dirname(fileURLToPath(import.meta.url));
const outdir = path.join(here, "../wwwroot/lib");
const inputs = ["package.json", "package-lock.json", "build.mjs", "src/codemirror.js", "src/xterm.js"].map(each => path.join(here, each));
const outputs = ["codemirror.js", "xterm.js", "xterm.css"].map(each => path.join(outdir, each));
const lock = path.join(here, ".build-lock");

const time = file => (fs.existsSync(file) ? fs.statSync(file).mtimeMs : -1);

async function locked(work) {
    for (let waited = 0; ; waited += 250) {
        try {
            fs.mkdirSync(lock);
            break;
        } catch (error) {
            if (error.code !== "EEXIST") throw error;
            // A lock left by a build that was stopped is taken over after five minutes.
            if (Date.now() - time(lock) > 5 * 60 * 1000) fs.rmSync(lock, { recursive: true, force: true });
            await new Promise(resolve => setTimeout(resolve, 250));
        }
    }
    try {
        await work();
    } finally {
        fs.rmSync(lock, { recursive: true, force: true });
    }
}

await locked(async () => {
    const newest = Math.max(...inputs.map(time));
    if (outputs.every(output => time(output) >= newest)) return; // built meanwhile by another build

    if (time(path.join(here, "node_modules/.package-lock.json")) < time(path.join(here, "package-lock.json"))) {
        execSync("npm ci --no-audit --no-fund", { cwd: here, stdio: "inherit" });
    }

    const { build } = await import("esbuild");
    await build({
        entryPoints: [path.join(here, "src/codemirror.js"), path.join(here, "src/xterm.js")],
        outdir,
        bundle: true,
        format: "esm",
        target: "es2022",
        minify: true,
        legalComments: "linked",
        logLevel: "warning",
    });
});
