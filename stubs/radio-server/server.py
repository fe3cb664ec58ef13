#!/usr/bin/env python3
"""Stand-in for the internet radio services the programs call by fixed host name (radiko, NHK,
ListenRadio, A&G, JCBA, the community and other stations, SHOUTcast).

It serves the documents each caller parses and real audio that ffmpeg makes when the server
starts, over HTTP, HTTPS and WebSocket, on the ports the code names. Lists, guides and playlists
are built from the station table below and from the request; live streams run in real time.
radiko's sign-in and its player authentication are checked: a stream is served only for a token
this server issued and confirmed. The run scripts map the host names to 127.0.0.1.

    server.py --dir WORKDIR [--cert CERT --key KEY] [--ports 80,443,8000,8200,8551]
    server.py --print-hosts
"""
import argparse
import base64
import datetime
import hashlib
import html
import http.server
import json
import os
import random
import re
import secrets
import socketserver
import ssl
import struct
import subprocess
import sys
import threading
import time
import urllib.parse
import zlib

HOSTS = [
    "radiko.jp", "www.nhk.or.jp", "www2.nhk.or.jp", "api.nhk.or.jp", "radio-stream.nhk.jp",
    "listenradio.jp", "icraft.hs.llnwd.net", "www.joqr.co.jp", "api.radimo.smen.biz",
    "musicbird-hls.leanstream.co", "stations.example", "web-cache.stream.ne.jp",
    "ottava.out.airtime.pro", "stream.backstagecafe.jp", "radio1.bitmedia.ne.jp",
    "hls1.bitmedia.ne.jp", "c13.radioboss.fm", "p4018-live.videog.jp", "hyades.shoutca.st",
    "yp.shoutcast.com", "api.shoutcast.com", "nhks-vh.akamaihd.net",
]

SEGMENT_SECONDS = 2
LIVE_SECONDS = 600
MP3_SECONDS = 30
OPUS_SECONDS = 600

# ---------------------------------------------------------------------------------------------
# The station table
# ---------------------------------------------------------------------------------------------

RADIKO_AREAS = {"JP13": ("東京都", "tokyo Japan"), "JP27": ("大阪府", "osaka Japan")}
RADIKO_STATIONS = [
    # id, name, area, areafree, timefree
    ("TBS", "TBSラジオ", "JP13", "1", "1"),
    ("QRR", "文化放送", "JP13", "1", "1"),
    ("LFR", "ニッポン放送", "JP13", "1", "1"),
    ("FMT", "TOKYO FM", "JP13", "1", "1"),
    ("JORF", "ラジオ日本", "JP13", "0", "0"),
    ("ABC", "ABCラジオ", "JP27", "1", "1"),
    ("MBS", "MBSラジオ", "JP27", "1", "1"),
    ("OBC", "OBCラジオ大阪", "JP27", "0", "1"),
]
# radiko premium accounts: mail -> password
RADIKO_ACCOUNTS = {"premium@example.com": "premium-pass"}
RADIKO_OWN_AREA = os.environ.get("RADIKO_AREA", "JP13")

NHK_AREAS = {"tokyo": "130", "sapporo": "010", "sendai": "040", "nagoya": "230", "osaka": "270",
             "hiroshima": "340", "matsuyama": "380", "fukuoka": "400"}
NHK_CHANNELS = {"r1": ("n1", "NHKラジオ第1"), "r2": ("n2", "NHKラジオ第2"), "fm": ("n3", "NHK-FM")}

LISTENRADIO_CHANNELS = [("30058", "ミュージックバード"), ("30059", "ジャズ・スタンダード"), ("30060", "クラシック")]

JCBA_STATIONS = [("fmblueshonan", "FMブルー湘南", "神奈川県"), ("fmkaruizawa", "FM軽井沢", "長野県")]
COMMUNITY_STATIONS = [("CFM101", "エフエムさくら", "栃木県"), ("CFM102", "エフエムみなと", "東京都")]

# NHK on-demand programmes: site id, name, genre
NHK_ONDEMAND = [("0045", "音楽の泉", "音楽"), ("0164", "ラジオ深夜便", "教養"), ("6805", "まいにちスペイン語", "語学"),
                ("0953", "基礎英語", "語学")]
NHK_GENRES = ["ニュース", "音楽", "教養", "趣味・実用", "文芸", "ドキュメンタリー", "スポーツ", "バラエティ", "語学"]
NHK_GOGAKU = [("english", "英語", [("kouza", "基礎英語"), ("radio", "ラジオ英会話")]), ("spanish", "スペイン語", [("kouza", "まいにちスペイン語")])]

SHOUTCAST_GENRES = [("1", "Jazz", [("11", "Bebop"), ("12", "Swing")]), ("2", "Classical", []),
                    ("3", "Pop", [("31", "J-Pop")])]
SHOUTCAST_STATIONS = [("1001", "Jazz FM Tokyo", "Bebop"), ("1002", "Swing Street", "Swing"),
                      ("1003", "Classic Hall", "Classical"), ("1004", "J-Pop Hits", "J-Pop"),
                      ("1005", "Smooth Jazz", "Jazz")]


def local_tz():
    return datetime.datetime.now().astimezone().tzinfo


def day_programs(day, name, first_hour=5):
    """One-hour programmes for 24 hours from first_hour of the day (radiko's broadcast day runs
    from 05:00 to 29:00), named after the station."""
    start = datetime.datetime(day.year, day.month, day.day, first_hour, tzinfo=local_tz())
    for h in range(24):
        ft = start + datetime.timedelta(hours=h)
        hour = (first_hour + h)
        yield ft, ft + datetime.timedelta(hours=1), "%s %02d時の番組" % (name, hour), "パーソナリティ%02d" % hour


# ---------------------------------------------------------------------------------------------
# Media made at start-up
# ---------------------------------------------------------------------------------------------

