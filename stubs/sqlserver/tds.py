"""TDS 7.4 wire format for the SQL Server stand-in: packets, login, request decoding, response tokens."""
import datetime
import decimal
import select
import socket
import struct

BATCH, RPC, REPLY, ATTN, TM, LOGIN7, PRELOGIN = 1, 3, 4, 6, 14, 16, 18
ST_EOM, ST_RESET, ST_RESET_SKIPTRAN = 0x01, 0x08, 0x10
DONE_MORE, DONE_ERROR, DONE_INXACT, DONE_COUNT, DONE_ATTN = 0x1, 0x2, 0x4, 0x10, 0x20
TOK_DONE, TOK_DONEPROC, TOK_DONEINPROC = 0xFD, 0xFE, 0xFF
# Korean_Wansung_CI_AS: LCID 0x412, ignore case/kana/width
COLLATION = struct.pack('<I', 0x412 | 0x00D00000) + b'\x00'
CODEPAGE = 'cp949'
EPOCH = datetime.datetime(1900, 1, 1)


class Conn:
    """One client socket: reads whole messages, writes packetised messages."""

    def __init__(self, sock):
        self.sock, self.packet_size, self.buf = sock, 4096, b''
        self.poller = select.poll()  # select.select can't watch a descriptor of 1024 or more
        self.poller.register(sock, select.POLLIN)

    def _read(self, n):
        while len(self.buf) < n:
            chunk = self.sock.recv(65536)
            if not chunk:
                raise EOFError
            self.buf += chunk
        data, self.buf = self.buf[:n], self.buf[n:]
        return data

    def read_message(self):
        """Returns (type, status of first packet, payload) or None at end of stream."""
        payload, first = b'', None
        try:
            while True:
                typ, status, length = struct.unpack('>BBH', self._read(4))
                self._read(4)
                payload += self._read(length - 8)
                first = status if first is None else first
                if status & ST_EOM:
                    return typ, first, payload
        except (EOFError, OSError):
            return None

    def attention_pending(self):
        """True (and the packet consumed) if the client has sent an attention while a request runs."""
        head = self.buf
        if not head:
            if not self.poller.poll(0):
                return False
            head = self.sock.recv(1, socket.MSG_PEEK)
        if head and head[0] == ATTN:
            self.read_message()
            return True
        return False

    def send(self, data, typ=REPLY):
        size, pid, out = self.packet_size - 8, 1, []
        for i in range(0, max(len(data), 1), size):
            chunk = data[i:i + size]
            last = i + size >= len(data)
            out.append(struct.pack('>BBHHBB', typ, ST_EOM if last else 0, len(chunk) + 8, 0, pid % 256, 0) + chunk)
            pid += 1
        self.sock.sendall(b''.join(out))


# ---- small encoders -------------------------------------------------------
def ucs2(s):
    return s.encode('utf-16-le')


def b_varchar(s):
    u = ucs2(s)
    return bytes([len(u) // 2]) + u


def us_varchar(s):
    u = ucs2(s)
    return struct.pack('<H', len(u) // 2) + u


def b_varbyte(b):
    return bytes([len(b)]) + b


# ---- PRELOGIN / LOGIN7 ------------------------------------------------------
def prelogin_reply():
    opts = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])),   # VERSION 15.0.2000
            (1, b'\x02'),                              # ENCRYPTION: ENCRYPT_NOT_SUP
            (2, b'\x00'),                              # INSTOPT
            (3, b''),                                  # THREADID
            (4, b'\x00')]                              # MARS off
    head_len = len(opts) * 5 + 1
    head, body = b'', b''
    for tok, val in opts:
        head += struct.pack('>BHH', tok, head_len + len(body), len(val))
        body += val
    return head + b'\xff' + body


def parse_login7(p):
    (_, _, packet_size) = struct.unpack_from('<III', p, 0)
    fields = {}
    names = ['host', 'user', 'password', 'app', 'server', 'ext', 'library', 'language', 'database']
    for i, name in enumerate(names):
        off, ln = struct.unpack_from('<HH', p, 36 + 4 * i)
        fields[name] = p[off:off + 2 * ln].decode('utf-16-le', 'replace') if name != 'password' else ''
    fields['packet_size'] = packet_size
    return fields


