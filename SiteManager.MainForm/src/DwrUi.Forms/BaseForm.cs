/*
 * An empty base class for the program's dialogs that adds nothing to Form.
 */
using System.Windows.Forms;

namespace DwrUi.Forms
{
	internal class BaseForm : Form
	{
	}
}
