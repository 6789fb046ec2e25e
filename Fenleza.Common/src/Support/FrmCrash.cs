/*
 * Builds a fixed-size error dialog in code, with a read-only scrolling text box that Message reads
 * and writes, and an OK button. Because the button sets DialogResult.OK and is the AcceptButton,
 * clicking it or pressing Enter closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenleza.Common.Support
{
	/// <summary>
	/// Shows an error message; the OK button closes it.
	/// </summary>
	public class FrmCrash : Form
	{
		private TextBox tbMessage;
		private Button btOK;

		public string Message
		{
			get { return tbMessage.Text; }
			set { tbMessage.Text = value; }
		}

		public FrmCrash()
		{
			tbMessage = new TextBox();
			tbMessage.Multiline = true;
			tbMessage.ReadOnly = true;
			tbMessage.ScrollBars = ScrollBars.Vertical;
			tbMessage.SetBounds(12, 12, 460, 200);
			btOK = new Button();
			btOK.Text = "OK";
			btOK.DialogResult = DialogResult.OK;
			// 397 + 75 = 472 lines the button's right edge up with the text box (12 + 460),
			// leaving a 12-pixel margin inside the 484-wide client area.
			btOK.SetBounds(397, 220, 75, 23);
			Controls.Add(tbMessage);
			Controls.Add(btOK);
			AcceptButton = btOK;
			ClientSize = new Size(484, 255);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Text = "Error";
		}
	}
}
