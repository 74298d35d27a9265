#!/usr/bin/env bash
# Creates the API's PostgreSQL role and database and applies the schema scripts made from each
# context's model (Dossiers, Files, Settings, AskReply, Users). Hangfire creates its own schema when
# the API starts. Starts the machine's PostgreSQL cluster first when it is down.
# Settings (defaults match 010_BrateriaDossierManagerApi/appsettings.json):
#   DB_NAME, DB_USER, DB_PASSWORD; --reset drops the database first.
set -euo pipefail
cd "$(dirname "$0")/.."

DB_NAME="${DB_NAME:-dossiermanager}"
DB_USER="${DB_USER:-dossiermanager}"
DB_PASSWORD="${DB_PASSWORD:-dossiermanager}"
RESET=false
[ "${1:-}" = "--reset" ] && RESET=true

# The admin connection goes over the local socket as the postgres user (peer authentication).
admin_psql() {
  if [ "$(id -u)" = "0" ]; then runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; else psql -X -q -v ON_ERROR_STOP=1 -U postgres "$@"; fi
}

if command -v pg_lsclusters >/dev/null && pg_lsclusters -h | grep -q " down "; then
  pg_lsclusters -h | awk '$4 == "down" {print $1, $2}' | while read -r version cluster; do pg_ctlcluster "$version" "$cluster" start; done
fi
for _ in $(seq 1 30); do admin_psql -d postgres -c "SELECT 1" >/dev/null 2>&1 && break; sleep 1; done

if $RESET; then
  admin_psql -d postgres -c "DROP DATABASE IF EXISTS \"$DB_NAME\" WITH (FORCE)"
fi

admin_psql -d postgres -v user="$DB_USER" -v password="$DB_PASSWORD" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN PASSWORD %L', :'user', :'password')
WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'user') \gexec
SELECT format('ALTER ROLE %I LOGIN PASSWORD %L', :'user', :'password') \gexec
SQL
if [ -z "$(admin_psql -d postgres -tA -c "SELECT 1 FROM pg_database WHERE datname = '$DB_NAME'")" ]; then
  admin_psql -d postgres -c "CREATE DATABASE \"$DB_NAME\" OWNER \"$DB_USER\""
fi

# The scripts are plain CREATE statements: they are applied once, to a database without the
# "Dossiers" schema yet (use --reset to start over).
if [ -n "$(PGPASSWORD="$DB_PASSWORD" psql -X -h 127.0.0.1 -U "$DB_USER" -d "$DB_NAME" -tA -c "SELECT 1 FROM pg_namespace WHERE nspname = 'Dossiers'")" ]; then
  echo "Schema already applied to $DB_NAME."
  exit 0
fi
for script in \
  015_BrateriaDossiers/schema/Dossiers.sql \
  019_BrateriaFiles/src/Context/FilesSchema.sql \
  024_BrateriaSettingsPersistence/src/Context/SettingsSchema.sql \
  005_BrateriaAskReplyPersistence/src/Context/AskReplySchema.sql \
  025_BrateriaUsers/src/Context/UsersSchema.sql; do
  echo "Applying $script"
  PGPASSWORD="$DB_PASSWORD" psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U "$DB_USER" -d "$DB_NAME" -f "$script" >/dev/null
done
echo "Schema applied to $DB_NAME on 127.0.0.1."
