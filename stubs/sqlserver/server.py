#!/usr/bin/python3
# Stand-in for Microsoft SQL Server, as the AlriLia Web API reaches it through System.Data.SqlClient.
# It is NOT SQL Server: a small TDS 7.4 server (Python 3 standard library only) that runs the T-SQL it
# receives on SQLite, one SQLite file per database under --data-dir. It holds no canned answers.
#   /usr/bin/python3 stubs/sqlserver/server.py --port 1433 --data-dir run/sqlserver
# Modules: tds.py (wire protocol), tsql.py (T-SQL lexer, parser, translation to SQLite), values.py (T-SQL
# types, conversions and functions), engine.py (sessions, transactions, procedural T-SQL, catalogs).
# TDS_TRACE=1 in the environment logs every request and the start of every reply.
import argparse
import os
import socketserver
import sys
import traceback

sys.dont_write_bytecode = True  # keep the source folder clean
sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
import tds  # noqa: E402
from engine import Server, Session, Cancelled  # noqa: E402
from tsql import SqlError  # noqa: E402

SERVER_NAME = 'ALRILIA-STANDIN'
TRACE = os.environ.get('TDS_TRACE') == '1'


def encode(events, final='done', status=None, error=False, outputs=()):
    """Response tokens for engine events; the last DONE (or the added DONEPROC) ends the response."""
    parts, dones = [], []
    for e in events:
        k = e[0]
        if k == 'rows':
            parts.append(tds.colmetadata(e[1]))
            parts.extend(tds.row(e[1], r) for r in e[2])
        elif k == 'done':
            _, curcmd, count, inproc, err = e
            st = (tds.DONE_COUNT if count is not None else 0) | (tds.DONE_ERROR if err else 0)
            dones.append(len(parts))
            parts.append([tds.TOK_DONEINPROC if inproc else tds.TOK_DONE, st, curcmd, count or 0])
            error = error or err
        elif k == 'error':
            parts.append(tds.message(e[1], e[3], cls=e[2], line=e[4], server=SERVER_NAME))
            error = True
        elif k == 'info':
            parts.append(tds.message(e[2] if len(e) > 2 else 0, e[1], cls=0, server=SERVER_NAME, info=True))
        elif k == 'envdb':
            parts.append(tds.env_database(e[1], e[2]))
        elif k == 'envtx':
            parts.append(tds.env_tx(e[1], e[2]))
    if final == 'proc':
        parts.append(tds.returnstatus(status or 0))
        parts.extend(tds.returnvalue(i, n, t, v) for i, n, t, v in outputs)
        dones.append(len(parts))
        parts.append([tds.TOK_DONEPROC, tds.DONE_ERROR if error else 0, 0, 0])
    elif not dones or parts[dones[-1]][0] != tds.TOK_DONE or dones[-1] != len(parts) - 1:
        dones.append(len(parts))
        parts.append([tds.TOK_DONE, tds.DONE_ERROR if error else 0, 0, 0])
    for i in dones[:-1]:
        parts[i][1] |= tds.DONE_MORE
    return b''.join(tds.done(p[1], p[2], p[3], p[0]) if isinstance(p, list) else p for p in parts)


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        conn, session = tds.Conn(self.request), None
        try:
            while True:
                msg = conn.read_message()
                if msg is None:
                    return
                typ, status, data = msg
                if TRACE:
                    print('<- type %d status %02x %d bytes %r' % (typ, status, len(data), data[:160]), flush=True)
                try:
                    reply = self.dispatch(conn, session, typ, status, data)
                except SqlError as e:
                    reply = tds.message(e.number, e.msg, e.cls, server=SERVER_NAME) + tds.done(tds.DONE_ERROR)
                except Cancelled:
                    reply = tds.done(tds.DONE_ATTN)
                except Exception as e:  # a fault of the stand-in itself: tell the client, keep serving
                    traceback.print_exc()
                    reply = tds.message(50000, 'SQL Server stand-in internal error: %s' % e, 16, server=SERVER_NAME) + tds.done(tds.DONE_ERROR)
                if isinstance(reply, Session):
                    session, reply = reply, self.login_reply(reply, conn)
                    session.cancel_check = conn.attention_pending
                if reply is not None:
                    if TRACE:
                        print('-> %r' % reply[:300], flush=True)
                    conn.send(reply)
        except OSError:
            pass  # the client went away
        finally:
            if session is not None:
                session.close()

    def login_reply(self, session, conn):
        return (tds.env_database(session.db, 'master') + tds.envchange(7, tds.b_varbyte(tds.COLLATION), b'\x00')
                + tds.envchange(2, tds.b_varchar('us_english'), tds.b_varchar('')) + tds.loginack()
                + tds.envchange(4, tds.b_varchar(str(conn.packet_size)), tds.b_varchar('4096')) + tds.done())

    def dispatch(self, conn, session, typ, status, data):
        if typ == tds.PRELOGIN and session is None:
            return tds.prelogin_reply()
        if typ == tds.LOGIN7:
            f = tds.parse_login7(data)
            conn.packet_size = min(max(f['packet_size'] or 4096, 512), 32767)
            try:
                return Session(self.server.engine, f['database'] or 'master', f['user'], f['host'])
            except SqlError as e:
                return tds.message(e.number, e.msg, 14, server=SERVER_NAME) + tds.message(18456, "Login failed for user '%s'." % f['user'], 14, server=SERVER_NAME) + tds.done(tds.DONE_ERROR)
        if typ == tds.ATTN:
            return tds.done(tds.DONE_ATTN)
        if session is None:
            raise SqlError(4002, 'The incoming tabular data stream (TDS) protocol stream is incorrect.')
        prefix = b''
        if status & (tds.ST_RESET | tds.ST_RESET_SKIPTRAN):
            session.reset(keep_tx=bool(status & tds.ST_RESET_SKIPTRAN))
            prefix = tds.envchange(18, b'\x00', b'\x00')
        if typ == tds.BATCH:
            pos, _ = tds.skip_all_headers(data)
            return prefix + encode(session.run_batch(data[pos:].decode('utf-16-le', 'replace')))
        if typ == tds.RPC:
            _, calls = tds.parse_rpc(data)
            out = prefix
            for name, params in calls:
                events, st, outs = session.run_rpc(name, params)
                out += encode(events, 'proc', st, outputs=outs)
            return out
        if typ == tds.TM:
            return prefix + encode(session.tm(*tds.parse_tm(data)))
        raise SqlError(4002, 'Unsupported TDS packet type %d.' % typ)


