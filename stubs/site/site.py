#!/usr/bin/env python3
"""Stand-in for the video site, which cannot be had here.

HTTPS on 127.0.0.1:443 answers the client calls of src/Website.cs for videohost.example and
alpha.videohost.example, with replies of the form <client><data name=".." value=".."/></client>.
HTTP on 127.0.0.1:80 serves the browser pages of clipvault.example. Its sign-in part is a plain
stand-in: accounts are the lines NAME:PASSWORD of accounts.txt in the data folder (SITE_DATA, by
default stubs/site/data); the newaccount page adds one. The data folder also keeps checkins.txt (one
line for each version that checked in) and uploads/ID.flv with uploads/ID.txt (title, then
description) for each finished upload. Client ids, tokens, quick-login passes and uploads under way
live only while the server runs.
"""
import html
import http.server
import os
import re
import secrets
import ssl
import threading
import urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = os.environ.get('SITE_DATA', os.path.join(HERE, 'data'))
ACCOUNTS = os.path.join(DATA, 'accounts.txt')
UPLOADS = os.path.join(DATA, 'uploads')

lock = threading.Lock()
clients = set()
tokens = {}    # token -> (user, client id)
passes = {}    # pass id -> (pass, user, client id)
uploads = {}   # upload id -> {'token': token, 'length': announced bytes, 'chunks': {index: bytes}}


def accounts():
    try:
        with open(ACCOUNTS) as f:
            return dict(line.rstrip('\n').split(':', 1) for line in f if ':' in line)
    except FileNotFoundError:
        return {}


def add_account(user, password):
    with lock, open(ACCOUNTS, 'a') as f:
        f.write('%s:%s\n' % (user, password))


def client_reply(**data):
    return ('<client>%s</client>' % ''.join(
        '<data name="%s" value="%s"/>' % (k, html.escape(str(v))) for k, v in data.items())).encode()


def live(form):
    """True when Token is a live login of Username on client Id."""
    return tokens.get(form.get('Token')) == (form.get('Username'), form.get('Id'))


def parse_multipart(body, boundary):
    """Parts of a multipart body whose lines end in CRLF or, as Website writes them under mono,
    in LF alone: name -> bytes."""
    parts = {}
    for part in body.split(b'--' + boundary)[1:]:
        nl = b'\r\n' if part.startswith(b'\r\n') else b'\n'
        if not part.startswith(nl):
            continue  # the closing '--'
        head, sep, value = part[len(nl):].partition(nl + nl)
        name = re.search(rb'name="([^"]*)"', head)
        if sep and name:
            parts[name.group(1).decode()] = value[:-len(nl)] if value.endswith(nl) else value
    return parts


