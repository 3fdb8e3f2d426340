using System;
using Ixmeno.ObjectText;

namespace Ixmeno.ObjectText
{
    // A token is a location in code that can't be divided further
    // (at least not when the OT is being parsed)
    // It must have a readonly text and position.
    public readonly struct OTToken : IEquatable<OTToken>
    {
        public static readonly OTToken Empty = new OTToken(string.Empty);

        // A null token means end-of-file, and an empty token means empty OT.
        public static readonly OTToken EndOfFile = default;
        public bool IsEndOfFile => _text == null;

        private readonly string _text;
        /// <summary>
        /// Callers never receive null, even at end-of-file.
        /// </summary>
        public string Text => _text ?? string.Empty;

        private readonly LineCharPosition _pos;
        public LineCharPosition Position => _pos;

        public OTToken(string text)
        {
            _text = text;
            _pos = default;
        }

        public OTToken(string text, LineCharPosition pos)
        {
            _text = text;
            _pos = pos;
        }

        // Overrides + IEquatable implementation
        public override bool Equals(object? obj) => obj is OTToken token && Equals(token);
        /// <summary>
        /// Equality compares Text, which maps null to empty, so an end-of-file token equals an
        /// empty token at the same position; use IsEndOfFile to tell them apart.
        /// </summary>
        public bool Equals(OTToken token) => Text == token.Text && Position == token.Position;

        public override int GetHashCode()
        {
            int hash = 17;
            // Hashes Text rather than _text so that tokens which compare equal also hash equally;
            // overflow wraps, since arithmetic is unchecked by default.
            hash = hash * 23 + Text.GetHashCode();
            hash = hash * 23 + Position.GetHashCode();
            return hash;
        }

        public override string ToString() => $"{(IsEndOfFile ? "EOF" : StringTools.FormatString(Text, true, true))},{Position}";

        // Equality operators
        public static bool operator ==(OTToken token1, OTToken token2) => token1.Equals(token2);
        public static bool operator !=(OTToken token1, OTToken token2) => !token1.Equals(token2);
    }
}
