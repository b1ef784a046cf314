using Alvovio.Help;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    //
    // This is created whenever a DataViewer Page view is selected in the ViewTree
    //
	internal class ViewClicked : Ping
	{
		internal ViewClicked(ViewTreeItem viewTreeItem)
		{
			Module = "ViewClicked";
			// The untranslated path is sent, so the value does not depend on the UI language.
			ParameterList.Add(new Parameter("ViewPath", viewTreeItem.GetNonTranslatedPathName()));
			// The ping is sent from the constructor, so creating the object is enough to send it.
			Send();
		}
	}
}
