using System.Collections.Generic;

namespace MELNORA.Owl.AristotelianOwl
{
    public class AristotelianPropertyList
    {
        //maintains a list of the properties with corresponding value id's in a dictionary
        //a pipe seperated list is used for multiple values of the same property
        public string BaseClassUri;
        public Dictionary<string, string> Properties;

        public AristotelianPropertyList()
        {
            Properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// A repeated property appends with a pipe, so adding "a" then "b" for the same id gives
        /// "a|b". Duplicate values are kept, and a value holding "|" cannot be told apart when
        /// split.
        /// </summary>
        public void AddProperty(string propertyId, string valueId)
        {
            if (Properties.ContainsKey(propertyId))
            {
                Properties[propertyId] = Properties[propertyId] + "|" + valueId;
            }
            else
            {
                Properties.Add(propertyId, valueId);
            }
        }
    }
}
