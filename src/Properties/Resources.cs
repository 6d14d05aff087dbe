/*
 * Reads each SKOS template as text from a resource embedded in the assembly, named
 * "MELNORA.Resources." followed by the property's name. Every read of a property opens and reads
 * the stream again, so nothing is cached between calls.
 */
using System.IO;

namespace MELNORA.Properties
{
    /// <summary>
    /// The SKOS templates that SkosWriter fills, each a text file in Resources/ embedded in the
    /// program.
    /// </summary>
    internal static class Resources
    {
        internal static string SKOS_templateHeader { get { return getText("SKOS_templateHeader"); } }
        internal static string SKOS_templateAnnotationProperties { get { return getText("SKOS_templateAnnotationProperties"); } }
        internal static string SKOS_templateObjectProperties { get { return getText("SKOS_templateObjectProperties"); } }
        internal static string SKOS_templateDataProperties { get { return getText("SKOS_templateDataProperties"); } }
        internal static string SKOS_templateClassesGeneral { get { return getText("SKOS_templateClassesGeneral"); } }
        internal static string SKOS_templateIndividualsHeader { get { return getText("SKOS_templateIndividualsHeader"); } }
        internal static string SKOS_templateConceptScheme { get { return getText("SKOS_templateConceptScheme"); } }

        private static string getText(string name)
        {
            // A name with no matching embedded resource gives a null stream, which the
            // StreamReader constructor rejects with an ArgumentNullException.
            using (StreamReader reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("MELNORA.Resources." + name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
