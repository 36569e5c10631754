"""T-SQL for the SQL Server stand-in: lexer, statement parser, and translation of statements to SQLite."""
import re


class SqlError(Exception):
    """An error reported to the client as SQL Server would: number, severity class, message."""

    def __init__(self, number, msg, cls=16, abort=True):
        super().__init__(msg)
        self.number, self.msg, self.cls, self.abort = number, msg, cls, abort


class Tok:
    __slots__ = ('k', 's', 'pos', 'u', 'q')

    def __init__(self, k, s, pos=0, q=False):
        self.k, self.s, self.pos, self.q = k, s, pos, q
        self.u = s.upper() if k == 'id' and not q else None

    def __repr__(self):
        return 'Tok(%s,%r)' % (self.k, self.s)


class Group:
    __slots__ = ('kind', 'items', 'pos')

    def __init__(self, kind, items, pos):
        self.kind, self.items, self.pos = kind, items, pos

    def __repr__(self):
        return 'Group(%s,%r)' % (self.kind, self.items)


_LEX = re.compile(r"""
  (?P<ws>\s+|--[^\n]*|/\*.*?\*/)
| (?P<str>[Nn]?'(?:[^']|'')*')
| (?P<qid>\[[^\]]*\]|"(?:[^"]|"")*")
| (?P<var>@@?[\w#$@]+)
| (?P<num>0[xX][0-9A-Fa-f]*|(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)
| (?P<id>[^\W\d][\w#$@]*|\#\#?[\w#$@]+)
| (?P<op><>|!=|>=|<=|!<|!>|\+=|-=|[-+*/%=<>(),.;~&|^!])
""", re.S | re.X | re.U)


def tokenize(text):
    toks, pos = [], 0
    while pos < len(text):
        m = _LEX.match(text, pos)
        if not m:
            raise SqlError(102, "Incorrect syntax near '%s'." % text[pos:pos + 10].split()[0] if text[pos:].split() else '')
        k, s = m.lastgroup, m.group()
        if k == 'str':
            toks.append(Tok('str', s[s.index("'") + 1:-1].replace("''", "'"), pos))
        elif k == 'qid':
            toks.append(Tok('id', s[1:-1].replace('""', '"') if s[0] == '"' else s[1:-1], pos, q=True))
        elif k != 'ws':
            toks.append(Tok(k, s, pos))
        pos = m.end()
    return toks


def tree(toks):
    """Nests parentheses and CASE..END into Groups."""
    root = []
    stack = [(None, root)]
    for t in toks:
        top = stack[-1][0]
        if t.k == 'op' and t.s == '(':
            g = Group('(', [], t.pos)
            stack[-1][1].append(g)
            stack.append((g, g.items))
        elif t.k == 'op' and t.s == ')':
            if top is None or top.kind != '(':
                raise SqlError(102, "Incorrect syntax near ')'.")
            stack.pop()
        elif t.u == 'CASE':
            g = Group('CASE', [t], t.pos)
            stack[-1][1].append(g)
            stack.append((g, g.items))
        elif t.u == 'END' and top is not None and top.kind == 'CASE':
            top.items.append(t)
            stack.pop()
        else:
            stack[-1][1].append(t)
    if len(stack) > 1:
        raise SqlError(102, "Incorrect syntax near '%s'." % ('(' if stack[-1][0].kind == '(' else 'CASE'))
    return root


def kw(n, *words):
    return isinstance(n, Tok) and n.u is not None and n.u in words


def isop(n, s):
    return isinstance(n, Tok) and n.k == 'op' and n.s == s


def split_commas(nodes):
    out, cur = [], []
    for n in nodes:
        if isop(n, ','):
            out.append(cur)
            cur = []
        else:
            cur.append(n)
    if cur or out:
        out.append(cur)
    return out


def render(nodes):
    """Raw text of nodes (used for type names)."""
    out = []
    for n in nodes:
        if isinstance(n, Group):
            out.append(('(%s)' if n.kind == '(' else '%s') % render(n.items))
        elif n.k == 'str':
            out.append("'%s'" % n.s.replace("'", "''"))
        else:
            out.append(n.s)
    return ' '.join(out).replace(' ( ', '(').replace(' ,', ',')


