// Stand-in for the GARDEVEL FLV extract library (not served here): FLVFile splits the audio and
// video streams out of an FLV file with the members Program.ConvertM4a calls. AAC audio is
// written as ADTS (.aac), MP3 audio as raw frames (.mp3), H.264 video as an Annex B stream
// (.264). Other codecs are skipped with a warning. Rewriting the duration metadata of the FLV
// itself is not supported here.
using System;
using System.Collections.Generic;
using System.IO;

namespace GARDEVEL
{
    public struct FractionUInt32
    {
        public uint N;
        public uint D;

        public FractionUInt32(uint n, uint d)
        {
            uint g = Gcd(n, d);
            N = g == 0 ? n : n / g;
            D = g == 0 ? d : d / g;
        }

        private static uint Gcd(uint a, uint b)
        {
            while (b != 0) { uint t = a % b; a = b; b = t; }
            return a;
        }

        public double ToDouble()
        {
            return (double)N / D;
        }

        public override string ToString()
        {
            return ToDouble().ToString("0.###") + " (" + N + "/" + D + ")";
        }
    }

    public class FLVFile : IDisposable
    {
        private readonly string inputPath;
        private FileStream fs;
        private readonly List<string> warnings = new List<string>();
        private readonly List<uint> videoTimeStamps = new List<uint>();

        public string OutputDirectory { get; set; }
        public FractionUInt32? TrueFrameRate { get; private set; }
        public FractionUInt32? AverageFrameRate { get; private set; }

        public string[] Warnings
        {
            get { return warnings.ToArray(); }
        }

        public FLVFile(string path)
        {
            inputPath = path;
            OutputDirectory = System.IO.Path.GetDirectoryName(path);
            fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public void ExtractStreams(bool extractAudio, bool extractVideo, bool fixDurationMetadata, OverwriteDelegate overwrite)
        {
            if (fixDurationMetadata) warnings.Add("Fixing the duration metadata is not supported.");
            byte[] header = ReadBytes(9);
            if (header[0] != 'F' || header[1] != 'L' || header[2] != 'V') throw new InvalidDataException("Not an FLV file.");
            fs.Seek(ToUInt32(header, 5), SeekOrigin.Begin);

            string baseName = System.IO.Path.Combine(OutputDirectory, System.IO.Path.GetFileNameWithoutExtension(inputPath));
            IAudioWriter audio = null;
            IVideoWriter video = null;
            bool audioSkipped = !extractAudio, videoSkipped = !extractVideo;
            try
            {
                while (fs.Length - fs.Position >= 15)
                {
                    fs.Seek(4, SeekOrigin.Current); // previous tag size
                    byte[] tagHeader = ReadBytes(11);
                    int type = tagHeader[0] & 0x1F;
                    int size = (tagHeader[1] << 16) | (tagHeader[2] << 8) | tagHeader[3];
                    uint timeStamp = (uint)((tagHeader[7] << 24) | (tagHeader[4] << 16) | (tagHeader[5] << 8) | tagHeader[6]);
                    if (fs.Length - fs.Position < size) { warnings.Add("The last tag is cut short."); break; }
                    byte[] data = ReadBytes(size);
                    if (type == 8 && !audioSkipped && size > 0)
                    {
                        if (audio == null)
                        {
                            int format = data[0] >> 4;
                            string path = format == 10 ? baseName + ".aac" : format == 2 ? baseName + ".mp3" : null;
                            if (path == null) { warnings.Add("Audio codec " + format + " is not supported."); audioSkipped = true; continue; }
                            if (File.Exists(path) && !overwrite(path)) { audioSkipped = true; continue; }
                            audio = format == 10 ? (IAudioWriter)new AACWriter(path) : new MP3Writer(path);
                        }
                        audio.WriteChunk(data, timeStamp);
                    }
                    else if (type == 9 && size > 0)
                    {
                        if ((data[0] >> 4) != 5) videoTimeStamps.Add(timeStamp); // not a command frame
                        if (videoSkipped) continue;
                        if (video == null)
                        {
                            int codec = data[0] & 0x0F;
                            if (codec != 7) { warnings.Add("Video codec " + codec + " is not supported."); videoSkipped = true; continue; }
                            string path = baseName + ".264";
                            if (File.Exists(path) && !overwrite(path)) { videoSkipped = true; continue; }
                            video = new AVCWriter(path);
                        }
                        video.WriteChunk(data, timeStamp, data[0] >> 4);
                    }
                }
                CalculateFrameRates();
            }
            finally
            {
                if (audio != null) audio.Finish();
                if (video != null) video.Finish(AverageFrameRate ?? new FractionUInt32(25, 1));
            }
        }

        /// <summary>
        /// The true rate is set when every frame interval is the same; the average rate comes from
        /// the first and last time stamps (milliseconds).
        /// </summary>
        private void CalculateFrameRates()
        {
            if (videoTimeStamps.Count < 2) return;
            uint first = videoTimeStamps[0], last = videoTimeStamps[videoTimeStamps.Count - 1];
            if (last > first) AverageFrameRate = new FractionUInt32((uint)(videoTimeStamps.Count - 1) * 1000, last - first);
            uint step = videoTimeStamps[1] - videoTimeStamps[0];
            bool constant = step > 0;
            for (int i = 2; i < videoTimeStamps.Count && constant; i++)
            {
                constant = videoTimeStamps[i] - videoTimeStamps[i - 1] == step;
            }
            if (constant) TrueFrameRate = new FractionUInt32(1000, step);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int n = fs.Read(buffer, offset, count - offset);
                if (n == 0) throw new EndOfStreamException();
                offset += n;
            }
            return buffer;
        }

