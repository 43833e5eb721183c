#!/usr/bin/env python3
"""Stand-in for the store's seller center (sell.smartstore.naver.com) and its account sign-in page
(nid.naver.com), which can't be had here. It is an HTTP proxy on a loopback port that takes CONNECT
for those two host names, answers TLS with the given certificate and serves the requests inside on
the data of seller_center.json, kept in memory for the life of the process.

Usage: seller_center.py CERT KEY PORTFILE  (writes the port it listens on to PORTFILE)
stubs/stand-in starts it; the sign-in page is a plain stand-in whose "encryption" is hex text.
"""
import datetime
import http.cookies
import http.server
import json
import os
import secrets
import socketserver
import ssl
import sys
import time
import urllib.parse

HOSTS = ('sell.smartstore.naver.com', 'nid.naver.com')
SELL = 'https://sell.smartstore.naver.com'
NID = 'https://nid.naver.com'
DATE_FIELDS = {'PAY_COMPLETED': 'PAY_PAY_YMDT', 'ORDERING_CONFIRM': 'PRODUCT_ORDER_PLACING_ORDER_YMDT',
               'CANCEL_REQUEST': 'CLAIM_REQUEST_OPERATION_YMDT_CANCEL',
               'CLAIM_REQUEST': 'CLAIM_REQUEST_OPERATION_YMDT_CANCEL',
               'DELIVERY': 'PRODUCT_ORDER_DISPATCH_OPERATION_YMDT',
               'DELIVERY_COMPLETED': 'PRODUCT_ORDER_PURCHASE_DECISION_AGGREGATION_OPERATION_YMDT'}
KEYWORD_FIELDS = {'PRODUCT_ORDER_NO': 'PRODUCT_ORDER_ID', 'ORDER_NO': 'ORDER_ID'}
COMMON_JS = '''function getLenChar(s) { return String.fromCharCode(String(s).length); }
function RSAKey() {}
RSAKey.prototype.setPublic = function (n, e) { this.n = n; this.e = e; };
RSAKey.prototype.encrypt = function (text) {
    var out = '';
    for (var i = 0; i < text.length; i++) out += ('000' + text.charCodeAt(i).toString(16)).slice(-4);
    return out;
};
'''


def ms(seconds):
    return int(seconds * 1000)


def load():
    with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'seller_center.json'), encoding='utf-8') as f:
        data = json.load(f)
    # Dates are kept as days before now, so the data does not age.
    now = time.time()
    for account in data['accounts']:
        for store in account['stores']:
            for row in store['orders']:
                for key, value in row.items():
                    if 'YMDT' in key:
                        row[key] = ms(now - value * 86400)
    return data


DATA = load()
SESSIONS = {}   # NSI cookie -> [account, store]
NID_LOGINS = {}  # NID_AUT cookie, second-step token or finalize token -> account
KEYS = {}       # key hex name -> key name


def login_info(store):
    return urllib.parse.quote(json.dumps({'channelName': store['channelName'], 'redirectUrl': SELL + '/#/home/dashboard'}))


def in_range(row, field, start, end):
    value = row.get(field)
    if value is None:
        return False
    day = datetime.date.fromtimestamp(value / 1000)
    return datetime.datetime.strptime(start, '%Y.%m.%d').date() <= day <= datetime.datetime.strptime(end, '%Y.%m.%d').date()


def search(store, q, range_prefix, matches):
    rows = [r for r in store['orders'] if all(not want or r.get(field) == want for field, want in matches)]
    if q(range_prefix + '.type'):
        rows = [r for r in rows if in_range(r, DATE_FIELDS[q(range_prefix + '.type')],
                                            q(range_prefix + '.fromDate'), q(range_prefix + '.toDate'))]
    elif q('summaryInfoType') == 'DELIVERY_READY_DELAYED':
        rows = [r for r in rows if r.get('PRODUCT_ORDER_DISPATCH_DUE_YMDT', float('inf')) < ms(time.time())]
    if q('detailSearch.type'):
        rows = [r for r in rows if r.get(KEYWORD_FIELDS[q('detailSearch.type')]) == q('detailSearch.keyword')]
    size = int(q('paging.rowsPerPage') or q('rowPerPageType').replace('ROW_CNT_', '') or 100)
    page = int(q('paging.current') or 1)
    return {'bSuccess': True, 'htReturnValue': {'pagedResult': {
        'totalElements': len(rows), 'content': rows[(page - 1) * size:page * size]}}}


def find(store, product_order_id):
    return next((r for r in store['orders'] if r['PRODUCT_ORDER_ID'] == product_order_id), None)


