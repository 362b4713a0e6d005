#!/usr/bin/env node
// gcs-standin.js — a small local stand-in for Google Cloud Storage, used by this
// project's tests and README examples. It is NOT Google's code and not a full
// emulator: buckets and objects live in memory only and vanish when it exits.
//
// Usage: node stubs/gcs-standin.js --port PORT --dir DIR --buckets b1,b2 [--project P]
//
// It listens on 127.0.0.1:PORT (plain HTTP) and serves:
//   * CONNECT host:443 — acts as the HTTPS proxy for the client (run it with
//     HTTPS_PROXY=http://127.0.0.1:PORT SSL_CERT_FILE=DIR/gcs-cert.pem); the tunnel
//     is terminated here with a self-signed certificate for storage.googleapis.com.
//   * POST /token — OAuth2 token endpoint for the service-account JSON it writes.
//   * the JSON API subset that the program's Google.Cloud.Storage.V1 calls use:
//     resumable uploads, object get/download/list/delete, rewrite, bucket list.
// At start-up it writes DIR/gcs-cert.pem, DIR/gcs-key.pem and DIR/gcs-cred.json,
// then prints "ready" on stdout.
'use strict';
const http = require('http'), https = require('https'), crypto = require('crypto');
const zlib = require('zlib'), fs = require('fs'), path = require('path');
const { execFileSync } = require('child_process');

// ---- command line --------------------------------------------------------------
const args = {};
for (let i = 2; i < process.argv.length; i++) {
  const m = /^--(\w+)$/.exec(process.argv[i]);
  if (!m || i + 1 >= process.argv.length) die(`bad argument: ${process.argv[i]}`);
  args[m[1]] = process.argv[++i];
}
function die(msg) {
  console.error(`gcs-standin: ${msg}\nusage: node gcs-standin.js --port PORT --dir DIR --buckets b1,b2 [--project P]`);
  process.exit(2);
}
const port = Number(args.port), dir = args.dir, project = args.project || 'test-project';
if (!port || !dir) die('--port and --dir are required');

// ---- certificate and service-account credential -------------------------------
fs.mkdirSync(dir, { recursive: true });
const certFile = path.join(dir, 'gcs-cert.pem'), keyFile = path.join(dir, 'gcs-key.pem');
execFileSync('openssl', ['req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-keyout', keyFile,
  '-out', certFile, '-days', '2', '-subj', '/CN=storage.googleapis.com',
  '-addext', 'subjectAltName=DNS:storage.googleapis.com'], { stdio: ['ignore', 'ignore', 'pipe'] });
const { privateKey } = crypto.generateKeyPairSync('rsa', {
  modulusLength: 2048,
  privateKeyEncoding: { type: 'pkcs8', format: 'pem' },
  publicKeyEncoding: { type: 'spki', format: 'pem' },
});
fs.writeFileSync(path.join(dir, 'gcs-cred.json'), JSON.stringify({
  type: 'service_account', project_id: project,
  private_key_id: crypto.randomBytes(20).toString('hex'), private_key: privateKey,
  client_email: `standin@${project}.iam.gserviceaccount.com`,
  client_id: String(100000000000000000000n + BigInt(crypto.randomInt(1e9))),
  auth_uri: 'https://accounts.google.com/o/oauth2/auth',
  token_uri: `http://127.0.0.1:${port}/token`,
}, null, 2));

// ---- state ---------------------------------------------------------------------
const buckets = new Map();   // name -> { meta, objects: Map(name -> object) }
const uploads = new Map();   // upload_id -> { bucket, meta, parts: [Buffer], size }
let genCounter = 0;
const newGeneration = () => String(Date.now() * 1000 + (genCounter++ % 1000));
function makeBucket(name) {
  const now = new Date().toISOString();
  buckets.set(name, { objects: new Map(), meta: { kind: 'storage#bucket', id: name, name,
    projectNumber: '123456789', metageneration: '1', location: 'US', storageClass: 'STANDARD',
    etag: 'CAE=', timeCreated: now, updated: now } });
}
for (const b of (args.buckets || '').split(',').filter(Boolean)) makeBucket(b);

