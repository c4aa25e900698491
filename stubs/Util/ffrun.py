# Shared by the stand-ins in this folder (ffmpeg.exe, mencoder.exe, mp4creator.exe, HandBrakeCLI.exe), which stand
# in for the Windows programs that Bus.Tools.VideoEncoder runs from <DomainPath>Util\. They do the work with
# Debian's ffmpeg / ffprobe; this module probes media files and runs ffmpeg while reporting its progress.
import json
import os
import subprocess
import sys
import time

FFMPEG = os.environ.get("STANDIN_FFMPEG", "/usr/bin/ffmpeg")
FFPROBE = os.environ.get("STANDIN_FFPROBE", "/usr/bin/ffprobe")


def winpath(p):
    """The callers are Windows programs: a backslash in a path is a folder separator."""
    return p.replace("\\", "/")


def probe(path):
    """ffprobe's format and streams of a file; raises RuntimeError with ffprobe's message when it is no media."""
    r = subprocess.run([FFPROBE, "-v", "error", "-show_format", "-show_streams", "-of", "json", path],
                       stdin=subprocess.DEVNULL, stdout=subprocess.PIPE, stderr=subprocess.PIPE, text=True)
    info = json.loads(r.stdout or "{}") if r.returncode == 0 else {}
    if "format" not in info:
        raise RuntimeError((r.stderr.strip() or "%s: Invalid data found when processing input" % path))
    return info


def stream(info, kind):
    """The first stream of a kind ("video" or "audio"), or None."""
    for s in info.get("streams", []):
        if s.get("codec_type") == kind and not s.get("disposition", {}).get("attached_pic"):
            return s
    return None


def duration(info):
    try:
        return float(info["format"].get("duration", 0))
    except (TypeError, ValueError):
        return 0.0


def rate(text):
    """ffprobe's "25/1" as a number."""
    try:
        n, d = (text or "0/1").split("/")
        return float(n) / float(d) if float(d) else 0.0
    except ValueError:
        return 0.0


def run(args, on_progress=None):
    """Runs ffmpeg with the given arguments (inputs, options, output); calls on_progress(seconds done, frames,
    bytes written, seconds elapsed) as it goes. Returns ffmpeg's exit code; its errors go to stderr."""
    cmd = [FFMPEG, "-nostdin", "-hide_banner", "-loglevel", "error", "-y"] + args
    if on_progress is None:
        return subprocess.call(cmd, stdin=subprocess.DEVNULL)
    cmd[1:1] = ["-progress", "pipe:1", "-stats_period", "0.1"]
    start = time.time()
    p = subprocess.Popen(cmd, stdin=subprocess.DEVNULL, stdout=subprocess.PIPE, text=True)
    vals = {}
    for line in p.stdout:
        k, _, v = line.strip().partition("=")
        vals[k] = v
        if k == "progress":
            try:
                done = int(vals.get("out_time_us", "0")) / 1e6
            except ValueError:
                done = 0.0
            frames = int(vals.get("frame", "0") or 0)
            size = int(vals.get("total_size", "0")) if vals.get("total_size", "N/A").isdigit() else 0
            on_progress(max(done, 0.0), frames, size, time.time() - start)
    return p.wait()


def fail(msg, code=1):
    print(msg, file=sys.stderr, flush=True)
    sys.exit(code)
