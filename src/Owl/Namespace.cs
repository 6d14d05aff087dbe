/*
 * Pairs a short prefix with a full Uri; the string constructor parses through Uri, which throws on
 * malformed text.
 */
using System;

namespace MELNORA.Owl
{
    public class NameSpace
    {
        public NameSpace(string shortName, Uri uri)
        {
            ShortName = shortName;
            Uri = uri;
        }
        public NameSpace(string shortName, string uri) : this(shortName, new Uri(uri))
        {
        }
        public string ShortName;
        public Uri Uri;    
    }
}