# ---- statements -------------------------------------------------------------
STARTERS = {'SELECT', 'INSERT', 'UPDATE', 'DELETE', 'DECLARE', 'SET', 'IF', 'ELSE', 'WHILE', 'BEGIN', 'END', 'EXEC',
            'EXECUTE', 'USE', 'OPEN', 'FETCH', 'CLOSE', 'DEALLOCATE', 'RETURN', 'COMMIT', 'ROLLBACK', 'PRINT',
            'CREATE', 'DROP', 'ALTER', 'TRUNCATE', 'BREAK', 'CONTINUE', 'GRANT', 'REVOKE', 'DENY', 'SAVE',
            'RAISERROR'}


class Stmt:
    def __init__(self, kind, pos, **kw_):
        self.kind, self.pos = kind, pos
        self.__dict__.update(kw_)

    def __repr__(self):
        return 'Stmt(%s)' % self.__dict__


class Parser:
    def __init__(self, text):
        self.text = text
        self.n = tree(tokenize(text))
        self.i = 0

    def peek(self, k=0):
        return self.n[self.i + k] if self.i + k < len(self.n) else None

    def take(self):
        x = self.peek()
        self.i += 1
        return x

    def error(self, x=None):
        x = x if x is not None else self.peek()
        near = x.s if isinstance(x, Tok) else '(' if x is not None else self.text.strip()[-10:]
        raise SqlError(102, "Incorrect syntax near '%s'." % near)

    def batch(self):
        out = []
        while True:
            while isop(self.peek(), ';'):
                self.i += 1
            if self.peek() is None:
                return out
            out.append(self.statement())

    def until_starter(self):
        start = self.i
        while self.peek() is not None and not isop(self.peek(), ';') and not (
                isinstance(self.peek(), Tok) and self.peek().u in STARTERS):
            self.i += 1
        return self.n[start:self.i]

    def name(self):
        x = self.take()
        if not isinstance(x, Tok) or x.k != 'id':
            self.error(x)
        parts = [x.s]
        while isop(self.peek(), '.'):
            self.i += 1
            if isop(self.peek(), '.'):
                parts.append('')
                continue
            parts.append(self.take().s)
        return parts

    def statement(self):
        x = self.peek()
        if x is None:
            self.error()
        pos = x.pos
        u = x.u if isinstance(x, Tok) else None
        nx = self.peek(1)
        if u == 'BEGIN':
            self.i += 1
            if kw(self.peek(), 'TRAN', 'TRANSACTION', 'DISTRIBUTED'):
                while kw(self.peek(), 'TRAN', 'TRANSACTION', 'DISTRIBUTED'):
                    self.i += 1
                if isinstance(self.peek(), Tok) and self.peek().k in ('id', 'var') and self.peek().u not in STARTERS:
                    self.i += 1
                return Stmt('tran', pos, op='begin')
            body = []
            while not kw(self.peek(), 'END'):
                if self.peek() is None:
                    self.error()
                if isop(self.peek(), ';'):
                    self.i += 1
                    continue
                body.append(self.statement())
            self.i += 1
            return Stmt('block', pos, body=body)
        if u in ('COMMIT', 'ROLLBACK'):
            self.i += 1
            while kw(self.peek(), 'TRAN', 'TRANSACTION', 'WORK'):
                self.i += 1
            if isinstance(self.peek(), Tok) and self.peek().k in ('id', 'var') and self.peek().u not in STARTERS:
                self.i += 1
            return Stmt('tran', pos, op=u.lower())
        if u == 'SAVE':
            self.i += 1
            self.until_starter()
            return Stmt('noop', pos)
        if u == 'IF':
            self.i += 1
            cond = self.until_starter()
            if not cond:
                self.error()
            then = self.statement()
            other = None
            if kw(self.peek(), 'ELSE'):
                self.i += 1
                other = self.statement()
            return Stmt('if', pos, cond=cond, then=then, other=other)
        if u == 'WHILE':
            self.i += 1
            cond = self.until_starter()
            return Stmt('while', pos, cond=cond, body=self.statement())
        if u in ('BREAK', 'CONTINUE'):
            self.i += 1
            return Stmt(u.lower(), pos)
        if u == 'DECLARE':
            self.i += 1
            if isinstance(self.peek(), Tok) and self.peek().k == 'id':
                cname = self.take().s
                while not kw(self.peek(), 'FOR'):
                    if self.peek() is None:
                        self.error()
                    self.i += 1
                self.i += 1
                start = self.i
                self.i += 1
                self.until_sql_end('SELECT')
                return Stmt('declare_cursor', pos, name=cname.lower(), select=self.n[start:self.i])
            decls = []
            for part in split_commas(self.until_starter()):
                if not part or part[0].k != 'var':
                    self.error(part[0] if part else None)
                eq = next((j for j, t in enumerate(part) if isop(t, '=')), None)
                tnodes = part[1:eq] if eq is not None else part[1:]
                if tnodes and kw(tnodes[0], 'AS'):
                    tnodes = tnodes[1:]
                decls.append((part[0].s.lower(), render(tnodes), part[eq + 1:] if eq is not None else None))
            return Stmt('declare', pos, decls=decls)
        if u == 'SET':
            self.i += 1
            v = self.peek()
            if isinstance(v, Tok) and v.k == 'var':
                self.i += 1
                op = self.take()
                if not isinstance(op, Tok) or op.s not in ('=', '+=', '-='):
                    self.error(op)
                return Stmt('set', pos, var=v.s.lower(), op=op.s, expr=self.until_starter())
            words = self.until_starter()
            return Stmt('setopt', pos, words=[w.u or w.s.upper() for w in words if isinstance(w, Tok)])
        if u in ('EXEC', 'EXECUTE'):
            self.i += 1
            if isinstance(self.peek(), Group):
                g = self.take()
                return Stmt('execdyn', pos, expr=g.items)
            ret = None
            if isinstance(self.peek(), Tok) and self.peek().k == 'var' and isop(self.peek(1), '='):
                ret = self.take().s.lower()
                self.i += 1
            name = self.name()
            args = []
            for part in split_commas(self.until_starter()):
                out = bool(part) and kw(part[-1], 'OUTPUT', 'OUT')
                if out:
                    part = part[:-1]
                pname = None
                if len(part) >= 2 and part[0].k == 'var' and isop(part[1], '='):
                    pname, part = part[0].s.lower(), part[2:]
                args.append((pname, part, out))
            return Stmt('exec', pos, ret=ret, name=name, args=args)
        if u == 'USE':
            self.i += 1
            return Stmt('use', pos, db=self.name()[0])
        if u in ('OPEN', 'CLOSE', 'DEALLOCATE'):
            self.i += 1
            if kw(self.peek(), 'GLOBAL'):
                self.i += 1
            return Stmt(u.lower(), pos, name=self.take().s.lower())
        if u == 'FETCH':
            self.i += 1
            while kw(self.peek(), 'NEXT', 'FROM', 'GLOBAL'):
                self.i += 1
            cname = self.take().s.lower()
            into = []
            if kw(self.peek(), 'INTO'):
                self.i += 1
                into = [p[0].s.lower() for p in split_commas(self.until_starter())]
            return Stmt('fetch', pos, name=cname, into=into)
        if u == 'RETURN':
            self.i += 1
            return Stmt('return', pos, expr=self.until_starter() or None)
        if u in ('PRINT', 'RAISERROR'):
            self.i += 1
            return Stmt(u.lower(), pos, expr=self.until_starter())
        if u in ('CREATE', 'ALTER', 'DROP') and kw(nx, 'PROC', 'PROCEDURE', 'FUNCTION', 'VIEW', 'TRIGGER') and u != 'DROP':
            start_text = self.text[pos:]
            self.i = len(self.n)
            return Stmt('routine', pos, op=u.lower(), text=start_text)
        if u == 'DROP' and kw(nx, 'PROC', 'PROCEDURE', 'FUNCTION'):
            self.i += 2
            if kw(self.peek(), 'IF') and kw(self.peek(1), 'EXISTS'):
                self.i += 2
            names = [self.name()]
            while isop(self.peek(), ','):
                self.i += 1
                names.append(self.name())
            return Stmt('droproutine', pos, names=[n[-1] for n in names])
        if u in ('CREATE', 'DROP') and kw(nx, 'DATABASE'):
            self.i += 2
            name = self.take().s
            self.until_starter()
            return Stmt(u.lower() + 'db', pos, db=name)
        if u in ('CREATE', 'ALTER', 'DROP', 'GRANT', 'REVOKE', 'DENY') and (
                u in ('GRANT', 'REVOKE', 'DENY') or kw(nx, 'USER', 'LOGIN', 'ROLE', 'SCHEMA')):
            self.i += 1
            return Stmt('security', pos, op=u, words=self.until_starter())
        if u in ('SELECT', 'INSERT', 'UPDATE', 'DELETE', 'CREATE', 'DROP', 'ALTER', 'TRUNCATE') or isinstance(x, Group):
            start = self.i
            self.i += 1
            self.until_sql_end(u)
            return Stmt('sql', pos, verb=u or 'SELECT', nodes=self.n[start:self.i])
        self.error(x)

    def until_sql_end(self, verb):
        seen_select, seen_set, seen_values = verb == 'SELECT', False, False
        while self.peek() is not None and not isop(self.peek(), ';'):
            x = self.peek()
            if kw(x, 'VALUES'):
                seen_values = True
            if isinstance(x, Tok) and x.u in STARTERS:
                prev = self.n[self.i - 1]
                if x.u == 'SELECT' and (kw(prev, 'UNION', 'ALL', 'EXCEPT', 'INTERSECT') or (
                        verb == 'INSERT' and not seen_select and not seen_values)):
                    seen_select = True
                elif x.u == 'SET' and verb == 'UPDATE' and not seen_set:
                    seen_set = True
                else:
                    break
            self.i += 1


