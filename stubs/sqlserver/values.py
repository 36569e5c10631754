"""T-SQL value semantics for the SQL Server stand-in: types, conversions, and the functions given to SQLite."""
import calendar
import datetime
import decimal
import re
import sqlite3
import uuid

from tsql import SqlError

EPOCH = datetime.datetime(1900, 1, 1)
CANON = re.compile(r'^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$')
_DT = re.compile(r'^(\d{4})([-./]?)(\d{1,2})\2(\d{1,2})(?:[ T]+(\d{1,2}):(\d{2})(?::(\d{2})(?:[.:](\d{1,7}))?)?\s*([AaPp][Mm])?)?$')
_MDY = re.compile(r'^(\d{1,2})([-./])(\d{1,2})\2(\d{4})(?:\s+(\d{1,2}):(\d{2})(?::(\d{2})(?:[.:](\d{1,7}))?)?\s*([AaPp][Mm])?)?$')  # us_english mdy
_TIME = re.compile(r'^(\d{1,2}):(\d{2})(?::(\d{2})(?:\.(\d{1,7}))?)?$')
_MONTHS = ['Jan', 'Feb', 'Mar', 'Apr', 'May', 'Jun', 'Jul', 'Aug', 'Sep', 'Oct', 'Nov', 'Dec']
_MON = re.compile(r'^([A-Za-z]{3})[a-z]*\s+(\d{1,2}),?\s+(\d{4})(?:\s+(\d{1,2}):(\d{2})(?::(\d{2})(?:\.(\d{1,3}))?)?\s*([AaPp][Mm])?)?$')
STRING_TYPES = {'char', 'varchar', 'nchar', 'nvarchar', 'text', 'ntext', 'sysname', 'xml', 'uniqueidentifier'}
INT_TYPES = {'int': 4, 'integer': 4, 'bigint': 8, 'smallint': 4, 'tinyint': 4}
DEC_TYPES = {'decimal', 'numeric', 'money', 'smallmoney', 'dec'}
DATE_TYPES = {'datetime', 'smalldatetime', 'datetime2', 'date', 'datetimeoffset', 'time'}


class TV:
    """A value read from a column whose declared type is known: .v python value, .t wire type."""
    __slots__ = ('v', 't')

    def __init__(self, v, t):
        self.v, self.t = v, t


def parse_type(text):
    m = re.match(r'\s*\[?(\w+)\]?\s*(?:\(\s*([^)]*)\))?', text or '')
    if not m:
        return 'sql_variant', []
    args = [a.strip().lower() for a in (m.group(2) or '').split(',') if a.strip()]
    return m.group(1).lower(), [a if a == 'max' else int(a) for a in args if a == 'max' or a.isdigit()]


def wire_type(typename):
    """Wire type for a T-SQL type name (variables, function results)."""
    base, args = parse_type(typename)
    if base in INT_TYPES:
        return ('int', INT_TYPES[base])
    if base == 'bit':
        return ('bit',)
    if base in ('money', 'smallmoney'):
        return ('dec', 4)
    if base in DEC_TYPES:
        return ('dec', args[1] if len(args) > 1 else 0)
    if base in ('float', 'real'):
        return ('float',)
    if base in DATE_TYPES - {'time'}:
        return ('datetime',)
    if base in ('varbinary', 'binary', 'image'):
        return ('varbinary',)
    return ('nvarchar', None if (args and args[0] == 'max') or base in ('text', 'ntext', 'xml') else 4000)


