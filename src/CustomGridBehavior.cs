/*
 * Records the rows a mouse press leaves selected, for callers to read afterwards. Each press
 * rebuilds the list. With Control held, it starts from the grid's existing selection; otherwise it
 * starts empty. The row that is current after the base handler runs is then added unless it is
 * already listed.
 */
namespace MELNORA
{

    public class CustomGridBehavior : Telerik.WinControls.UI.BaseGridBehavior
    {
        private System.Collections.Generic.List<Telerik.WinControls.UI.GridViewRowInfo> selectedRows = new System.Collections.Generic.List<Telerik.WinControls.UI.GridViewRowInfo>();
        public System.Collections.Generic.List<Telerik.WinControls.UI.GridViewRowInfo> SelectedRows
        {
            get { return this.selectedRows; }
        }

        public override bool OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // Clearing on every press means the list only describes the latest click, never a
            // running total.
            this.selectedRows.Clear();
            if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0)
            {
                this.selectedRows.AddRange(this.GridControl.SelectedRows);
            }
            bool handled = base.OnMouseDown(e);
            // The row clicked, current once the base handler has processed the click, is recorded too.
            if (!this.selectedRows.Contains(this.GridControl.CurrentRow))
            {
                this.selectedRows.Add(this.GridControl.CurrentRow);
            }
            
            return handled;
        }
    }

}
