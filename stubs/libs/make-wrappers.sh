#!/bin/sh
# Writes the programs the code starts from its libs\ folder (libs\ffmpeg.exe, ...) as small
# wrappers that run Debian's programs. Each wrapper turns the Windows path separators in its
# arguments into "/" (the code builds paths with "\"; Mono maps them itself under MONO_IOMAP, the
# programs it starts do not) and runs the program in a session of its own, as a program started
# without a console window on Windows gets no Ctrl+C from the console.
set -e
dir="$1"
mkdir -p "$dir"
wrap() {
  cat > "$dir/$1" <<WRAPPER
#!/bin/sh
for a; do shift; b=\$(printf '%s.' "\$a" | tr '\\\\' '/'); set -- "\$@" "\${b%.}"; done
exec setsid $2 "\$@"
WRAPPER
  chmod +x "$dir/$1"
}
wrap ffmpeg.exe ffmpeg
wrap ffmpeg64.exe ffmpeg
wrap ffprobe.exe ffprobe
wrap ffplay.exe ffplay
wrap rtmpdump.exe rtmpdump
wrap rtmpgw.exe rtmpgw
wrap streamlink.exe streamlink
wrap swfextract.exe "python3 \"$(cd "$dir" && pwd)/swfextract.py\""