def clients_call(path, form):
    """One call of the client API; returns the reply's fields."""
    with lock:
        if path == 'create':
            client = secrets.token_hex(16)
            clients.add(client)
            return {'Hash': client}
        if path == 'enter':
            if form.get('Id') not in clients:
                return {'MiriniaError': 'clients.enter.invalidClientId'}
            user = form.get('Username', '')
            if user == '' or accounts().get(user) != form.get('Pd'):
                return {'Message': 'The user name or password is not right.'}
            token = secrets.token_hex(16)
            tokens[token] = (user, form['Id'])
            return {'Token': token}
        if path == 'verifypd/':
            return {'TokenOK': 'Pass' if live(form) else 'Fail'}
        if path == 'quicklogin':
            if not live(form):
                return {}
            pass_id, pw = secrets.token_hex(4), secrets.token_hex(8)
            passes[pass_id] = (pw, form['Username'], form['Id'])
            return {'Id': pass_id, 'Pass': pw}
        if path == 'checkin':
            with open(os.path.join(DATA, 'checkins.txt'), 'a') as f:
                f.write(form.get('version', '') + '\n')
            return {'Status': 'Ok'}
        if path == 'createupload':
            if not live(form):
                return {}
            upload_id = secrets.token_hex(8)
            uploads[upload_id] = {'token': form['Token'], 'length': int(form['Length']), 'chunks': {}}
            return {'Id': upload_id}
        if path == 'uploadchunk':
            up = uploads.get(form.get('UploadId'))
            data = form.get('inFile', b'')
            if not (live(form) and up and up['token'] == form['Token'] and len(data) == int(form.get('Length', -1))):
                return {'Status': 'Fail'}
            up['chunks'][int(form['Index'])] = data
            return {'Status': 'Ok'}
        if path == 'finalize':
            up = uploads.get(form.get('UploadId'))
            if not (live(form) and up and up['token'] == form['Token']):
                return {'Status': 'Fail'}
            joined = b''.join(up['chunks'][i] for i in sorted(up['chunks']))
            if len(joined) != up['length']:
                return {'Status': 'Fail', 'Message': 'The upload is incomplete.'}
            del uploads[form['UploadId']]
            os.makedirs(UPLOADS, exist_ok=True)
            screencast_id = str(len(os.listdir(UPLOADS)) // 2 + 1)
            with open(os.path.join(UPLOADS, screencast_id + '.flv'), 'wb') as f:
                f.write(joined)
            with open(os.path.join(UPLOADS, screencast_id + '.txt'), 'w') as f:
                f.write('%s\n%s\n' % (form.get('Title', ''), form.get('Description', '')))
            return {'Status': 'Ok', 'ScreencastId': screencast_id}
    return None


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'  # so that a client's Expect: 100-continue is answered

    def send(self, code, body, kind='text/xml'):
        self.send_response(code)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def page(self, code, text):
        self.send(code, ('<html><body>%s</body></html>' % text).encode(), 'text/html')

    def form(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        kind = self.headers.get('Content-Type', '')
        if kind.startswith('multipart/form-data'):
            parts = parse_multipart(body, kind.split('boundary=', 1)[1].encode())
            return {k: v if k == 'inFile' else v.decode() for k, v in parts.items()}
        return {k: v[0] for k, v in urllib.parse.parse_qs(body.decode(), keep_blank_values=True).items()}


class ClientApi(Handler):
    """videohost.example: the calls that Website posts."""

    def do_POST(self):
        path = urllib.parse.urlparse(self.path).path
        fields = clients_call(path[len('/clients/'):], self.form()) if path.startswith('/clients/') else None
        if fields is None:
            self.send(404, client_reply(Message='Unknown call ' + path))
        else:
            self.send(200, client_reply(**fields))


class Pages(Handler):
    """clipvault.example: the pages that the program opens in the browser."""

    NEW_ACCOUNT = ('<h1>New account</h1><form method="post" action="/accounts/newaccount">'
                   'Name <input name="username"> Password <input name="password" type="password"> '
                   '<input type="submit" value="Create"></form>')

    def do_GET(self):
        path = urllib.parse.urlparse(self.path).path
        doql = re.fullmatch(r'/clients/doql/([^/]+)/([^/]+)/([^/]+)/([^/]+)', path)
        if path == '/accounts/newaccount':
            self.page(200, self.NEW_ACCOUNT)
        elif doql:
            pass_id, client, pw, action = doql.groups()
            with lock:
                known = passes.get(pass_id)
                if known and known[0] == pw and known[2] == client:
                    del passes[pass_id]
                else:
                    known = None
            if known:
                self.page(200, 'Signed in as %s, action %s' % (html.escape(known[1]), html.escape(action)))
            else:
                self.page(403, 'This pass is not valid.')
        else:
            self.page(404, 'Not found')

    def do_POST(self):
        form = self.form()
        user, pw = form.get('username', ''), form.get('password', '')
        if urllib.parse.urlparse(self.path).path != '/accounts/newaccount':
            self.page(404, 'Not found')
        elif not re.fullmatch(r'[^:\s]+', user) or pw == '' or user in accounts():
            self.page(400, 'Choose another name and a password.' + self.NEW_ACCOUNT)
        else:
            add_account(user, pw)
            self.page(200, 'Account %s created.' % html.escape(user))


def main():
    os.makedirs(DATA, exist_ok=True)
    api = http.server.ThreadingHTTPServer(('127.0.0.1', 443), ClientApi)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(DATA, 'site.crt'), os.path.join(DATA, 'site.key'))
    api.socket = context.wrap_socket(api.socket, server_side=True)
    pages = http.server.ThreadingHTTPServer(('127.0.0.1', 80), Pages)
    threading.Thread(target=pages.serve_forever, daemon=True).start()
    api.serve_forever()


if __name__ == '__main__':
    main()
