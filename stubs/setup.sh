#!/usr/bin/env bash
# Stand-in for the Oracle server and the Windows host: installs Mono and MariaDB, starts MariaDB,
# creates the user ld/ld and the database named by the first argument (default ld) from
# db/schema.sql with TRUNC(date) as a stored function, and writes the registry keys that
# WriteToErrorLog reads into Mono's registry. Run as root; it can be run again.
set -euo pipefail
cd "$(dirname "$0")/.."
db="${1:-ld}"

if ! command -v mono >/dev/null || ! command -v mariadbd >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mariadb-server
fi

if ! mysqladmin ping >/dev/null 2>&1; then
  (mariadbd-safe >/dev/null 2>&1 &)
  for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi

mysql <<SQL
CREATE USER IF NOT EXISTS 'ld'@'localhost' IDENTIFIED BY 'ld';
DROP DATABASE IF EXISTS $db;
CREATE DATABASE $db;
GRANT ALL ON $db.* TO 'ld'@'localhost';
SQL
(echo "SET sql_mode='ORACLE';"; cat db/schema.sql) | mysql "$db"
# Oracle's TRUNC(date), which MariaDB lacks
mysql "$db" -e "CREATE FUNCTION TRUNC(tdDate DATETIME) RETURNS DATETIME DETERMINISTIC RETURN DATE(tdDate)"

arch=$(uname -m)
reg=/etc/mono/registry/LocalMachine
mkdir -p "$reg/hardware/description/system/centralprocessor/0"
echo "<values><value name=\"ProcessorNameString\" type=\"string\">$arch</value></values>" > "$reg/hardware/description/system/centralprocessor/0/values.xml"
for key in "system/currentcontrolset/control/session manager/environment" \
           "system/controlset001/control/session manager/environment"; do
  mkdir -p "$reg/$key"
  cat > "$reg/$key/values.xml" <<XML
<values>
<value name="Processor_Architecture" type="string">$arch</value>
<value name="PROCESSOR_IDENTIFIER" type="string">$arch</value>
</values>
XML
done
