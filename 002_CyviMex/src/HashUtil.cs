/// <summary>Computes a 32-bit FNV-1a hash value of a string.</summary>
sealed class HashUtil {

  /// <summary>
  /// Compute the FNV-1a hash value of a string.
  /// </summary>
  /// <param name="s">String to calculate hash code for</param>
  /// <returns>Hash code value (0 for null)</returns>
  internal static uint ComputeStringHash(string s) {
    uint hash = 0;
    if (s != null) {
      hash = 0x811c9dc5;
      for (int i = 0; i < s.Length; i++) {
        // Uses unchecked 32-bit multiplication, so the result wraps modulo 2^32.
        hash = (((uint)s[i]) ^ hash) * 0x1000193;
      }
    }
    return hash;
  } 

}
