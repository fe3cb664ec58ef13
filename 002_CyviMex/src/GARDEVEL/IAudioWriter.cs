/*
 * Contract for a sink that takes timestamped audio chunks, then finishes.
 */
namespace GARDEVEL {
  interface IAudioWriter {

    void WriteChunk(byte[] chunk, uint timeStamp);
    void Finish();
    string Path { get; }

  }

}
