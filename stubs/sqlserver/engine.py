"""Sessions of the SQL Server stand-in: each client connection runs its T-SQL on a SQLite connection."""
import datetime
import os
import re
import sqlite3
import threading
import zlib

import values as V
from tsql import (SqlError, Parser, Translator, Tok, Group, kw, isop, split_commas, render, qident, var_param,
                  tokenize, tree, KEYWORDS, OPERAND_KW)

FIXED = [(0, 'public', 'R'), (1, 'dbo', 'S'), (2, 'guest', 'S'), (3, 'INFORMATION_SCHEMA', 'S'), (4, 'sys', 'S'),
         (16384, 'db_owner', 'R'), (16385, 'db_accessadmin', 'R'), (16386, 'db_securityadmin', 'R'),
         (16387, 'db_ddladmin', 'R'), (16389, 'db_backupoperator', 'R'), (16390, 'db_datareader', 'R'),
         (16391, 'db_datawriter', 'R'), (16392, 'db_denydatareader', 'R'), (16393, 'db_denydatawriter', 'R')]
META = ["CREATE TABLE IF NOT EXISTS _tsql_objects(name TEXT COLLATE NOCASE PRIMARY KEY, type TEXT, definition TEXT, create_date TEXT)",
        "CREATE TABLE IF NOT EXISTS _tsql_principals(principal_id INTEGER PRIMARY KEY, name TEXT COLLATE NOCASE UNIQUE, "
        "type TEXT, login TEXT, default_schema TEXT, create_date TEXT)",
        "CREATE TABLE IF NOT EXISTS _tsql_role_members(role_id INT, member_id INT, PRIMARY KEY(role_id, member_id))",
        "CREATE TABLE IF NOT EXISTS _tsql_logins(name TEXT COLLATE NOCASE PRIMARY KEY, password TEXT, create_date TEXT)"]
CURCMD = {'SELECT': 0xC1, 'INSERT': 0xC3, 'DELETE': 0xC4, 'UPDATE': 0xC5}
SELECT_END = ('FROM', 'INTO', 'WHERE', 'GROUP', 'ORDER', 'HAVING', 'UNION', 'EXCEPT', 'INTERSECT', 'OPTION', 'FOR')
TEXT_DECL = re.compile(r'^(VARCHAR|CHAR_\d+|NTEXT|VARCHAR_MAX|GUID_CHAR|TIME_CHAR)$')


class Return(Exception):
    def __init__(self, value=None):
        super().__init__()
        self.value = value


class Break(Exception):
    pass


class Continue(Exception):
    pass


class Abort(Exception):
    """The batch stops (the error has been reported)."""


class Cancelled(Abort):
    """The client sent an attention."""


class Server:
    """The data folder: one SQLite file per database."""

    def __init__(self, data_dir):
        self.dir = os.path.abspath(data_dir)
        os.makedirs(self.dir, exist_ok=True)
        self.lock = threading.RLock()
        self.spid, self.ready, self.logins, self.routines = 50, set(), {'sa'}, {}
        V.register_converters()
        if not self.exists('master'):
            self.create_db('master')

    def path(self, db):
        return os.path.join(self.dir, db.lower() + '.db')

    def exists(self, db):
        return bool(re.fullmatch(r'[\w$#@]+', db or '')) and os.path.exists(self.path(db))

    def databases(self):
        names = sorted(f[:-3] for f in os.listdir(self.dir) if f.endswith('.db') and f != 'master.db')
        return [('master', 1)] + [(n, i + 5) for i, n in enumerate(names)]

    def init_db(self, db):
        db = db.lower()
        if db in self.ready:
            return
        with self.lock:
            c = sqlite3.connect(self.path(db), timeout=15)
            c.execute('PRAGMA journal_mode=WAL')
            for s in META:
                c.execute(s)
            c.commit()
            c.close()
            self.ready.add(db)

    def create_db(self, db):
        with self.lock:
            if not re.fullmatch(r'[A-Za-z_][\w$#@]*', db):
                raise SqlError(102, "Incorrect syntax near '%s'." % db)
            if self.exists(db):
                raise SqlError(1801, "Database '%s' already exists. Choose a different database name." % db)
            self.init_db(db)


class Frame:
    """A variable scope: batch, procedure, function, dynamic SQL or RPC."""

    def __init__(self, kind, text, vars_=None):
        self.kind, self.text, self.vars = kind, text, dict(vars_ or {})
        self.scope_identity, self.declared, self.first_pos = None, {}, None


class Routine:
    def __init__(self, **kw_):
        self.__dict__.update(kw_)


def gather_name(nodes, i):
    """Qualified name starting at nodes[i] -> (parts, index after)."""
    parts = [nodes[i].s]
    i += 1
    while isop(nodes[i] if i < len(nodes) else None, '.'):
        nxt = nodes[i + 1] if i + 1 < len(nodes) else None
        if isop(nxt, '.'):
            parts.append('')
            i += 1
        else:
            parts.append(nxt.s)
            i += 2
    return parts, i


def fits4(v):
    return -2 ** 31 <= v < 2 ** 31


def out_str(v):
    if isinstance(v, V.TV):
        if v.t[0] == 'dec':
            return V.to_str(v)
        v = v.v
    if isinstance(v, datetime.datetime):
        return V.fmt_dt(v)
    if isinstance(v, bytes):
        return v.decode('cp949', 'replace')
    return v if isinstance(v, str) else V.num_str(v)


def out_value(v, t):
    if v is None:
        return None
    raw = v.v if isinstance(v, V.TV) else v
    k = t[0]
    if k in ('int', 'bit'):
        return int(raw) if isinstance(raw, (int, float)) else V.coerce(raw, 'bigint')
    if k == 'dec':
        import decimal
        return decimal.Decimal(str(raw if not isinstance(raw, str) else V.to_num(raw, 'numeric')))
    if k == 'float':
        return float(V.to_num(raw, 'float'))
    if k == 'datetime':
        return V.to_dt(raw)
    if k == 'varbinary':
        return raw if isinstance(raw, bytes) else str(raw).encode()
    return out_str(v)


def column(values, hint):
    """Wire type of a result column (declared type, else from the values) and the values converted."""
    nn = [v for v in values if v is not None]
    t = hint
    if t is None:
        tvs = [v.t for v in nn if isinstance(v, V.TV)]
        if nn and len(tvs) == len(nn) and len({x[0] for x in tvs}) == 1:
            k = tvs[0][0]
            if k == 'int':
                t = ('int', 8 if any(x[1] == 8 for x in tvs) or not all(fits4(v.v) for v in nn) else 4)
            elif k == 'dec':
                t = ('dec', max(x[1] for x in tvs))
            else:
                t = tvs[0]
        else:
            raw = [v.v if isinstance(v, V.TV) else v for v in nn]
            if raw and all(isinstance(v, int) for v in raw):
                t = ('int', 4 if all(fits4(v) for v in raw) else 8)
            elif raw and all(isinstance(v, (int, float)) for v in raw):
                t = ('float',)
            elif raw and all(isinstance(v, datetime.datetime) or (isinstance(v, str) and V.CANON.match(v)) for v in raw):
                t = ('datetime',)
            elif raw and all(isinstance(v, bytes) for v in raw):
                t = ('varbinary',)
            else:
                t = ('nvarchar', 4000)
    try:
        out = [out_value(v, t) for v in values]
    except (SqlError, ValueError, ArithmeticError):
        t, out = ('nvarchar', 4000), [None if v is None else out_str(v) for v in values]
    if t[0] == 'nvarchar' and t[1] is not None and any(v is not None and len(v) > 4000 for v in out):
        t = ('nvarchar', None)
    return t, out


