#!/usr/bin/env python3
"""Stand-in for SQL Server, for RSS Reporter's reads (a real server can't be had here).

Speaks enough TDS 7.4 for Mono's System.Data.SqlClient and runs each statement on SQLite.
The catalogs are the *.sql seed scripts beside this file (<name>.sql -> <data>/<name>.db),
built afresh at each start. One SQL login is accepted; others get error 18456.
Start:  python3 stubs/sqlserver/sqlserver.py [--port 14330] [--login rss] [--password rss] [--data DIR]
Connect: Server=127.0.0.1,14330;User ID=rss;Password=rss[;Initial Catalog=Sales]
"""
import argparse, datetime, os, re, socket, socketserver, sqlite3, struct, tempfile, uuid

HERE = os.path.dirname(os.path.abspath(__file__))
COLL = bytes.fromhex('0904d00034')  # Latin1_General_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)
DAY = 300 * 86400  # datetime ticks (1/300 s) per day
CATALOGS = {}  # lower-case name -> (name, file)
OPTS = None


# --- TDS building blocks ---------------------------------------------------------------
def bvar(s): return bytes([len(s)]) + s.encode('utf-16le')            # B_VARCHAR
def usvar(s): return struct.pack('<H', len(s)) + s.encode('utf-16le')  # US_VARCHAR
def token(t, body): return bytes([t]) + struct.pack('<H', len(body)) + body
def envchange(kind, new, old): return token(0xE3, bytes([kind]) + bvar(new) + bvar(old))
def done(status=0, cmd=0, count=0): return struct.pack('<BHHQ', 0xFD, status, cmd, count)


def error(num, cls, msg):
    return token(0xAA, struct.pack('<IBB', num, 1, cls) + usvar(msg[:2000]) + bvar('sqlserver-standin')
                 + bvar('') + struct.pack('<I', 1))


def plp(b): return struct.pack('<Q', len(b)) + (struct.pack('<I', len(b)) + b if b else b'') + b'\0' * 4


