#!/usr/bin/python3
# Stand-in for the maker's NTS agent (and its mail agent), which the AlriLia Web API reaches over HTTP
# (../shared/notes/hosts.md 2.2-2.5, 6). It is NOT the real agent: it holds no certificates, signs nothing and
# talks to no tax office. It does the agent's part from what it is sent, with no canned answers: issue IDs,
# certificate checks against certificates.txt, keeping each posted invoice XML, the RECVRECEIPT/RECVRESULT
# callbacks to the returnUrl it was given, and the submit/taxinvoice rows in the MariaDB database `ntsagent`;
# as the mail agent it resends a filed invoice by mail through the SMTP server on 127.0.0.1:25.
#   /usr/bin/python3 stubs/ntsagent/server.py --port 8090 --data-dir run/ntsagent
import argparse, base64, datetime, json, os, re, secrets, smtplib, sys, threading, time
import urllib.parse, urllib.request
import xml.etree.ElementTree as ET
from email.message import EmailMessage
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
# The password of the NtsAgentMySql connection string in web/Web.config (read by _document.aspx.cs getMysqlConnect()).
MYSQL_USER, MYSQL_PASSWORD = 'root', '<password>'
SMTP_SERVER = ('127.0.0.1', 25)    # the mail agent's SMTP server (aiosmtpd, started by start.sh)
XML_DECL = '<?xml version="1.0" encoding="utf-8"?>'
A = None                 # parsed arguments
LOCK = threading.RLock()
STATE = {}               # issued: [id], submits: {submitID: {...}}, invoices: {issueID: submitID}, emails: [..]


def log(*a):
    print(datetime.datetime.now().strftime('%H:%M:%S'), *a, file=sys.stderr, flush=True)


def now(fmt='%Y%m%d%H%M%S'):
    return datetime.datetime.now().strftime(fmt)


# ---------------------------------------------------------------- state under --data-dir
def load_state():
    os.makedirs(os.path.join(A.data_dir, 'xml'), exist_ok=True)
    p = os.path.join(A.data_dir, 'state.json')
    STATE.update(json.load(open(p, encoding='utf-8')) if os.path.exists(p) else {})
    for k, v in (('issued', []), ('submits', {}), ('invoices', {}), ('emails', [])):
        STATE.setdefault(k, v)


def save_state():
    p = os.path.join(A.data_dir, 'state.json')
    with open(p + '.tmp', 'w', encoding='utf-8') as f:
        json.dump(STATE, f, ensure_ascii=False, indent=1)
    os.replace(p + '.tmp', p)


def xml_path(issue_id):
    return os.path.join(A.data_dir, 'xml', re.sub(r'[^0-9A-Za-z_-]', '_', issue_id) + '.xml')


# ---------------------------------------------------------------- certificates.txt
def bizno(s):
    return re.sub(r'\D', '', s or '')


def certificate(idn):
    """(expiry yyyyMMdd, valid?) for a registered business number, or None."""
    with open(A.certs, encoding='utf-8') as f:
        for line in f:
            p = line.split('#', 1)[0].split()
            if len(p) >= 2 and bizno(p[0]) == bizno(idn) and bizno(idn):
                return p[1], now('%Y%m%d') <= p[1]
    return None


# ---------------------------------------------------------------- MariaDB `ntsagent`
def db_record(package_id, submit_id, issue_ids):
    try:
        import pymysql
        c = pymysql.connect(host=A.mysql_host, port=A.mysql_port, user=MYSQL_USER, password=MYSQL_PASSWORD,
                            autocommit=True, connect_timeout=5, charset='utf8mb4')
        with c, c.cursor() as cur:
            cur.execute('CREATE DATABASE IF NOT EXISTS ntsagent')
            cur.execute('USE ntsagent')
            cur.execute('CREATE TABLE IF NOT EXISTS submit (submitID varchar(64) NOT NULL PRIMARY KEY, '
                        'taxInvoicePackageID varchar(64) NOT NULL, submitTime datetime NOT NULL)')
            cur.execute('CREATE TABLE IF NOT EXISTS taxinvoice (issueID varchar(24) NOT NULL PRIMARY KEY, '
                        'taxInvoicePackageID varchar(64) NOT NULL, signTime datetime NOT NULL)')
            cur.execute('INSERT INTO submit VALUES (%s, %s, NOW())', (submit_id, package_id))
            for i in issue_ids:   # one row per issue ID, so the program's scalar sub-query stays scalar
                cur.execute('REPLACE INTO taxinvoice VALUES (%s, %s, NOW())', (i, package_id))
        return True
    except Exception as e:
        log('mysql: could not record submission', submit_id, '-', e)
        return False