class Media:
    def __init__(self, work):
        self.dir = os.path.join(work, "media")
        os.makedirs(self.dir, exist_ok=True)
        if not os.path.exists(os.path.join(self.dir, "done")):
            self.make()
        self.segments = sorted(f for f in os.listdir(self.dir) if f.startswith("seg") and f.endswith(".ts"))
        with open(os.path.join(self.dir, "loop.mp3"), "rb") as f:
            self.mp3 = f.read()
        with open(os.path.join(self.dir, "loop.aac"), "rb") as f:
            self.aac = f.read()
        with open(os.path.join(self.dir, "stream.opus"), "rb") as f:
            self.opus = f.read()
        self.started = time.time()

    def ffmpeg(self, *args):
        subprocess.run(["ffmpeg", "-hide_banner", "-loglevel", "error", "-y"] + list(args), check=True)

    def make(self):
        tone = "sine=frequency=440:sample_rate=44100:duration=%d"
        self.ffmpeg("-f", "lavfi", "-i", tone % LIVE_SECONDS, "-ac", "2", "-c:a", "aac", "-b:a", "48k",
                    "-f", "hls", "-hls_time", str(SEGMENT_SECONDS), "-hls_list_size", "0",
                    "-hls_segment_filename", os.path.join(self.dir, "seg%04d.ts"), os.path.join(self.dir, "all.m3u8"))
        self.ffmpeg("-f", "lavfi", "-i", tone % MP3_SECONDS, "-ac", "2", "-c:a", "libmp3lame", "-b:a", "64k",
                    os.path.join(self.dir, "loop.mp3"))
        self.ffmpeg("-f", "lavfi", "-i", tone % MP3_SECONDS, "-ac", "2", "-c:a", "aac", "-b:a", "48k", "-f", "adts",
                    os.path.join(self.dir, "loop.aac"))
        self.ffmpeg("-f", "lavfi", "-i", tone % OPUS_SECONDS, "-ac", "2", "-c:a", "libopus", "-b:a", "32k",
                    "-f", "ogg", os.path.join(self.dir, "stream.opus"))
        open(os.path.join(self.dir, "done"), "w").close()

    def segment(self, n):
        with open(os.path.join(self.dir, self.segments[n % len(self.segments)]), "rb") as f:
            return f.read()

    def live_playlist(self, base):
        """A sliding window of three segments that moves in real time."""
        now = int((time.time() - self.started) / SEGMENT_SECONDS) + 3
        lines = ["#EXTM3U", "#EXT-X-VERSION:3", "#EXT-X-TARGETDURATION:%d" % SEGMENT_SECONDS,
                 "#EXT-X-MEDIA-SEQUENCE:%d" % (now - 3)]
        for n in range(now - 3, now):
            if n > 0 and n % len(self.segments) == 0:
                lines.append("#EXT-X-DISCONTINUITY")
            lines += ["#EXTINF:%d.0," % SEGMENT_SECONDS, base + "%d.ts" % n]
        return "\n".join(lines) + "\n"

    def vod_playlist(self, base, seconds):
        count = max(1, int(seconds + SEGMENT_SECONDS - 1) // SEGMENT_SECONDS)
        lines = ["#EXTM3U", "#EXT-X-VERSION:3", "#EXT-X-TARGETDURATION:%d" % SEGMENT_SECONDS,
                 "#EXT-X-MEDIA-SEQUENCE:0", "#EXT-X-PLAYLIST-TYPE:VOD"]
        for n in range(count):
            lines += ["#EXTINF:%d.0," % SEGMENT_SECONDS, base + "%d.ts" % n]
        lines.append("#EXT-X-ENDLIST")
        return "\n".join(lines) + "\n"


def make_swf(key):
    """A compressed SWF whose DefineBinaryData tag 12 holds radiko's player key."""
    rect = bytes([0x78, 0x00, 0x05, 0x5F, 0x00, 0x00, 0x0F, 0xA0, 0x00])  # 5-bit rect, 0..11000 twips
    body = rect + struct.pack("<HH", 24 << 8, 1)
    data = struct.pack("<HI", 12, 0) + key
    body += struct.pack("<HI", (87 << 6) | 0x3F, len(data)) + data
    body += struct.pack("<H", 0)  # End
    return b"CWS" + bytes([10]) + struct.pack("<I", 8 + len(body)) + zlib.compress(body)


# ---------------------------------------------------------------------------------------------
# Shared state
# ---------------------------------------------------------------------------------------------

class State:
    def __init__(self, work):
        self.media = Media(work)
        self.key = random.Random(7).randbytes(16384)
        self.swf = make_swf(self.key)
        self.lock = threading.Lock()
        self.pending = {}      # token -> (offset, length, premium)
        self.tokens = {}       # confirmed token -> premium
        self.sessions = set()  # radiko_session cookies of signed-in members
        self.jcba_tokens = {}  # token -> station


STATE = None


# ---------------------------------------------------------------------------------------------
# The request handler
# ---------------------------------------------------------------------------------------------

class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.headers.get("Host", "-"), fmt % args))

    # -- helpers -------------------------------------------------------------------------------

    def send(self, body, ctype="text/plain; charset=utf-8", status=200, headers=None):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def send_json(self, obj, status=200):
        self.send(json.dumps(obj, ensure_ascii=False), "application/json; charset=utf-8", status)

    def send_xml(self, text):
        self.send('<?xml version="1.0" encoding="UTF-8"?>\n' + text, "application/xml; charset=utf-8")

    def not_found(self):
        self.send("not found", status=404)

    def stream_mp3(self, aac=False):
        """An endless MP3 (or ADTS AAC) stream at its own bit rate, two seconds ahead."""
        self.send_response(200)
        self.send_header("Content-Type", "audio/aac" if aac else "audio/mpeg")
        self.send_header("icy-name", "radio-server")
        self.send_header("Connection", "close")
        self.end_headers()
        self.close_connection = True
        data = STATE.media.aac if aac else STATE.media.mp3
        rate = len(data) / MP3_SECONDS
        sent, pos, start = 0, 0, time.time()
        try:
            while True:
                ahead = sent - (time.time() - start) * rate
                if ahead > 2 * rate:
                    time.sleep(0.1)
                    continue
                chunk = data[pos:pos + 4096]
                pos = (pos + len(chunk)) % len(data)
                self.wfile.write(chunk)
                sent += len(chunk)
        except (BrokenPipeError, ConnectionResetError, ssl.SSLError, OSError):
            pass

    def hls(self, path, prefix):
        """Live HLS under prefix: prefix + playlist name, prefix + N.ts."""
        rest = path[len(prefix):]
        m = re.fullmatch(r"(\d+)\.ts", rest)
        if m:
            return self.send(STATE.media.segment(int(m.group(1))), "video/mp2t")
        host = self.headers.get("Host", "")
        scheme = "https" if isinstance(self.connection, ssl.SSLSocket) else "http"
        return self.send(STATE.media.live_playlist("%s://%s%s" % (scheme, host, prefix)), "application/vnd.apple.mpegurl")

    def query(self):
        return {k: v[0] for k, v in urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query).items()}

    def cookies(self):
        out = {}
        for part in self.headers.get("Cookie", "").split(";"):
            if "=" in part:
                k, v = part.strip().split("=", 1)
                out[k] = v
        return out

    # -- dispatch ------------------------------------------------------------------------------

    def do_HEAD(self):
        self.do_GET()

    def do_POST(self):
        length = int(self.headers.get("Content-Length", "0") or 0)
        self.body = self.rfile.read(length) if length else b""
        self.do_GET()

    def do_GET(self):
        if not hasattr(self, "body"):
            self.body = b""
        host = self.headers.get("Host", "").split(":")[0].lower()
        port = self.server.server_address[1]
        path = urllib.parse.urlsplit(self.path).path
        route = {
            "radiko.jp": self.radiko, "www.nhk.or.jp": self.nhk_config, "api.nhk.or.jp": self.nhk_api,
            "radio-stream.nhk.jp": self.nhk_stream, "listenradio.jp": self.listenradio,
            "icraft.hs.llnwd.net": self.ag_stream, "www.joqr.co.jp": self.ag_timetable,
            "api.radimo.smen.biz": self.jcba_api, "musicbird-hls.leanstream.co": self.jcba_hls,
            "stations.example": self.station_lists, "yp.shoutcast.com": self.shoutcast_yp,
            "api.shoutcast.com": self.shoutcast_api, "www2.nhk.or.jp": self.nhk_gogaku,
            "nhks-vh.akamaihd.net": self.nhk_gogaku_stream,
        }.get(host)
        try:
            if route:
                return route(path)
            return self.simple_station(host, port, path)
        except (BrokenPipeError, ConnectionResetError):
            pass

    def simple_station(self, host, port, path):
        hls = {
            "web-cache.stream.ne.jp": "/web/live/hls-live/suono-hls-live/",
            "stream.backstagecafe.jp": "/live/_definst_/rVFqYTFQ053A/",
            "radio1.bitmedia.ne.jp": "/hlsdata/fm834/",
            "hls1.bitmedia.ne.jp": "/hlsdata/fm834/",
            "p4018-live.videog.jp": "/live/_definst_/TtS9ARlkP6Y6/",
        }.get(host)
        if hls and path.startswith(hls):
            return self.hls(path, hls)
        if (host, port, path) == ("ottava.out.airtime.pro", 8000, "/ottava_b"):
            return self.stream_mp3(aac=True)
        if (host, port, path) in (("c13.radioboss.fm", 8200, "/stream"), ("hyades.shoutca.st", 8551, "/")):
            return self.stream_mp3()
        if path.endswith(".asx"):
            base = "http://%s" % self.headers.get("Host")
            return self.send('<ASX version="3.0">\n<TITLE>radio-server</TITLE>\n<ENTRY>\n'
                             '<REF HREF="%s/mms/asx-stream" />\n</ENTRY>\n</ASX>\n' % base, "video/x-ms-asf")
        if path == "/mms/asx-stream":
            return self.stream_mp3()
        return self.not_found()

    # -- radiko --------------------------------------------------------------------------------

    def radiko_token(self):
        token = self.headers.get("X-Radiko-AuthToken", "")
        with STATE.lock:
            return STATE.tokens.get(token)

    def radiko(self, path):
        q = self.query()
        if path == "/area":
            name = RADIKO_AREAS[RADIKO_OWN_AREA][1].upper()
            return self.send("document.write('<span class=\"%s\">%s</span>');" % (RADIKO_OWN_AREA, name), "text/javascript")
        m = re.fullmatch(r"/v3/station/list/(JP\d+)\.xml", path)
        if m:
            return self.send_xml(self.radiko_stations_xml(m.group(1)))
        if path == "/v3/station/region/full.xml":
            return self.send_xml("<region>" + "".join(self.radiko_stations_xml(a) for a in RADIKO_AREAS) + "</region>")
        m = re.fullmatch(r"/v3/program/station/date/(\d{8})/(\w+)\.xml", path)
        if m:
            return self.send_xml(self.radiko_programs([m.group(2)], [m.group(1)]))
        m = re.fullmatch(r"/v3/program/date/(\d{8})/(JP\d+)\.xml", path)
        if m:
            ids = [s[0] for s in RADIKO_STATIONS if s[2] == m.group(2)]
            return self.send_xml(self.radiko_programs(ids, [m.group(1)]))
        m = re.fullmatch(r"/v3/program/station/weekly/(\w+)\.xml", path)
        if m or path == "/v2/api/program/station/weekly":
            sid = m.group(1) if m else q.get("station_id", "")
            today = datetime.date.today()
            days = [(today + datetime.timedelta(days=d)).strftime("%Y%m%d") for d in range(-7, 7)]
            return self.send_xml(self.radiko_programs([sid], days))
        m = re.fullmatch(r"/v2/station/stream_smh_multi/(\w+)\.xml", path)
        if m:
            sid = m.group(1)
            urls = "".join('<url areafree="%s" timefree="%s"><playlist_create_url>https://radiko.jp/live/%s/%s/playlist.m3u8'
                           '</playlist_create_url></url>' % (af, tf, af, sid) for af, tf in (("0", "0"), ("1", "0")))
            urls += ('<url areafree="0" timefree="1"><playlist_create_url>https://radiko.jp/v2/api/ts/playlist.m3u8'
                     '</playlist_create_url></url>')
            return self.send_xml("<urls>%s</urls>" % urls)
        if path == "/apps/js/flash/myplayer-release.swf":
            return self.send(STATE.swf, "application/x-shockwave-flash")
        if path == "/v2/api/auth1_fms":
            return self.radiko_auth1()
        if path == "/v2/api/auth2_fms":
            return self.radiko_auth2()
        if path == "/ap/member/login/login":
            form = {k: v[0] for k, v in urllib.parse.parse_qs(self.body.decode("utf-8")).items()}
            if RADIKO_ACCOUNTS.get(form.get("mail")) == form.get("pass") and form.get("mail"):
                session = secrets.token_hex(16)
                with STATE.lock:
                    STATE.sessions.add(session)
                return self.send("ok", headers={"Set-Cookie": "radiko_session=%s; Path=/" % session})
            return self.send("login failed", status=401)
        if path == "/ap/member/webapi/member/login/check":
            if self.cookies().get("radiko_session") in STATE.sessions:
                return self.send_json({"areafree": "1", "member_type": {"type": "premium"}})
            return self.send_json({"message": "not logged in"}, 400)
        if path == "/ap/member/webapi/member/logout":
            with STATE.lock:
                STATE.sessions.discard(self.cookies().get("radiko_session"))
            return self.send_json({"message": "logged out"})
        m = re.fullmatch(r"/live/([01])/(\w+)/(playlist\.m3u8|\d+\.ts)", path)
        if m:
            return self.radiko_live(m.group(1), m.group(2), path)
        if path == "/v2/api/ts/playlist.m3u8":
            return self.radiko_timefree(q)
        m = re.fullmatch(r"/v2/api/ts/chunklist/(\d+)\.m3u8", path)
        if m:
            return self.send(STATE.media.vod_playlist("https://radiko.jp/v2/api/ts/segment/", int(m.group(1))),
                             "application/vnd.apple.mpegurl")
        m = re.fullmatch(r"/v2/api/ts/segment/(\d+)\.ts", path)
        if m:
            return self.send(STATE.media.segment(int(m.group(1))), "video/mp2t")
        m = re.fullmatch(r"/v2/static/station/logo/(\w+)/224x100\.png", path)
        if m:
            return self.send(base64.b64decode("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="), "image/png")
        return self.not_found()

    def radiko_stations_xml(self, area):
        items = "".join(
            "<station><id>%s</id><name>%s</name><ascii_name>%s</ascii_name><areafree>%s</areafree><timefree>%s</timefree>"
            "<logo>https://radiko.jp/v2/static/station/logo/%s/224x100.png</logo><area_id>%s</area_id></station>"
            % (sid, html.escape(name), sid, af, tf, sid, a)
            for sid, name, a, af, tf in RADIKO_STATIONS if a == area)
        return '<stations area_id="%s" area_name="%s">%s</stations>' % (area, RADIKO_AREAS[area][1].upper(), items)

    def radiko_programs(self, station_ids, days):
        out = []
        for sid in station_ids:
            station = next((s for s in RADIKO_STATIONS if s[0] == sid), None)
            if station is None:
                continue
            progs = []
            for day in days:
                d = datetime.datetime.strptime(day, "%Y%m%d")
                items = "".join(
                    '<prog id="%s%s" ft="%s" to="%s" ftl="%s" tol="%s" dur="3600"><title>%s</title><sub_title></sub_title>'
                    '<pfm>%s</pfm><desc>%s の番組です。</desc><info>&lt;p&gt;番組の詳しい情報&lt;/p&gt;</info><url>https://radiko.jp/#!/ts/%s/%s</url>'
                    '<img>https://radiko.jp/v2/static/station/logo/%s/224x100.png</img><ts_in_ng>%s</ts_in_ng><ts_out_ng>0</ts_out_ng></prog>'
                    % (sid, ft.strftime("%Y%m%d%H%M"), ft.strftime("%Y%m%d%H%M%S"), to.strftime("%Y%m%d%H%M%S"),
                       ft.strftime("%H%M"), to.strftime("%H%M"), html.escape(title), html.escape(pfm), html.escape(title),
                       sid, ft.strftime("%Y%m%d%H%M%S"), sid, "0" if station[4] == "1" else "2")
                    for ft, to, title, pfm in day_programs(d, station[1]))
                progs.append("<progs><date>%s</date>%s</progs>" % (day, items))
            out.append('<station id="%s"><name>%s</name>%s</station>' % (sid, html.escape(station[1]), "".join(progs)))
        return "<radiko><ttl>1800</ttl><srvtime>%d</srvtime><stations>%s</stations></radiko>" % (time.time(), "".join(out))

    def radiko_auth1(self):
        token = secrets.token_hex(16)
        length = 16
        offset = random.randrange(0, len(STATE.key) - length)
        premium = self.cookies().get("radiko_session") in STATE.sessions
        with STATE.lock:
            STATE.pending[token] = (offset, length, premium)
        return self.send("please send a part of key", headers={
            "X-Radiko-AuthToken": token, "X-Radiko-KeyOffset": str(offset), "X-Radiko-KeyLength": str(length)})

    def radiko_auth2(self):
        token = self.headers.get("X-Radiko-AuthToken", "")
        partial = self.headers.get("X-Radiko-Partialkey", "")
        with STATE.lock:
            pending = STATE.pending.pop(token, None)
        if pending is None:
            return self.send("unknown token", status=401)
        offset, length, premium = pending
        if partial != base64.b64encode(STATE.key[offset:offset + length]).decode():
            return self.send("wrong key", status=401)
        with STATE.lock:
            STATE.tokens[token] = premium
        name, ascii_name = RADIKO_AREAS[RADIKO_OWN_AREA]
        return self.send("%s,%s,%s\r\n" % (RADIKO_OWN_AREA, name, ascii_name))

    def radiko_live(self, areafree, sid, path):
        if path.endswith(".ts"):
            return self.send(STATE.media.segment(int(path.rsplit("/", 1)[1][:-3])), "video/mp2t")
        premium = self.radiko_token()
        station = next((s for s in RADIKO_STATIONS if s[0] == sid), None)
        if premium is None or station is None:
            return self.send("forbidden", status=403)
        if station[2] != RADIKO_OWN_AREA and not (premium and areafree == "1" and station[3] == "1"):
            return self.send("out of area", status=403)
        return self.hls(path, "/live/%s/%s/" % (areafree, sid))

    def radiko_timefree(self, q):
        premium = self.radiko_token()
        station = next((s for s in RADIKO_STATIONS if s[0] == q.get("station_id")), None)
        if premium is None:
            return self.send("forbidden", status=403)
        try:
            ft = datetime.datetime.strptime(q.get("ft", ""), "%Y%m%d%H%M%S")
            to = datetime.datetime.strptime(q.get("to", ""), "%Y%m%d%H%M%S")
        except ValueError:
            return self.send("bad time", status=400)
        if station is None or station[4] != "1" or to <= ft or to > datetime.datetime.now():
            return self.send("not available", status=400)
        if station[2] != RADIKO_OWN_AREA and not premium:
            return self.send("out of area", status=403)
        seconds = int((to - ft).total_seconds())
        return self.send("#EXTM3U\n#EXT-X-VERSION:3\n#EXT-X-STREAM-INF:PROGRAM-ID=1,BANDWIDTH=52973,CODECS=\"mp4a.40.2\"\n"
                         "https://radiko.jp/v2/api/ts/chunklist/%d.m3u8\n" % seconds, "application/vnd.apple.mpegurl")

    # -- NHK -----------------------------------------------------------------------------------

    def nhk_config(self, path):
        if path.startswith("/radioondemand/"):
            return self.nhk_ondemand(path)
        if path != "/radio/config/config_web.xml":
            return self.not_found()
        items = "".join(
            "<data><area>%s</area><areajp>%s</areajp><apikey>radio-server</apikey><areakey>%s</areakey>"
            "<r1hls><![CDATA[https://radio-stream.nhk.jp/hls/live/%s/r1/master.m3u8]]></r1hls>"
            "<r2hls><![CDATA[https://radio-stream.nhk.jp/hls/live/%s/r2/master.m3u8]]></r2hls>"
            "<fmhls><![CDATA[https://radio-stream.nhk.jp/hls/live/%s/fm/master.m3u8]]></fmhls></data>"
            % (area, area, key, area, area, area) for area, key in NHK_AREAS.items())
        return self.send_xml("<radiru_config><stream_url>%s</stream_url></radiru_config>" % items)

    def nhk_stream(self, path):
        m = re.fullmatch(r"/hls/vod/(\d+)/(\d+)/(index\.m3u8|\d+\.ts)", path)
        if m and any(p[0] == m.group(1) for p in NHK_ONDEMAND):
            return self.vod(path, "https://radio-stream.nhk.jp/hls/vod/%s/%s/" % (m.group(1), m.group(2)), 60)
        m = re.fullmatch(r"/hls/live/(\w+)/(r1|r2|fm)/.*", path)
        if not m or m.group(1) not in NHK_AREAS:
            return self.not_found()
        return self.hls(path, "/hls/live/%s/%s/" % (m.group(1), m.group(2)))

    def nhk_ondemand_item(self, site_id, name, day):
        return {"site_id": site_id, "program_name": name, "corner_id": "01", "corner_name": "", "media_code": "05",
                "onair_date": day.strftime("%Y年%-m月%-d日") + "放送", "open_time": day.strftime("%Y-%m-%dT%H:%M:%S"),
                "close_time": (day + datetime.timedelta(days=7)).strftime("%Y-%m-%dT%H:%M:%S"),
                "detail_json": "https://www.nhk.or.jp/radioondemand/json/%s/bangumi_%s_01.json" % (site_id, site_id),
                "link_url": "https://www.nhk.or.jp/radio/ondemand/detail.html?p=%s_01" % site_id,
                "thumbnail_p": "", "thumbnail_c": ""}

    def nhk_ondemand(self, path):
        today = datetime.datetime.combine(datetime.date.today(), datetime.time(21))
        if path == "/radioondemand/json/index_v3/index.json":
            return self.send_json({"data_list": [self.nhk_ondemand_item(i, n, today - datetime.timedelta(days=1)) for i, n, g in NHK_ONDEMAND]})
        if path == "/radioondemand/json/index_v3/index_housoubi.json":
            days = [today - datetime.timedelta(days=d) for d in range(1, 4)]
            return self.send_json({"onair_date_list": [
                {"onair_date": d.strftime("%Y%m%d"), "data_list": [self.nhk_ondemand_item(i, n, d) for i, n, g in NHK_ONDEMAND]} for d in days]})
        if path == "/radioondemand/json/index_v3/index_genre.json":
            return self.send_json({"genre_list": [
                {"genre": g, "data_list": [self.nhk_ondemand_item(i, n, today - datetime.timedelta(days=1)) for i, n, pg in NHK_ONDEMAND if pg == g]}
                for g in NHK_GENRES]})
        m = re.fullmatch(r"/radioondemand/json/(\d+)/bangumi_\d+_01\.json", path)
        program = next((p for p in NHK_ONDEMAND if m and p[0] == m.group(1)), None)
        if program is None:
            return self.not_found()
        days = [today - datetime.timedelta(days=d) for d in range(1, 3)]
        files = [{"seq": str(n + 1), "file_id": "%s_%d" % (program[0], n), "file_title": "%s %s" % (program[1], d.strftime("%m/%d")),
                  "file_title_sub": "", "file_name": "https://radio-stream.nhk.jp/hls/vod/%s/%d/index.m3u8" % (program[0], n),
                  "open_time": d.isoformat(), "close_time": (d + datetime.timedelta(days=7)).isoformat(),
                  "aa_vinfo4": "%s_%s" % (d.isoformat(), (d + datetime.timedelta(minutes=1)).isoformat()),
                  "onair_date": d.strftime("%Y年%-m月%-d日") + "(" + "月火水木金土日"[d.weekday()] + ")放送"} for n, d in enumerate(days)]
        return self.send_json({"main": {"site_id": program[0], "program_name": program[1], "media_code": "05",
                                        "official_url": "https://www.nhk.or.jp/radio/", "detail_list": [
                                            {"headline_id": "1", "headline": program[1] + "の放送", "headline_sub": "",
                                             "headline_image": "", "site_detail": "", "file_list": files}]}})

    def nhk_gogaku(self, path):
        if path == "/gogaku/":
            items = "".join('<li><dl><dt><a href="https://www2.nhk.or.jp/gogaku/%s/">%s</a></dt><dd></dd></dl></li>' % (lang, name)
                            for lang, name, progs in NHK_GOGAKU)
            return self.send('<html><body><div id="indexMainList"><ul>%s</ul></div></body></html>' % items, "text/html; charset=utf-8")
        m = re.fullmatch(r"/gogaku/(\w+)/", path)
        lang = next((l for l in NHK_GOGAKU if m and l[0] == m.group(1)), None)
        if lang:
            rows = "".join('<div class="programRow radio"><p class="thumbnail"><img src="https://www2.nhk.or.jp/gogaku/img/%s.png" /></p>'
                           '<a href="https://www2.nhk.or.jp/gogaku/mygogaku/streaming/%s/%s/">聴く</a><p class="title">%s</p>'
                           '<p class="text">%sの講座</p></div><!-- /programListBox -->' % (prog, lang[0], prog, title, title)
                           for prog, title in lang[2])
            return self.send("<html><body>%s</body></html>" % rows, "text/html; charset=utf-8")
        m = re.fullmatch(r"/gogaku/mygogaku/streaming/(\w+)/(\w+)/", path)
        if m:
            return self.send("<html><script>var player_settings = {lang:'%s',program:'%s',isLimited:'false'};</script></html>"
                             % m.groups(), "text/html; charset=utf-8")
        m = re.fullmatch(r"/gogaku/st/xml/(\w+)/(\w+)/listdataflv\.xml", path)
        if m:
            today = datetime.date.today()
            items = "".join('<music title="%s %d" hdate="%s放送分" kouza="%s" nendo="%d" active="%s" file="%s-%s-%s.mp4" />'
                            % (m.group(2), n, (today - datetime.timedelta(days=n)).strftime("%-m月%-d日"), m.group(2), today.year,
                               "0" if n == 3 else "1", m.group(1), m.group(2), (today - datetime.timedelta(days=n)).strftime("%Y%m%d"))
                            for n in range(4))
            return self.send_xml("<musicdata>%s</musicdata>" % items)
        return self.not_found()

    def nhk_gogaku_stream(self, path):
        m = re.fullmatch(r"/i/gogaku-stream/(?:mp4|r)/([\w.-]+)/(master\.m3u8|\d+\.ts)", path)
        if not m:
            return self.not_found()
        return self.vod(path, "https://nhks-vh.akamaihd.net/i/gogaku-stream/mp4/%s/" % m.group(1), 30)

    def vod(self, path, base, seconds):
        """A finished programme as VOD HLS: base + master.m3u8 and base + N.ts."""
        if path.endswith(".ts"):
            return self.send(STATE.media.segment(int(path.rsplit("/", 1)[1][:-3])), "video/mp2t")
        return self.send(STATE.media.vod_playlist(base, seconds), "application/vnd.apple.mpegurl")

    def nhk_api(self, path):
        m = re.fullmatch(r"/r2/pg/list/4/(\d+)/(n1|n2|n3)/(\d{4}-\d{2}-\d{2})\.json", path)
        if not m or not self.query().get("key"):
            return self.send_json({"error": {"code": 1, "message": "invalid request"}}, 400)
        area_key, service, day = m.groups()
        name = next(n for s, n in NHK_CHANNELS.values() if s == service)
        d = datetime.datetime.strptime(day, "%Y-%m-%d")
        programs = [{"id": "%s%s" % (service, ft.strftime("%Y%m%d%H")), "area": {"id": area_key},
                     "service": {"id": service, "name": name}, "start_time": ft.isoformat(), "end_time": to.isoformat(),
                     "title": title, "subtitle": title + "の内容", "content": "<p>%s</p>" % title, "act": pfm,
                     "url": {"pc": "https://www.nhk.or.jp/radio/%s/" % service},
                     "images": {"thumbnail_m": {"url": "https://www.nhk.or.jp/radio/images/%s.png" % service}}}
                    for ft, to, title, pfm in day_programs(d, name, 0)]
        return self.send_json({"list": {service: programs}})

    # -- ListenRadio, A&G ----------------------------------------------------------------------

    def listenradio(self, path):
        if path == "/service/channel.aspx":
            return self.send_json({"Root": {"Channel": [
                {"ChannelId": cid, "ChannelName": name, "ChannelDetail": name, "ChannelImage": "", "ChannelType": "1",
                 "ChannelRtmp": "", "ChannelHls": "http://listenradio.jp/live/%s/playlist.m3u8" % cid, "ChannelHds": "",
                 "AdFlg": "0", "PublisherId": "1", "ChannelLogo": ""} for cid, name in LISTENRADIO_CHANNELS]}})
        if path == "/service/schedule.aspx":
            cid = self.query().get("channelid")
            channel = next((c for c in LISTENRADIO_CHANNELS if c[0] == cid), None)
            if channel is None:
                return self.send_json({"Root": {}})
            today = datetime.datetime.now()
            progs = []
            for d in (-1, 0):
                for ft, to, title, pfm in day_programs(today + datetime.timedelta(days=d), channel[1]):
                    progs.append({"ProgramScheduleId": ft.strftime("%Y%m%d%H"), "StationId": cid, "StationName": channel[1],
                                  "ProgramId": ft.strftime("%H"), "ProgramName": title, "ProgramSummary": pfm,
                                  "StartDate": ft.strftime("%Y%m%d%H%M"), "EndDate": to.strftime("%Y%m%d%H%M")})
            return self.send_json({"Root": {"ProgramSchedule": progs}})
        m = re.fullmatch(r"/live/(\d+)/.*", path)
        if m and any(c[0] == m.group(1) for c in LISTENRADIO_CHANNELS):
            return self.hls(path, "/live/%s/" % m.group(1))
        return self.not_found()

    def ag_stream(self, path):
        if path.startswith("/agqr10/"):
            return self.hls(path, "/agqr10/")
        return self.not_found()

    def ag_timetable(self, path):
        if path != "/qr/agdailyprogram/":
            return self.not_found()
        day = datetime.datetime.strptime(self.query().get("date", datetime.date.today().strftime("%Y%m%d")), "%Y%m%d")
        articles = "".join(
            '<article class="dailyProgram-itemBox"><div class="dailyProgram-itemHeader"><h3>%s – %s</h3></div>'
            '<div class="dailyProgram-itemBody"><div class="dailyProgram-itemDetail">'
            '<p class="dailyProgram-itemTitle"><a href="#">%s</a></p><p class="dailyProgram-itemPersonality">%s</p>'
            '<div class="dailyProgram-itemDescription">%sの放送です。</div></div></div></article>'
            % ("%02d:00" % i, "%02d:00" % (i + 1), html.escape(title), html.escape(pfm), html.escape(title))
            for i, (ft, to, title, pfm) in enumerate(day_programs(day, "超A&G+", 0)))
        return self.send("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>%s</body></html>" % articles,
                         "text/html; charset=utf-8")

    # -- JCBA and the community stations --------------------------------------------------------

    def station_lists(self, path):
        if path == "/radio/jcban.json":
            return self.send_json([{"Id": sid, "Name": name, "Area": area, "Logo": "", "StreamUrl": "",
                                    "Link": "https://stations.example/%s/" % sid} for sid, name, area in JCBA_STATIONS])
        if path == "/files/cyvimex/radio/communityfm.json":
            return self.send_json([{"Id": sid, "Name": name, "Area": area, "Logo": "", "Link": "",
                                    "StreamUrl": "http://stations.example/stream/%s" % sid, "canPlay": "1"}
                                   for sid, name, area in COMMUNITY_STATIONS])
        m = re.fullmatch(r"/stream/(\w+)", path)
        if m and any(s[0] == m.group(1) for s in COMMUNITY_STATIONS):
            return self.stream_mp3()
        return self.not_found()

    def jcba_hls(self, path):
        m = re.fullmatch(r"/musicbird/(\w+)\.stream/.*", path)
        if not m or not any(s[0] == m.group(1) for s in JCBA_STATIONS):
            return self.not_found()
        return self.hls(path, "/musicbird/%s.stream/" % m.group(1))

    def jcba_api(self, path):
        if path == "/api/v1/select_stream":
            station = self.query().get("station")
            if not any(s[0] == station for s in JCBA_STATIONS):
                return self.send_json({"code": "404", "message": "station not found"})
            token = secrets.token_hex(16)
            with STATE.lock:
                STATE.jcba_tokens[token] = station
            return self.send_json({"code": "200", "location": "wss://api.radimo.smen.biz/socket", "token": token})
        if path == "/socket" and self.headers.get("Upgrade", "").lower() == "websocket":
            return self.jcba_socket()
        return self.not_found()

    def jcba_socket(self):
        """WebSocket (RFC 6455): the first text message is the token; Ogg Opus audio follows in
        binary messages, in real time, until either side closes."""
        accept = base64.b64encode(hashlib.sha1((self.headers["Sec-WebSocket-Key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")
                                               .encode()).digest()).decode()
        self.send_response(101)
        self.send_header("Upgrade", "websocket")
        self.send_header("Connection", "Upgrade")
        self.send_header("Sec-WebSocket-Accept", accept)
        if "listener.fmplapla.com" in self.headers.get("Sec-WebSocket-Protocol", ""):
            self.send_header("Sec-WebSocket-Protocol", "listener.fmplapla.com")
        self.end_headers()
        self.close_connection = True
        opcode, payload = self.ws_read()
        with STATE.lock:
            station = STATE.jcba_tokens.pop(payload.decode("utf-8", "replace"), None) if opcode == 1 else None
        if station is None:
            return self.ws_send(8, struct.pack(">H", 1008))
        closed = threading.Event()

        def reader():
            while not closed.is_set():
                op, _ = self.ws_read()
                if op in (None, 8):
                    closed.set()
        threading.Thread(target=reader, daemon=True).start()
        data, rate = STATE.media.opus, len(STATE.media.opus) / OPUS_SECONDS
        pos, start = 0, time.time()
        try:
            while not closed.is_set() and pos < len(data):
                if pos - (time.time() - start) * rate > 2 * rate:
                    time.sleep(0.1)
                    continue
                chunk = data[pos:pos + 2048]
                self.ws_send(2, chunk)
                pos += len(chunk)
            self.ws_send(8, struct.pack(">H", 1000))
        except (BrokenPipeError, ConnectionResetError, ssl.SSLError, OSError):
            pass
        closed.set()

    def ws_read(self):
        try:
            head = self.rfile.read(2)
            if len(head) < 2:
                return None, b""
            opcode, n = head[0] & 0x0F, head[1] & 0x7F
            if n == 126:
                n, = struct.unpack(">H", self.rfile.read(2))
            elif n == 127:
                n, = struct.unpack(">Q", self.rfile.read(8))
            mask = self.rfile.read(4) if head[1] & 0x80 else b"\0\0\0\0"
            payload = bytes(b ^ mask[i % 4] for i, b in enumerate(self.rfile.read(n)))
            return opcode, payload
        except (OSError, ssl.SSLError, struct.error):
            return None, b""

    def ws_send(self, opcode, payload):
        n = len(payload)
        head = bytes([0x80 | opcode]) + (bytes([n]) if n < 126 else struct.pack(">BH", 126, n) if n < 65536
                                          else struct.pack(">BQ", 127, n))
        self.wfile.write(head + payload)
        self.wfile.flush()

    # -- SHOUTcast ------------------------------------------------------------------------------

    def shoutcast_yp(self, path):
        q = self.query()
        station = next((s for s in SHOUTCAST_STATIONS if s[0] == q.get("id")), None)
        if path == "/sbin/tunein-station.xspf":
            track = ("<track><location>http://yp.shoutcast.com/stream/%s</location><title>%s</title></track>"
                     % (station[0], html.escape(station[1]))) if station else ""
            return self.send('<?xml version="1.0" encoding="UTF-8"?><playlist version="1" xmlns="http://xspf.org/ns/0/">'
                             "<title>%s</title><trackList>%s</trackList></playlist>"
                             % (html.escape(station[1]) if station else "", track), "application/xspf+xml")
        if path == "/sbin/tunein-station.m3u" and station:
            return self.send("#EXTM3U\n#EXTINF:-1,%s\nhttp://yp.shoutcast.com/stream/%s\n" % (station[1], station[0]), "audio/x-mpegurl")
        m = re.fullmatch(r"/stream/(\d+)", path)
        if m and any(s[0] == m.group(1) for s in SHOUTCAST_STATIONS):
            return self.stream_mp3()
        return self.not_found()

    def shoutcast_api(self, path):
        q = self.query()
        if not q.get("k"):
            return self.send("<response><statusCode>400</statusCode></response>", "text/xml", 400)
        if path == "/genre/primary":
            items = "".join('<genre name="%s" id="%s" parentid="0" haschildren="%s"/>' % (n, i, str(bool(c)).lower())
                            for i, n, c in SHOUTCAST_GENRES)
        elif path == "/genre/secondary":
            children = next((c for i, n, c in SHOUTCAST_GENRES if i == q.get("parentid")), [])
            items = "".join('<genre name="%s" id="%s" parentid="%s" haschildren="false"/>' % (n, i, q.get("parentid"))
                            for i, n in children)
        elif path == "/legacy/genresearch":
            genre = q.get("genre", "")
            names = {genre} | {n for i, gn, c in SHOUTCAST_GENRES if gn == genre for ci, n in c}
            stations = "".join('<station name="%s" mt="audio/mpeg" id="%s" br="64" genre="%s" lc="1"/>' % (html.escape(n), i, g)
                               for i, n, g in SHOUTCAST_STATIONS if g in names)
            return self.send('<?xml version="1.0" encoding="UTF-8"?><stationlist><tunein base="/sbin/tunein-station.pls" '
                             'base-m3u="/sbin/tunein-station.m3u" base-xspf="/sbin/tunein-station.xspf"/>%s</stationlist>'
                             % stations, "text/xml; charset=utf-8")
        else:
            return self.not_found()
        return self.send('<?xml version="1.0" encoding="UTF-8"?><response><statusCode>200</statusCode><statusText>Ok</statusText>'
                         '<data><genrelist>%s</genrelist></data></response>' % items, "text/xml; charset=utf-8")


class Server(socketserver.ThreadingMixIn, http.server.HTTPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    global STATE
    p = argparse.ArgumentParser()
    p.add_argument("--dir")
    p.add_argument("--cert")
    p.add_argument("--key")
    p.add_argument("--ports", default="80,443,8000,8200,8551")
    p.add_argument("--print-hosts", action="store_true")
    args = p.parse_args()
    if args.print_hosts:
        print(" ".join(HOSTS))
        return
    STATE = State(args.dir)
    servers = []
    for port in (int(x) for x in args.ports.split(",")):
        server = Server(("127.0.0.1", port), Handler)
        if port == 443:
            context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
            context.load_cert_chain(args.cert, args.key)
            # WebSocket4Net offers only the framework's default protocols (TLS 1.0) for wss.
            context.minimum_version = ssl.TLSVersion.TLSv1
            context.set_ciphers("DEFAULT:@SECLEVEL=0")
            server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
        servers.append(server)
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print("radio-server ready", flush=True)
    threading.Event().wait()


if __name__ == "__main__":
    main()
