using System;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;


namespace Obritor
{
	/// <summary>
	/// This class is a substitute for the Textbox class and provides
	/// validity testing of the input being entered so as to prevent non-numeric characters from being
	/// entered in a text box intended for numeric input only.
	/// </summary>
	public class NumericTextBox : TextBox 
	{
        /// <summary>
        /// Enter validates by default, which matches the DefaultValue attribute on ReturnValidates.
        /// </summary>
        private bool fReturnValidates = true;
		/// <summary>
		/// NumericTextBox constructor
		/// </summary>
		public NumericTextBox() 
		{
			InitializeComponent();
            // The base Validating/Validated events are forwarded to this class's own events of the
            // same name. These hide the TextBox events, so subscribers get this control as the
            // sender.
            base.Validating += new CancelEventHandler(OnValidating);
            base.Validated += new EventHandler(OnValidated);
		}

        /// <summary>
        /// Hides the TextBox AcceptsReturn property; always returns false.
        /// </summary>
        protected bool AcceptsReturn
        {
            get
            {
                return(false);
            }
        }
        /// <summary>
        /// Hides the TextBox AcceptsTab property; always returns false.
        /// </summary>
        protected bool AcceptsTab
        {
            get
            {
                return(false);
            }
        }

        /// <summary>
        /// Specifies whether the ENTER key in edits validates the new value provided or is ignorred.
        /// The default value for this property is true.
        /// </summary>
        [DefaultValue(true)]
        public bool ReturnValidates
        {
            get
            {
                return(fReturnValidates); 
            }
            set
            {
                fReturnValidates = value;
            }
            
        }

        public event CancelEventHandler Validating;
        public event EventHandler       Validated;

        protected void OnValidating(Object sender, CancelEventArgs e)
        {
            if(Validating != null)
                Validating(this, e);
        }

        protected void OnValidated(Object sender, EventArgs e)
        {
            if (Validated != null)
                Validated(this, e);
        }

		/// <summary>
		/// OnKeyPress
		/// </summary>
		/// <param name="e">A <see cref=" KeyPressEventArgs "/> that contains the event data.</param>
        protected override void OnKeyPress(KeyPressEventArgs e) 
		{
			base.OnKeyPress( e );

			// Digits are rejected only when the caret sits before a leading negative sign, so
			// nothing can be typed in front of the "-".
			if ( Char.IsDigit(e.KeyChar) )
			{
                string strNeg = NumberFormatInfo.CurrentInfo.NegativeSign;

				// Digits are OK
				if ( this.SelectionStart == 0 && Text.Length > 0 && Text[0] == strNeg[0] )
				{
					e.Handled = true;
				}
                    
				// - Don't need to do anything with this event.
				// Let the event pass to the default handler.
			}
			else if (e.KeyChar != (char)Keys.Back)
			{
				// With ReturnValidates set, Enter runs validation at once and raises Validated
				// only if no handler cancelled.
				if ((e.KeyChar == (char)Keys.Return || e.KeyChar == (char)Keys.LineFeed) && fReturnValidates)
				{
                    CancelEventArgs cea = new CancelEventArgs(false);
                    this.OnValidating(this, cea);
                    
                    if(!cea.Cancel)
                        this.OnValidated(this, new EventArgs());

                    e.Handled = true;
				}
                else
					e.Handled = true;
			}
		}

        public int IntValue
        {
            get
            {
                // Text that does not parse as an Int32 reads as 0.
                return Obritor.FastConvert.GetInt32(this.Text, 0);
            }
        }
        public Int64 Int64Value
        {
            get
            {
                return Obritor.FastConvert.GetInt64(this.Text, 0);
            }
        }

        protected override void Dispose( bool disposing )
		{
            if ( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }


        private System.ComponentModel.IContainer components;
    }
}