# ---- translation to SQLite ------------------------------------------------
KEYWORDS = {'SELECT', 'FROM', 'WHERE', 'AND', 'OR', 'NOT', 'IN', 'IS', 'LIKE', 'BETWEEN', 'EXISTS', 'CASE', 'WHEN',
            'THEN', 'ELSE', 'END', 'AS', 'ON', 'JOIN', 'INNER', 'OUTER', 'FULL', 'CROSS', 'GROUP', 'BY', 'ORDER',
            'HAVING', 'UNION', 'ALL', 'DISTINCT', 'TOP', 'INTO', 'VALUES', 'SET', 'UPDATE', 'DELETE', 'INSERT', 'ASC',
            'DESC', 'OVER', 'PARTITION', 'WITH', 'ESCAPE', 'DEFAULT', 'EXCEPT', 'INTERSECT', 'PERCENT', 'TIES',
            'TABLE', 'ANY', 'SOME', 'OUTPUT', 'PRIMARY', 'KEY', 'REFERENCES', 'UNIQUE', 'CONSTRAINT', 'CHECK',
            'FOREIGN', 'INDEX', 'IDENTITY', 'CREATE', 'DROP', 'ALTER', 'ADD', 'COLUMN', 'CLUSTERED', 'NONCLUSTERED'}