def dt_bytes(v):
    d = (v if isinstance(v, datetime.datetime) else datetime.datetime.fromisoformat(str(v))) - EPOCH
    ticks = round((d.seconds + d.microseconds / 1e6) * 300)
    return struct.pack('<iI', d.days + ticks // DAY, ticks % DAY)


def dt_text(days, ticks):
    v = EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
    return v.isoformat(' ', 'milliseconds' if v.microsecond else 'seconds')


# --- result sets: declared column type -> TYPE_INFO and value encoder ---------------------
INT, FLOAT, DATETIME = (0x26, 4, '<i', int), (0x6D, 8, '<d', float), (0x6F, 8, '8s', dt_bytes)
FIXED = {  # name: (TDS type, size, struct format, conversion)
    'int': INT, 'integer': INT, 'bigint': (0x26, 8, '<q', int), 'smallint': (0x26, 2, '<h', int),
    'tinyint': (0x26, 1, '<B', int), 'bit': (0x68, 1, '<B', lambda v: 1 if int(v) else 0),
    'float': FLOAT, 'real': FLOAT, 'decimal': FLOAT, 'numeric': FLOAT, 'money': FLOAT,
    'datetime': DATETIME, 'smalldatetime': DATETIME,
    'uniqueidentifier': (0x24, 16, '16s', lambda v: uuid.UUID(str(v)).bytes_le)}
BINARY = ('varbinary', 'binary', 'blob', 'image')


def column(decl, values):
    """TYPE_INFO and value encoder for a column of this declared type and these values."""
    decl = decl.lower()
    base = re.match(r'\w*', decl).group()
    if not base:  # an expression: go by the values
        kinds = {type(v) for v in values if v is not None}
        base = ('int' if all(-2**31 <= v < 2**31 for v in values if v is not None) else 'bigint') \
            if kinds == {int} else 'float' if kinds and kinds <= {int, float} else \
            'varbinary' if kinds == {bytes} else 'nvarchar'
    if base in FIXED:
        code, size, fmt, conv = FIXED[base]
        return bytes([code, size]), \
            lambda v: b'\0' if v is None else bytes([size]) + struct.pack(fmt, conv(v))
    binary = base in BINARY
    enc = (lambda v: v if isinstance(v, bytes) else str(v).encode()) if binary else \
        (lambda v: (v.decode() if isinstance(v, bytes) else str(v)).encode('utf-16le'))
    m = re.search(r'\((\d+)\)', decl)
    limit = 128 if base == 'sysname' else int(m.group(1)) if m else 4000
    if 'max' in decl or 'text' in base:
        limit = None
    if limit is not None:  # in bytes; grown when a value is longer than declared (SQLite doesn't check)
        limit = max([limit * (1 if binary else 2)] + [len(enc(v)) for v in values if v is not None])
    head = b'\xa5' if binary else b'\xe7'
    tail = b'' if binary else COLL
    if limit is None or limit > 8000:  # (max): PLP
        return head + b'\xff\xff' + tail, lambda v: b'\xff' * 8 if v is None else plp(enc(v))
    return head + struct.pack('<H', limit) + tail, \
        lambda v: b'\xff\xff' if v is None else struct.pack('<H', len(enc(v))) + enc(v)


def decltypes(db, sql):
    """Declared types of a query's columns, read from a temporary view of it."""
    try:
        db.execute('CREATE TEMP VIEW _cols AS ' + re.sub(r'@\w+', 'NULL', sql))
        return [r[2] for r in db.execute('PRAGMA temp.table_info(_cols)')]
    except sqlite3.Error:
        return []
    finally:
        db.execute('DROP VIEW IF EXISTS temp._cols')


def result_set(db, sql, desc, rows):
    types = decltypes(db, sql)
    if len(types) != len(desc):
        types = [''] * len(desc)
    cols = [column(t, [r[i] for r in rows]) for i, t in enumerate(types)]
    out = [b'\x81', struct.pack('<H', len(cols))]
    for (typeinfo, _), d in zip(cols, desc):
        out += [b'\0\0\0\0\x01\x00', typeinfo, bvar(d[0][:128])]
    for r in rows:
        out.append(b'\xd1' + b''.join(enc(v) for (_, enc), v in zip(cols, r)))
    return b''.join(out)


# --- SQL ----------------------------------------------------------------------------------
# The only rewriting: X.dbo.T and X..T -> X.T, dbo.T -> T (string literals left alone).
NAMES = re.compile(r"('(?:[^']|'')*')|\.(?:dbo|\[dbo\])?\.|(?<![\w\].])(?:dbo|\[dbo\])\.", re.I)
CURCMD = {'insert': 0xC3, 'delete': 0xC4, 'update': 0xC5}


def rewrite(sql):
    return NAMES.sub(lambda m: m.group(1) or ('.' if m.group()[0] == '.' else ''), sql)


def statements(sql):
    out, cur = [], ''
    for part in sql.split(';'):
        cur += part
        if sqlite3.complete_statement(cur + ';'):
            out.append(cur)
            cur = ''
        else:
            cur += ';'
    code = lambda s: re.sub(r'--[^\n]*|/\*.*?\*/', '', s, flags=re.S).strip()  # not only comments
    return [s for s in out + [cur.rstrip(';')] if code(s)]


def error_number(msg):
    return 102 if 'syntax error' in msg else 208 if 'no such table' in msg else \
        207 if 'no such column' in msg else 50000


class Params(dict):
    """@name parameters, looked up ignoring case as T-SQL does."""
    def __missing__(self, key):
        for k, v in self.items():
            if k.lower() == key.lower():
                return v
        raise KeyError(key)


def run(db, sql, params):
    stmts, out = statements(rewrite(sql)), []
    for i, st in enumerate(stmts):
        more = 1 if i < len(stmts) - 1 else 0
        try:
            cur = db.execute(st, params)
            if cur.description:
                rows = cur.fetchall()
                out += [result_set(db, st, cur.description, rows), done(0x10 | more, 0xC1, len(rows))]
            elif cur.rowcount >= 0:
                out.append(done(0x10 | more, CURCMD.get(st.split()[0].lower(), 0xC5), cur.rowcount))
            else:
                out.append(done(more))
        except Exception as e:  # SQLite's error, or a value that doesn't fit its declared type
            msg = str(e)
            return b''.join(out + [error(error_number(msg), 16, msg), done(0x02)])
    return b''.join(out) or done()


# --- requests -----------------------------------------------------------------------------
def read_plp(d, p):
    total, p, b = struct.unpack_from('<Q', d, p)[0], p + 8, b''
    if total == 2**64 - 1:
        return None, p
    while True:
        n = struct.unpack_from('<I', d, p)[0]
        b, p = b + d[p + 4:p + 4 + n], p + 4 + n
        if not n:
            return b, p


def read_param(d, p):
    """One RPC parameter's TYPE_INFO and value -> (python value, next offset)."""
    t, p = d[p], p + 1
    if t in (0x26, 0x68, 0x6D, 0x6F, 0x24, 0x6A, 0x6C):  # byte-length types
        scale = d[p + 2] if t in (0x6A, 0x6C) else 0
        p += 3 if t in (0x6A, 0x6C) else 1
        n, b, p = d[p], d[p + 1:p + 1 + d[p]], p + 1 + d[p]
        if not n:
            return None, p
        if t == 0x26:
            return int.from_bytes(b, 'little', signed=True), p
        if t == 0x68:
            return b[0], p
        if t == 0x6D:
            return struct.unpack('<d' if n == 8 else '<f', b)[0], p
        if t == 0x24:
            return str(uuid.UUID(bytes_le=b)), p
        if t == 0x6F:  # datetime, or smalldatetime (days, minutes)
            days, frac = struct.unpack('<iI' if n == 8 else '<HH', b)
            return dt_text(days, frac if n == 8 else frac * 18000), p
        return int.from_bytes(b[1:], 'little') * (1 if b[0] else -1) / 10 ** scale, p
    if t in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):  # 2-byte length types, or PLP
        maxlen, p = struct.unpack_from('<H', d, p)[0], p + (2 if t in (0xA5, 0xAD) else 7)
        if maxlen == 0xFFFF:
            b, p = read_plp(d, p)
        else:
            n = struct.unpack_from('<H', d, p)[0]
            b, p = (None, p + 2) if n == 0xFFFF else (d[p + 2:p + 2 + n], p + 2 + n)
    elif t in (0x63, 0x23, 0x22):  # ntext, text, image: 4-byte lengths
        p += 4 if t == 0x22 else 9
        n = struct.unpack_from('<I', d, p)[0]
        b, p = (None, p + 4) if n == 0xFFFFFFFF else (d[p + 4:p + 4 + n], p + 4 + n)
    else:
        raise ValueError('parameter type 0x%02X is not supported' % t)
    if b is None or t in (0xA5, 0xAD, 0x22):
        return b, p
    return b.decode('utf-16le' if t in (0xE7, 0xEF, 0x63) else 'cp1252'), p


