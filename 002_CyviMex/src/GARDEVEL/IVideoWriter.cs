/*
 * Sink for timestamped, frame-typed video chunks, finished with the average frame rate.
 */
using System.Drawing.Imaging;

namespace GARDEVEL {
  interface IVideoWriter {

    void WriteChunk(byte[] chunk, uint timeStamp, int frameType);
    void Finish(FractionUInt32 averageFrameRate);
    string Path { get; }

  }

}
