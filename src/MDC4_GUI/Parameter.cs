/*
 * Represents a named device parameter whose value is held either as a string or as a 64-bit
 * number, with optional combo items for list types and the UI controls bound to it. Values come in
 * through Read, which parses text according to the type, and go out through Write for storage and
 * SendValue for transmission. Names are also kept upper-cased as the comparison key:
 * clsParameterCollection sorts and binary-searches ordinally on it, while clsPageParameters scans
 * linearly. Find on the collection only gives correct results after SortParameters has ordered it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Obritor;

namespace MDC4_GUI {
    class clsParameter : IComparable {
        private string m_strName;
        /// <summary>
        /// Upper-cased copy of the name, kept in step by the named constructor and the Name setter;
        /// the parameterless constructor leaves it empty.
        /// </summary>
        private string m_strUpper;

        private eParameterTypes m_eParameterType;
        private bool m_blnReadOnly;
        private bool m_blnIsParameter;
        private Int32 m_i32MinValue;
        private UInt32 m_u32MaxValue;
        private string m_strUnits;
        private string m_strValue;
        private List<object> macControls;
        /// <summary>
        /// Two item sources: the named list takes precedence over these locally added items in
        /// ComboItems, while SendValue tries the named list first and falls back to these.
        /// </summary>
        private ArrayList macItems;
        private clsNamedList mnlItems;
        /// <summary>
        /// Numeric value for non-string types; -1 marks an unselected list entry.
        /// </summary>
        private Int64 m_intNumber;
        private bool m_blnGroupSet;


        public clsParameter() {
            m_strName = "";
            m_strUpper = "";
            m_strValue = "";
            m_strUnits = "";
            m_intNumber = 0;
            macControls = null;
            macItems = null;
            m_blnReadOnly = true;
            m_blnIsParameter = false;
            m_i32MinValue = Int32.MinValue;
            m_u32MaxValue = UInt32.MaxValue;
            m_eParameterType = eParameterTypes.Numeric;
            mnlItems = null;
            m_blnGroupSet = false;
        }

        public clsParameter(string strName) {
            m_strName = strName;
            m_strUpper = strName.ToUpper();
            m_strValue = "";
            m_strUnits = "";
            m_intNumber = 0;
            macControls = null;
            macItems = null;
            m_blnReadOnly = true;
            m_blnIsParameter = false;
            m_i32MinValue = Int32.MinValue;
            m_u32MaxValue = UInt32.MaxValue;
            m_eParameterType = eParameterTypes.Numeric;
            mnlItems = null;
            m_blnGroupSet = false;
        }

        public eParameterTypes Type {
            get { return m_eParameterType; }
            set { 
                // Switching into List from another type resets the number to -1, so a leftover
                // numeric value doesn't select a list entry; setting List again keeps the current
                // value.
                if ((value == eParameterTypes.List)&&(m_eParameterType != value)) {
                    m_intNumber = -1;
                }
                m_eParameterType = value; 
             }
        }

        public bool ReadOnly {
            get { return m_blnReadOnly; }
            set { m_blnReadOnly = value; }
        }

        public bool IsParameter {
            get { return m_blnIsParameter; }
            set { m_blnIsParameter = value; }
        }

        public Int32 MinValue {
            get { return m_i32MinValue; }
            set { m_i32MinValue = value; }
        }

        public UInt32 MaxValue {
            get { return m_u32MaxValue; }
            set { m_u32MaxValue = value; }
        }

        public List<object> Controls {
            get { return macControls; }
            set { macControls = value; }
        }


        public string Name {
            get {
                return m_strName;
            }
            set {
                m_strName = value;
                m_strUpper = m_strName.ToUpper();
            }
        }


        public string Units {
            get { return m_strUnits; }
            set { m_strUnits = value; }
        }

        public bool BoolValue {
            get {
                return (m_intNumber != 0);
            }
        }

        public Int64 Number {
            get {
                return m_intNumber;
            }
        }

        /// <summary>
        /// For List types, returns the description of the last item whose value equals the number;
        /// for other types, or with no match, returns the stored text, which Read sets to the
        /// decimal number for non-string types.
        /// </summary>
        public string ListText {
            get {
                string strResult = m_strValue;
                if (m_eParameterType == eParameterTypes.List) {
                    foreach(clsComboItem item in ComboItems){
                        if (item.Value == m_intNumber){
                            strResult = item.Description;
                        }
                    }
                }
                return strResult;
            }
        }

        public bool GroupSet {
            get { return m_blnGroupSet; }
            set { m_blnGroupSet = value; }
        }

        public string UpperName {
            get { return m_strUpper; }
        }

        /// <summary>
        /// Returns the named list's items when a named list is set, otherwise the locally added
        /// items, or null when neither exists.
        /// </summary>
        public ArrayList ComboItems {
            get { 
                ArrayList result=null;
                if (mnlItems != null) {
                    result = mnlItems.ComboItems;
                } 
                else if (macItems != null) {
                    result = macItems;
                }
                return result;
            }
        }

        /// <summary>
        /// Parses text according to the current type, so Type must be set first. Non-string text is
        /// parsed with Int64.MaxValue as the failure marker, which then becomes -1 for lists and 0
        /// otherwise, so that exact value can't be stored. The stored text becomes the number's
        /// decimal form. The result is always false.
        /// </summary>
        public bool Read(string strValue) {
            bool blnResult = false;
            if (m_eParameterType == eParameterTypes.String) {
                // Only the first character is checked; the last one is dropped whatever it is. For
                // example, "abc" in quotes becomes abc, and a two-character input that starts with
                // a quote becomes empty.
                if ((strValue.Length >= 2) && (strValue[0] == '\"')) {
                    strValue = strValue.Substring(1, strValue.Length - 2);
                }
                m_strValue = strValue;
            }
            else {
                m_intNumber = FastConvert.GetInt64(strValue, Int64.MaxValue);
                if (m_intNumber == Int64.MaxValue) {
                    if (m_eParameterType == eParameterTypes.List) {
                        m_intNumber = -1;
                    }
                    else {
                        m_intNumber = 0;
                    }
                }
                m_strValue = m_intNumber.ToString();
            }
            return blnResult;
        }

        /// <summary>
        /// Strings are wrapped in double quotes, which Read strips again. Every other type is
        /// written as the decimal number, so list values are saved by number, not by description.
        /// </summary>
        public string Write() {
            string strResult;
            if (m_eParameterType == eParameterTypes.String) {
                strResult = "\"" + m_strValue + "\"";
            }
            else {
                strResult = m_intNumber.ToString();
            }
            return strResult;
        }

        /// <summary>
        /// For lists, an item whose value matches the number sends its MultiValue when that is
        /// non-empty, and the plain number otherwise. The named list is searched first; the local
        /// items are only tried when it gave no match. With no match anywhere, the number itself is
        /// sent.
        /// </summary>
        public string SendValue() {
            string strResult = "";
            bool blnDone = false;
            if (m_eParameterType == eParameterTypes.String) {
                strResult = "\"" + m_strValue + "\"";
            }
            else if (m_eParameterType == eParameterTypes.List) {
                if (mnlItems != null) {
                    foreach (clsComboItem item in mnlItems.ComboItems) {
                        if (item.Value == m_intNumber) {
                            if (item.MultiValue != "") {
                                strResult = item.MultiValue;
                            }
                            else {
                                strResult = m_intNumber.ToString();
                            }
                            blnDone = true;
                        }
                    }
                }
                if (!blnDone) {
                    if (macItems != null) {
                        foreach (clsComboItem item in macItems) {
                            if (item.Value == m_intNumber) {
                                if (item.MultiValue != "") {
                                    strResult = item.MultiValue;
                                }
                                else {
                                    strResult = m_intNumber.ToString();
                                }
                                blnDone = true;
                            }
                        }
                    }
                }
                if (!blnDone) {
                    strResult = m_intNumber.ToString();
                }
            }
            else {
                strResult = m_intNumber.ToString();
            }

            return strResult;
        }

        public string Present() {
            return m_strValue;
        }

        /// <summary>
        /// A copy holding the value as it is now; it shares the controls and list items.
        /// </summary>
        public clsParameter Copy() {
            return (clsParameter)MemberwiseClone();
        }

        /// <summary>
        /// Replaces the control list with a new empty one; copies made by Copy keep referring to
        /// the old list.
        /// </summary>
        public void EmptyControlList() {
            macControls = new List<object>();
        }

        /// <summary>
        /// Creates the list on first use and adds the control only if that exact reference is not
        /// already present; returns false for a duplicate.
        /// </summary>
        public bool AddControl(object cControl) {
            bool blnResult = true;
            if (macControls == null) {
                macControls = new List<object>();
            }
            foreach (object cObj in macControls) {
                if (cObj == cControl) {
                    blnResult = false;
                }
            }
            if (blnResult) {
                macControls.Add(cControl);
            }
            return blnResult;
        }

        public clsNamedList NamedList {
            get {
                return mnlItems;
            }
            set {
                mnlItems = value;
            }
        }

        /// <summary>
        /// Appends without a duplicate check and always returns true.
        /// </summary>
        public bool AddItem(clsComboItem ciItem) {
            bool blnResult = true;
            if (macItems == null) {
                macItems = new ArrayList();
            }
            macItems.Add(ciItem);
            return blnResult;
        }

        /// <summary>
        /// Culture-sensitive comparison of the upper-cased names, unlike clsFindParameter, which
        /// compares ordinally.
        /// </summary>
        public int CompareTo(clsParameter pOther) {
            return this.m_strUpper.CompareTo(pOther.UpperName);
        }


        int IComparable.CompareTo(object obj) {
            clsParameter pOther = (clsParameter)obj;
            return String.Compare(this.UpperName, pOther.UpperName);
        }

    }


    class clsFindParameter : IComparer<clsParameter> {
        /// <summary>
        /// Ordinal comparison of the upper-cased names; the collection must be sorted with this
        /// same comparer for the binary search in Find to be valid.
        /// </summary>
        int System.Collections.Generic.IComparer<clsParameter>.Compare(clsParameter pParam, clsParameter pSearch) {
            return String.CompareOrdinal(pParam.UpperName, pSearch.UpperName);
        }
    }

    class clsParameterCollection : List<clsParameter> {


        /// <summary>
        /// Sets Type before Read so the text is parsed as a string or a number. The new parameter
        /// is appended at the end, so SortParameters must run again before Find.
        /// </summary>
        public clsParameter Add(string strName, eParameterTypes ptType, string strValue) {
            clsParameter pResult = new clsParameter(strName);
            pResult.Type = ptType;
            pResult.Read(strValue);
            this.Add(pResult);
            return pResult;
        }

        public clsParameter Find(string strName) {
            clsParameter pResult = null;

            if (Count > 0) {
                // Probes with a temporary parameter that carries only the name; a negative index
                // means no match.
                Int32 index = BinarySearch(new clsParameter(strName), new clsFindParameter());
                if (index >= 0) {
                    pResult = this[index];
                }
            }
            else {
                pResult = null;
            }

            return pResult;
        }

        public void SortParameters() {
            Sort(new clsFindParameter());
        }
    }

    class clsPageParameters : List<clsParameter> {
        /// <summary>
        /// Adds the parameter only if no entry with the same name, ignoring case, exists. Otherwise
        /// the existing entry is returned unchanged and the new parameter is not stored.
        /// </summary>
        public clsParameter AddOrSet(clsParameter parNew) {
            clsParameter parResult = Find(parNew.UpperName);
            if (parResult == null) {
                Add(parNew);
                parResult = parNew;
            }
            return parResult;
        }
        /// <summary>
        /// Linear scan that returns the last entry whose name matches ignoring case, or null.
        /// </summary>
        public clsParameter Find(string strName) {
            clsParameter parResult = null;
            foreach (clsParameter pParam in this) {
                if (pParam.UpperName.Equals(strName, StringComparison.OrdinalIgnoreCase)) {
                    parResult = pParam;
                }
            }
            return parResult;
        }

    }
}