class Session:
    """One client connection."""

    def __init__(self, server, database, user='sa', host=''):
        self.server, self.user, self.host = server, user or 'sa', host
        with server.lock:
            server.spid += 1
            self.spid = server.spid
            server.logins.add(self.user.lower())
        db = (database or 'master').lower()
        if not server.exists(db):
            raise SqlError(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database, cls=11)
        self.login_db, self.conn, self.db = db, None, None
        self.identity, self.trancount, self.txdesc, self.nocount, self.isolation = None, 0, 0, False, 2
        self.cursors, self.fetch_status, self.rowcount, self.error = {}, -1, 0, 0
        self.frames, self.out, self.pending, self.cancel_check = [], [], None, None
        self.open(db)

    # ---- connection ------------------------------------------------------------
    def open(self, db):
        if self.conn is not None:
            self.conn.close()
        self.server.init_db(db)
        c = sqlite3.connect(self.server.path(db), timeout=15, isolation_level=None,
                            detect_types=sqlite3.PARSE_DECLTYPES, check_same_thread=False)
        c.execute('PRAGMA busy_timeout=15000')
        for name, f in V.SCALAR.items():
            c.create_function(name, -1, self.guard(f))
        c.create_function('t_db_name', -1, lambda *a: self.db)
        c.create_function('t_user_name', -1, lambda *a: self.user)
        c.create_function('t_host_name', -1, lambda *a: self.host)
        c.create_function('t_object_id', -1, self.guard(self.object_id))
        c.create_function('t_ident_current', -1, self.guard(self.ident_current))
        self.conn, self.db, self.attached, self.udfs = c, db.lower(), [], {}

    def close(self):
        if self.conn is not None:
            self.conn.close()
            self.conn = None

    def guard(self, f):
        def g(*a):
            try:
                return f(*a)
            except SqlError as e:
                self.pending = e
                raise
            except Exception as e:
                self.pending = SqlError(50000, str(e))
                raise
        return g

    def sql_error(self, e):
        msg = str(e)
        if 'user-defined function raised exception' in msg and self.pending is not None:
            err, self.pending = self.pending, None
            return err
        rules = [(r'no such table: (?:main\.|temp\.)?(.+)', 208, "Invalid object name '%s'.", True),
                 (r'no such column: (?:\S+\.)?(\S+)', 207, "Invalid column name '%s'.", True),
                 (r'near "(.*)": syntax error', 102, "Incorrect syntax near '%s'.", True),
                 (r'incomplete input', 102, "Incorrect syntax near the end of the batch.", True),
                 (r'UNIQUE constraint failed: (\w+)\.(\w+)', 2627, "Violation of PRIMARY KEY constraint 'PK_%s'. Cannot insert duplicate key in object 'dbo.%s'.", False),
                 (r'NOT NULL constraint failed: (\w+)\.(\w+)', 515, "Cannot insert the value NULL into column '%s', table '%s'; column does not allow nulls. INSERT fails.", False),
                 (r'(?:table|index) "?([^ "]+)"? already exists', 2714, "There is already an object named '%s' in the database.", True),
                 (r'no such function: (?:t_|udf_)?(\w+)', 195, "'%s' is not a recognized built-in function name.", True),
                 (r'ambiguous column name: (?:\S+\.)?(\S+)', 209, "Ambiguous column name '%s'.", True),
                 (r'has \d+ columns but \d+ values were supplied|\d+ values for \d+ columns', 213, 'Column name or number of supplied values does not match table definition.', True),
                 (r'database is locked', 1222, 'Lock request time out period exceeded.', True)]
        for pat, num, text, abort in rules:
            m = re.search(pat, msg)
            if m:
                g = m.groups()
                if num == 515:
                    g = (g[1], '%s.dbo.%s' % (self.db, g[0]))
                elif num == 2627:
                    g = (g[0], g[0])
                cls = 14 if num == 2627 else 16
                return SqlError(num, text % g if g else text, cls, abort)
        return SqlError(50000, msg)

    def query(self, sql, params=None):
        self.pending = None
        try:
            cur = self.conn.execute(sql, params or {})
            rows = cur.fetchall() if cur.description else None
            return cur.description, rows, cur.rowcount
        except sqlite3.Error as e:
            raise self.sql_error(e)

    def iq(self, sql, args=()):
        """Internal query on this connection, plain values."""
        return [tuple(v.v if isinstance(v, V.TV) else v for v in r) for r in self.conn.execute(sql, args).fetchall()]

    def attach(self, db):
        if db in self.attached or db == self.db or not self.server.exists(db):
            return
        if self.conn.in_transaction:
            raise SqlError(50000, "The stand-in cannot open database '%s' inside a transaction; use it once before." % db)
        if len(self.attached) >= 9:
            self.conn.execute('DETACH DATABASE %s' % qident(self.attached.pop(0)))
        self.server.init_db(db)
        self.conn.execute('ATTACH DATABASE ? AS %s' % qident(db), (self.server.path(db),))
        self.attached.append(db)

    def read_db(self, db, sql, args=()):
        """Rows from another database's file (committed data)."""
        if db == self.db:
            return self.iq(sql, args)
        if not self.server.exists(db):
            raise SqlError(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % db)
        self.server.init_db(db)
        c = sqlite3.connect(self.server.path(db), timeout=15)
        try:
            return c.execute(sql, args).fetchall()
        finally:
            c.close()

    def master(self, sql, args=()):
        if self.db == 'master':
            return self.query(sql, args)[1]
        c = sqlite3.connect(self.server.path('master'), timeout=15, isolation_level=None)
        try:
            return c.execute(sql, args).fetchall()
        except sqlite3.IntegrityError as e:
            raise self.sql_error(e)
        finally:
            c.close()

    # ---- catalogs (sys.*) ------------------------------------------------------
    def catalog(self, db, view):
        if view in ('databases', 'sysdatabases'):
            cols = 'name VARCHAR COLLATE NOCASE, database_id INT, dbid INT, create_date DATETIME, crdate DATETIME, ' \
                   'filename VARCHAR, state INT, state_desc VARCHAR, collation_name VARCHAR, compatibility_level INT'
            rows = []
            for name, i in self.server.databases():
                p = self.server.path(name)
                ct = V.fmt_dt(datetime.datetime.fromtimestamp(os.path.getmtime(p))) if os.path.exists(p) else None
                rows.append((name, i, i, ct, ct, p, 0, 'ONLINE', 'Korean_Wansung_CI_AS', 150))
            return cols, rows
        if view in ('database_principals', 'sysusers'):
            cols = 'name VARCHAR COLLATE NOCASE, principal_id INT, uid INT, type VARCHAR, type_desc VARCHAR, ' \
                   'default_schema_name VARCHAR, create_date DATETIME, modify_date DATETIME, owning_principal_id INT, is_fixed_role BIT'
            stored = self.read_db(db, 'SELECT principal_id, name, type, default_schema, create_date FROM _tsql_principals')
            desc = {'S': 'SQL_USER', 'R': 'DATABASE_ROLE'}
            rows = [(n, i, i, t, desc[t], 'dbo' if t == 'S' and i != 2 else None, '2003-04-08 09:10:42.287',
                     '2003-04-08 09:10:42.287', 1 if t == 'R' and i else None, 1 if t == 'R' and i >= 16384 else 0)
                    for i, n, t in FIXED]
            rows += [(n, i, i, t, desc.get(t, t), s, c, c, 1 if t == 'R' else None, 0) for i, n, t, s, c in stored]
            return cols, rows
        if view == 'database_role_members':
            rows = [(16384, 1)] + self.read_db(db, 'SELECT role_id, member_id FROM _tsql_role_members')
            return 'role_principal_id INT, member_principal_id INT', rows
        if view in ('objects', 'sysobjects', 'tables', 'procedures'):
            cols = 'name VARCHAR COLLATE NOCASE, object_id INT, id INT, type VARCHAR, xtype VARCHAR, type_desc VARCHAR, ' \
                   'schema_id INT, uid INT, create_date DATETIME'
            objs = self.read_db(db, "SELECT name, 'U' FROM sqlite_master WHERE type='table' AND name NOT LIKE '\\_tsql\\_%' "
                                    "ESCAPE '\\' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' UNION ALL SELECT name, type FROM _tsql_objects")
            desc = {'U': 'USER_TABLE', 'P': 'SQL_STORED_PROCEDURE', 'FN': 'SQL_SCALAR_FUNCTION'}
            want = {'tables': 'U', 'procedures': 'P'}.get(view)
            rows = [(n, self.oid(n), self.oid(n), t, t, desc.get(t, t), 1, 1, None) for n, t in objs if want in (None, t)]
            return cols, rows
        return 'name VARCHAR, schema_id INT', [('dbo', 1), ('guest', 2), ('INFORMATION_SCHEMA', 3), ('sys', 4)]

    @staticmethod
    def oid(name):
        return zlib.crc32(name.lower().encode()) & 0x7FFFFFFF

    def materialize(self, db, view):
        name = qident('sys.%s.%s' % (db, view))
        cols, rows = self.catalog(db, view)
        self.conn.execute('DROP TABLE IF EXISTS temp.%s' % name)
        self.conn.execute('CREATE TEMP TABLE %s (%s)' % (name, cols))
        if rows:
            self.conn.executemany('INSERT INTO temp.%s VALUES (%s)' % (name, ','.join('?' * len(rows[0]))), rows)

    def object_id(self, name, typ=None):
        if name is None:
            return None
        n = re.sub(r'[\[\]]', '', name).split('.')[-1]
        if n.startswith('#'):
            found = (self.iq("SELECT 1 FROM temp.sqlite_master WHERE name = ? COLLATE NOCASE", (n,)) or [None])[0]
        else:
            found = (self.iq("SELECT 1 FROM sqlite_master WHERE type='table' AND name = ? COLLATE NOCASE "
                                      "UNION ALL SELECT 1 FROM _tsql_objects WHERE name = ?", (n, n)) or [None])[0]
        return self.oid(n) if found else None

    def ident_current(self, name):
        row = self.conn.execute('SELECT seq FROM sqlite_sequence WHERE name = ? COLLATE NOCASE', (name.split('.')[-1],)).fetchone()
        return row[0] if row else None

    # ---- variables and expressions ---------------------------------------------------
    def global_var(self, name):
        f = self.frames[-1]
        return {'identity': self.identity, 'scope_identity': f.scope_identity, 'rowcount': self.rowcount,
                'fetch_status': self.fetch_status, 'trancount': self.trancount, 'error': self.error,
                'spid': self.spid, 'servername': 'ALRILIA-STANDIN', 'nestlevel': len(self.frames) - 1,
                'language': 'us_english', 'max_precision': 38, 'datefirst': 7, 'lock_timeout': -1,
                'version': 'Microsoft SQL Server 2019 (stand-in on SQLite %s)' % sqlite3.sqlite_version,
                }.get(name.lower())

    def bind(self, names):
        f, p = self.frames[-1], {}
        for n in names:
            key = var_param(n)[1:]
            if n.startswith('@@'):
                p[key] = self.global_var(n[2:])
            elif n in f.vars:
                p[key] = V.plain(f.vars[n][1])
            else:
                raise SqlError(137, 'Must declare the scalar variable "%s".' % n)
        return p

    def setvar(self, name, value):
        f = self.frames[-1]
        if name not in f.vars:
            raise SqlError(137, 'Must declare the scalar variable "%s".' % name)
        f.vars[name][1] = V.coerce(value, f.vars[name][0], 1)

    def run_tr(self, tr, sql):
        self.prepare(tr)
        return self.query(sql, self.bind(tr.vars))

    def eval(self, nodes, cond=False):
        tr = Translator(self.db)
        e = tr.tr(nodes)
        sql = ('SELECT CASE WHEN %s THEN 1 ELSE 0 END' if cond else 'SELECT %s') % e
        return self.run_tr(tr, sql)[1][0][0]

    def prepare(self, tr):
        for db in tr.dbs:
            self.attach(db)
        for db, view in tr.catalogs:
            self.materialize(db, view)
        for name in tr.udfs:
            self.ensure_udf(name)

    # ---- output -------------------------------------------------------------------
    def done(self, curcmd=0, count=None, error=False):
        f = self.frames[-1] if self.frames else None
        if f is not None and f.kind == 'func':
            return
        self.out.append(('done', curcmd, None if self.nocount else count, f is not None and f.kind != 'batch', error))

    def emit_rows(self, names, rows, hints=None):
        if self.frames[-1].kind == 'func':
            raise SqlError(444, 'Select statements included within a function cannot return data to a client.')
        cols, data = [], [list(r) for r in rows]
        for j, name in enumerate(names):
            t, vals = column([r[j] for r in data], hints[j] if hints and j < len(hints) else None)
            for r, v in zip(data, vals):
                r[j] = v
            cols.append((name, t))
        self.out.append(('rows', cols, data))

    def report(self, e, pos=0):
        f = self.frames[-1] if self.frames else None
        line = f.text.count('\n', 0, pos) + 1 if f else 1
        self.error = e.number
        self.out.append(('error', e.number, e.cls, e.msg, line))
        self.done(error=True)

    # ---- batches --------------------------------------------------------------------
    def run_batch(self, text, params=None, kind='batch'):
        self.out = []
        try:
            stmts = Parser(text).batch()
        except SqlError as e:
            self.frames = [Frame(kind, text)]
            self.report(e)
            self.frames = []
            return self.out
        f = Frame(kind, text, params)
        f.first_pos = stmts[0].pos if stmts else None
        self.frames = [f]
        try:
            self.exec_list(stmts)
        except Cancelled:
            raise
        except (Abort, Return, Break, Continue):
            pass
        finally:
            self.frames = []
        return self.out

    def run_rpc(self, name, params):
        """An RPC request: sp_executesql or a procedure by name. Returns (events, return status)."""
        """Returns (events, return status, output parameters [(ordinal, name, wire type, value)])."""
        self.out, status = [], 0
        outs = [(i, n.lower(), t) for i, (n, v, t, out) in enumerate(params) if out]
        caller = Frame('rpc', '', {n: [t, None] for i, n, t in outs})
        if name.lower() in ('sp_executesql', 'sys.sp_executesql'):
            decl = self.declared_params(params[1][1] if len(params) > 1 else None)
            vars_ = {n.lower(): [decl.get(n.lower(), t), V.plain(v)] for n, v, t, _ in params[2:]}
            self.run_batch((params[0][1] if params else '') or '', vars_, 'rpc')
            self.frames = [caller]
            caller.vars.update({n: vars_.get(n, [t, None]) for i, n, t in outs})
        else:
            self.frames = [caller]
            try:
                status = self.call([p for p in re.sub(r'[\[\]]', '', name).split('.')],
                                   [(n.lower() or None, v, out, n.lower() if out else None) for n, v, t, out in params])
            except SqlError as e:
                self.report(e)
            except Cancelled:
                raise
            except (Abort, Return):
                pass
        values = [(i, params[i][0], V.wire_type(caller.vars[n][0]), caller.vars[n][1]) for i, n, t in outs]
        self.frames = []
        return self.out, status, [(i, nm, wt, column([v], wt)[1][0]) for i, nm, wt, v in values]

    def reset(self, keep_tx):
        if not keep_tx and self.trancount:
            if self.conn.in_transaction:
                self.conn.execute('ROLLBACK')
            self.trancount = 0
        if self.db != self.login_db and not self.trancount:
            self.open(self.login_db)
        else:
            for (name,) in self.iq("SELECT name FROM temp.sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%'"):
                self.conn.execute('DROP TABLE temp.%s' % qident(name))
        self.identity, self.cursors, self.nocount, self.fetch_status, self.rowcount = None, {}, False, -1, 0

    def exec_list(self, stmts):
        for s in stmts:
            self.exec_stmt(s)

    def exec_stmt(self, s):
        if self.cancel_check is not None and self.cancel_check():
            raise Cancelled()
        try:
            getattr(self, 'do_' + s.kind)(s)
        except SqlError as e:
            if self.frames[-1].kind == 'func':
                raise
            self.report(e, s.pos)
            if e.abort:
                raise Abort()

    # ---- transactions --------------------------------------------------------------
    def begin(self):
        if self.trancount == 0:
            if not self.conn.in_transaction:
                self.query('BEGIN IMMEDIATE')
            self.txdesc += 1
            self.out.append(('envtx', 'begin', self.txdesc))
        self.trancount += 1

    def commit(self, all_=False):
        if self.trancount == 0:
            raise SqlError(3902, 'The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.', abort=False)
        self.trancount = 0 if all_ else self.trancount - 1
        if self.trancount == 0:
            if self.conn.in_transaction:
                self.query('COMMIT')
            self.out.append(('envtx', 'commit', self.txdesc))

    def rollback(self):
        if self.trancount == 0:
            raise SqlError(3903, 'The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.', abort=False)
        if self.conn.in_transaction:
            self.query('ROLLBACK')
        self.trancount = 0
        self.out.append(('envtx', 'rollback', self.txdesc))

    def tm(self, rtype, iso, again):
        """Transaction Manager request from the client (SqlTransaction, TransactionScope)."""
        self.out = []
        self.frames = [Frame('batch', '')]
        try:
            if iso:
                self.isolation = iso
            if rtype == 5:
                self.begin()
            elif rtype == 7:
                self.commit(all_=True)
            elif rtype == 8:
                self.rollback()
            elif rtype != 9:
                raise SqlError(8525, 'Distributed transactions are not supported by this stand-in.')
            if again and rtype in (7, 8):
                self.begin()
        except SqlError as e:
            self.report(e)
        self.frames = []
        return self.out

    def do_tran(self, s):
        {'begin': self.begin, 'commit': self.commit, 'rollback': self.rollback}[s.op]()
        self.done()

    # ---- statements ---------------------------------------------------------------
    def prep_select(self, nodes):
        """SELECT list: '@v = expr' assignments, 'alias = expr', unnamed columns, variable types."""
        if not kw(nodes[0], 'SELECT'):
            return nodes, None, None, None
        i = 1
        if kw(nodes[i] if i < len(nodes) else None, 'DISTINCT', 'ALL'):
            i += 1
        if kw(nodes[i] if i < len(nodes) else None, 'TOP'):
            i += 2
            while kw(nodes[i] if i < len(nodes) else None, 'PERCENT', 'WITH', 'TIES'):
                i += 1
        start = i
        while i < len(nodes) and not kw(nodes[i], *SELECT_END):
            i += 1
        end, into = i, None
        items = split_commas(nodes[start:end])
        new, hints, assigns, star = [], [], [], False
        f = self.frames[-1]
        for it in items:
            if not it:
                raise SqlError(102, "Incorrect syntax near ','.")
            hint = None
            if len(it) >= 3 and isinstance(it[0], Tok) and isop(it[1], '=') and (
                    it[0].k in ('var', 'str') or (it[0].k == 'id' and (it[0].q or it[0].u not in KEYWORDS))):
                if it[0].k == 'var':
                    assigns.append(it[0].s.lower())
                    it = it[2:]
                else:
                    it = it[2:] + [Tok('id', 'AS'), Tok('id', it[0].s, q=True)]
            else:
                last = it[-1]
                named = isinstance(last, Tok) and ((last.k == 'id' and (last.q or last.u not in KEYWORDS | OPERAND_KW))
                                                   or isop(last, '*') or (last.k == 'str' and len(it) > 1 and kw(it[-2], 'AS')))
                star = star or isop(last, '*')
                if len(it) == 1 and isinstance(last, Tok) and last.k == 'var' and last.s.lower() in f.vars:
                    hint = V.wire_type(f.vars[last.s.lower()][0])
                if not named:
                    it = it + [Tok('id', 'AS'), Tok('id', '', q=True)]
                elif len(it) >= 3 and isop(it[-2], '.') and last.k == 'id':  # t.col is named col (ORDER BY col)
                    it = it + [Tok('id', 'AS'), Tok('id', last.s, q=True)]
            new.append(it)
            hints.append(hint)
        if assigns and len(assigns) != len(items):
            raise SqlError(141, 'A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.')
        rest = nodes[end:]
        if rest and kw(rest[0], 'INTO'):
            parts, j = gather_name(rest, 1)
            into, rest = parts[-1], rest[j:]
        flat = []
        for k, it in enumerate(new):
            flat += ([Tok('op', ',')] if k else []) + it
        return nodes[:start] + flat + rest, (None if star else hints), assigns, into

    def insert_columns(self, nodes):
        """INSERT into a table with an IDENTITY column and no column list names the other columns."""
        i = 2 if kw(nodes[1], 'INTO') else 1
        parts, j = gather_name(nodes, i)
        nxt = nodes[j] if j < len(nodes) else None
        if isinstance(nxt, Group) and not (nxt.items and kw(nxt.items[0], 'SELECT')):
            return nodes, parts
        schema, table = self.table_schema(parts)
        info = self.conn.execute('PRAGMA %s.table_info(%s)' % (schema, qident(table))).fetchall()
        ident = self.identity_col(schema, table)
        if not ident:
            return nodes, parts
        cols = []
        for c in info:
            if c[1].lower() != ident.lower():
                cols += ([Tok('op', ',')] if cols else []) + [Tok('id', c[1], q=True)]
        return nodes[:j] + [Group('(', cols, 0)] + nodes[j:], parts

    def table_schema(self, parts):
        table = parts[-1]
        if table.startswith('#'):
            return 'temp', table
        db = parts[0].lower() if len(parts) == 3 and parts[0] else self.db
        if db != self.db:
            self.attach(db)
            return qident(db), table
        return 'main', table

    def identity_col(self, schema, table):
        row = (self.iq("SELECT sql FROM %s.sqlite_master WHERE type='table' AND name = ? COLLATE NOCASE" % schema,
                                (table,)) or [None])[0]
        m = re.search(r'(\"[^\"]+\"|\w+) INTEGER PRIMARY KEY AUTOINCREMENT', row[0]) if row else None
        return m.group(1).strip('"') if m else None

    def do_sql(self, s):
        nodes, verb = s.nodes, s.verb
        n1 = nodes[1] if len(nodes) > 1 else None
        if verb in ('CREATE', 'DROP', 'ALTER') and not kw(n1, 'TABLE', 'INDEX', 'UNIQUE', 'CLUSTERED', 'NONCLUSTERED'):
            raise SqlError(343, "Unknown object type '%s' used in a %s statement." % (render(nodes[1:2]), verb))
        if verb == 'CREATE' and kw(n1, 'TABLE'):
            return self.create_table(nodes[2:])
        if verb in ('CREATE', 'DROP') and kw(n1, 'INDEX', 'UNIQUE', 'CLUSTERED', 'NONCLUSTERED'):
            return self.index(verb, nodes[1:])
        if verb == 'DROP':
            return self.drop_table(nodes[2:])
        if verb == 'ALTER':
            return self.alter_table(nodes[2:])
        hints = assigns = into = target = None
        if verb == 'SELECT':
            nodes, hints, assigns, into = self.prep_select(nodes)
        if verb == 'INSERT':
            nodes, target = self.insert_columns(nodes)
        tr = Translator(self.db)
        sql = tr.tr(nodes)
        if into:
            sql = 'CREATE %sTABLE %s AS %s' % ('TEMP ' if into.startswith('#') else '', qident(into), sql)
        desc, rows, count = self.run_tr(tr, sql)
        if desc is not None:
            self.rowcount = len(rows)
            if assigns:
                for v, val in zip(assigns, rows[-1] if rows else []):
                    self.setvar(v, val)
            else:
                self.emit_rows([d[0] for d in desc], rows, hints)
            return self.done(0xC1, len(rows))
        self.rowcount = max(count, 0)
        if target and self.rowcount:
            schema, table = self.table_schema(target)
            if self.identity_col(schema, table):
                rid = (self.iq('SELECT last_insert_rowid()') or [None])[0][0]
                self.identity = self.frames[-1].scope_identity = rid
        self.done(CURCMD.get(verb, 0xC1 if into else 0), self.rowcount if verb in CURCMD or into else None)

    def create_table(self, rest):
        parts, i = gather_name(rest, 0)
        g = rest[i] if i < len(rest) else None
        if not isinstance(g, Group):
            raise SqlError(102, "Incorrect syntax near '%s'." % parts[-1])
        name = parts[-1]
        schema, _ = self.table_schema(parts)
        prefix = 'TEMP ' if schema == 'temp' else ''
        sch = '' if schema in ('main', 'temp') else schema + '.'
        cols, extra, ident, pk, fixes, seed = [], [], None, None, [], 1
        for d in split_commas(g.items):
            if d and kw(d[0], 'CONSTRAINT'):
                d = d[2:]
            if not d:
                continue
            if kw(d[0], 'PRIMARY', 'UNIQUE'):
                grp = next(x for x in d if isinstance(x, Group))
                names = [c[0].s for c in split_commas(grp.items)]
                if kw(d[0], 'PRIMARY'):
                    pk = names
                else:
                    extra.append('UNIQUE (%s)' % ', '.join(map(qident, names)))
                continue
            if kw(d[0], 'FOREIGN', 'CHECK', 'INDEX'):
                continue
            cname, j = d[0].s, 2
            tnodes = [d[1]]
            if j < len(d) and isinstance(d[j], Group):
                tnodes.append(d[j])
                j += 1
            dt = V.decltype(render(tnodes))
            spec, is_ident = [], False
            while j < len(d):
                x = d[j]
                if kw(x, 'NOT') and kw(d[j + 1] if j + 1 < len(d) else None, 'NULL'):
                    spec.append('NOT NULL')
                    j += 2
                elif kw(x, 'IDENTITY'):
                    is_ident, j = True, j + 1
                    if j < len(d) and isinstance(d[j], Group):
                        seed = int(render(split_commas(d[j].items)[0]).replace(' ', ''))
                        j += 1
                elif kw(x, 'PRIMARY'):
                    pk, j = [cname], j + 2
                elif kw(x, 'UNIQUE'):
                    spec.append('UNIQUE')
                    j += 1
                elif kw(x, 'DEFAULT'):
                    e = [d[j + 1]]
                    j += 2
                    while j < len(d) and (isop(e[-1], '-') or isop(e[-1], '+') or isop(e[-1], '.') or isop(d[j], '.')
                                          or (isinstance(d[j], Group) and isinstance(e[-1], Tok) and e[-1].k == 'id')):
                        e.append(d[j])
                        j += 1
                    spec.append('DEFAULT (%s)' % Translator(self.db).tr(e))
                elif kw(x, 'CONSTRAINT', 'COLLATE', 'CHECK'):
                    j += 2
                elif kw(x, 'REFERENCES'):
                    parts2, j = gather_name(d, j + 1)
                    if j < len(d) and isinstance(d[j], Group):
                        j += 1
                elif kw(x, 'NULL', 'CLUSTERED', 'NONCLUSTERED', 'ROWGUIDCOL', 'SPARSE', 'ASC', 'DESC'):
                    j += 1
                else:
                    raise SqlError(102, "Incorrect syntax near '%s'." % render([x]))
            if is_ident:
                ident = cname
                cols.append('%s INTEGER PRIMARY KEY AUTOINCREMENT' % qident(cname))
                continue
            coll = ' COLLATE NOCASE' if TEXT_DECL.match(dt) else ''
            cols.append(('%s %s%s %s' % (qident(cname), dt, coll, ' '.join(spec))).strip())
            if V.fix_kind(dt):
                fixes.append((cname, V.fix_kind(dt)))
        if pk:
            pk = [c for c in pk if not ident or c.lower() != ident.lower()]
            if pk:
                extra.append('%s (%s)' % ('UNIQUE' if ident else 'PRIMARY KEY', ', '.join(map(qident, pk))))
        qn = qident(name)
        self.query('CREATE %sTABLE %s%s (%s)' % (prefix, sch, qn, ', '.join(cols + extra)))
        if ident and seed != 1:
            self.query('INSERT INTO %s.sqlite_sequence(name, seq) VALUES (?, ?)' % schema, (name, seed - 1))
        if fixes:
            cond = ' OR '.join("t_fix('%s', NEW.%s) IS NOT NEW.%s" % (k, qident(c), qident(c)) for c, k in fixes)
            sets = ', '.join("%s = t_fix('%s', %s)" % (qident(c), k, qident(c)) for c, k in fixes)
            for ev in ('INSERT', 'UPDATE'):
                trig = qident('%s__fix_%s' % (name, ev[0].lower()))
                self.query('CREATE %sTRIGGER %s%s AFTER %s ON %s WHEN %s BEGIN UPDATE %s SET %s WHERE rowid = NEW.rowid; END'
                           % (prefix, sch, trig, ev, qn, cond, qn, sets))
        self.done()

    def drop_table(self, rest):
        if_exists = kw(rest[0], 'IF')
        for part in split_commas(rest[2:] if if_exists else rest):
            parts, _ = gather_name(part, 0)
            schema, table = self.table_schema(parts)
            if not (self.iq("SELECT 1 FROM %s.sqlite_master WHERE type='table' AND name = ? COLLATE NOCASE" % schema,
                                     (table,)) or [None])[0]:
                if if_exists:
                    continue
                raise SqlError(3701, "Cannot drop the table '%s', because it does not exist or you do not have permission." % '.'.join(p for p in parts if p))
            self.query('DROP TABLE %s.%s' % (schema, qident(table)))
        self.done()

    def alter_table(self, rest):
        parts, i = gather_name(rest, 0)
        schema, table = self.table_schema(parts)
        if kw(rest[i], 'ADD') and kw(rest[i + 1], 'CONSTRAINT', 'DEFAULT', 'PRIMARY', 'UNIQUE', 'FOREIGN', 'CHECK'):
            d = rest[i + 3:] if kw(rest[i + 1], 'CONSTRAINT') else rest[i + 1:]
            sch = '' if schema in ('main', 'temp') else schema + '.'
            if kw(d[0], 'DEFAULT'):  # DEFAULT x FOR col: filled in after an INSERT that left col NULL
                k = next(j for j, t in enumerate(d) if kw(t, 'FOR'))
                col, expr = qident(d[k + 1].s), Translator(self.db).tr(d[1:k])
                self.query('CREATE %sTRIGGER %s%s AFTER INSERT ON %s WHEN NEW.%s IS NULL BEGIN UPDATE %s SET %s = %s '
                           'WHERE rowid = NEW.rowid; END' % ('TEMP ' if schema == 'temp' else '', sch,
                                                            qident('%s__df_%s' % (table, d[k + 1].s)), qident(table),
                                                            col, qident(table), col, expr))
            elif kw(d[0], 'PRIMARY', 'UNIQUE'):
                grp = next(x for x in d if isinstance(x, Group))
                self.query('CREATE UNIQUE INDEX %s%s ON %s (%s)' % (sch, qident('%s__uq_%d' % (table, self.oid(render(d)))), qident(table),
                                                                   ', '.join(qident(c[0].s) for c in split_commas(grp.items))))
        elif kw(rest[i], 'ADD'):
            for d in split_commas(rest[i + 1:]):
                tnodes = d[1:3] if len(d) > 2 and isinstance(d[2], Group) else d[1:2]
                dt = V.decltype(render(tnodes))
                tail = Translator(self.db).tr(d[1 + len(tnodes):]) if len(d) > 1 + len(tnodes) else ''
                self.query('ALTER TABLE %s.%s ADD COLUMN %s %s%s %s' % (schema, qident(table), qident(d[0].s), dt,
                           ' COLLATE NOCASE' if TEXT_DECL.match(dt) else '', tail))
        elif kw(rest[i], 'DROP') and kw(rest[i + 1], 'COLUMN'):
            self.query('ALTER TABLE %s.%s DROP COLUMN %s' % (schema, qident(table), qident(rest[i + 2].s)))
        self.done()

    def index(self, verb, rest):
        words = [t for t in rest if not kw(t, 'CLUSTERED', 'NONCLUSTERED')]
        if verb == 'DROP':
            parts, i = gather_name(words, 1)
            self.query('DROP INDEX IF EXISTS %s' % qident(parts[-1]))
            return self.done()
        unique = kw(words[0], 'UNIQUE')
        words = words[1:] if unique else words
        name = words[1].s
        parts, i = gather_name(words, 3)
        schema, table = self.table_schema(parts)
        cols = ', '.join(qident(c[0].s) for c in split_commas(words[i].items))
        self.query('CREATE %sINDEX %s%s ON %s (%s)' % ('UNIQUE ' if unique else '', '' if schema in ('main', 'temp') else schema + '.',
                                                       qident('%s_%s' % (table, name)), qident(table), cols))
        self.done()

    def do_declare(self, s):
        f = self.frames[-1]
        for name, tname, init in s.decls:
            if name in f.vars and f.declared.get(name) != s.pos:
                raise SqlError(134, "The variable name '%s' has already been declared. Variable names must be unique "
                                    "within a query batch or stored procedure." % name)
            if V.parse_type(tname)[0] == 'table':
                raise SqlError(50000, 'Table variables are not supported by this stand-in.')
            if name not in f.vars:
                f.vars[name], f.declared[name] = [tname, None], s.pos
            if init:
                self.setvar(name, self.eval(init))

    def do_set(self, s):
        v = self.eval(s.expr)
        if s.op != '=':
            cur = self.frames[-1].vars.get(s.var, [None, None])[1]
            v = V.t_add(cur, V.plain(v)) if s.op == '+=' else V.t_sub(cur, V.plain(v))
        self.setvar(s.var, v)

    def do_setopt(self, s):
        w = s.words
        if w[:1] == ['NOCOUNT']:
            self.nocount = w[1:2] == ['ON']
        elif w[:3] == ['TRANSACTION', 'ISOLATION', 'LEVEL']:
            self.isolation = {'READ UNCOMMITTED': 1, 'READ COMMITTED': 2, 'REPEATABLE READ': 3}.get(' '.join(w[3:5]), 4)

    def do_if(self, s):
        if self.eval(s.cond, cond=True):
            self.exec_stmt(s.then)
        elif s.other is not None:
            self.exec_stmt(s.other)

    def do_while(self, s):
        while self.eval(s.cond, cond=True):
            try:
                self.exec_stmt(s.body)
            except Break:
                break
            except Continue:
                continue

    def do_block(self, s):
        self.exec_list(s.body)

    def do_break(self, s):
        raise Break()

    def do_continue(self, s):
        raise Continue()

    def do_noop(self, s):
        pass

    def do_return(self, s):
        raise Return(self.eval(s.expr) if s.expr else None)

    def do_print(self, s):
        self.out.append(('info', V.to_str(self.eval(s.expr)) or ''))

    def do_raiserror(self, s):
        args = split_commas(s.expr[0].items) if s.expr and isinstance(s.expr[0], Group) else []
        vals = [self.eval(a) for a in args]
        msg = V.to_str(vals[0]) if vals else ''
        sev = int(vals[1]) if len(vals) > 1 else 16
        if sev <= 10:
            self.out.append(('info', msg))
        else:
            raise SqlError(50000, msg, sev, abort=False)

    def do_use(self, s):
        db = s.db.lower()
        if not self.server.exists(db):
            raise SqlError(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % s.db)
        if db != self.db:
            if self.trancount:
                raise SqlError(50000, 'The stand-in cannot change database inside an open transaction.')
            old = self.db
            self.open(db)
            self.out.append(('envdb', db, old))

    def do_createdb(self, s):
        if self.trancount:
            raise SqlError(226, 'CREATE DATABASE statement not allowed within multi-statement transaction.')
        self.server.create_db(s.db)
        self.done()

    def do_dropdb(self, s):
        db = s.db.lower()
        if db == self.db or db == 'master':
            raise SqlError(3702, 'Cannot drop database "%s" because it is currently in use.' % s.db)
        if not self.server.exists(db):
            raise SqlError(3701, "Cannot drop the database '%s', because it does not exist or you do not have permission." % s.db)
        if db in self.attached:
            self.conn.execute('DETACH DATABASE %s' % qident(db))
            self.attached.remove(db)
        with self.server.lock:
            for suffix in ('', '-wal', '-shm'):
                if os.path.exists(self.server.path(db) + suffix):
                    os.remove(self.server.path(db) + suffix)
            self.server.ready.discard(db)
        self.done()

    # ---- cursors -------------------------------------------------------------------
    def cursor(self, name):
        if name not in self.cursors:
            raise SqlError(16916, "A cursor with the name '%s' does not exist." % name)
        return self.cursors[name]

    def do_declare_cursor(self, s):
        self.cursors[s.name] = {'select': s.select, 'rows': None}

    def do_open(self, s):
        c = self.cursor(s.name)
        if c['rows'] is not None:
            raise SqlError(16905, 'The cursor is already open.')
        nodes = self.prep_select(c['select'])[0]
        tr = Translator(self.db)
        desc, rows, _ = self.run_tr(tr, tr.tr(nodes))
        c.update(rows=rows, pos=0, names=[d[0] for d in desc])

    def do_fetch(self, s):
        c = self.cursor(s.name)
        if c['rows'] is None:
            raise SqlError(16917, 'Cursor is not open.')
        row = c['rows'][c['pos']] if c['pos'] < len(c['rows']) else None
        self.fetch_status = 0 if row is not None else -1
        if row is not None:
            c['pos'] += 1
        if not s.into:
            self.emit_rows(c['names'], [row] if row else [])
            return self.done(0xC1, 1 if row else 0)
        if len(s.into) != len(c['names']):
            raise SqlError(16924, 'Cursorfetch: The number of variables declared in the INTO list must match that of selected columns.')
        for v, val in zip(s.into, row or []):
            self.setvar(v, val)

    def do_close(self, s):
        self.cursor(s.name)['rows'] = None

    def do_deallocate(self, s):
        self.cursor(s.name)
        del self.cursors[s.name]

    # ---- procedures, functions, dynamic SQL ----------------------------------------
    def routine(self, text):
        r = self.server.routines.get(text)
        if r:
            return r
        p = Parser(text)
        p.i = 1
        kind = p.take().u
        name = p.name()[-1]
        plist, returns = [], None
        if kind == 'FUNCTION':
            plist = p.take().items
            if not kw(p.take(), 'RETURNS'):
                p.error()
            tnodes = []
            while p.peek() is not None and not kw(p.peek(), 'AS', 'WITH', 'BEGIN'):
                tnodes.append(p.take())
            returns = render(tnodes)
        elif kind in ('PROC', 'PROCEDURE'):
            if isinstance(p.peek(), Group):
                plist = p.take().items
            while p.peek() is not None and not kw(p.peek(), 'AS', 'WITH'):
                plist.append(p.take())
        else:
            raise SqlError(50000, 'CREATE %s is not supported by this stand-in.' % kind)
        while p.peek() is not None and not kw(p.peek(), 'AS', 'BEGIN'):
            p.i += 1
        if kw(p.peek(), 'AS'):
            p.i += 1
        params = []
        for part in split_commas(plist):
            if not part:
                continue
            out = kw(part[-1], 'OUTPUT', 'OUT', 'READONLY')
            part = part[:-1] if out else part
            eq = next((j for j, t in enumerate(part) if isop(t, '=')), len(part))
            tn = part[2:eq] if kw(part[1], 'AS') else part[1:eq]
            params.append((part[0].s.lower(), render(tn), part[eq + 1:] or None, out))
        r = Routine(kind='FN' if kind == 'FUNCTION' else 'P', name=name, params=params, returns=returns,
                    body=p.batch(), text=text)
        self.server.routines[text] = r
        return r

    def lookup(self, typ, name):
        row = (self.iq('SELECT definition FROM _tsql_objects WHERE name = ? AND type = ?', (name, typ)) or [None])[0]
        return row[0] if row else None

    def do_routine(self, s):
        if s.pos != self.frames[-1].first_pos:
            raise SqlError(111, "'CREATE/ALTER PROCEDURE' must be the first statement in a query batch.")
        r = self.routine(s.text)
        exists = (self.iq('SELECT type FROM _tsql_objects WHERE name = ?', (r.name,)) or [None])[0]
        if s.op == 'create' and (exists or self.object_id(r.name)):
            raise SqlError(2714, "There is already an object named '%s' in the database." % r.name)
        if s.op == 'alter' and not exists:
            raise SqlError(208, "Invalid object name '%s'." % r.name)
        self.query('INSERT OR REPLACE INTO _tsql_objects(name, type, definition, create_date) VALUES (?, ?, ?, ?)',
                   (r.name, r.kind, s.text, V.fmt_dt(datetime.datetime.now())))
        self.done()

    def do_droproutine(self, s):
        for name in s.names:
            if not (self.iq('SELECT 1 FROM _tsql_objects WHERE name = ?', (name,)) or [None])[0]:
                raise SqlError(3701, "Cannot drop the procedure '%s', because it does not exist or you do not have permission." % name)
            self.query('DELETE FROM _tsql_objects WHERE name = ?', (name,))
        self.done()

    def do_exec(self, s):
        args = []
        for pname, nodes, out in s.args:
            var = nodes[0].s.lower() if out and nodes and nodes[0].k == 'var' else None
            if len(nodes) == 1 and isinstance(nodes[0], Tok) and nodes[0].k == 'id' and nodes[0].u not in ('NULL', 'DEFAULT'):
                val = nodes[0].s
            elif len(nodes) == 1 and kw(nodes[0], 'DEFAULT'):
                continue
            else:
                val = self.eval(nodes)
            args.append((pname, val, out, var))
        status = self.call(s.name, args)
        if s.ret:
            self.setvar(s.ret, status)
        self.done()

    def call(self, name_parts, args):
        low = name_parts[-1].lower()
        system = {'sp_addrolemember': self.sp_addrolemember, 'sp_droprolemember': self.sp_droprolemember,
                  'sp_executesql': self.sp_executesql}
        if low in system:
            return system[low]([V.plain(a[1]) for a in args], args)
        d = self.lookup('P', low)
        if d is None:
            raise SqlError(2812, "Could not find stored procedure '%s'." % '.'.join(p for p in name_parts if p))
        r = self.routine(d)
        return self.invoke(r, args)

    def invoke(self, r, args, kind='proc'):
        given, names = {}, [p[0] for p in r.params]
        for k, (pname, val, out, var) in enumerate(args):
            if pname is None:
                if k >= len(names):
                    raise SqlError(8144, 'Procedure or function %s has too many arguments specified.' % r.name)
                pname = names[k]
            elif pname not in names:
                raise SqlError(8145, '%s is not a parameter for procedure %s.' % (pname, r.name))
            given[pname] = (val, out, var)
        frame = Frame(kind, r.text)
        for pname, ptype, default, _ in r.params:
            if pname in given:
                val = given[pname][0]
            elif default is not None:
                val = self.eval(default)
            else:
                raise SqlError(201, "Procedure or function '%s' expects parameter '%s', which was not supplied." % (r.name, pname))
            frame.vars[pname] = [ptype, V.coerce(val, ptype, 1)]
        if len(self.frames) > 32:
            raise SqlError(217, 'Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).')
        self.frames.append(frame)
        result = None
        try:
            self.exec_list(r.body)
        except Return as rv:
            result = rv.value
        finally:
            self.frames.pop()
        for pname, (val, out, var) in given.items():
            if out and var:
                self.setvar(var, frame.vars[pname][1])
        if kind == 'func':
            return V.plain(V.coerce(result, r.returns))
        return int(V.to_num(result) or 0)

    def ensure_udf(self, name):
        d = self.lookup('FN', name)
        if d is None:
            raise SqlError(4121, 'Cannot find either column "dbo" or the user-defined function or aggregate "dbo.%s", '
                                 'or the name is ambiguous.' % name)
        if self.udfs.get(name) == d:
            return
        r = self.routine(d)
        self.conn.create_function('udf_' + name, -1, self.guard(
            lambda *a: self.invoke(r, [(None, v, False, None) for v in a], 'func')))
        self.udfs[name] = d

    def run_nested(self, text, kind, vars_=None):
        stmts = Parser(text).batch()
        self.frames.append(Frame(kind, text, vars_))
        try:
            self.exec_list(stmts)
        except Return:
            pass
        finally:
            f = self.frames.pop()
        return f

    def do_execdyn(self, s):
        self.run_nested(V.to_str(self.eval(s.expr)) or '', 'dyn')

    @staticmethod
    def declared_params(text):
        decl = {}
        for part in split_commas(tree(tokenize(text or ''))):
            if part:
                decl[part[0].s.lower()] = render([t for t in part[1:] if not kw(t, 'OUTPUT', 'OUT')])
        return decl

    def sp_executesql(self, vals, args):
        decl = self.declared_params(vals[1] if len(vals) > 1 else None)
        vars_ = {}
        for pname, val, out, var in args[2:]:
            t = decl.get(pname, 'sql_variant')
            vars_[pname] = [t, V.coerce(val, t, 1)]
        f = self.run_nested(vals[0] or '', 'dyn', vars_)
        for pname, val, out, var in args[2:]:
            if out and var:
                self.setvar(var, f.vars[pname][1])
        return 0

    # ---- logins, users, roles ------------------------------------------------------
    def principal(self, name, typ=None):
        for i, n, t in FIXED:
            if n.lower() == name.lower() and typ in (None, t):
                return i
        row = (self.iq('SELECT principal_id FROM _tsql_principals WHERE name = ?%s' % (' AND type = ?' if typ else ''),
                                (name, typ) if typ else (name,)) or [None])[0]
        return row[0] if row else None

    def add_principal(self, name, typ, login=None, schema=None):
        if self.principal(name) is not None:
            raise SqlError(15023, "User, group, or role '%s' already exists in the current database." % name)
        nxt = (self.iq('SELECT max(principal_id) FROM _tsql_principals') or [None])[0][0]
        self.query('INSERT INTO _tsql_principals VALUES (?, ?, ?, ?, ?, ?)',
                   (max(nxt or 4, 4) + 1, name, typ, login, schema, V.fmt_dt(datetime.datetime.now())))

    def drop_principal(self, name, typ, what):
        pid = self.principal(name, typ)
        if pid is None or pid < 5:
            raise SqlError(15151, "Cannot drop the %s '%s', because it does not exist or you do not have permission." % (what, name))
        self.query('DELETE FROM _tsql_role_members WHERE member_id = ? OR role_id = ?', (pid, pid))
        self.query('DELETE FROM _tsql_principals WHERE principal_id = ?', (pid,))

    def membership(self, role, member, add):
        rid = self.principal(role, 'R')
        if rid is None:
            raise SqlError(15014, "The role '%s' does not exist in the current database." % role)
        mid = self.principal(member)
        if mid is None:
            raise SqlError(15410, "User or role '%s' does not exist in this database." % member)
        self.query('INSERT OR IGNORE INTO _tsql_role_members VALUES (?, ?)' if add else
                   'DELETE FROM _tsql_role_members WHERE role_id = ? AND member_id = ?', (rid, mid))

    def sp_addrolemember(self, vals, args):
        self.membership(V.to_str(vals[0]), V.to_str(vals[1]), True)
        return 0

    def sp_droprolemember(self, vals, args):
        self.membership(V.to_str(vals[0]), V.to_str(vals[1]), False)
        return 0

    def login_exists(self, name):
        return name.lower() in self.server.logins or bool(self.master('SELECT 1 FROM _tsql_logins WHERE name = ?', (name,)))

    def do_security(self, s):
        w = s.words
        if s.op in ('GRANT', 'REVOKE', 'DENY') or w[0].u == 'SCHEMA':
            return self.done()
        what, name = w[0].u, w[1].s
        strs = [t.s for t in w if isinstance(t, Tok) and t.k == 'str']
        if what == 'LOGIN':
            known = bool(self.master('SELECT 1 FROM _tsql_logins WHERE name = ?', (name,))) or name.lower() in self.server.logins
            if s.op == 'CREATE':
                if known:
                    raise SqlError(15025, "The server principal '%s' already exists." % name)
                self.master('INSERT INTO _tsql_logins VALUES (?, ?, ?)', (name, strs[0] if strs else '', V.fmt_dt(datetime.datetime.now())))
            elif not known:
                raise SqlError(15151, "Cannot %s the login '%s', because it does not exist or you do not have permission." % (s.op.lower(), name))
            elif s.op == 'DROP':
                self.master('DELETE FROM _tsql_logins WHERE name = ?', (name,))
                self.server.logins.discard(name.lower())
            elif strs:
                self.master('INSERT OR REPLACE INTO _tsql_logins VALUES (?, ?, ?)', (name, strs[0], V.fmt_dt(datetime.datetime.now())))
        elif what == 'USER':
            if s.op == 'CREATE':
                login, without = name, any(kw(t, 'WITHOUT') for t in w)
                for k, t in enumerate(w):
                    if kw(t, 'LOGIN') and k + 1 < len(w) and not kw(w[k - 1], 'WITHOUT'):
                        login = w[k + 1].s
                if not without and not self.login_exists(login):
                    raise SqlError(15007, "'%s' is not a valid login or you do not have permission." % login)
                self.add_principal(name, 'S', None if without else login, 'dbo')
            elif s.op == 'DROP':
                self.drop_principal(name, 'S', 'user')
        elif what == 'ROLE':
            if s.op == 'CREATE':
                self.add_principal(name, 'R')
            elif s.op == 'DROP':
                self.drop_principal(name, 'R', 'role')
            elif len(w) > 4 and kw(w[3], 'MEMBER'):
                self.membership(name, w[4].s, kw(w[2], 'ADD'))
        self.done()