// CRC-32C (Castagnoli), reflected polynomial 0x82F63B78.
const CRC_TABLE = new Uint32Array(256).map((_, n) => {
  let c = n;
  for (let k = 0; k < 8; k++) c = c & 1 ? (c >>> 1) ^ 0x82F63B78 : c >>> 1;
  return c >>> 0;
});
function crc32c(buf) {
  let c = 0xFFFFFFFF;
  for (let i = 0; i < buf.length; i++) c = CRC_TABLE[(c ^ buf[i]) & 0xFF] ^ (c >>> 8);
  const out = Buffer.alloc(4);
  out.writeUInt32BE((c ^ 0xFFFFFFFF) >>> 0);
  return out.toString('base64');
}

// Stores an object; `meta` is the (client-supplied) object resource, `data` a Buffer.
function putObject(bucket, name, data, meta = {}) {
  const now = new Date().toISOString(), generation = newGeneration();
  const obj = {
    kind: 'storage#object', id: `${bucket}/${name}/${generation}`,
    selfLink: `https://www.googleapis.com/storage/v1/b/${bucket}/o/${encodeURIComponent(name)}`,
    mediaLink: `https://storage.googleapis.com/download/storage/v1/b/${bucket}/o/${encodeURIComponent(name)}?generation=${generation}&alt=media`,
    name, bucket, generation, metageneration: '1',
    contentType: meta.contentType || 'application/octet-stream',
    storageClass: 'STANDARD', size: String(data.length),
    md5Hash: crypto.createHash('md5').update(data).digest('base64'), crc32c: crc32c(data),
    etag: crypto.randomBytes(6).toString('base64'), timeCreated: now, updated: now,
  };
  for (const k of ['cacheControl', 'contentDisposition', 'contentEncoding', 'contentLanguage', 'metadata'])
    if (meta[k] != null) obj[k] = meta[k];
  buckets.get(bucket).objects.set(name, { meta: obj, data });
  return obj;
}

// ---- HTTP helpers ----------------------------------------------------------------
function send(res, code, body, headers = {}) {
  const buf = body == null ? Buffer.alloc(0) : Buffer.isBuffer(body) ? body : Buffer.from(JSON.stringify(body));
  if (body != null && !Buffer.isBuffer(body)) headers['Content-Type'] = 'application/json; charset=UTF-8';
  res.writeHead(code, { ...headers, 'Content-Length': buf.length });
  res.end(buf);
}
function fail(res, code, message, reason) {
  send(res, code, { error: { code, message, errors: [{ reason, domain: 'global', message }] } });
}
const noBucket = (res) => fail(res, 404, 'The specified bucket does not exist.', 'notFound');
const noObject = (res, b, o) => fail(res, 404, `No such object: ${b}/${o}`, 'notFound');
const jsonBody = (buf) => (buf.length ? JSON.parse(buf.toString('utf8')) : {});

function readBody(req) {
  return new Promise((resolve, reject) => {
    const chunks = [];
    req.on('data', (c) => chunks.push(c));
    req.on('error', reject);
    req.on('end', () => {
      const buf = Buffer.concat(chunks);
      resolve(/gzip/i.test(req.headers['content-encoding'] || '') ? zlib.gunzipSync(buf) : buf);
    });
  });
}

// ---- storage JSON API ------------------------------------------------------------
const SEG = '([^/]+)';
const routes = [
  ['POST', `^/upload/storage/v1/b/${SEG}/o$`, startUpload],
  ['PUT', `^/upload/storage/v1/b/${SEG}/o$`, uploadChunk],
  ['GET', '^/storage/v1/b$', (c) => send(c.res, 200, listBuckets(c.q))],
  ['GET', `^/storage/v1/b/${SEG}/o$`, listObjects],
  ['GET', `^/storage/v1/b/${SEG}/o/${SEG}$`, getObject],
  ['DELETE', `^/storage/v1/b/${SEG}/o/${SEG}$`, deleteObject],
  ['POST', `^/storage/v1/b/${SEG}/o/${SEG}/rewriteTo/b/${SEG}/o/${SEG}$`, copyObject],
].map(([method, re, fn]) => ({ method, re: new RegExp(re), fn }));

