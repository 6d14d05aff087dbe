using System;
using System.Collections.Generic;
using System.Data;
using MELNORA.Owl.Skos;

namespace MELNORA.Owl.Skos
{
    /// <summary>
    /// Validates the OntologyDetails that have been set and also the SkosDetails and makes sure that everything is in the right order.  
    /// 
    /// Also, validates the SkosDetails.  For example we need to check that the SKOS fields have been mapped to the DataTable 
    /// correctly (i.e. no field is mapped more than once etc).  This is achieved by taking the Dictionary columnToSkosFieldMap and checking the 
    /// values (which are the Skos Field Name).
    /// 
    /// </summary>
    public class SkosValidator
    {
        private OntologyDetails ontologyDetails;
        private SkosDetails skosDetails;

        public SkosValidator(OntologyDetails ontologyDetails, SkosDetails skosDetails)
        {
            this.ontologyDetails = ontologyDetails;
            this.skosDetails = skosDetails;
        }

        /// <summary>
        /// Requires exactly one column mapped to skos:ID and at most one skos:prefLabel mapping per
        /// language tag. A duplicate prefLabel throws before the ID count is checked.
        /// </summary>
        public void ValidateExportFields()
        {
            int skosIdcount = 0;
            Dictionary<string, int> prefLabelCount = new Dictionary<string, int>();
            foreach (string skosField in skosDetails.ColumnToSkosFieldMap.Values)
            {
                if (skosField == "skos:ID")
                    skosIdcount++;
                // This is the text after the first '@', or "" when there is none. So two untagged
                // prefLabel mappings clash, but "skos:prefLabel" and "skos:prefLabel@en" do not.
                string lang = Utils.GetLanguageFromRdfLiteral(skosField);
                if (skosField.StartsWith("skos:prefLabel"))
                {
                    if (prefLabelCount.ContainsKey(lang))
                    {
                        throw new SkosValidationException("There is more than 1 mapping to " + skosField + ". There can be no more than one value of skos:prefLabel per language tag.");
                    }
                    else
                    {
                        prefLabelCount[lang] = 1;
                    }
                }
            }

            if (skosIdcount == 0)
            {
                throw new SkosValidationException("A column must be mapped to 'skos:ID'");
            }

            if (skosIdcount > 1)
            {
                throw new SkosValidationException("Only 1 column must be mapped to 'skos:ID'");
            }
        }

        /// <summary>
        /// With autoCorrect, every row's ID is rewritten in table order. Without it, the first
        /// malformed or repeated ID throws.
        /// </summary>
        public void ValidateSkosIDs(bool autoCorrect)
        {
            string skosIdCol = skosDetails.GetColumnForSkosId();

            DataTable dataTable = ontologyDetails.DataTable;

            List<string> skosIDs = new List<string>();

            foreach (DataRow dataRow in dataTable.Rows)
            {
                string skosId = "";
                // Null or DBNull cells count as an empty ID. Any other value must be a string or
                // the cast throws.
                if (dataRow[skosIdCol] != null && dataRow[skosIdCol] != System.DBNull.Value)
                    skosId = (string)dataRow[skosIdCol];

                if (autoCorrect)
                {
                    // Each rewrite is stored before the next row is handled, and
                    // GetNextValidSkosId rereads the table, so later rows avoid IDs already
                    // assigned.
                    dataRow[skosIdCol] = GetNextValidSkosId(skosId, skosIdCol, dataTable, ontologyDetails.Identifier);
                }
                else
                {
                    if (!Uri.IsWellFormedUriString(skosId, UriKind.RelativeOrAbsolute))
                        throw new SkosValidationException(skosIdCol + " has an invalid value: '" + skosId + "'. It must be a valid URI.");
                    // Uniqueness is an exact, case-sensitive string match.
                    if (skosIDs.Contains(skosId))
                        throw new SkosValidationException("The values in column '" + skosIdCol + "' must be unique.  It contains the repeated value: '" + skosId + "'");
                    else
                        skosIDs.Add(skosId);
                }
            }
        }


        /// <summary>
        /// Used to check row values that are destined to be skos:related, skos:broader and skos:narrower and skos:Exact
        /// match
        /// </summary>
        /// <param name="skosRelatedColumnName"></param>
        /// <param name="dataTable"></param>
        public void ValidateSkosRelatedValues(string skosRelatedColumnName, DataTable dataTable)
        {
            // The first row whose text is not a well-formed URI throws.
            foreach (DataRow dataRow in dataTable.Rows)
            {
                if (!Uri.IsWellFormedUriString(dataRow[skosRelatedColumnName].ToString(), UriKind.RelativeOrAbsolute))
                    throw new SkosValidationException(skosRelatedColumnName + " has an invalid value: '" + dataRow[skosRelatedColumnName].ToString() + "'. It must be a valid URI.");
            }
        }




        /// <summary>
        /// Builds a prefixed ID that no other row holds. Example: "Cat" with base short name "ex"
        /// gives "ex:Cat". If other rows hold "ex:Cat" and "ex:Cat1", it gives "ex:Cat2".
        /// </summary>
        public string GetNextValidSkosId(string attemptedSkosId, string skosIdColumnName, DataTable dataTable, Uri baseUrl)
        {
            // make a list of all the ids
            List<string> ids = new List<string>();
            foreach (DataRow dataRow in dataTable.Rows)
            {
                string skosId = "";
                if (dataRow[skosIdColumnName] != null && dataRow[skosIdColumnName] != System.DBNull.Value)
                {
                    skosId = (string)dataRow[skosIdColumnName];
                    ids.Add(skosId);
                }
            }
            // The row's own value is taken out once, so only another row holding it counts.
            ids.Remove(attemptedSkosId);

            string shortName = ontologyDetails.NameSpaces.ConvertToShortNameSpace(baseUrl);

            
            // ok, check if the "proposed" label contains a "prefix" (a ':')
            if (attemptedSkosId.Contains(":")) {
                // split it up and find the prefix
                string prefix = attemptedSkosId.Substring(0, attemptedSkosId.IndexOf(":"));
                // Only the text before the first ':' counts as a prefix. A known prefix replaces
                // the base short name, and an unknown one is dropped, so "a:b:c" keeps "b:c".
                if (!ontologyDetails.NameSpaces.NameSpaceExistsForShortName(prefix))
                {
                    // not a valid prefix so take the label and remove that first bit with the ":"
                    attemptedSkosId = attemptedSkosId.Substring(attemptedSkosId.IndexOf(":") + 1);
                }
                else
                {
                    shortName = prefix;
                    attemptedSkosId = attemptedSkosId.Substring(attemptedSkosId.IndexOf(":") + 1);
                }

            }


            // An ID that is empty, or is only a prefix such as "ex:", becomes "1".
            if (attemptedSkosId == "") { 
                attemptedSkosId = "1"; 
            }

            string proposedLabel = shortName + ":" + attemptedSkosId;
            // A short name starting with "http:" is a full URI, so the ID is appended as a path
            // segment with '/'.
            if (shortName.StartsWith("http:")) {
                proposedLabel = shortName + "/" + attemptedSkosId;
            }
            
            // check out if this proposed one already exists
            if (ids.Contains(proposedLabel))
            {
                // compare with the ids
                int i = 1;
                // Suffixes start at 1 and rise until unused. They are appended directly, with no
                // separator.
                while (ids.Contains(proposedLabel + i))
                {
                    i++;
                }
                return proposedLabel + i;
            }
            else
            {
                return proposedLabel;
            }
        }




    }
}
