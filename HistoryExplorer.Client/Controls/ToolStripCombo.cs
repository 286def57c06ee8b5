/*
 * Inserts a backslash in place of the selected text at the caret when Ctrl+Alt+Oemplus is pressed,
 * and passes every other key to the base tool-strip combo box.
 */
using System;
using System.Windows.Forms;

namespace HistoryExplorer.Client.Controls
{
	public class ToolStripCombo : ToolStripComboBox
	{ 
    	public ToolStripCombo()
        {            
        }
        
        protected override bool ProcessCmdKey (ref Message m, Keys keyData)
        {
        	int selStart = this.SelectionStart;

        	string keyDataStr = keyData.ToString();
        	
        	if (keyDataStr.Contains("Oemplus") &&
        	    keyDataStr.Contains("Control") &&
        	    keyDataStr.Contains("Alt"))
            {
          		// The backslash takes the place of the selection, at the caret
          		Text = Text.Substring(0, selStart) + "\\" + Text.Substring(selStart + this.SelectionLength);
                // The caret lands just after the inserted backslash, and returning true stops the
                // base class from also handling this key.
                this.SelectionStart = selStart + 1;
        		return true;
        	}
	        
	        return base.ProcessCmdKey(ref m, keyData);
        }
    }
}