async function storage(req, res) {
  const raw = req.url.replace(/^https?:\/\/[^/]+/, ''), qi = raw.indexOf('?');
  const pathname = qi < 0 ? raw : raw.slice(0, qi);
  const q = new URLSearchParams(qi < 0 ? '' : raw.slice(qi + 1));
  const body = await readBody(req);
  for (const r of routes) {
    const m = req.method === r.method && r.re.exec(pathname);
    if (m) return r.fn({ req, res, q, body }, ...m.slice(1).map(decodeURIComponent));
  }
  console.error(`gcs-standin: unhandled ${req.method} ${req.url}`);
  fail(res, 400, `gcs-standin does not implement ${req.method} ${pathname}`, 'invalid');
}

function startUpload({ req, res, q, body }, bucket) {
  if (!buckets.has(bucket)) return noBucket(res);
  if (q.get('uploadType') !== 'resumable') return fail(res, 400, 'Only resumable uploads are served.', 'invalid');
  const meta = jsonBody(body);
  meta.name = q.get('name') || meta.name;
  meta.contentType = meta.contentType || req.headers['x-upload-content-type'];
  if (!meta.name) return fail(res, 400, 'Required parameter: name', 'required');
  const id = crypto.randomBytes(16).toString('hex');
  uploads.set(id, { bucket, meta, parts: [], size: 0 });
  const base = `${req.socket.encrypted ? 'https' : 'http'}://${req.headers.host}`;
  send(res, 200, null, { Location: `${base}/upload/storage/v1/b/${encodeURIComponent(bucket)}/o?uploadType=resumable&upload_id=${id}` });
}

function uploadChunk({ req, res, q, body }) {
  const up = uploads.get(q.get('upload_id'));
  if (!up) return fail(res, 404, 'No such upload session.', 'notFound');
  // "bytes a-b/total", "bytes a-b/*" or "bytes */total" (a status query or empty object)
  const range = req.headers['content-range'] || (body.length ? `bytes 0-${body.length - 1}/${body.length}` : 'bytes */0');
  const m = /^bytes (?:(\d+)-(\d+)|\*)\/(\d+|\*)$/.exec(range);
  if (!m) return fail(res, 400, 'Bad Content-Range.', 'invalid');
  if (m[1] !== undefined) {
    const start = Number(m[1]);
    if (start > up.size) return fail(res, 400, 'Chunk starts beyond the received data.', 'invalid');
    if (start < up.size) { // a resent chunk: drop what it overlaps
      const all = Buffer.concat(up.parts).slice(0, start);
      up.parts = [all]; up.size = start;
    }
    up.parts.push(body); up.size += body.length;
  }
  const total = m[3] === '*' ? null : Number(m[3]);
  if (total !== null && up.size >= total) {
    uploads.delete(q.get('upload_id'));
    if (!buckets.has(up.bucket)) return noBucket(res);
    return send(res, 200, putObject(up.bucket, up.meta.name, Buffer.concat(up.parts).slice(0, total), up.meta));
  }
  send(res, 308, null, up.size ? { Range: `bytes=0-${up.size - 1}` } : {});
}

function listBuckets(q) {
  const prefix = q.get('prefix') || '';
  const items = [...buckets.keys()].sort().filter((n) => n.startsWith(prefix)).map((n) => buckets.get(n).meta);
  return items.length ? { kind: 'storage#buckets', items } : { kind: 'storage#buckets' };
}

