// Stand-in for the GARDEVEL FLV extract library (not served here), written from its one caller,
// Program.ConvertM4a: FLVFile writes the AAC audio of an FLV file as an ADTS stream (name.aac in
// OutputDirectory). Anything else (other audio codecs, video, fixing the duration metadata) is
// only reported in Warnings; the frame rates stay unset.
using System;
using System.Collections.Generic;
using System.IO;

namespace GARDEVEL
{
    public struct FractionUInt32
    {
        public uint N;
        public uint D;
    }

    public class FLVFile : IDisposable
    {
        private readonly string inputPath;
        private readonly List<string> warnings = new List<string>();
        private FileStream fs;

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
            OutputDirectory = Path.GetDirectoryName(path);
            fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public void ExtractStreams(bool extractAudio, bool extractVideo, bool fixDurationMetadata, OverwriteDelegate overwrite)
        {
            if (extractVideo) warnings.Add("Video is not extracted.");
            if (fixDurationMetadata) warnings.Add("The duration metadata is not fixed.");
            byte[] header = ReadBytes(9);
            if (header[0] != 'F' || header[1] != 'L' || header[2] != 'V') throw new InvalidDataException("Not an FLV file.");
            fs.Seek((header[5] << 24) | (header[6] << 16) | (header[7] << 8) | header[8], SeekOrigin.Begin);

            string aacPath = Path.Combine(OutputDirectory, Path.GetFileNameWithoutExtension(inputPath) + ".aac");
            bool audioSkipped = !extractAudio;
            AACWriter audio = null;
            try
            {
                while (fs.Length - fs.Position >= 15)
                {
                    fs.Seek(4, SeekOrigin.Current); // previous tag size
                    byte[] tagHeader = ReadBytes(11);
                    int size = (tagHeader[1] << 16) | (tagHeader[2] << 8) | tagHeader[3];
                    if (fs.Length - fs.Position < size) { warnings.Add("The last tag is cut short."); break; }
                    byte[] data = ReadBytes(size);
                    if ((tagHeader[0] & 0x1F) != 8 || size == 0 || audioSkipped) continue;
                    if (audio == null)
                    {
                        if (data[0] >> 4 != 10) { warnings.Add("Audio codec " + (data[0] >> 4) + " is not extracted."); audioSkipped = true; continue; }
                        if (File.Exists(aacPath) && !overwrite(aacPath)) { audioSkipped = true; continue; }
                        audio = new AACWriter(aacPath);
                    }
                    audio.WriteChunk(data, 0);
                }
            }
            finally
            {
                if (audio != null) audio.Finish();
            }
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
    /// AAC audio tags to ADTS: the sequence header's AudioSpecificConfig gives the profile, sample
    /// rate index and channels written in each frame's 7-byte header.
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
            if (chunk.Length < 2 || (chunk[1] == 0 && chunk.Length < 4)) return;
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
}