OPERAND_KW = {'NULL', 'CURRENT_TIMESTAMP'}
HINTS = {'NOLOCK', 'READUNCOMMITTED', 'READCOMMITTED', 'ROWLOCK', 'UPDLOCK', 'HOLDLOCK', 'TABLOCK', 'TABLOCKX',
         'NOWAIT', 'READPAST', 'PAGLOCK', 'XLOCK', 'SERIALIZABLE', 'REPEATABLEREAD', 'NOEXPAND', 'FASTFIRSTROW'}
SERVER_CATALOGS = {'databases', 'sysdatabases'}
DB_CATALOGS = {'database_principals', 'database_role_members', 'objects', 'sysobjects', 'tables', 'procedures',
               'sysusers', 'schemas'}
DATEPARTS = {'YEAR', 'YY', 'YYYY', 'QUARTER', 'QQ', 'Q', 'MONTH', 'MM', 'M', 'DAYOFYEAR', 'DY', 'Y', 'DAY', 'DD', 'D',
             'WEEK', 'WK', 'WW', 'WEEKDAY', 'DW', 'HOUR', 'HH', 'MINUTE', 'MI', 'N', 'SECOND', 'SS', 'S',
             'MILLISECOND', 'MS'}
FUNC_MAP = {'ISNULL': 'ifnull', 'SUBSTRING': 'substr', 'LEN': 't_len', 'DATALENGTH': 't_datalength',
            'LEFT': 't_left', 'RIGHT': 't_right', 'REPLICATE': 't_replicate', 'CHARINDEX': 't_charindex',
            'ISNUMERIC': 't_isnumeric', 'NEWID': 't_newid', 'YEAR': 't_year', 'MONTH': 't_month', 'DAY': 't_day',
            'CEILING': 't_ceiling', 'FLOOR': 't_floor', 'SPACE': 't_space', 'REVERSE': 't_reverse',
            'ROUND': 't_round', 'STUFF': 't_stuff', 'STR': 't_str', 'GETDATE': 't_getdate',
            'SYSDATETIME': 't_getdate', 'GETUTCDATE': 't_getutcdate', 'DB_NAME': 't_db_name',
            'USER_NAME': 't_user_name', 'SUSER_SNAME': 't_user_name', 'SUSER_NAME': 't_user_name',
            'HOST_NAME': 't_host_name', 'OBJECT_ID': 't_object_id', 'ABS': 'abs', 'UPPER': 'upper',
            'LOWER': 'lower', 'LTRIM': 'ltrim', 'RTRIM': 'rtrim', 'REPLACE': 't_replace', 'COALESCE': 'coalesce',
            'NULLIF': 'nullif', 'COUNT': 'count', 'SUM': 'sum', 'AVG': 'avg', 'MIN': 'min', 'MAX': 'max',
            'ROW_NUMBER': 'row_number', 'RANK': 'rank', 'DENSE_RANK': 'dense_rank', 'ASCII': 'unicode',
            'UNICODE': 'unicode', 'CHAR': 'char', 'NCHAR': 'char', 'SQRT': 'sqrt', 'POWER': 'pow',
            'SIGN': 'sign', 'IDENT_CURRENT': 't_ident_current', 'DATEFROMPARTS': 't_datefromparts'}