# ---------------------------------------------------------------- invoice XML
def local(el):
    return el.tag.rsplit('}', 1)[-1]


def child_text(root, parent, name):
    for el in root.iter():
        if local(el) == parent:
            for c in el:
                if local(c) == name and (c.text or '').strip():
                    return c.text.strip()
    return ''


def invoice_info(xml_bytes):
    """(issue ID, invoicer business number) read from a posted invoice XML; '' when absent."""
    root = ET.fromstring(xml_bytes)
    return (child_text(root, 'TaxInvoiceDocument', 'IssueID') or child_text(root, 'ExchangedDocument', 'ID'),
            bizno(child_text(root, 'InvoicerParty', 'ID')))


def b64(s):
    return base64.b64decode(s.strip().replace(' ', '+') + '=' * (-len(s.strip()) % 4))


# ---------------------------------------------------------------- NTS answers and callbacks
def receipt_xml(sub):
    ids = ''.join('<IssueID>%s</IssueID>' % escape(i) for i in sub['issues'])
    return (XML_DECL + '<TaxInvoiceReceipt><RefSubmitID>%s</RefSubmitID><ReceiptID>%s</ReceiptID><TypeCode>01</TypeCode>'
            '<ResponseDateTime>%s</ResponseDateTime><TaxInvoicePackage>%s</TaxInvoicePackage></TaxInvoiceReceipt>'
            % (sub['submitID'], sub['receiptID'], now(), ids))


def result_xml(sub):
    docs = ''.join('<ValidationDocument><IssueID>%s</IssueID><ResultStatusCode>SUC001</ResultStatusCode>'
                   '</ValidationDocument>' % escape(i) for i in sub['issues'])
    return (XML_DECL + '<TaxInvoiceResult><RefSubmitID>%s</RefSubmitID><ReceiptID>%s</ReceiptID><TypeCode>01</TypeCode>'
            '<ResponseDateTime>%s</ResponseDateTime><ProcessStatusCode>01</ProcessStatusCode>%s</TaxInvoiceResult>'
            % (sub['submitID'], sub['receiptID'], now(), docs))


def post_callback(url, mode, xml):
    body = urllib.parse.urlencode({'mode': mode, 'data': base64.b64encode(xml.encode('utf-8')).decode()}).encode()
    for attempt in range(1, A.callback_tries + 1):
        try:
            req = urllib.request.Request(url, body, {'Content-Type': 'application/x-www-form-urlencoded'})
            with urllib.request.urlopen(req, timeout=120) as r:
                answer = r.read().decode('utf-8', 'replace')
            if '<RET>OK</RET>' in answer:
                log('callback', mode, url, 'OK')
                return True
            log('callback', mode, url, 'attempt %d answered:' % attempt, answer[:300].replace('\n', ' '))
        except Exception as e:
            log('callback', mode, url, 'attempt %d failed:' % attempt, e)
        time.sleep(A.callback_retry_wait)
    return False


def send_callbacks(submit_id, delay, receipt=True):
    """What the NTS would do after a submission: the receipt, then the processing result, to returnUrl."""
    time.sleep(delay)
    with LOCK:
        sub = STATE['submits'][submit_id]
        if not sub.get('receiptID'):
            sub['receiptID'] = now() + secrets.token_hex(5)
        if receipt or not sub.get('receipt'):
            sub['receipt'] = receipt_xml(sub)
        save_state()
    if (receipt or not sub.get('receiptSent')) and post_callback(sub['returnUrl'], 'RECVRECEIPT', sub['receipt']):
        with LOCK:
            sub['receiptSent'] = True
            save_state()
    with LOCK:
        sub['result'] = sub.get('result') or result_xml(sub)
        save_state()
    if post_callback(sub['returnUrl'], 'RECVRESULT', sub['result']):
        with LOCK:
            sub['resultSent'] = True
            save_state()


