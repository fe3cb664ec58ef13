/*
 * Turns a key and a value into one key-value string. Strings can be built with or without
 * encoding, and bool, int and long values have their own overloads.
 */
namespace CyviMex.Common
{
    public interface IKeyValuePairBuilder
    {
        string BuildKeyValuePair(string key, string value);

        string BuildKeyValuePairNoEncode(string key, string value);

        string BuildKeyValuePair(string key, bool value);

        string BuildKeyValuePair(string key, int value);

        string BuildKeyValuePair(string key, long value);
    }
}
