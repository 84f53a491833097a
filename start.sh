#!/usr/bin/env bash
# Starts Telnerix with the stand-ins it needs from stubs/: the Kubernetes API stand-in (its
# kubeconfig in .run/, handed to the program through KUBECONFIG) and the account API stand-in on
# 127.0.0.1:5081 (the program's settings point there); then the program, which prints the address
# to open in a browser (BrowserHost:Port, 5080 by default). stubs/az (az and kubelogin) goes first
# on PATH; SHELL is emptied so the program keeps that PATH instead of the login shell's. Ctrl+C stops all.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ZenvoMex.slnx -v q -nologo -clp:ErrorsOnly
mkdir -p .run
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
dotnet stubs/KubernetesApi/bin/Debug/net10.0/KubernetesApi.dll --port "${KUBERNETES_API_PORT:-0}" --kubeconfig .run/kubeconfig > .run/kubernetes.log 2>&1 &
until grep -q 'listening on' .run/kubernetes.log; do sleep 0.2; done
dotnet stubs/JalronorApi/bin/Debug/net10.0/JalronorApi.dll --port 5081 > .run/jalronor.log 2>&1 &
PATH="$PWD/stubs/az:$PATH" SHELL= AZURE_CONFIG_DIR="$PWD/.run/azure" KUBECONFIG="$PWD/.run/kubeconfig" dotnet ZenvoMex.Maui/bin/Debug/net10.0/ZenvoMex.Maui.dll "$@"