def rpc(d):
    """sp_executesql -> (sql, parameters)."""
    p = struct.unpack_from('<I', d)[0]  # skip ALL_HEADERS
    n, p = struct.unpack_from('<H', d, p)[0], p + 2
    proc, p = (struct.unpack_from('<H', d, p)[0], p + 2) if n == 0xFFFF else \
        (d[p:p + 2 * n].decode('utf-16le'), p + 2 * n)
    if proc not in (10, 'sp_executesql'):
        raise ValueError('Could not find stored procedure \'%s\'.' % proc)
    values, p = [], p + 2
    while p < len(d) and d[p] < 0x80:  # 0x80 / 0xFF would start another RPC
        name = d[p + 1:p + 1 + 2 * d[p]].decode('utf-16le')
        v, p = read_param(d, p + 2 + 2 * d[p])
        values.append((name, v))
    return values[0][1], Params((k.lstrip('@'), v) for k, v in values[2:])


class Connection(socketserver.BaseRequestHandler):
    size = 4096  # packet size
    db = None

    def recv(self, n):
        b = self.request.recv(n, socket.MSG_WAITALL)
        if len(b) < n:
            raise EOFError
        return b

    def read(self):
        """One request message, its packets put back together."""
        data = b''
        while True:
            typ, status, length = struct.unpack('>BBH', self.recv(8)[:4])
            data += self.recv(length - 8)
            if status & 1:
                return typ, data

    def send(self, payload):
        n = self.size - 8
        parts = [payload[i:i + n] for i in range(0, len(payload), n)] or [b'']
        self.request.sendall(b''.join(
            struct.pack('>BBHHBB', 4, int(i == len(parts) - 1), len(c) + 8, 0, (i + 1) % 256, 0) + c
            for i, c in enumerate(parts)))

    def handle(self):
        self.request.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
        try:
            while True:
                typ, data = self.read()
                try:
                    reply = self.reply(typ, data)
                except Exception as e:  # a request this stand-in can't read
                    reply = error(50000, 16, str(e)) + done(0x02)
                self.send(reply)
                if typ == 0x10 and not self.db:
                    return  # refused login
        except (EOFError, OSError):
            pass  # the client dropped the socket
        finally:
            if self.db:
                self.db.close()

    def reply(self, typ, d):
        if typ == 0x12:  # PRELOGIN: VERSION, ENCRYPTION = not supported
            return bytes.fromhex('00000b000601001100 01ff 0f0007d00000 02')
        if typ == 0x10:
            return self.login(d)
        if typ == 0x06:  # attention
            return done(0x20)
        if typ == 0x01:
            return run(self.db, d[struct.unpack_from('<I', d)[0]:].decode('utf-16le'), {})
        if typ == 0x03:
            return run(self.db, *rpc(d))
        return done()

    def login(self, d):
        def field(i):
            off, n = struct.unpack_from('<HH', d, 36 + 4 * i)
            return d[off:off + 2 * n]
        user = field(1).decode('utf-16le')
        password = bytes((((b ^ 0xA5) << 4) | ((b ^ 0xA5) >> 4)) & 0xFF for b in field(2)).decode('utf-16le')
        dbname = field(8).decode('utf-16le') or 'master'
        if (user, password) != (OPTS.login, OPTS.password):
            return error(18456, 14, "Login failed for user '%s'." % user) + done(0x02)
        if dbname.lower() not in CATALOGS:
            return error(4060, 11, 'Cannot open database "%s" requested by the login. The login failed.'
                         % dbname) + done(0x02)
        name, path = CATALOGS[dbname.lower()]
        self.db = sqlite3.connect(path, isolation_level=None, check_same_thread=False)
        for n, f in CATALOGS.values():
            self.db.execute('ATTACH ? AS ?', (f, n))
        size = min(max(struct.unpack_from('<I', d, 8)[0], 512), 32767)
        ack = b'\x01' + bytes.fromhex('74000004') + bvar('Microsoft SQL Server') + bytes.fromhex('0f0007d0')
        reply = (envchange(1, name, 'master') + bytes.fromhex('e30800070509 04d0003400')
                 + envchange(4, str(size), str(self.size)) + token(0xAD, ack) + done())
        self.size = size
        return reply


