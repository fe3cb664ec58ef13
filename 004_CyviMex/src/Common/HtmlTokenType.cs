/*
 * Kinds of HTML tokens, from tag starts and ends and attribute parts to text, comments and end of
 * input.
 */
namespace CyviMex.Common {
    enum HtmlTokenType {
        OpeningTagStart,
        ClosingTagStart,
        TagEnd,
        EmptyTagEnd,
        EqualSign,
        Name,
        Atom,
        Text,
        Comment,
        EOF
    }
}
