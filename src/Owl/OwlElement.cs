namespace MELNORA.Owl
{
    /// <summary>
    /// A text value with its language tag, such as a title or a label.
    /// </summary>
    public class OwlElement
    {
        public string Text;
        public string Language;

        /// <summary>
        /// Gives "Text@Language" when a language is set, else the text alone.
        /// </summary>
        public override string ToString()
        {
            if (Language != null && Language != "")
            {
                return Text + "@" + Language;
            }
            return Text;
        }
    }
}
