/*
 * Models named pages, each owning a list of visual elements, a dirty flag, a menu text and an
 * attached menu item, plus a list of pages looked up by name ignoring case. AddOrGetPage keeps one
 * page per name: it returns the existing page or creates and appends a new empty one.
 */
using System;
using System.Collections.Generic;

namespace MDC4_GUI {
    class clsPage {
        private string m_strName;
        private List<clsVisual> m_lstVisuals;
        private bool m_blnDirty;
        private string m_strMenu;
        private System.Windows.Forms.MenuItem m_miMenu;

        public clsPage() {
            m_strName = "";
            m_strMenu = "";
            m_lstVisuals = new List<clsVisual>();
            m_blnDirty = false;
        }

        public clsPage(string strName) {
            m_strName = strName;
            m_strMenu = "";
            m_lstVisuals = new List<clsVisual>();
            m_blnDirty = false;
        }

        public bool Dirty{
            get { return m_blnDirty; }
            set { m_blnDirty = value; }
        }

        public string Name {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public string Menu {
            get { return m_strMenu; }
            set { m_strMenu = value; }
        }

        public System.Windows.Forms.MenuItem MenuControl {
            get { return m_miMenu; }
            set { m_miMenu = value; }
        }

        public List<clsVisual> List {
            get { return m_lstVisuals; }
            set { m_lstVisuals = value; }
        }

        public override string ToString() {
            return m_strName;
        }

        /// <summary>
        /// Orders pages by lower-cased name, so "Setup" and "setup" compare equal; a null other
        /// page throws.
        /// </summary>
        public int CompareTo(clsPage pOther) {
            return m_strName.ToLower().CompareTo(pOther.Name.ToLower());
        }
    }

    class clsPages : List<clsPage> {

        public clsPage AddOrGetPage(string strName){
            clsPage pResult = Find(strName);
            if (pResult == null) {
                pResult = new clsPage(strName);
                Add(pResult);
            }
            return pResult;
        }

        /// <summary>
        /// Walks the whole list and keeps the last page whose name matches ignoring case, so with
        /// duplicate names the later page wins; returns null if none matches.
        /// </summary>
        public clsPage Find(string strName) {
            clsPage pResult = null;
            foreach (clsPage pPage in this) {
                if (strName.Equals(pPage.Name, StringComparison.OrdinalIgnoreCase)) {
                    pResult = pPage;
                }
            }
            return pResult;
        }
    }
}
