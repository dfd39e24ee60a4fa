#!/bin/bash
# ./run.sh serves the site at :8080; ./run.sh test tests a fresh copy at :8090 (see README)
set -e
cd "$(dirname "$0")"
dotnet build src/evvotro.csproj -nologo -v q
PORT=8080
[ "$1" = test ] && PORT=8090
RUN=$PWD/run/$PORT
rm -rf "$RUN"
mkdir -p "$RUN/tmp"
SITE=$PWD/src
if [ "$1" = test ]; then
    SITE=$RUN/site
    mkdir -p "$SITE/App_Data"
    cp -r src/bin src/Views src/Global.asax src/Web.config "$SITE"
fi
[ -f "$SITE/App_Data/fifis.db" ] || sqlite3 "$SITE/App_Data/fifis.db" < src/App_Data/schema.sql
cat > "$RUN/nginx.conf" <<CONF
daemon off; pid $RUN/nginx.pid; error_log $RUN/nginx.log; events {}
http { access_log off; client_max_body_size 20m; server { listen 127.0.0.1:$PORT; root $SITE; location / {
    include /etc/nginx/fastcgi_params; fastcgi_param PATH_INFO ""; fastcgi_pass 127.0.0.1:$((PORT + 1));
    fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; } } }
CONF
# MONO_IOMAP lets the code's backslash paths work; Mono keeps its copies of bin/ in TMPDIR
export MONO_IOMAP=all TMPDIR=$RUN/tmp
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$((PORT + 1)) > "$RUN/mono.log" 2>&1 &
nginx -c "$RUN/nginx.conf" &
for i in {1..90}; do curl -s -o /dev/null http://127.0.0.1:$PORT/Account/Login && break; sleep 1; done
if [ "$1" = test ]; then
    SITE_URL=http://127.0.0.1:$PORT SITE_DIR=$SITE dotnet test tests
else
    echo "Serving http://127.0.0.1:$PORT"
    wait
fi