        private static uint ToUInt32(byte[] b, int offset)
        {
            return (uint)((b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3]);
        }

        public void Dispose()
        {
            if (fs != null)
            {
                fs.Dispose();
                fs = null;
            }
        }
    }

    /// <summary>
    /// AAC audio tags to an ADTS stream: the AudioSpecificConfig of the sequence header gives the
    /// profile, sample rate index and channels of each frame's 7-byte header.
    /// </summary>
    class AACWriter : IAudioWriter
    {
        private readonly FileStream fs;
        private int objectType, sampleRateIndex, channelConfig;
        private bool haveConfig;

        public string Path { get; private set; }

        public AACWriter(string path)
        {
            Path = path;
            fs = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public void WriteChunk(byte[] chunk, uint timeStamp)
        {
            if (chunk.Length < 2) return;
            if (chunk[1] == 0)
            {
                objectType = chunk[2] >> 3;
                sampleRateIndex = ((chunk[2] & 0x07) << 1) | (chunk[3] >> 7);
                channelConfig = (chunk[3] >> 3) & 0x0F;
                haveConfig = true;
                return;
            }
            if (!haveConfig) return;
            int length = chunk.Length - 2 + 7;
            byte[] header =
            {
                0xFF, 0xF1,
                (byte)(((objectType - 1) << 6) | (sampleRateIndex << 2) | (channelConfig >> 2)),
                (byte)(((channelConfig & 3) << 6) | (length >> 11)),
                (byte)((length >> 3) & 0xFF),
                (byte)(((length & 7) << 5) | 0x1F),
                0xFC
            };
            fs.Write(header, 0, header.Length);
            fs.Write(chunk, 2, chunk.Length - 2);
        }

        public void Finish()
        {
            fs.Dispose();
        }
    }

    /// <summary>
    /// MP3 audio tags hold whole MP3 frames after the one-byte tag header.
    /// </summary>
    class MP3Writer : IAudioWriter
    {
        private readonly FileStream fs;

        public string Path { get; private set; }

        public MP3Writer(string path)
        {
            Path = path;
            fs = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public void WriteChunk(byte[] chunk, uint timeStamp)
        {
            fs.Write(chunk, 1, chunk.Length - 1);
        }

        public void Finish()
        {
            fs.Dispose();
        }
    }

    /// <summary>
    /// H.264 video tags to an Annex B stream: SPS and PPS from the decoder configuration record,
    /// then each length-prefixed NAL unit with a start code.
    /// </summary>
    class AVCWriter : IVideoWriter
    {
        private static readonly byte[] startCode = { 0, 0, 0, 1 };
        private readonly FileStream fs;
        private int nalLengthSize = 4;

        public string Path { get; private set; }

        public AVCWriter(string path)
        {
            Path = path;
            fs = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public void WriteChunk(byte[] chunk, uint timeStamp, int frameType)
        {
            if (chunk.Length < 5) return;
            int offset = 5; // codec byte, packet type, composition time
            if (chunk[1] == 0)
            {
                nalLengthSize = (chunk[offset + 4] & 0x03) + 1;
                int pos = offset + 5;
                int spsCount = chunk[pos++] & 0x1F;
                for (int i = 0; i < spsCount; i++) pos = WriteParameterSet(chunk, pos);
                int ppsCount = chunk[pos++];
                for (int i = 0; i < ppsCount; i++) pos = WriteParameterSet(chunk, pos);
            }
            else if (chunk[1] == 1)
            {
                int pos = offset;
                while (pos + nalLengthSize <= chunk.Length)
                {
                    int length = 0;
                    for (int i = 0; i < nalLengthSize; i++) length = (length << 8) | chunk[pos + i];
                    pos += nalLengthSize;
                    if (length <= 0 || pos + length > chunk.Length) break;
                    fs.Write(startCode, 0, startCode.Length);
                    fs.Write(chunk, pos, length);
                    pos += length;
                }
            }
        }

        private int WriteParameterSet(byte[] chunk, int pos)
        {
            int length = (chunk[pos] << 8) | chunk[pos + 1];
            fs.Write(startCode, 0, startCode.Length);
            fs.Write(chunk, pos + 2, length);
            return pos + 2 + length;
        }

        public void Finish(FractionUInt32 averageFrameRate)
        {
            fs.Dispose();
        }
    }
}
