/*
 * Declares a callback that takes a destination path and returns yes or no.
 */
namespace GARDEVEL {
    public delegate bool OverwriteDelegate(string destPath);
}