# ---- datetimes ------------------------------------------------------------
def fmt_dt(dt):
    return dt.strftime('%Y-%m-%d %H:%M:%S.') + '%03d' % (dt.microsecond // 1000)


def parse_dt(v):
    """datetime from a value as SQL Server converts it, or None."""
    if isinstance(v, TV):
        v = v.v
    if isinstance(v, datetime.datetime):
        return v
    if isinstance(v, (int, float, decimal.Decimal)) and not isinstance(v, bool):
        return EPOCH + datetime.timedelta(days=float(v))
    if not isinstance(v, str):
        return None
    s = v.strip()
    if s == '':
        return EPOCH
    m = _DT.match(s)
    if m and (m.group(2) or len(s.split()[0]) == 8):
        return _ymd_dt(*m.group(1, 3, 4, 5, 6, 7, 8, 9))
    m = _MDY.match(s)
    if m:
        mo, d, y = m.group(1, 3, 4)
        return _ymd_dt(y, mo, d, *m.group(5, 6, 7, 8, 9))
    m = _TIME.match(s)
    if m:
        return EPOCH.replace(hour=int(m.group(1)), minute=int(m.group(2)), second=int(m.group(3) or 0),
                             microsecond=int((m.group(4) or '0').ljust(6, '0')[:6]))
    m = _MON.match(s)
    if m and m.group(1).title() in _MONTHS:
        hh = int(m.group(4) or 0)
        if m.group(8):
            hh = hh % 12 + (12 if m.group(8).lower() == 'pm' else 0)
        return datetime.datetime(int(m.group(3)), _MONTHS.index(m.group(1).title()) + 1, int(m.group(2)), hh,
                                 int(m.group(5) or 0), int(m.group(6) or 0), int((m.group(7) or '0').ljust(6, '0')))
    return None


def _ymd_dt(y, mo, d, hh, mi, ss, frac, ampm):
    """datetime from the matched date and time parts, or None when they name no real date."""
    hh = int(hh or 0)
    if ampm:
        hh = hh % 12 + (12 if ampm.lower() == 'pm' else 0)
    try:
        return datetime.datetime(int(y), int(mo), int(d), hh, int(mi or 0), int(ss or 0),
                                 int((frac or '0').ljust(6, '0')[:6]))
    except ValueError:
        return None


def to_dt(v):
    dt = parse_dt(v)
    if dt is None:
        raise SqlError(241, 'Conversion failed when converting date and/or time from character string.')
    return dt


def is_dt(v):
    return isinstance(v, datetime.datetime) or (isinstance(v, str) and CANON.match(v) is not None)


def style_dt(dt, style):
    y, mo, d = '%04d' % dt.year, '%02d' % dt.month, '%02d' % dt.day
    hms = dt.strftime('%H:%M:%S')
    ms = '%03d' % (dt.microsecond // 1000)
    st = style % 100 if style not in (120, 121, 126, 127) else style
    yy = y if style >= 100 or style in (20, 21, 23, 25, 120, 121) else y[2:]
    table = {1: '%s/%s/%s' % (mo, d, yy), 2: '%s.%s.%s' % (yy, mo, d), 3: '%s/%s/%s' % (d, mo, yy),
             4: '%s.%s.%s' % (d, mo, yy), 5: '%s-%s-%s' % (d, mo, yy), 8: hms, 10: '%s-%s-%s' % (mo, d, yy),
             11: '%s/%s/%s' % (yy, mo, d), 12: '%s%s%s' % (yy, mo, d), 20: '%s-%s-%s %s' % (y, mo, d, hms),
             21: '%s-%s-%s %s.%s' % (y, mo, d, hms, ms), 23: '%s-%s-%s' % (y, mo, d),
             120: '%s-%s-%s %s' % (y, mo, d, hms), 121: '%s-%s-%s %s.%s' % (y, mo, d, hms, ms),
             126: '%s-%s-%sT%s.%s' % (y, mo, d, hms, ms), 127: '%s-%s-%sT%s.%s' % (y, mo, d, hms, ms),
             14: '%s:%s' % (hms, ms), 6: '%s %s %s' % (d, _MONTHS[dt.month - 1], yy),
             7: '%s %s, %s' % (_MONTHS[dt.month - 1], d, yy)}
    if st in table:
        return table[st]
    h12 = dt.hour % 12 or 12
    return '%s %2d %s %2d:%02d%s' % (_MONTHS[dt.month - 1], dt.day, y, h12, dt.minute, 'AM' if dt.hour < 12 else 'PM')


# ---- numbers and strings -------------------------------------------------------
def _conv_fail(v, target):
    return SqlError(245, "Conversion failed when converting the %s value '%s' to data type %s." % (
        'varchar' if isinstance(v, str) else type(v).__name__, v, target))


def to_num(v, target='int'):
    if isinstance(v, TV):
        v = v.v
    if isinstance(v, (int, float)) or v is None:
        return v
    if isinstance(v, decimal.Decimal):
        return int(v) if v == v.to_integral_value() else float(v)
    if isinstance(v, datetime.datetime):
        d = v - EPOCH
        return d.days + d.seconds / 86400
    s = str(v).strip()
    if s == '':
        return 0
    try:
        return int(s)
    except ValueError:
        try:
            f = float(s)
        except ValueError:
            raise _conv_fail(v, target)
        if target == 'int':
            raise _conv_fail(v, target)
        return f


def num_str(v):
    if isinstance(v, bool):
        return str(int(v))
    if isinstance(v, float):
        return str(int(v)) if v.is_integer() and abs(v) < 1e15 else ('%.15g' % v)
    return str(v)


def to_str(v, style=None):
    if isinstance(v, TV):
        if v.t[0] == 'dec' and not isinstance(v.v, str):
            return str(decimal.Decimal(str(v.v)).quantize(decimal.Decimal(1).scaleb(-v.t[1])))
        v = v.v
    if v is None:
        return None
    if is_dt(v):
        dt = parse_dt(v)
        return style_dt(dt, style or 0) if dt else v
    if isinstance(v, (int, float, decimal.Decimal)) and style in (1, 2) or (style == 0 and isinstance(v, float)):
        f = float(v)
        return '{:,.2f}'.format(f) if style == 1 else ('%.4f' % f if style == 2 else '%.2f' % f)
    if isinstance(v, bytes):
        return '0x' + v.hex().upper()
    return num_str(v) if not isinstance(v, str) else v


def plain(v):
    """A value SQLite can bind."""
    if isinstance(v, TV):
        v = v.v
    if isinstance(v, datetime.datetime):
        return fmt_dt(v)
    if isinstance(v, decimal.Decimal):
        return int(v) if v == v.to_integral_value() else float(v)
    if isinstance(v, bool):
        return int(v)
    return v


def coerce(v, typename, default_len=30):
    """CONVERT(typename, v) / assignment to a variable of that type."""
    v = v.v if isinstance(v, TV) and parse_type(typename)[0] not in STRING_TYPES else v
    if v is None:
        return None
    base, args = parse_type(typename)
    if base in STRING_TYPES:
        s = to_str(v)
        n = args[0] if args else default_len
        if base == 'uniqueidentifier' or n == 'max' or base in ('text', 'ntext', 'xml'):
            return s
        s = s[:n]
        return s.ljust(n) if base in ('char', 'nchar') else s
    if base in INT_TYPES or base == 'bit':
        if isinstance(v, float):
            n = int(v)
        elif isinstance(v, decimal.Decimal):
            n = int(v)
        elif isinstance(v, datetime.datetime) or is_dt(v):
            n = int(to_num(parse_dt(v)))
        else:
            n = to_num(v, base)
            n = int(n)
        return (1 if n else 0) if base == 'bit' else n
    if base in DEC_TYPES:
        scale = 4 if base in ('money', 'smallmoney') else (args[1] if len(args) > 1 else 0)
        if isinstance(v, str):
            s = v.strip().replace(',', '') if base in ('money', 'smallmoney') else v.strip()
            try:
                d = decimal.Decimal(s)
            except decimal.InvalidOperation:
                raise SqlError(8114, 'Error converting data type varchar to numeric.')
        else:
            d = decimal.Decimal(str(to_num(v, 'numeric')))
        d = d.quantize(decimal.Decimal(1).scaleb(-scale), decimal.ROUND_HALF_UP)
        return int(d) if scale == 0 else float(d)
    if base in ('float', 'real'):
        return float(to_num(v, 'float'))
    if base in DATE_TYPES:
        dt = to_dt(v)
        if base == 'date':
            dt = dt.replace(hour=0, minute=0, second=0, microsecond=0)
        if base == 'time':
            return dt.strftime('%H:%M:%S')
        return fmt_dt(dt)
    if base in ('varbinary', 'binary', 'image'):
        return v if isinstance(v, bytes) else str(v).encode('cp949', 'replace')
    return v


# ---- functions registered in SQLite ----------------------------------------------
def t_add(a, b):
    if a is None or b is None:
        return None
    if isinstance(a, str) and isinstance(b, str):
        return a + b
    if isinstance(a, bytes) and isinstance(b, bytes):
        return a + b
    if isinstance(a, str) and CANON.match(a):
        return fmt_dt(parse_dt(a) + datetime.timedelta(days=to_num(b, 'float')))
    if isinstance(b, str) and CANON.match(b):
        return fmt_dt(parse_dt(b) + datetime.timedelta(days=to_num(a, 'float')))
    return to_num(a, 'int' if isinstance(b, int) else 'float') + to_num(b, 'int' if isinstance(a, int) else 'float')


def t_sub(a, b):
    if a is None or b is None:
        return None
    if isinstance(a, str) and CANON.match(a):
        if isinstance(b, str) and CANON.match(b):
            return fmt_dt(EPOCH + (parse_dt(a) - parse_dt(b)))
        return fmt_dt(parse_dt(a) - datetime.timedelta(days=to_num(b, 'float')))
    return to_num(a, 'int' if isinstance(b, int) else 'float') - to_num(b, 'int' if isinstance(a, int) else 'float')


def _dateadd(part, n, d):
    if n is None or d is None:
        return None
    dt, n = to_dt(d), to_num(n, 'int')
    p = part.upper()
    if p in ('YEAR', 'YY', 'YYYY', 'QUARTER', 'QQ', 'Q', 'MONTH', 'MM', 'M'):
        months = int(n) * (12 if p in ('YEAR', 'YY', 'YYYY') else 3 if p in ('QUARTER', 'QQ', 'Q') else 1)
        m = dt.month - 1 + months
        y, m = dt.year + m // 12, m % 12 + 1
        return fmt_dt(dt.replace(year=y, month=m, day=min(dt.day, calendar.monthrange(y, m)[1])))
    unit = {'DAY': 'days', 'DD': 'days', 'D': 'days', 'DAYOFYEAR': 'days', 'DY': 'days', 'Y': 'days',
            'WEEKDAY': 'days', 'DW': 'days', 'WEEK': 'weeks', 'WK': 'weeks', 'WW': 'weeks', 'HOUR': 'hours',
            'HH': 'hours', 'MINUTE': 'minutes', 'MI': 'minutes', 'N': 'minutes', 'SECOND': 'seconds',
            'SS': 'seconds', 'S': 'seconds', 'MILLISECOND': 'milliseconds', 'MS': 'milliseconds'}[p]
    return fmt_dt(dt + datetime.timedelta(**{unit: int(n)}))


def _datepart(part, d):
    if d is None:
        return None
    dt, p = to_dt(d), part.upper()
    if p in ('YEAR', 'YY', 'YYYY'):
        return dt.year
    if p in ('QUARTER', 'QQ', 'Q'):
        return (dt.month - 1) // 3 + 1
    if p in ('MONTH', 'MM', 'M'):
        return dt.month
    if p in ('DAYOFYEAR', 'DY', 'Y'):
        return dt.timetuple().tm_yday
    if p in ('DAY', 'DD', 'D'):
        return dt.day
    if p in ('WEEK', 'WK', 'WW'):
        return int(dt.strftime('%U')) + 1
    if p in ('WEEKDAY', 'DW'):
        return (dt.weekday() + 1) % 7 + 1
    return {'HOUR': dt.hour, 'HH': dt.hour, 'MINUTE': dt.minute, 'MI': dt.minute, 'N': dt.minute,
            'SECOND': dt.second, 'SS': dt.second, 'S': dt.second}.get(p, dt.microsecond // 1000)


def _datediff(part, a, b):
    if a is None or b is None:
        return None
    x, y, p = to_dt(a), to_dt(b), part.upper()
    if p in ('YEAR', 'YY', 'YYYY'):
        return y.year - x.year
    if p in ('QUARTER', 'QQ', 'Q'):
        return (y.year * 12 + y.month - 1) // 3 - (x.year * 12 + x.month - 1) // 3
    if p in ('MONTH', 'MM', 'M'):
        return (y.year - x.year) * 12 + y.month - x.month
    if p in ('WEEK', 'WK', 'WW'):
        return ((y.date() - x.date()).days + (x.weekday() + 1) % 7) // 7
    days = (y.date() - x.date()).days
    if p in ('DAY', 'DD', 'D', 'DAYOFYEAR', 'DY', 'Y', 'WEEKDAY', 'DW'):
        return days
    secs = days * 86400 + (y.hour * 3600 + y.minute * 60 + y.second) - (x.hour * 3600 + x.minute * 60 + x.second)
    if p in ('HOUR', 'HH'):
        return days * 24 + y.hour - x.hour
    if p in ('MINUTE', 'MI', 'N'):
        return (days * 24 + y.hour - x.hour) * 60 + y.minute - x.minute
    if p in ('SECOND', 'SS', 'S'):
        return secs
    return int((y - x).total_seconds() * 1000)


def _nn(f):
    """NULL in, NULL out."""
    def g(*a):
        return None if any(x is None for x in a) else f(*a)
    return g


def _round(x, n=0, trunc=0):
    if x is None or n is None:
        return None
    d = decimal.Decimal(str(x))
    q = decimal.Decimal(1).scaleb(-int(n))
    d = d.quantize(q, decimal.ROUND_DOWN if trunc else decimal.ROUND_HALF_UP) if n >= 0 else \
        (d / (10 ** -n)).quantize(1, decimal.ROUND_DOWN if trunc else decimal.ROUND_HALF_UP) * (10 ** -n)
    return int(d) if isinstance(x, int) else float(d)


def _datalength(v):
    if v is None:
        return None
    if isinstance(v, bytes):
        return len(v)
    if isinstance(v, int):
        return 4 if -2 ** 31 <= v < 2 ** 31 else 8
    if isinstance(v, float):
        return 8
    try:
        return len(v.encode('cp949'))
    except UnicodeEncodeError:
        return len(v.encode('utf-16-le'))


def _isnumeric(v):
    if v is None:
        return 0
    if isinstance(v, (int, float)):
        return 1
    try:
        float(str(v).strip().replace(',', '').lstrip('$'))
        return 1
    except ValueError:
        return 0


def fix(kind, v):
    """Implicit conversion on storing into a typed column (run by triggers)."""
    if v is None or isinstance(v, bytes):
        return v
    if kind == 'I':
        return v if isinstance(v, int) else coerce(v, 'bigint')
    if kind == 'M':
        if isinstance(v, (int, float)):
            return v
        if not str(v).strip():
            raise SqlError(8114, 'Error converting data type varchar to numeric.')
        return to_num(v, 'numeric')
    if kind == 'D':
        return v if isinstance(v, str) and CANON.match(v) else fmt_dt(to_dt(v))
    return v


SCALAR = {
    't_add': t_add, 't_sub': t_sub,
    't_len': _nn(lambda s: len(to_str(s).rstrip(' '))),
    't_datalength': _datalength,
    't_left': _nn(lambda s, n: to_str(s)[:max(int(n), 0)]),
    't_right': _nn(lambda s, n: to_str(s)[-int(n):] if int(n) > 0 else ''),
    't_replicate': _nn(lambda s, n: to_str(s) * int(n) if int(n) >= 0 else None),
    't_charindex': _nn(lambda sub, s, start=1: to_str(s).lower().find(to_str(sub).lower(), max(int(start) - 1, 0)) + 1),
    't_replace': _nn(lambda s, a, b: re.sub(re.escape(to_str(a)), lambda m: to_str(b), to_str(s), flags=re.I) if to_str(a) else to_str(s)),
    't_isnumeric': _isnumeric,
    't_newid': lambda: str(uuid.uuid4()).upper(),
    't_year': _nn(lambda d: to_dt(d).year), 't_month': _nn(lambda d: to_dt(d).month),
    't_day': _nn(lambda d: to_dt(d).day),
    't_ceiling': _nn(lambda x: -int(-to_num(x, 'float') // 1)), 't_floor': _nn(lambda x: int(to_num(x, 'float') // 1)),
    't_space': _nn(lambda n: ' ' * int(n)), 't_reverse': _nn(lambda s: to_str(s)[::-1]),
    't_round': _round,
    't_stuff': _nn(lambda s, st, ln, r: to_str(s)[:int(st) - 1] + to_str(r) + to_str(s)[int(st) - 1 + int(ln):]),
    't_str': _nn(lambda x, ln=10, dec=0: ('%.*f' % (int(dec), float(x))).rjust(int(ln))),
    't_getdate': lambda: fmt_dt(datetime.datetime.now()),
    't_getutcdate': lambda: fmt_dt(datetime.datetime.utcnow()),
    't_convert': lambda t, v, style=None: plain(coerce(v, t) if not (style is not None and parse_type(t)[0] in STRING_TYPES)
                                                else coerce(to_str(v, int(style)), t)),
    't_dateadd': _dateadd, 't_datediff': _datediff, 't_datepart': _datepart,
    't_datename': lambda p, d: None if d is None else (_MONTHS[to_dt(d).month - 1] if p.upper() in ('MONTH', 'MM', 'M') else str(_datepart(p, d))),
    't_datefromparts': _nn(lambda y, m, d: fmt_dt(datetime.datetime(int(y), int(m), int(d)))),
    't_fix': fix,
}


# ---- declared column types (SQLite declared-type names) and their converters --------
def decltype(typename):
    """SQLite column type for a T-SQL column type; the name carries what the reader needs."""
    base, args = parse_type(typename)
    if base in ('int', 'integer'):
        return 'INT'
    if base in ('bigint', 'smallint', 'tinyint', 'bit', 'float', 'real', 'date', 'smalldatetime', 'datetime2'):
        return {'real': 'FLOAT', 'smalldatetime': 'DATETIME', 'datetime2': 'DATETIME'}.get(base, base.upper())
    if base in ('decimal', 'numeric', 'dec'):
        p, s = (args + [18, 0][len(args):])[:2] if args else (18, 0)
        return 'DECIMAL_%d_%d' % (p if p != 'max' else 38, s)
    if base in ('money', 'smallmoney'):
        return 'MONEY'
    if base in ('datetime', 'datetimeoffset'):
        return 'DATETIME'
    if base in ('char', 'nchar'):
        n = args[0] if args else 1
        return 'CHAR_%d' % n if isinstance(n, int) and n <= 255 else 'VARCHAR'
    if base in ('varchar', 'nvarchar', 'sysname'):
        return 'VARCHAR_MAX' if args and args[0] == 'max' else 'VARCHAR'
    if base in ('text', 'ntext', 'xml'):
        return 'NTEXT'
    if base in ('varbinary', 'binary', 'image', 'timestamp', 'rowversion'):
        return 'BLOB'
    if base == 'uniqueidentifier':
        return 'GUID_CHAR'
    if base == 'time':
        return 'TIME_CHAR'
    raise SqlError(2715, "Column, parameter, or variable #1: Cannot find data type %s." % base)


def fix_kind(decl):
    if decl in ('INT', 'BIGINT', 'SMALLINT', 'TINYINT', 'BIT'):
        return 'I'
    if decl.startswith('DECIMAL') or decl in ('MONEY', 'FLOAT'):
        return 'M'
    if decl in ('DATETIME', 'DATE'):
        return 'D'
    return None


def _conv(kind, t):
    def f(b):
        s = b.decode('utf-8', 'replace')
        try:
            if kind == 'int':
                v = int(s) if s.lstrip('-').isdigit() else int(float(s))
                return TV(v, t if t != ('int', 0) else ('int', 4 if -2 ** 31 <= v < 2 ** 31 else 8))
            if kind == 'dec':
                return TV(decimal.Decimal(s), t)
            if kind == 'float':
                return TV(float(s), t)
            if kind == 'dt':
                dt = parse_dt(s)
                return TV(dt, t) if dt else s
        except (ValueError, decimal.InvalidOperation):
            pass
        if kind == 'pad':
            return s.ljust(t)
        if kind == 'max':
            return TV(s, ('nvarchar', None))
        return s
    return f


def register_converters():
    reg = sqlite3.register_converter
    for name, w in (('INT', ('int', 4)), ('SMALLINT', ('int', 4)), ('TINYINT', ('int', 4)), ('BIGINT', ('int', 8)),
                    ('INTEGER', ('int', 0)), ('BIT', ('bit',))):
        reg(name, _conv('int', w))
    for p in range(1, 39):
        for s in range(0, p + 1):
            reg('DECIMAL_%d_%d' % (p, s), _conv('dec', ('dec', s)))
    reg('MONEY', _conv('dec', ('dec', 4)))
    reg('FLOAT', _conv('float', ('float',)))
    reg('DATETIME', _conv('dt', ('datetime',)))
    reg('DATE', _conv('dt', ('datetime',)))
    for n in range(1, 256):
        reg('CHAR_%d' % n, _conv('pad', n))
    reg('NTEXT', _conv('max', None))
    reg('VARCHAR_MAX', _conv('max', None))
    sqlite3.register_adapter(decimal.Decimal, plain)
    sqlite3.register_adapter(datetime.datetime, fmt_dt)
    sqlite3.register_adapter(bool, int)
