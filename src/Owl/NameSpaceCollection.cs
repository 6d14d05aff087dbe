using System;
using System.Collections.Generic;

namespace MELNORA.Owl
{
    /// <summary>
    /// The prefixes known for an ontology, and conversions between prefixed names, full URIs and
    /// the DOCTYPE entity form.
    /// </summary>
    public class NameSpaceCollection : List<NameSpace>
    {
        public void AddNameSpace(string shortName, string uri)
        {
            Add(new NameSpace(shortName, uri));
        }

        public Uri GetNameSpaceUri(string shortName)
        {
            NameSpace nameSpace = Find(ns => ns.ShortName == shortName);
            return nameSpace == null ? null : nameSpace.Uri;
        }

        public bool NameSpaceExistsForShortName(string shortName)
        {
            return GetNameSpaceUri(shortName) != null;
        }

        /// <summary>
        /// "http://www.w3.org/2004/02/skos/core#prefLabel" becomes "skos:prefLabel", taking the
        /// longest namespace the text starts with; text in no known namespace is returned as it is.
        /// </summary>
        public string ConvertToShortNameSpace(string longName)
        {
            NameSpace match = null;
            foreach (NameSpace ns in this)
            {
                if (longName.StartsWith(ns.Uri.AbsoluteUri) && (match == null || ns.Uri.AbsoluteUri.Length > match.Uri.AbsoluteUri.Length))
                {
                    match = ns;
                }
            }
            return match == null ? longName : match.ShortName + ":" + longName.Substring(match.Uri.AbsoluteUri.Length);
        }

        public string ConvertToShortNameSpace(Uri longName)
        {
            return ConvertToShortNameSpace(longName.AbsoluteUri);
        }

        /// <summary>
        /// "skos:prefLabel" becomes the full URI; a name whose prefix is not known is returned as it is.
        /// </summary>
        public string ConvertToLongNameSpace(string shortName)
        {
            NameSpace nameSpace = findByPrefix(shortName);
            return nameSpace == null ? shortName : nameSpace.Uri.AbsoluteUri + shortName.Substring(nameSpace.ShortName.Length + 1);
        }

        /// <summary>
        /// "ex:c1" becomes "&amp;ex;c1", an entity that the DOCTYPE declares; a name whose prefix
        /// is not known, a full URI among them, is returned as it is.
        /// </summary>
        public string ConvertShortNameToDocType(string shortName)
        {
            NameSpace nameSpace = findByPrefix(shortName);
            return nameSpace == null ? shortName : "&" + nameSpace.ShortName + ";" + shortName.Substring(nameSpace.ShortName.Length + 1);
        }

        private NameSpace findByPrefix(string shortName)
        {
            int colon = shortName.IndexOf(":");
            return colon < 0 ? null : Find(ns => ns.ShortName == shortName.Substring(0, colon));
        }
    }
}