def sign(f):
    """sign.drabetro: keep each invoice, answer TaxInvoiceResult with one SignCode per invoice, then call back."""
    lst = ET.fromstring(b64(f.get('data', '')))
    return_url = b64(f.get('returnUrl', '')).decode('utf-8').strip()
    total, codes, ok = 0, [], []
    with LOCK:
        for inv in [e for e in lst.iter() if local(e) == 'TaxInvoice']:
            total += 1
            data = next((c.text or '' for c in inv if local(c) == 'Data'), '')
            sync = next(((c.text or '').strip() for c in inv if local(c) == 'Sync'), '')
            try:
                raw = b64(data)
                issue_id, invoicer = invoice_info(raw)
            except Exception as e:
                log('sign: unreadable invoice:', e)
                continue
            if not issue_id:
                log('sign: invoice without IssueID')
                continue
            cert = certificate(invoicer)
            if not cert or not cert[1]:
                code = 'CERT_ERROR'
            elif issue_id in STATE['invoices']:
                code = 'INSERT_ERROR'          # already signed and sent under another submission
            else:
                code = 'SIGN_OK'
                with open(xml_path(issue_id), 'wb') as fh:
                    fh.write(raw)
                ok.append(issue_id)
                if sync and sync not in STATE['emails']:
                    STATE['emails'].append(sync)
            codes.append((issue_id, code))
        submit_id = None
        if ok:
            submit_id, package_id = now() + secrets.token_hex(5), 'P' + now() + secrets.token_hex(5)
            STATE['submits'][submit_id] = {'submitID': submit_id, 'packageID': package_id, 'returnUrl': return_url,
                                           'ntsId': f.get('ntsId', ''), 'systemCode': f.get('systemCode', ''),
                                           'issues': ok, 'time': now()}
            for i in ok:
                STATE['invoices'][i] = submit_id
            save_state()
    log('sign: %d sent, %s' % (total, codes), 'returnUrl', return_url)
    if submit_id:
        db_record(package_id, submit_id, ok)
        threading.Thread(target=send_callbacks, args=(submit_id, A.callback_delay), daemon=True).start()
    return ('<TaxInvoiceResult><TotalQuantiry>%d</TotalQuantiry><AllowdQuantiry>%d</AllowdQuantiry>'
            '<DeniedQuantiry>%d</DeniedQuantiry>%s</TaxInvoiceResult>'
            % (total, len(ok), total - len(ok), ''.join('<SignCode><IssueID>%s</IssueID><Code>%s</Code></SignCode>'
                                                          % (escape(i), c) for i, c in codes)))


def issue_id(f):
    d = f.get('issueDateTime', '').strip().replace('.', '').replace('-', '')
    try:
        datetime.datetime.strptime(re.fullmatch(r'\d{8}', d).group(), '%Y%m%d')
    except (ValueError, AttributeError):
        return '<GenerateIssueId><Error>issueDateTime must be yyyyMMdd: %s</Error></GenerateIssueId>' % escape(d)
    with LOCK:
        while True:
            new = d + secrets.token_hex(8)
            if new not in STATE['issued']:
                break
        STATE['issued'].append(new)
        save_state()
    return '<GenerateIssueId><IssueId>%s</IssueId></GenerateIssueId>' % new


def blank(root, what, issue):
    return "<%s><RET status='NTS_BLANK_DOCUMENT' msg='%s'/></%s>" % (
        root, escape('%s not registered: %s' % (what, issue), {"'": '&apos;'}), root)


def show(f):
    i = f.get('issueId', '').strip()
    if i and i in STATE['invoices'] and os.path.exists(xml_path(i)):
        return open(xml_path(i), 'rb').read()
    return blank('ShowSingedTaxInvoice', 'tax invoice', i)


def show_kept(f, key, root):
    i = f.get('issueId', '').strip()
    sub = STATE['submits'].get(STATE['invoices'].get(i, ''), {})
    return sub.get(key) if sub.get(key + 'Sent') else blank(root, key, i)


def resend_mail(f):
    i, email = f.get('issueid', '').strip(), f.get('email', '').strip()
    if not i or i not in STATE['invoices']:
        return '<TaxInvoiceResult><Error>unknown issue id: %s</Error></TaxInvoiceResult>' % escape(i)
    if not email:
        return '<TaxInvoiceResult><Error>email is required</Error></TaxInvoiceResult>'
    msg = EmailMessage()
    msg['From'], msg['To'], msg['Subject'] = 'ntsagent@ntsagent.example', email, '전자세금계산서 ' + i
    msg.set_content('국세청에 신고된 전자세금계산서(승인번호 %s)를 첨부하여 다시 보내드립니다.' % i)
    with open(xml_path(i), 'rb') as fh:
        msg.add_attachment(fh.read(), maintype='application', subtype='xml', filename=i + '.xml')
    with smtplib.SMTP(*SMTP_SERVER, timeout=10) as smtp:
        smtp.send_message(msg)
    with LOCK:
        if email not in STATE['emails']:
            STATE['emails'].append(email)
            save_state()
    log('mail resend', i, 'to', email)
    return '<TaxInvoiceResult><RET>OK</RET></TaxInvoiceResult>'