NOT_BUILTIN = {'IFNULL', 'NVL', 'CONCAT_WS', 'SUBSTR', 'LENGTH', 'INSTR', 'PRINTF', 'RANDOM', 'GROUP_CONCAT'}


def qident(s):
    return s if re.fullmatch(r'[A-Za-z_][A-Za-z_0-9]*', s) else '"%s"' % s.replace('"', '""')


def sqlstr(s):
    return "'%s'" % s.replace("'", "''")


def var_param(name):
    """@x -> :v_x ; @@x -> :g_x"""
    return (':g_' if name.startswith('@@') else ':v_') + re.sub(r'\W', lambda m: '_%x' % ord(m.group()), name.lstrip('@').lower())


class Translator:
    """Turns T-SQL nodes into one SQLite statement text; records what the statement needs."""

    def __init__(self, current_db):
        self.db = current_db.lower()
        self.vars, self.dbs, self.catalogs, self.udfs = set(), set(), set(), set()

    def table(self, db, obj):
        if db and db.lower() != self.db:
            self.dbs.add(db.lower())
            return qident(db.lower()) + '.' + qident(obj)
        return qident(obj)

    def catalog(self, db, view):
        db = (db or self.db).lower()
        view = view.lower()
        if view in SERVER_CATALOGS:
            db = 'master'
        elif view not in DB_CATALOGS:
            raise SqlError(208, "Invalid object name 'sys.%s'." % view)
        self.catalogs.add((db, view))
        return 'temp.' + qident('sys.%s.%s' % (db, view))

    def qualified(self, parts):
        low = [p.lower() for p in parts][-3:]
        parts = parts[-3:]
        if len(parts) == 3:
            if low[1] == 'sys' or (low[1] in ('', 'dbo') and low[2] in SERVER_CATALOGS | {'sysobjects', 'sysusers'}):
                return self.catalog(parts[0], parts[2])
            if parts[2] == '*':
                return qident(parts[1]) + '.*'
            return self.table(parts[0], parts[2])
        if len(parts) == 2:
            if low[0] == 'dbo':
                return qident(parts[1])
            if low[0] == 'sys':
                return self.catalog(None, parts[1])
            return qident(parts[0]) + '.' + ('*' if parts[1] == '*' else qident(parts[1]))
        if low[0] in ('sysdatabases', 'sysobjects', 'sysusers'):
            return self.catalog(None, parts[0])
        return qident(parts[0])

    def call(self, parts, group):
        name = parts[-1].upper()
        args = split_commas(group.items)
        if len(parts) > 1:
            self.udfs.add(parts[-1].lower())
            return 'udf_%s(%s)' % (parts[-1].lower(), ', '.join(self.tr(a) for a in args))
        if name == 'SCOPE_IDENTITY':
            self.vars.add('@@scope_identity')
            return var_param('@@scope_identity')
        if name in ('CONVERT', 'TRY_CONVERT'):
            if len(args) < 2:
                raise SqlError(174, 'The convert function requires 2 to 3 arguments.')
            rest = [self.tr(a) for a in args[1:]]
            return 't_convert(%s, %s)' % (sqlstr(render(args[0])), ', '.join(rest))
        if name == 'CAST':
            items = group.items
            k = max(j for j, t in enumerate(items) if kw(t, 'AS'))
            return 't_convert(%s, %s)' % (sqlstr(render(items[k + 1:])), self.tr(items[:k]))
        if name in ('DATEADD', 'DATEDIFF', 'DATEPART', 'DATENAME'):
            part = render(args[0]).upper()
            if part not in DATEPARTS:
                raise SqlError(155, "'%s' is not a recognized %s option." % (part, name.lower()))
            return 't_%s(%s, %s)' % (name.lower(), sqlstr(part), ', '.join(self.tr(a) for a in args[1:]))
        if name in NOT_BUILTIN:
            raise SqlError(195, "'%s' is not a recognized built-in function name." % parts[-1])
        if name in FUNC_MAP:
            fn = FUNC_MAP[name]
        else:
            fn = 't_' + name.lower()
        return '%s(%s)' % (fn, ', '.join(self.tr(a) for a in args) if args else '')

    def strip_top(self, nodes):
        """Removes TOP n after SELECT [DISTINCT] and appends a LIMIT marker where that SELECT ends."""
        out, i, pending = [], 0, None
        while i < len(nodes):
            x = nodes[i]
            if kw(x, 'UNION', 'EXCEPT', 'INTERSECT') and pending is not None:
                out.append(Tok('limit', '', 0))
                out[-1].s = pending
                pending = None
            out.append(x)
            i += 1
            if kw(x, 'SELECT'):
                if kw(self_peek(nodes, i), 'DISTINCT', 'ALL'):
                    out.append(nodes[i])
                    i += 1
                if kw(self_peek(nodes, i), 'TOP'):
                    n = nodes[i + 1]
                    i += 2
                    expr = n.items if isinstance(n, Group) else [n]
                    if kw(self_peek(nodes, i), 'PERCENT'):
                        i += 1
                        expr = None
                    if kw(self_peek(nodes, i), 'WITH') and kw(self_peek(nodes, i + 1), 'TIES'):
                        i += 2
                    pending = expr
        if pending is not None:
            out.append(Tok('limit', '', 0))
            out[-1].s = pending
        return out

    def tr(self, nodes):
        nodes = self.strip_top(nodes)
        P = []  # pieces: [text, cls]; cls: v operand, o other, + -, * mul
        i = 0
        while i < len(nodes):
            x = nodes[i]
            prev = nodes[i - 1] if i else None
            if isinstance(x, Group):
                if x.kind == 'CASE':
                    P.append([self.tr(x.items), 'v'])
                elif all(kw(t, *HINTS) or isop(t, ',') for t in x.items) and x.items:
                    pass  # table hint: (NOLOCK)
                elif kw(x.items[0] if x.items else None, 'SELECT'):
                    P.append(['(%s)' % self.tr(alias_eq(x.items)), 'v'])
                else:
                    P.append(['(%s)' % self.tr(x.items), 'v'])
                i += 1
                continue
            k = x.k
            if k == 'limit':
                if x.s:
                    P.append(['LIMIT (%s)' % self.tr(x.s), 'o'])
            elif k == 'str':
                P.append([sqlstr(x.s), 'v'])
            elif k == 'num':
                P.append(["X'%s'" % x.s[2:] if x.s[:2].lower() == '0x' else x.s, 'v'])
            elif k == 'var':
                self.vars.add(x.s.lower())
                P.append([var_param(x.s), 'v'])
            elif k == 'op':
                if x.s in ('+', '-'):
                    P.append([x.s, x.s])
                elif x.s in ('*', '/', '%'):
                    P.append([x.s, '*'])
                elif x.s == '.':
                    P.append([x.s, 'o'])
                elif x.s != ';':
                    P.append([{'!<': '>=', '!>': '<='}.get(x.s, x.s), 'o'])
            elif x.u == 'WITH' and isinstance(self_peek(nodes, i + 1), Group) and all(
                    kw(t, *HINTS) or isop(t, ',') or (kw(t, 'INDEX')) for t in nodes[i + 1].items[:1]):
                i += 2
                continue
            elif x.u == 'COLLATE':
                i += 2
                continue
            elif x.u == 'DELETE' and not kw(self_peek(nodes, i + 1), 'FROM'):
                P.append(['DELETE FROM', 'o'])
            elif x.u == 'INSERT' and not kw(self_peek(nodes, i + 1), 'INTO'):
                P.append(['INSERT INTO', 'o'])
            elif x.u == 'TRUNCATE' and kw(self_peek(nodes, i + 1), 'TABLE'):
                P.append(['DELETE FROM', 'o'])
                i += 2
                continue
            elif x.u in OPERAND_KW:
                P.append([x.s if x.u == 'NULL' else 't_getdate()', 'v'])
            elif x.u in KEYWORDS and not (x.u in ('LEFT', 'RIGHT') and isinstance(self_peek(nodes, i + 1), Group)):
                P.append([x.s, 'o'])
            elif x.u in ('LEFT', 'RIGHT') and not isinstance(self_peek(nodes, i + 1), Group):
                P.append([x.s, 'o'])
            else:  # identifier, possibly qualified, possibly a function call
                parts, j = [x.s], i + 1
                while isop(self_peek(nodes, j), '.'):
                    nxt = self_peek(nodes, j + 1)
                    if isop(nxt, '.'):
                        parts.append('')
                        j += 1
                    elif isinstance(nxt, Tok) and (nxt.k == 'id' or isop(nxt, '*')):
                        parts.append(nxt.s)
                        j += 2
                    else:
                        break
                nxt = self_peek(nodes, j)
                if isinstance(nxt, Group) and nxt.kind == '(' and not x.q and not kw(prev, 'INTO', 'TABLE', 'INSERT', 'FROM', 'JOIN', 'UPDATE', 'EXISTS'):
                    P.append([self.call(parts, nxt), 'v'])
                    j += 1
                else:
                    P.append([self.qualified(parts), 'v'])
                i = j
                continue
            i += 1
        return ' '.join(p[0] for p in fold(P))