class TdsServer(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description='SQL Server stand-in (TDS over SQLite)')
    ap.add_argument('--port', type=int, default=1433)
    ap.add_argument('--host', default='127.0.0.1')
    ap.add_argument('--data-dir', default=os.path.join(here, '..', '..', 'run', 'sqlserver'))
    ap.add_argument('--init', action='append', default=[], metavar='DB=DIR',
                    help='create DB when missing and run each DIR/*.sql file, in name order, as one batch')
    a = ap.parse_args()
    srv = TdsServer((a.host, a.port), Handler)
    srv.engine = Server(a.data_dir)
    for spec in a.init:
        db, folder = spec.split('=', 1)
        if not srv.engine.exists(db):
            Session(srv.engine, 'master').run_batch('CREATE DATABASE ' + db)
            for name in sorted(f for f in os.listdir(folder) if f.endswith('.sql')):
                with open(os.path.join(folder, name), encoding='utf-8-sig') as f:
                    errors = [e for e in Session(srv.engine, db).run_batch(f.read()) if e[0] == 'error']
                if errors:
                    sys.exit('%s: %s' % (name, errors[0][3]))
    print('SQL Server stand-in on %s:%d, data in %s' % (a.host, a.port, srv.engine.dir), flush=True)
    try:
        srv.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()
