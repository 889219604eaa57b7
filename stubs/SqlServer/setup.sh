#!/usr/bin/env bash
# Stand-in for SQL Server: starts the machine's PostgreSQL and (re)creates the empty WMS, ERP
# replica and ems2espe databases that App.config points at.
set -euo pipefail
cd "$(dirname "$0")"
command -v pg_ctlcluster >/dev/null || { apt-get update -q && apt-get install -yq postgresql; }
pg_lsclusters -h | while read -r versao cluster _ estado _; do
  [ "$estado" = online ] || pg_ctlcluster "$versao" "$cluster" start
done
PGOPTIONS="-c client_min_messages=warning" runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -f setup.sql