# ---- response tokens ------------------------------------------------------
def envchange(typ, new, old):
    body = bytes([typ]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def env_database(new, old):
    return envchange(1, b_varchar(new), b_varchar(old))


def env_tx(kind, desc):
    d = b_varbyte(struct.pack('<Q', desc))
    return {'begin': envchange(8, d, b'\x00'), 'commit': envchange(9, b'\x00', d),
            'rollback': envchange(10, b'\x00', d)}[kind]


def loginack(prog='Microsoft SQL Server'):
    body = b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar(prog) + bytes([15, 0, 0x07, 0xD0])
    return b'\xad' + struct.pack('<H', len(body)) + body


def message(number, msg, cls=16, state=1, line=1, server='', proc='', info=False):
    body = struct.pack('<IBB', number, state, cls) + us_varchar(msg) + b_varchar(server) + b_varchar(proc) + struct.pack('<I', line)
    return (b'\xab' if info else b'\xaa') + struct.pack('<H', len(body)) + body


def done(status=0, curcmd=0, count=0, tok=TOK_DONE):
    return struct.pack('<BHHQ', tok, status, curcmd, count)


def returnstatus(n):
    return b'\x79' + struct.pack('<i', n)


# ---- result sets ------------------------------------------------------------
# column types: ('int', 4|8) ('bit',) ('float',) ('dec', scale) ('datetime',) ('nvarchar', maxchars|None) ('varbinary',)
def colmetadata(cols):
    out = [b'\x81', struct.pack('<H', len(cols))]
    for name, t in cols:
        out.append(struct.pack('<IH', 0, 0x0001))
        k = t[0]
        if k == 'int':
            out.append(bytes([0x26, t[1]]))
        elif k == 'bit':
            out.append(bytes([0x68, 1]))
        elif k == 'float':
            out.append(bytes([0x6D, 8]))
        elif k == 'dec':
            out.append(bytes([0x6A, 17, 38, t[1]]))
        elif k == 'datetime':
            out.append(bytes([0x6F, 8]))
        elif k == 'varbinary':
            out.append(b'\xa5\xff\xff')
        else:
            out.append(b'\xe7' + (b'\xff\xff' if t[1] is None else struct.pack('<H', 2 * t[1])) + COLLATION)
        out.append(b_varchar(name))
    return b''.join(out)


def _plp(data):
    if data is None:
        return b'\xff' * 8
    out = struct.pack('<Q', len(data))
    if data:
        out += struct.pack('<I', len(data)) + data
    return out + b'\x00\x00\x00\x00'


def encode_value(t, v):
    k = t[0]
    if v is None:
        return {'nvarchar': b'\xff\xff' if t[0] == 'nvarchar' and t[1] is not None else b'\xff' * 8,
                'varbinary': b'\xff' * 8}.get(k, b'\x00')
    if k == 'int':
        return bytes([t[1]]) + struct.pack('<i' if t[1] == 4 else '<q', int(v))
    if k == 'bit':
        return b'\x01' + bytes([1 if v else 0])
    if k == 'float':
        return b'\x08' + struct.pack('<d', float(v))
    if k == 'dec':
        d = decimal.Decimal(str(v)) if not isinstance(v, decimal.Decimal) else v
        n = int((abs(d) * (10 ** t[1])).to_integral_value(decimal.ROUND_HALF_UP))
        return b'\x11' + (b'\x00' if d < 0 else b'\x01') + n.to_bytes(16, 'little')
    if k == 'datetime':
        delta = v - EPOCH
        ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
        return b'\x08' + struct.pack('<iI', delta.days, ticks)
    if k == 'varbinary':
        return _plp(bytes(v))
    data = ucs2(v)
    return _plp(data) if t[1] is None else struct.pack('<H', len(data)) + data


def returnvalue(ordinal, name, t, v):
    """RETURNVALUE token for an output parameter of an RPC."""
    meta = colmetadata([('', t)])[3:]  # UserType, Flags, TYPE_INFO and an empty name
    meta = meta[:-1]
    return b'\xac' + struct.pack('<H', ordinal) + b_varchar(name) + b'\x01' + meta + encode_value(t, v)


def row(cols, values):
    return b'\xd1' + b''.join(encode_value(t, v) for (_, t), v in zip(cols, values))


# ---- request decoding -----------------------------------------------------------
def skip_all_headers(p):
    """Returns (offset after ALL_HEADERS, transaction descriptor)."""
    total = struct.unpack_from('<I', p, 0)[0]
    pos, desc = 4, 0
    while pos < total:
        hlen, htype = struct.unpack_from('<IH', p, pos)
        if htype == 2:
            desc = struct.unpack_from('<Q', p, pos + 6)[0]
        pos += hlen
    return total, desc


def _read_plp(p, pos):
    total = struct.unpack_from('<Q', p, pos)[0]
    pos += 8
    if total == 0xFFFFFFFFFFFFFFFF:
        return None, pos
    data = b''
    while True:
        n = struct.unpack_from('<I', p, pos)[0]
        pos += 4
        if n == 0:
            return data, pos
        data += p[pos:pos + n]
        pos += n


def _days(n):
    return datetime.datetime(1, 1, 1) + datetime.timedelta(days=n)


def read_typed_value(p, pos):
    """Reads TYPE_INFO + value of an RPC parameter. Returns (value, sqltype, pos).
    sqltype is a T-SQL type name; datetimes come back as datetime.datetime."""
    t = p[pos]
    pos += 1
    fixed = {0x30: 1, 0x32: 1, 0x34: 2, 0x38: 4, 0x7F: 8, 0x3B: 4, 0x3E: 8, 0x3D: 8, 0x3A: 4, 0x3C: 8, 0x7A: 4, 0x1F: 0}
    if t in fixed:
        n = fixed[t]
        raw = p[pos:pos + n]
        pos += n
        return _decode_fixed(t, raw), _TNAMES.get(t, 'sql_variant'), pos
    if t in (0x26, 0x68, 0x6D, 0x6E, 0x6F, 0x24):
        pos += 1
        n = p[pos]
        pos += 1
        raw = p[pos:pos + n]
        pos += n
        if n == 0:
            return None, _TNAMES[t], pos
        ft = {0x26: {1: 0x30, 2: 0x34, 4: 0x38, 8: 0x7F}, 0x68: {1: 0x32}, 0x6D: {4: 0x3B, 8: 0x3E},
              0x6E: {4: 0x7A, 8: 0x3C}, 0x6F: {4: 0x3A, 8: 0x3D}}
        if t == 0x24:
            import uuid
            return str(uuid.UUID(bytes_le=raw)).upper(), 'uniqueidentifier', pos
        return _decode_fixed(ft[t][n], raw), _TNAMES[ft[t][n]], pos
    if t in (0x6A, 0x6C, 0x37, 0x3F):
        prec, scale = p[pos + 1], p[pos + 2]
        pos += 3
        n = p[pos]
        pos += 1
        if n == 0:
            return None, 'decimal(%d,%d)' % (prec, scale), pos
        sign, mag = p[pos], int.from_bytes(p[pos + 1:pos + n], 'little')
        pos += n
        d = decimal.Decimal(mag).scaleb(-scale)
        return (d if sign else -d), 'decimal(%d,%d)' % (prec, scale), pos
    if t == 0x28:
        n = p[pos]
        pos += 1
        if n == 0:
            return None, 'date', pos
        v = _days(int.from_bytes(p[pos:pos + 3], 'little'))
        return v, 'date', pos + 3
    if t in (0x29, 0x2A, 0x2B):
        scale = p[pos]
        n = p[pos + 1]
        pos += 2
        if n == 0:
            return None, 'datetime2', pos
        raw = p[pos:pos + n]
        pos += n
        tlen = 3 if scale <= 2 else 4 if scale <= 4 else 5
        if t == 0x29:
            ticks = int.from_bytes(raw, 'little')
            return str(datetime.timedelta(seconds=ticks / 10 ** scale)), 'time', pos
        ticks = int.from_bytes(raw[:tlen], 'little')
        day = _days(int.from_bytes(raw[tlen:tlen + 3], 'little'))
        return day + datetime.timedelta(seconds=ticks / 10 ** scale), 'datetime2', pos
    if t in (0xA7, 0xAF, 0xE7, 0xEF, 0xA5, 0xAD):
        maxlen = struct.unpack_from('<H', p, pos)[0]
        pos += 2
        if t not in (0xA5, 0xAD):
            pos += 5
        if maxlen == 0xFFFF:
            raw, pos = _read_plp(p, pos)
        else:
            n = struct.unpack_from('<H', p, pos)[0]
            pos += 2
            raw = None if n == 0xFFFF else p[pos:pos + n]
            pos += 0 if raw is None else n
        name = {0xA7: 'varchar', 0xAF: 'char', 0xE7: 'nvarchar', 0xEF: 'nchar', 0xA5: 'varbinary', 0xAD: 'binary'}[t]
        if raw is None:
            return None, name, pos
        if t in (0xE7, 0xEF):
            return raw.decode('utf-16-le'), name, pos
        if t in (0xA7, 0xAF):
            return raw.decode(CODEPAGE, 'replace'), name, pos
        return raw, name, pos
    if t in (0x23, 0x63, 0x22):
        pos += 4
        if t != 0x22:
            pos += 5
        n = p[pos]   # text pointer length
        pos += 1
        if n == 0:
            return None, 'text', pos
        pos += n + 8
        ln = struct.unpack_from('<i', p, pos)[0]
        raw = p[pos + 4:pos + 4 + ln]
        pos += 4 + ln
        if t == 0x63:
            return raw.decode('utf-16-le'), 'ntext', pos
        return (raw.decode(CODEPAGE, 'replace') if t == 0x23 else raw), ('text' if t == 0x23 else 'image'), pos
    raise ValueError('unsupported parameter type 0x%02x' % t)


_TNAMES = {0x30: 'tinyint', 0x32: 'bit', 0x34: 'smallint', 0x38: 'int', 0x7F: 'bigint', 0x3B: 'real', 0x3E: 'float',
           0x3D: 'datetime', 0x3A: 'smalldatetime', 0x3C: 'money', 0x7A: 'smallmoney', 0x1F: 'sql_variant',
           0x26: 'int', 0x68: 'bit', 0x6D: 'float', 0x6E: 'money', 0x6F: 'datetime', 0x24: 'uniqueidentifier'}


def _decode_fixed(t, raw):
    if t in (0x30,):
        return raw[0]
    if t == 0x32:
        return 1 if raw[0] else 0
    if t in (0x34, 0x38, 0x7F):
        return int.from_bytes(raw, 'little', signed=True)
    if t == 0x3B:
        return struct.unpack('<f', raw)[0]
    if t == 0x3E:
        return struct.unpack('<d', raw)[0]
    if t == 0x3D:
        days, ticks = struct.unpack('<iI', raw)
        return EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
    if t == 0x3A:
        days, mins = struct.unpack('<HH', raw)
        return EPOCH + datetime.timedelta(days=days, minutes=mins)
    if t == 0x3C:
        hi, lo = struct.unpack('<iI', raw)
        return decimal.Decimal((hi << 32) | lo).scaleb(-4)
    if t == 0x7A:
        return decimal.Decimal(struct.unpack('<i', raw)[0]).scaleb(-4)
    return None


def parse_rpc(p):
    """Returns (descriptor, [(procname, [(name, value, sqltype, is_output)])])."""
    pos, desc = skip_all_headers(p)
    calls = []
    while pos < len(p):
        n = struct.unpack_from('<H', p, pos)[0]
        pos += 2
        if n == 0xFFFF:
            pid = struct.unpack_from('<H', p, pos)[0]
            pos += 2
            name = {10: 'sp_executesql', 1: 'sp_cursor', 11: 'sp_prepare', 12: 'sp_execute', 13: 'sp_prepexec',
                    15: 'sp_unprepare'}.get(pid, 'proc%d' % pid)
        else:
            name = p[pos:pos + 2 * n].decode('utf-16-le')
            pos += 2 * n
        pos += 2  # option flags
        params = []
        while pos < len(p) and p[pos] not in (0x80, 0xFF, 0xFE):
            ln = p[pos]
            pname = p[pos + 1:pos + 1 + 2 * ln].decode('utf-16-le')
            status = p[pos + 1 + 2 * ln]
            pos += 2 + 2 * ln
            value, sqltype, pos = read_typed_value(p, pos)
            params.append((pname, value, sqltype, bool(status & 1)))
        calls.append((name, params))
        if pos < len(p):
            pos += 1
    return desc, calls


def parse_tm(p):
    """Returns (request type, isolation level or None, begin a new transaction after commit/rollback)."""
    pos, _ = skip_all_headers(p)
    rtype = struct.unpack_from('<H', p, pos)[0]
    pos += 2
    iso, again = None, False
    if rtype == 5:
        iso = p[pos]
    elif rtype in (7, 8) and pos < len(p):
        pos += 1 + 2 * p[pos]
        if pos < len(p) and p[pos] & 1:
            again, iso = True, p[pos + 1]
    return rtype, iso, again
