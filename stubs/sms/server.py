#!/usr/bin/python3
"""Stand-in for the SMS provider's two services (the real ones can't be had here).

HTTP gateway  POST /link/send_cid_check.php  (clsFunction.doSmsSend): raw body
  stran_phone=..&stran_callback=..&stran_msg=..&guest_no=..&guest_key=..  (not URL-encoded).
  A caller number (stran_callback) is registered when its digits are listed in stubs/sms/callers.txt or
  <data-dir>/callers.txt (one number a line, '-' and spaces ignored, '#' comments). Unregistered: answer
  "ERR[999] Unauthorized caller ID" and append the message to refused.jsonl; otherwise append it to
  messages.jsonl and, when guest_no is a contract the control server knows, take one coin off its balance.
TCP control server (clsDirectSMS): one ASCII line a connection, answer "ok." (or "err."):
  ADD <id> <key> coin 0 <n> | CHARGE <id> <n> <ip> | DEL <id> | STOP <id> | USED <id> (answers "ok. <coins left>")
  Contracts are kept in <data-dir>/balances.json: {id: {key, coin, used, state}}.
Standard library only: /usr/bin/python3 server.py --http-port 80 --tcp-port 1057 --data-dir run/sms
"""
import argparse, json, os, socketserver, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
FIELDS = ('stran_phone', 'stran_callback', 'stran_msg', 'guest_no', 'guest_key')
LOCK = threading.Lock()
DATA = None


def path(name):
    return os.path.join(DATA, name)


def digits(s):
    return ''.join(c for c in s if c.isdigit())


def callers():
    nums = set()
    for f in (os.path.join(HERE, 'callers.txt'), path('callers.txt')):
        if os.path.exists(f):
            nums |= {digits(l.split('#')[0]) for l in open(f, encoding='utf-8')} - {''}
    return nums


def load():
    try:
        return json.load(open(path('balances.json'), encoding='utf-8'))
    except (OSError, ValueError):
        return {}


def save(b):
    with open(path('balances.json.tmp'), 'w', encoding='utf-8') as f:
        json.dump(b, f, ensure_ascii=False, indent=1)
    os.replace(path('balances.json.tmp'), path('balances.json'))


def append(name, rec):
    with open(path(name), 'a', encoding='utf-8') as f:
        f.write(json.dumps(rec, ensure_ascii=False) + '\n')


def parse(body):
    """Split on & and the first =; a piece that does not start a known field belongs to the previous value."""
    rec, last = {}, None
    for part in body.split('&'):
        k, eq, v = part.partition('=')
        if eq and k in FIELDS and k not in rec:
            rec[k], last = v, k
        elif last:
            rec[last] += '&' + part
    return rec


class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path.split('?')[0] != '/link/send_cid_check.php':
            return self.answer(404, 'not found')
        raw = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        try:
            body = raw.decode('utf-8')
        except UnicodeDecodeError:
            body = raw.decode('cp949', 'replace')
        rec = dict(parse(body), time=time.strftime('%Y-%m-%d %H:%M:%S'))
        with LOCK:
            if digits(rec.get('stran_callback', '')) not in callers():
                append('refused.jsonl', rec)
                return self.answer(200, 'ERR[999] Unauthorized caller ID')
            b = load()
            c = b.get(rec.get('guest_no', ''))
            if c is not None:
                c['coin'] = max(c['coin'] - 1, 0)
                c['used'] += 1
                save(b)
            rec['coin_left'] = c and c['coin']
            append('messages.jsonl', rec)
        self.answer(200, 'OK[000] sent')

    def answer(self, code, text):
        data = text.encode('utf-8')
        self.send_response(code)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def command(line):
    a = line.split()
    cmd, b = (a[0].upper() if a else ''), load()
    if cmd == 'ADD' and len(a) >= 6 and a[5].isdigit():
        b[a[1]] = {'key': a[2], 'coin': int(a[5]), 'used': 0, 'state': 'active'}
    elif cmd == 'CHARGE' and len(a) >= 3 and a[1] in b and a[2].isdigit():
        b[a[1]]['coin'] += int(a[2])
        b[a[1]]['state'] = 'active'
    elif cmd == 'DEL' and len(a) >= 2 and a[1] in b:
        del b[a[1]]
    elif cmd == 'STOP' and len(a) >= 2 and a[1] in b:
        b[a[1]]['state'] = 'stopped'
    elif cmd == 'USED' and len(a) >= 2 and a[1] in b:
        return 'ok. %d' % b[a[1]]['coin']
    else:
        return 'err.'
    save(b)
    return 'ok.'


class Control(socketserver.StreamRequestHandler):
    def handle(self):
        line = self.rfile.readline(1024).decode('ascii', 'replace')
        with LOCK:
            reply = command(line)
        print('tcp %r -> %r' % (line, reply), flush=True)
        self.wfile.write((reply + '\n').encode('ascii'))


def main():
    global DATA
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument('--host', default='127.0.0.1')
    p.add_argument('--http-port', type=int, default=80)
    p.add_argument('--tcp-port', type=int, default=1057)
    p.add_argument('--data-dir', default=os.path.join(HERE, '..', '..', 'run', 'sms'))
    o = p.parse_args()
    DATA = os.path.abspath(o.data_dir)
    os.makedirs(DATA, exist_ok=True)
    ThreadingHTTPServer.allow_reuse_address = socketserver.ThreadingTCPServer.allow_reuse_address = True
    tcp = socketserver.ThreadingTCPServer((o.host, o.tcp_port), Control)
    tcp.daemon_threads = True
    threading.Thread(target=tcp.serve_forever, daemon=True).start()
    http = ThreadingHTTPServer((o.host, o.http_port), Gateway)
    print('sms stand-in: http %s:%d, tcp %s:%d, data %s' % (o.host, o.http_port, o.host, o.tcp_port, DATA), flush=True)
    http.serve_forever()


if __name__ == '__main__':
    main()