function listObjects({ res, q }, b) {
  if (!buckets.has(b)) return noBucket(res);
  const prefix = q.get('prefix') || '', delim = q.get('delimiter') || '';
  const max = Math.max(1, Math.min(Number(q.get('maxResults')) || 1000, 1000));
  const after = q.get('pageToken') ? Buffer.from(q.get('pageToken'), 'base64').toString('utf8') : null;
  // Entries in name order: objects, and (with a delimiter) the prefixes that group them.
  const entries = [], seen = new Set();
  for (const name of [...buckets.get(b).objects.keys()].sort()) {
    if (!name.startsWith(prefix)) continue;
    const cut = delim ? name.indexOf(delim, prefix.length) : -1;
    if (cut < 0) entries.push({ key: name, object: buckets.get(b).objects.get(name).meta });
    else {
      const p = name.slice(0, cut + delim.length);
      if (!seen.has(p)) { seen.add(p); entries.push({ key: p, prefix: p }); }
    }
  }
  const rest = after === null ? entries : entries.filter((e) => e.key > after);
  const page = rest.slice(0, max), out = { kind: 'storage#objects' };
  const items = page.filter((e) => e.object).map((e) => e.object);
  const prefixes = page.filter((e) => e.prefix).map((e) => e.prefix);
  if (prefixes.length) out.prefixes = prefixes;
  if (items.length) out.items = items;
  if (rest.length > max) out.nextPageToken = Buffer.from(page[page.length - 1].key).toString('base64');
  send(res, 200, out);
}

function getObject({ res, q }, b, o) {
  if (!buckets.has(b)) return noBucket(res);
  const obj = buckets.get(b).objects.get(o);
  if (!obj) return noObject(res, b, o);
  if (q.get('alt') !== 'media') return send(res, 200, obj.meta);
  send(res, 200, obj.data, { 'Content-Type': obj.meta.contentType,
    'X-Goog-Hash': `crc32c=${obj.meta.crc32c},md5=${obj.meta.md5Hash}` });
}

function deleteObject({ res }, b, o) {
  if (!buckets.has(b)) return noBucket(res);
  if (!buckets.get(b).objects.delete(o)) return noObject(res, b, o);
  send(res, 204, null);
}

function copyObject({ res, body }, sb, so, db, dobj) {
  if (!buckets.has(sb) || !buckets.has(db)) return noBucket(res);
  const src = buckets.get(sb).objects.get(so);
  if (!src) return noObject(res, sb, so);
  const given = jsonBody(body);
  const copy = putObject(db, dobj, src.data, Object.keys(given).length ? given : src.meta);
  send(res, 200, { kind: 'storage#rewriteResponse', totalBytesRewritten: copy.size, objectSize: copy.size, done: true, resource: copy });
}

// ---- servers -------------------------------------------------------------------
function guard(fn) {
  return (req, res) => fn(req, res).catch((e) => {
    console.error(`gcs-standin: ${req.method} ${req.url}: ${e.stack || e}`);
    if (!res.headersSent) fail(res, 500, String(e.message || e), 'internalError');
  });
}
const tlsServer = https.createServer({ cert: fs.readFileSync(certFile), key: fs.readFileSync(keyFile) }, guard(storage));
const server = http.createServer(guard(async (req, res) => {
  if (req.method === 'POST' && /^\/token(\?|$)/.test(req.url.replace(/^https?:\/\/[^/]+/, ''))) {
    await readBody(req); // grant_type=jwt-bearer&assertion=...; any signed assertion is accepted
    return send(res, 200, { access_token: crypto.randomBytes(24).toString('base64url'), token_type: 'Bearer', expires_in: 3600 });
  }
  fail(res, 404, 'Only /token and CONNECT are served over plain HTTP.', 'notFound');
}));
server.on('connect', (req, socket, head) => {
  socket.write('HTTP/1.1 200 Connection Established\r\n\r\n');
  if (head && head.length) socket.unshift(head);
  tlsServer.emit('connection', socket);
});
server.on('clientError', (err, socket) => socket.destroy());
tlsServer.on('tlsClientError', (err) => console.error(`gcs-standin: TLS error: ${err.message}`));
server.listen(port, '127.0.0.1', () => console.log('ready'));
for (const sig of ['SIGTERM', 'SIGINT']) process.on(sig, () => { server.close(); process.exit(0); });