def result_requery(f):
    sid = f.get('submitId', '').strip()
    sub = STATE['submits'].get(sid)
    if not sub:
        return '<ResultRequest><RET>FAIL</RET><MSG>unknown submitId: %s</MSG></ResultRequest>' % escape(sid)
    threading.Thread(target=send_callbacks, args=(sid, 0.5, False), daemon=True).start()
    return ('<ResultRequest><RET>OK</RET><SubmitID>%s</SubmitID><Quantity>%d</Quantity></ResultRequest>'
            % (escape(sid), len(sub['issues'])))


def cert_check(f):
    return '<CertCheck><RET>%s</RET></CertCheck>' % ('OK' if certificate(f.get('IDN', '')) else 'FAIL')


def cert_validate(f):
    c = certificate(f.get('IDN', ''))
    if not c:
        return '<ValidateCert><RET>FAIL</RET><VARIFY>NotFound</VARIFY><ExpiryDate></ExpiryDate></ValidateCert>'
    return '<ValidateCert><RET>OK</RET><VARIFY>%s</VARIFY><ExpiryDate>%s</ExpiryDate></ValidateCert>' % (
        'Valid' if c[1] else 'Expired', c[0])


def email_list(f):
    return '<EmailList><RET>OK</RET>%s</EmailList>' % ''.join(
        '<Email>%s</Email>' % escape(e) for e in STATE['emails'])


ROUTES = {'taxinvoice/issueid': issue_id, 'taxinvoice/sign': sign, 'taxinvoice/show': show,
          'taxinvoice/receipt/show': lambda f: show_kept(f, 'receipt', 'ShowTaxInvoiceReceipt'),
          'taxinvoice/result/show': lambda f: show_kept(f, 'result', 'ShowTaxInvoiceResult'),
          'taxinvoice/mail/resend': resend_mail, 'taxinvoice/result': result_requery,
          'certificate/check': cert_check, 'certificate/validate': cert_validate, 'key/list/email': email_list}


def raw_form(text):
    """The program sends k=v&k=v without URL-encoding (base64 keeps its + / =): split on & and the first =.
    %XX is still decoded (the program never sends %), so properly encoded clients work too; + stays +."""
    form = {}
    for part in text.split('&'):
        if part:
            k, _, v = part.partition('=')
            form.setdefault(urllib.parse.unquote(k), urllib.parse.unquote(v))
    return form


class Handler(BaseHTTPRequestHandler):
    def handle_any(self, body):
        url = urllib.parse.urlsplit(self.path)
        m = re.fullmatch(r'/NTSAgent/action/(.+)\.drabetro', re.sub('/+', '/', url.path))
        fn = ROUTES.get(m.group(1)) if m else None
        if not fn:
            return self.answer(404, '<Error>no such page: %s</Error>' % escape(url.path))
        form = raw_form(url.query)
        form.update(raw_form(body.decode('utf-8', 'replace')))
        try:
            out = fn(form)
        except Exception as e:
            log('error in', m.group(1), repr(e))
            return self.answer(500, '<Error>%s</Error>' % escape(str(e)))
        self.answer(200, out)

    def answer(self, status, out):
        data = out if isinstance(out, bytes) else (out if out.startswith('<?xml') else XML_DECL + out).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.send_header('Connection', 'close')
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.handle_any(b'')

    def do_POST(self):
        self.handle_any(self.rfile.read(int(self.headers.get('Content-Length') or 0)))

    def log_message(self, fmt, *args):
        log(self.address_string(), fmt % args)


def main():
    global A
    p = argparse.ArgumentParser(description=__doc__)
    p.add_argument('--port', type=int, default=8090)
    p.add_argument('--data-dir', default=os.path.join(HERE, '..', '..', 'run', 'ntsagent'))
    p.add_argument('--certs', default=os.path.join(HERE, 'certificates.txt'))
    p.add_argument('--mysql-host', default='127.0.0.1')
    p.add_argument('--mysql-port', type=int, default=3306)
    p.add_argument('--callback-delay', type=float, default=1.0, help='seconds between sign and RECVRECEIPT')
    p.add_argument('--callback-tries', type=int, default=5)
    p.add_argument('--callback-retry-wait', type=float, default=3.0)
    A = p.parse_args()
    A.data_dir = os.path.abspath(A.data_dir)
    load_state()
    srv = ThreadingHTTPServer(('127.0.0.1', A.port), Handler)
    srv.daemon_threads = True
    log('NTS agent stand-in on http://127.0.0.1:%d/NTSAgent/ data %s' % (A.port, A.data_dir))
    srv.serve_forever()


if __name__ == '__main__':
    main()