def set_status(row, status, detail):
    row['ORDER_ORDER_STATUS'] = status
    row['ORDER_ORDER_STATUS2'] = row['PRODUCT_ORDER_DETAIL_PRODUCT_ORDER_STATUS2'] = detail


def dispatch(store, form):
    results = []
    i = 0
    while 'dispatchForms[%d].productOrderId' % i in form:
        def f(name):
            return form.get('dispatchForms[%d].%s' % (i, name), [''])[0]
        row = find(store, f('productOrderId'))
        pickup = f('deliveryMethodType') == 'VISIT_RECEIPT'
        code, invoice = f('deliveryCompanyCode'), f('invoicingNo')
        # The newer row layout names the carrier DELIVERY_SERVICE_COMPANY, the older REDELIVERY_COMPANY.
        carrier_field = 'DELIVERY_SERVICE_COMPANY' if row and 'OPRODUCT_ORDER_PRODUCT_PRODUCT_CLASS' in row else 'REDELIVERY_COMPANY'
        if row is None or row['ORDER_ORDER_STATUS'] not in ('WAITING_DISPATCH', 'DELIVERING', 'DELIVERED'):
            message = ('Wrong', 'productOrderAndClaim')
        elif row['ORDER_ORDER_STATUS'] != 'WAITING_DISPATCH':
            message = ('alreadyDispatch', 'productOrderAndClaim')
        elif not pickup and code not in DATA['carriers']:
            message = ('Wrong', 'deliveryCompanyCode')
        elif not pickup and not invoice.isdigit():
            message = ('Wrong', 'invoicingNo')
        elif not pickup and any(r is not row and r.get('DELIVERY_INVOICE_NO') == invoice and
                                code in (r.get('DELIVERY_SERVICE_COMPANY'), r.get('REDELIVERY_COMPANY'))
                                for r in store['orders']):
            message = ('Duplicated', 'invoicingNo')
        else:
            message = None
            set_status(row, 'DELIVERING', 'DELIVERING')
            row.update({carrier_field: code, 'DELIVERY_INVOICE_NO': invoice,
                        'PRODUCT_ORDER_DELIVERY_METHOD': f('deliveryMethodType'),
                        'PRODUCT_ORDER_DISPATCH_OPERATION_YMDT': ms(datetime.datetime.strptime(
                            f('dispatchYmdt'), '%Y.%m.%d').timestamp())})
        results.append({'productOrderId': f('productOrderId'), 'firstResultMessage':
                        message and {'messageCode': message[0], 'fieldName': message[1]}})
        i += 1
    return {'bSuccess': all(r['firstResultMessage'] is None for r in results), 'htReturnValue': {'dispatchForms': results}}


def place_order(store, form):
    results = []
    for product_order_id in form.get('productOrderIds', [''])[0].split(','):
        row = find(store, product_order_id)
        if row and row['ORDER_ORDER_STATUS'] == 'WAITING_DISPATCH' and row['PRODUCT_ORDER_DETAIL_PRODUCT_ORDER_STATUS2'] == 'NEW_ORDER':
            set_status(row, 'WAITING_DISPATCH', 'PLACE_ORDER')
            row['PRODUCT_ORDER_PLACING_ORDER_YMDT'] = ms(time.time())
        else:
            results.append({'resultKey': product_order_id, 'message': '발주확인할 수 없는 주문입니다.'})
    return {'bSuccess': not results, 'htReturnValue': {'results': results}}


def refund(store, product_order_id):
    row = find(store, product_order_id)
    if not row or row.get('CLAIM_STATUS_CANCEL') != 'CANCEL_REQUEST':
        return {'bSuccess': False, 'htReturnValue': {'results': [{'resultKey': product_order_id, 'message': '취소요청 상태가 아닌 주문입니다.'}]}}
    set_status(row, 'CANCELED', 'CANCEL_DONE')
    row['CLAIM_STATUS_CANCEL'] = 'CANCEL_DONE'
    row['CLAIM_REQUEST_ADMISSION_OPERATION_YMDT_CANCEL'] = ms(time.time())
    return {'bSuccess': True, 'htReturnValue': {'results': [{'resultKey': product_order_id, 'message': '취소승인되었습니다.'}]}}


def count(store, **fields):
    return sum(all(r.get(k) == v for k, v in fields.items()) for r in store['orders'])


