/*
 * A small always-on-top dialog with a message label, a text input, a hidden red warning line and
 * up to three buttons. SetDialogData fills the texts and configures which buttons appear, what
 * each returns and which one Enter triggers. GetDialogData reads the input back, ShowWarning
 * toggles the warning line, and each visibility change pulls the form to the front with focus in
 * the input box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyleNor
{
    public class PrivateUserForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.TextBox textInput;
        private System.Windows.Forms.Label labelValidText;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public PrivateUserForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Runs OnVisibleChanged on every visibility change so the dialog comes to the front
            // with the input focused.
            this.VisibleChanged += new EventHandler(this.OnVisibleChanged);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelMessage = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.textInput = new System.Windows.Forms.TextBox();
            this.labelValidText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.labelMessage.Location = new System.Drawing.Point(8, 8);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(344, 104);
            this.labelMessage.TabIndex = 0;
            this.labelMessage.Text = "label1";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(16, 192);
            this.button1.Name = "button1";
            this.button1.TabIndex = 1;
            this.button1.Text = "button1";
            // 
            // button2
            // 
            this.button2.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(144, 192);
            this.button2.Name = "button2";
            this.button2.TabIndex = 2;
            this.button2.Text = "button2";
            // 
            // button3
            // 
            this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button3.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.button3.Location = new System.Drawing.Point(272, 192);
            this.button3.Name = "button3";
            this.button3.TabIndex = 3;
            this.button3.Text = "button3";
            // 
            // textInput
            // 
            this.textInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.textInput.Location = new System.Drawing.Point(0, 136);
            this.textInput.Name = "textInput";
            this.textInput.Size = new System.Drawing.Size(352, 20);
            this.textInput.TabIndex = 4;
            this.textInput.Text = "textBox1";
            // 
            // labelValidText
            // 
            this.labelValidText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.labelValidText.ForeColor = System.Drawing.Color.Red;
            this.labelValidText.Location = new System.Drawing.Point(0, 112);
            this.labelValidText.Name = "labelValidText";
            this.labelValidText.Size = new System.Drawing.Size(352, 16);
            this.labelValidText.TabIndex = 5;
            this.labelValidText.Text = "Please enter a valid value";
            this.labelValidText.Visible = false;
            // 
            // PrivateUserForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(360, 229);
            this.ControlBox = false;
            this.Controls.Add(this.labelValidText);
            this.Controls.Add(this.textInput);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.labelMessage);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrivateUserForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrivateUserForm";
            this.TopMost = true;
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Configures each button from its DialogResult: None hides the button, any other value
        /// becomes both its caption and the result it returns, so DialogResult.Yes shows "Yes".
        /// iFocusButton 1 to 3 makes that button the AcceptButton unless it is hidden; any other
        /// value leaves AcceptButton as it was.
        /// </summary>
        public void SetDialogData(string strText, string strInput, DialogResult functionBtn1, DialogResult functionBtn2, DialogResult functionBtn3, int iFocusButton)
        {
   
            labelMessage.Text = strText;
            textInput.Text = strInput;

            if (functionBtn1 == DialogResult.None)
            {
                button1.Hide();
            }
            else
            {
                button1.Text = functionBtn1.ToString();
                button1.DialogResult = functionBtn1;
                if (iFocusButton == 1)
                {
                    AcceptButton = button1;
                }
            }

            if (functionBtn2 == DialogResult.None)
            {
                button2.Hide();
            }
            else
            {
                button2.Text = functionBtn2.ToString();
                button2.DialogResult = functionBtn2;
                if (iFocusButton == 2)
                {
                    AcceptButton = button2;
                }
            }

            if (functionBtn3 == DialogResult.None)
            {
                button3.Hide();
            }
            else
            {
                button3.Text = functionBtn3.ToString();
                button3.DialogResult = functionBtn3;
                if (iFocusButton == 3)
                {
                    AcceptButton = button3;
                }
            }
            
        }

        /// <summary>
        /// Returns the text currently in the input box.
        /// </summary>
        public string GetDialogData()
        {
            return textInput.Text;
        }


        /// <summary>
        /// Shows or hides the red "Please enter a valid value" line.
        /// </summary>
        public void ShowWarning(bool bShow)
        {
            if (bShow)
            {
                labelValidText.Show();
            }
            else
            {
                labelValidText.Hide();
            }
        }

        /// <summary>
        /// Replaces the input text and moves focus to the box.
        /// </summary>
        public void SetInputData(string strData)
        {
            this.textInput.Text = strData;
            textInput.Focus();
        }

        /// <summary>
        /// Also runs when the form is hidden, since VisibleChanged fires in both directions.
        /// </summary>
        public void OnVisibleChanged(Object obj, EventArgs args)
        {
            this.Activate();
            this.BringToFront();
            this.textInput.Focus();
        }
	}
}
