/*
 * Pairs a display text with any value object; a list control that shows items through ToString
 * will display Text.
 */
using System.Windows.Forms;

namespace MELNORA
{
    public class ComboBoxItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public ComboBoxItem(string text, object value)
        {
            Text = text;
            Value = value;
        }
        /// <summary>
        /// Without this override, ToString would return the type name instead of the text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