def summary(store, path):
    if path == '/o/sale/delivery/summary/dispatch':
        info = {'NEW_ORDERS': {'DELIVERY': count(store, ORDER_ORDER_STATUS='WAITING_DISPATCH', PRODUCT_ORDER_DETAIL_PRODUCT_ORDER_STATUS2='NEW_ORDER')},
                'READY_TO_DISPATCH': {'DELIVERY': count(store, ORDER_ORDER_STATUS='WAITING_DISPATCH', PRODUCT_ORDER_DETAIL_PRODUCT_ORDER_STATUS2='PLACE_ORDER')}}
    elif path == '/o/claim/cancel/summary':
        info = {'cancelClaimNewCnt': count(store, CLAIM_STATUS_CANCEL='CANCEL_REQUEST')}
    elif path == '/o/claim/exchange/summary':
        info = {'exchangeRequestCnt': count(store, CLAIM_STATUS_EXCHANGE='EXCHANGE_REQUEST')}
    else:
        info = {'returnRequestCnt': count(store, CLAIM_STATUS_RETURN='RETURN_REQUEST')}
    return {'bSuccess': True, 'htReturnValue': {'summaryInfo': info}}


def decode_credentials(encpw):
    # The stand-in's common.all.js "encrypts" to hex text: each part follows a char giving its length.
    text = ''.join(chr(int(encpw[i:i + 4], 16)) for i in range(0, len(encpw), 4))
    parts = []
    while text:
        parts.append(text[1:1 + ord(text[0])])
        text = text[1 + ord(text[0]):]
    return parts


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'
    host = None

    def log_message(self, *args):
        pass

    def do_CONNECT(self):
        host = self.path.split(':')[0]
        if host not in HOSTS:
            return self.answer(403, 'only ' + ' and '.join(HOSTS), 'text/plain')
        self.send_response(200, 'Connection established')
        self.end_headers()
        self.connection = self.server.context.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile('rb')
        self.wfile = self.connection.makefile('wb')
        self.host = host

    def do_GET(self):
        self.route('GET')

    def do_POST(self):
        self.route('POST')

    def answer(self, status, body, content_type='application/json; charset=utf-8', headers=()):
        data = (body if isinstance(body, str) else json.dumps(body, ensure_ascii=False)).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def html(self, body, headers=()):
        self.answer(200, '<html><body>%s</body></html>' % body, 'text/html; charset=utf-8', headers)

    def route(self, method):
        url = urllib.parse.urlsplit(self.path)
        host = self.host or url.hostname
        query = urllib.parse.parse_qs(url.query, keep_blank_values=True)
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('utf-8')
        form = urllib.parse.parse_qs(body, keep_blank_values=True)
        cookie = http.cookies.SimpleCookie(self.headers.get('Cookie', ''))
        cookies = {k: v.value for k, v in cookie.items()}
        if host == 'nid.naver.com':
            return self.nid(method, url.path, query, form, cookies)
        session = SESSIONS.get(cookies.get('NSI'))
        path = url.path
        if (method, path) == ('POST', '/api/login'):
            credentials = json.loads(body)
            account = next((a for a in DATA['accounts'] if a['type'] == 'store' and a['id'] == credentials.get('id')
                            and a['pw'] == credentials.get('pw')), None)
            return self.open_session(account)
        if (method, path) == ('GET', '/api/login/init'):
            return self.open_session(NID_LOGINS.get(cookies.get('NID_AUT')))
        if (method, path) == ('GET', '/'):
            return self.html('seller center')
        if session is None:
            return self.answer(200, {'bSuccess': False, 'message': 'no session'})
        account, store = session
        if (method, path) == ('GET', '/api/login/channels'):
            return self.answer(200, [{k: s[k] for k in ('channelName', 'channelNo', 'roleNo')} for s in account['stores']])
        if (method, path) == ('POST', '/api/login/changeChannel'):
            wanted = json.loads(body)
            chosen = next((s for s in account['stores'] if str(s['channelNo']) == wanted.get('channelNo')
                           and str(s['roleNo']) == wanted.get('roleNo')), None)
            if chosen is None:
                return self.answer(200, {'bSuccess': False, 'message': 'no such channel'})
            session[1] = chosen
            return self.answer(200, {'bSuccess': True}, headers=[('X-NCP-LOGIN-INFO', login_info(chosen))])
        if (method, path) == ('POST', '/o/n/sale/delivery/json'):
            def q(name):
                return form.get(name, [''])[0]
            return self.answer(200, search(store, q, 'dateRange', [
                ('ORDER_ORDER_STATUS', q('orderStatus')),
                ('PRODUCT_ORDER_DETAIL_PRODUCT_ORDER_STATUS2', q('detailedOrderStatus'))]))
        if (method, path) == ('POST', '/o/claim/cancel/json'):
            def q(name):
                return query.get(name, [''])[0]
            return self.answer(200, search(store, q, 'range', [('CLAIM_STATUS_CANCEL', q('productOrder.lastClaim.claimStatus'))]))
        if method == 'POST' and path in ('/o/sale/delivery/dispatch', '/o/sale/delivery/dispatch2'):
            return self.answer(200, dispatch(store, form))
        if (method, path) == ('POST', '/o/sale/delivery/placeOrder'):
            return self.answer(200, place_order(store, form))
        if method == 'POST' and path.startswith('/o/claim/cancel/operation/') and path.endswith('/refund'):
            return self.answer(200, refund(store, path.split('/')[-2]))
        if method == 'GET' and (path.endswith('/summary') or path == '/o/sale/delivery/summary/dispatch'):
            return self.answer(200, summary(store, path))
        if (method, path) == ('GET', '/api/dashboards/inquiries'):
            return self.answer(200, store['inquiries'])
        return self.answer(404, {'bSuccess': False, 'message': 'not found'})

    def open_session(self, account):
        # A right login opens a session on the account's first store; a wrong one gets neither
        # the cookie nor the header.
        if account is None:
            return self.answer(200, {'message': 'login failed'})
        token = secrets.token_hex(16)
        SESSIONS[token] = [account, account['stores'][0]]
        return self.answer(200, {'message': 'ok'}, headers=[
            ('Set-Cookie', 'NSI=%s; Path=/' % token), ('X-NCP-LOGIN-INFO', login_info(account['stores'][0]))])

    def nid(self, method, path, query, form, cookies):
        login_page = ('<form id="login"><script type="text/javascript" src="%s/js/common.all.js?v=1"></script>'
                      '<input id="id"><input id="pw"></form>' % NID)
        if (method, path) == ('GET', '/nidlogin.login'):
            return self.html(login_page)
        if (method, path) == ('GET', '/js/common.all.js'):
            return self.answer(200, COMMON_JS, 'text/javascript')
        if (method, path) == ('GET', '/login/ext/keys.nhn'):
            name, hex_name = secrets.token_hex(4), secrets.token_hex(8)
            KEYS[hex_name] = name
            return self.answer(200, '%s,%s,%s,010001' % (name, hex_name, secrets.token_hex(128)), 'text/plain')
        if (method, path) == ('POST', '/nidlogin.login'):
            if 'token' in form:
                account = NID_LOGINS.pop(form['token'][0], None)
            else:
                parts = decode_credentials(form.get('encpw', [''])[0])
                name = KEYS.pop(form.get('encnm', [''])[0], None)
                account = next((a for a in DATA['accounts'] if a['type'] == 'naver' and name is not None
                                and parts == [name, a['id'], a['pw']]), None)
                if account and account.get('secondStep'):
                    token = secrets.token_hex(16)
                    NID_LOGINS[token] = account
                    return self.html('<form id="frmNIDLogin" method="post" action="%s/nidlogin.login?mode=second">'
                                     '<input type="hidden" name="token" value="%s"><input type="hidden" name="regyn" value="Y">'
                                     '</form>' % (NID, token))
            if account is None:
                return self.html(login_page)
            token = secrets.token_hex(16)
            NID_LOGINS[token] = account
            return self.html('<script>location.replace("%s/login/finalize?token=%s");</script>' % (NID, token))
        if (method, path) == ('GET', '/login/finalize'):
            account = NID_LOGINS.pop(query.get('token', [''])[0], None)
            if account is None:
                return self.html(login_page)
            token = secrets.token_hex(16)
            NID_LOGINS[token] = account
            return self.html('signed in', headers=[('Set-Cookie', 'NID_AUT=%s; Domain=.naver.com; Path=/' % token),
                                                   ('Set-Cookie', 'NID_SES=%s; Domain=.naver.com; Path=/' % secrets.token_hex(8))])
        return self.answer(404, 'not found', 'text/plain')


class Server(socketserver.ThreadingMixIn, http.server.HTTPServer):
    daemon_threads = True


def main():
    cert, key, port_file = sys.argv[1:4]
    server = Server(('127.0.0.1', 0), Handler)
    server.context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    server.context.load_cert_chain(cert, key)
    with open(port_file + '.tmp', 'w') as f:
        f.write(str(server.server_address[1]))
    os.rename(port_file + '.tmp', port_file)
    server.serve_forever()


if __name__ == '__main__':
    main()
