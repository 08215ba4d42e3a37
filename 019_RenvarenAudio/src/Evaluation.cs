/*
 * Shows an evaluation notice in a message box once, when the static constructor runs on first
 * access to the class.
 */
using System.Windows.Forms;

namespace Renvaren.Audio
{
	class Evaluation
	{
		static internal string MsgEvalVersion = "Evaluation version";
        static internal string MsgEval = "This is the evaluation version of the Renvaren Audio .NET.\r\n\r\nUse of this product is limited to evaluation purposes.\r\n\r\nMore info at \r\nhttp://www.vendor.example\r\n{0}\r\nCopyright (c) 2009-2010 Renvaren";

		static Evaluation()
		{
            // The {0} placeholder is filled with an empty string.
            MessageBox.Show(string.Format(MsgEval, ""), MsgEvalVersion);
		}
	}
}
