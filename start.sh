#!/bin/bash
# AlriLia Web API 실행: 모든 구성요소를 백그라운드로 띄운다. "./start.sh stop" 은 띄운 것을 PID 로 멈춘다.
cd "$(dirname "$0")"
ROOT="$(pwd)"
RUN="$ROOT/run"
mkdir -p "$RUN/pids" "$RUN/logs" "$RUN/nginx"

stop_all() {
    for f in "$RUN"/pids/*.pid; do
        [ -e "$f" ] || continue
        pid=$(cat "$f")
        kill "$pid" 2>/dev/null && echo "stopped $(basename "$f" .pid) ($pid)"
        rm -f "$f"
    done
}

if [ "$1" = "stop" ]; then
    stop_all
    exit 0
fi
stop_all >/dev/null

# 코드에 박힌 외부 호스트 이름을 이 기계로 돌린다 (한 번만).
grep -q "ntsagent.example" /etc/hosts || echo "127.0.0.1 ntsagent.example sms.example sms.provider.example" >> /etc/hosts

# 프로그램을 띄우고 PID 를 남긴다: launch 이름 명령...
launch() {
    local name=$1; shift
    "$@" > "$RUN/logs/$name.log" 2>&1 &
    echo $! > "$RUN/pids/$name.pid"
}

# 포트가 열릴 때까지 기다린다: wait_port 포트 [초]
wait_port() {
    for i in $(seq 1 "${2:-30}"); do
        (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0
        sleep 1
    done
    echo "port $1 did not open" >&2
    return 1
}

# SQL Server 대리 서버 (stubs/sqlserver): 마스터 DB alrilia 가 없으면 web/Sql/master 로 만든다.
launch sqlserver /usr/bin/python3 "$ROOT/stubs/sqlserver/server.py" --port 1433 --data-dir "$RUN/sqlserver" \
    --init alrilia="$ROOT/web/Sql/master"
wait_port 1433

# 국세청 연동 에이전트 대리 서버 (stubs/ntsagent) 와 그 MySQL DB (MariaDB)
launch mariadb "$ROOT/stubs/ntsagent/mariadb.sh" start "$RUN/mariadb"
wait_port 3306 60
launch ntsagent /usr/bin/python3 "$ROOT/stubs/ntsagent/server.py" --port 8090 --data-dir "$RUN/ntsagent"
wait_port 8090

# 메일(SMTP) 서버와 SMS 제공자 대리 서버 (stubs/sms)
launch smtp /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$RUN/mail"
launch sms /usr/bin/python3 "$ROOT/stubs/sms/server.py" --http-port 80 --tcp-port 1057 --data-dir "$RUN/sms"
wait_port 25 && wait_port 80 && wait_port 1057

# ASP.NET 호스트: mono fastcgi + nginx
mkdir -p "$ROOT/web/Log" "$ROOT/web/TaxTempImg"
# 호스트 실행 파일의 설정에 legacyUnhandledExceptionPolicy 를 켠다: Mono 는 종료자(~clsService 등)에서 닫는
# SqlConnection 이 던지는 예외로 프로세스 전체를 멈추지만, .NET 의 IIS 작업자처럼 기록만 하고 계속 돌게 한다.
mkdir -p "$RUN/host"
cp /usr/lib/mono/4.5/fastcgi-mono-server4.exe "$RUN/host/"
sed 's|</configuration>|<runtime><legacyUnhandledExceptionPolicy enabled="1"/></runtime></configuration>|' \
    /usr/lib/mono/4.5/fastcgi-mono-server4.exe.config > "$RUN/host/fastcgi-mono-server4.exe.config"
MONO_IOMAP=all FONTCONFIG_FILE="$ROOT/web/fontconfig/fonts.conf" launch fastcgi mono "$RUN/host/fastcgi-mono-server4.exe" /applications=/Api:"$ROOT/web",/Config:"$ROOT/stubs/config" /socket=tcp:127.0.0.1:9000
cat > "$RUN/nginx/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $RUN/nginx/nginx.pid;
error_log $RUN/logs/nginx-error.log;
events { worker_connections 256; }
http {
    access_log off;
    include /etc/nginx/mime.types;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:8080;
        location /Api/TaxTempImg/ { alias $ROOT/web/TaxTempImg/; }
        location ^~ /api/ { rewrite ^/api/(.*)\$ /Api/\$1 last; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_read_timeout 300;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
launch nginx nginx -c "$RUN/nginx/nginx.conf"
wait_port 9000 && wait_port 8080

# 첫 요청은 페이지를 컴파일하므로 설정 웹앱이 응답할 때까지 기다린다.
for i in $(seq 1 60); do
    curl -s -o /dev/null -w "%{http_code}" http://localhost:8080/Config/_Read.aspx | grep -q 200 && break
    sleep 2
done
echo "http://localhost:8080/Api/"
