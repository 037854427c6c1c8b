/*
 * Holds one combo box entry: a displayed description, a numeric value and an optional text value.
 * ToString returns the description, which a ComboBox shows for object items, so the value and text
 * travel with the entry unseen and can be read back from SelectedItem.
 */
namespace Obritor
{
    /// <summary>
    /// For FullText and CompressedText (default configuration file)
    /// </summary>
    public class clsComboItem
    {
        private string m_strDescription;        //'Popular' text displayed in combobox
        private long m_intValue;
        private string m_strMultiValue;

        public clsComboItem()
        {
            m_strDescription = "";
            m_intValue = 0;
            m_strMultiValue = "";
        }

        /// <summary>
        /// Leaves MultiValue null, whereas the parameterless constructor sets it to an empty
        /// string.
        /// </summary>
        public clsComboItem(string strDescription, long intValue)
        {
            this.m_strDescription = strDescription;
            this.m_intValue = intValue;
        }

        public clsComboItem(string strDescription, long intValue, string strValueText)
        {
            this.m_strDescription = strDescription;
            this.m_intValue = intValue;
            this.m_strMultiValue = strValueText;
        }


        public string Description
        {
            get
            {
                return m_strDescription;
            }
            set
            {
                m_strDescription = value;
            }
        }

        public long Value
        {
            get
            {
                return m_intValue;
            }
            set
            {
                m_intValue = value;
            }
        }

        public string MultiValue
        {
            get
            {
                return m_strMultiValue;
            }
            set
            {
                m_strMultiValue = value;
            }
        }

        /// <summary>
        /// A ComboBox without DisplayMember shows items through ToString, so Description is the
        /// visible text.
        /// </summary>
        public override string ToString()
        {
            return m_strDescription;
        }


    }
}