def alias_eq(nodes):
    """A subquery's SELECT list: 'alias = expr' is 'expr AS alias' (the top level is done by the engine)."""
    end = next((j for j, t in enumerate(nodes) if j and kw(t, 'FROM', 'INTO', 'WHERE', 'GROUP', 'ORDER', 'HAVING', 'UNION',
                                                             'EXCEPT', 'INTERSECT', 'OPTION', 'FOR')), len(nodes))
    out = []
    for k, it in enumerate(split_commas(nodes[1:end])):
        if len(it) >= 3 and isinstance(it[0], Tok) and isop(it[1], '=') and (
                it[0].k == 'str' or (it[0].k == 'id' and (it[0].q or it[0].u not in KEYWORDS))):
            it = it[2:] + [Tok('id', 'AS'), Tok('id', it[0].s, q=True)]
        out += ([Tok('op', ',')] if k else []) + it
    return nodes[:1] + out + nodes[end:]


def self_peek(nodes, i):
    return nodes[i] if 0 <= i < len(nodes) else None


def fold(P):
    """Turns '+'/'-' into t_add/t_sub calls so that T-SQL's typing rules apply at run time."""
    i = len(P) - 1
    while i >= 0:  # unary signs first
        if P[i][1] in '+-' and (i == 0 or P[i - 1][1] != 'v') and i + 1 < len(P) and P[i + 1][1] == 'v':
            P[i:i + 2] = [[('-' if P[i][1] == '-' else '') + P[i + 1][0], 'v']]
        i -= 1
    i = 0
    while i < len(P):
        if P[i][1] in ('+', '-') and 0 < i < len(P) - 1 and P[i - 1][1] == 'v' and P[i + 1][1] == 'v':
            s = i - 1
            while s >= 2 and P[s - 1][1] == '*' and P[s - 2][1] == 'v':
                s -= 2
            e = i + 1
            while e + 2 < len(P) and P[e + 1][1] == '*' and P[e + 2][1] == 'v':
                e += 2
            fn = 't_add' if P[i][1] == '+' else 't_sub'
            P[s:e + 1] = [['%s(%s, %s)' % (fn, ' '.join(p[0] for p in P[s:i]), ' '.join(p[0] for p in P[i + 1:e + 1])), 'v']]
            i = s + 1
        else:
            i += 1
    return P
