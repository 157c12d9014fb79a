/*
 * Shows a small modal prompt with a label and a text box, and returns what the user typed.
 * ShowInputBox builds the form, fills in the title, prompt and default text, and waits on
 * ShowDialog before reading the text box. The KeyDown handler decides the dialog result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Pacific
{
  public class InputBox: Form 
  {
    private Label lblInfo;
    private TextBox txtTexto;

    private InputBox()
    {
      InitializeComponent();
    }

    private void lblLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
    }

    public static string  ShowInputBox(string prompt, string title, string defaultValue,Int32 XPos, Int32 YPos, string link)
    { 
      InputBox objInputBox = new InputBox();
      // Lets the form's KeyDown handler see Enter and Escape while the text box has focus.
      objInputBox.KeyPreview = true; 

      objInputBox.lblInfo.Location = new Point(10, 10);
      objInputBox.lblInfo.AutoSize = true;
      // Places the box 15 pixels below the label's bottom as measured now, before the prompt text
      // is set.
      objInputBox.txtTexto.Location = new Point(10, (objInputBox.lblInfo.Top + objInputBox.lblInfo.Height) + 15);
      objInputBox.txtTexto.Size = new Size(282, 20);

      objInputBox.Text = title;
      objInputBox.lblInfo.Text = prompt;
      objInputBox.txtTexto.Text = defaultValue;
      objInputBox.Location = new Point(XPos,YPos);

      objInputBox.ShowDialog();
  
      // Text is returned only when it is non-empty and the dialog ended with OK. Escape, closing
      // the window or an empty box all give "".
      if (objInputBox.txtTexto.Text.Length > 0)
      {
        if (objInputBox.DialogResult.CompareTo(DialogResult.OK) == 0)
          return objInputBox.txtTexto.Text;
        else
          return "";
      }
      else
        return "";
     }

     private void InputBox_KeyDown(object sender, KeyEventArgs e)
      {
         // Enter closes with DialogResult OK, so the text is returned. Escape also clears the text.
         if (e.KeyCode == Keys.Return)
         this.DialogResult = DialogResult.OK;

      if (e.KeyCode == Keys.Escape)
      {
        this.txtTexto.Text = "";
        this.Close();
      }
    }

    private void InitializeComponent()
     {
      this.lblInfo = new System.Windows.Forms.Label();
      this.txtTexto = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // lblInfo
      // 
      this.lblInfo.Location = new System.Drawing.Point(0, 0);
      this.lblInfo.Name = "lblInfo";
      this.lblInfo.Size = new System.Drawing.Size(100, 23);
      this.lblInfo.TabIndex = 0;
      // 
      // txtTexto
      // 
      this.txtTexto.Location = new System.Drawing.Point(0, 0);
      this.txtTexto.Name = "txtTexto";
      this.txtTexto.Size = new System.Drawing.Size(100, 20);
      this.txtTexto.TabIndex = 1;
      // 
      // InputBox
      // 
      this.ClientSize = new System.Drawing.Size(310, 100);
      this.Controls.Add(this.lblInfo);
      this.Controls.Add(this.txtTexto);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "InputBox";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.InputBox_KeyDown);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }//end class
}//end namespace