def build(data):
    """Each <name>.sql beside this file becomes <data>/<name>.db, afresh."""
    os.makedirs(data, exist_ok=True)
    for f in sorted(os.listdir(HERE)):
        if f.endswith('.sql'):
            name, path = f[:-4], os.path.join(data, f[:-4] + '.db')
            if os.path.exists(path):
                os.remove(path)
            db = sqlite3.connect(path)
            with open(os.path.join(HERE, f), encoding='utf-8') as script:
                db.executescript(script.read())
            db.close()
            CATALOGS[name.lower()] = (name, path)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = allow_reuse_address = True


if __name__ == '__main__':
    ap = argparse.ArgumentParser(description='SQL Server stand-in (TDS on SQLite)')
    ap.add_argument('--port', type=int, default=14330)
    ap.add_argument('--login', default='rss')
    ap.add_argument('--password', default='rss')
    ap.add_argument('--data', help='folder for the catalogs (default: a new temporary one)')
    OPTS = ap.parse_args()
    build(OPTS.data or tempfile.mkdtemp(prefix='sqlserver-'))
    with Server(('127.0.0.1', OPTS.port), Connection) as server:
        names = ', '.join(n for n, _ in CATALOGS.values())
        print('SQL Server stand-in on 127.0.0.1,%d: %s' % (OPTS.port, names), flush=True)
        try:
            server.serve_forever()
        except KeyboardInterrupt:
            pass
