/*
 * Describes one visual element on a page: its control object, labels, command text, layout
 * settings and the parameter it shows. Assigning Parameter keeps the link two-way by removing this
 * element from the old parameter's control list and registering it with the new one.
 */
using System;
using System.Collections.Generic;

namespace MDC4_GUI {
    class clsVisual  {

        private bool m_blnDirty;
        private object m_objControl;
        private string m_strDescription;
        private string m_strName;
        private string m_strCommand;
        private clsParameter m_pParameter;
        private int m_iMaxLength;

        /// <summary>
        /// -1 means no bit selected. The setter only accepts 0 to 31, so once a bit is set it can't
        /// be put back to -1.
        /// </summary>
        private int m_iBit;
        private int m_iColumn;
        private eControlTypes m_ctType;
        private bool m_blnNewLine;
        private bool m_blnReadOnly;

        public clsVisual(){
            m_blnDirty = false;
            m_objControl = null;
            m_pParameter = null;
            m_strDescription = "";
            m_strCommand = "";
            m_strName = "";
            m_iBit = -1;
            m_iColumn = 2;
            m_blnNewLine = true;
            m_blnReadOnly = false;
            m_iMaxLength = 8;
            m_ctType = eControlTypes.TextBox;
            
        }

        public bool Dirty {
            get { return m_blnDirty; }
            set { m_blnDirty = value; }
        }

        public object Control{
            get{ return m_objControl; }
            set{ m_objControl = value; }
        }

        public string Name{
            get{ return m_strName; }
            set{ m_strName = value; }
        }

        public string Description{
            get{ return m_strDescription; }
            set{ m_strDescription = value; }
        }

        public string Command{
            get{ return m_strCommand; }
            set{ m_strCommand = value; }
        }

        public int MaxLength {
            get { return m_iMaxLength; }
            set { m_iMaxLength = value; }
        }

        public int Bit{
            get{ return m_iBit; }
            set{ if ((value >= 0) && (value <= 31) ) { m_iBit = value; } }
        }

        /// <summary>
        /// Values outside 1 to 5 are ignored; the default is 2.
        /// </summary>
        public int Column{
            get{ return m_iColumn; }
            set{ if ((value >= 1) && (value <= 5)) { m_iColumn = value; } }
        }

        public bool NewLine {
            get { return m_blnNewLine; }
            set { m_blnNewLine = value; }
        }

        public bool ReadOnly {
            get { return m_blnReadOnly; }
            set { m_blnReadOnly = value; }
        }

        public eControlTypes Type {
            get { return m_ctType; }
            set { m_ctType = value; }
        }

        public clsParameter Parameter {
            get { return m_pParameter; }
            // Removing from the old parameter relies on its Controls list existing, which
            // AddControl ensures for parameters attached through this setter. AddControl then
            // creates the new parameter's list if needed and skips a duplicate entry.
            set {
                if (m_pParameter != null) {
                    m_pParameter.Controls.Remove(this);
                }
                m_pParameter = value;
                m_pParameter.AddControl(this);
            }
        }
    }
}
