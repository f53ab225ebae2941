#!/usr/bin/env bash
# Installs what the build and the programs need on Debian (safe to run twice).
set -euo pipefail
pkgs="mono-complete mono-4.0-service libmono-system-web-mvc3.0-cil mono-xsp4-base rabbitmq-server postgresql-15 libgdiplus xvfb"
missing=""
for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
