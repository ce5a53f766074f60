using System.Web.UI.WebControls;

namespace QUARARIX
{
	/// <summary>
	/// A group box: a bordered table that Form.AddToTable fills with the controls inside it.
	/// </summary>
	public class GroupBox : Table
	{
		public void CreateControl(int nCtrlID)
		{
			this.CssClass = "GroupBox";
			this.CellPadding = 0;
			this.CellSpacing = 0;
		}
	}
}
