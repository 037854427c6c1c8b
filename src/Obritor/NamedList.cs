using System;

namespace Obritor
{
    /// <summary>
    /// Holds a name, plus an upper-case copy kept in step with it, together with an untyped list of
    /// combo items.
    /// </summary>
    public class clsNamedList
    {
        string m_strName;
        System.Collections.ArrayList malItems = null;
        string m_strUpper;

        public clsNamedList()
        {
            m_strName = "";
            malItems = new System.Collections.ArrayList();
            m_strUpper = "";
        }

        /// <summary>
        /// Constructor clsNamedList
        /// Creates a new clsNamedList with the given name and an
        /// empty set of list items.
        /// </summary>
        /// <param name="strName">Name of the list.</param>
        public clsNamedList(string strName)
        {
            m_strName = strName;
            // strName must not be null, because ToUpper is called on it.
            m_strUpper = strName.ToUpper();
            malItems = new System.Collections.ArrayList();
        }

        
        /// <summary>
        /// AddItem
        /// Used to add a comboitem to the list
        /// </summary>
        /// <param name="ciItem">The item to add.</param>
        public bool AddItem(clsComboItem ciItem)
        {
            bool bResult = true;

            // Duplicates are not checked, and the result is always true.
            malItems.Add(ciItem);
            

            return (bResult);
        }

        /// <summary>
        /// UpperName
        /// </summary>
        /// <value>
        /// The value of the Name property so transformed that it is all upper case letters.
        /// </value>
        public string UpperName
        {
            get
            {
                return (m_strUpper);
            }
        }

        /// <summary>
        /// Name
        /// Name of the list.
        /// </summary>
        /// <value>The name of the list. Setting it also updates UpperName.</value>
        public string Name
        {
            get
            {
                return (m_strName);
            }
            set
            {
                m_strName = value;
                // Setting Name to null would throw here, and UpperName is refreshed together with
                // Name.
                m_strUpper = value.ToUpper();
            }
        }

        /// <summary>
        /// ComboItems
        /// </summary>
        public System.Collections.ArrayList ComboItems
        {
            get
            {
                // The live list is returned, so callers can change the items directly.
                return (malItems);
            }
        }
    }

    /// <summary>
    /// Lists are meant to be unique by name ignoring case, but only AddOrSet enforces this. Add
    /// inherited from List does not.
    /// </summary>
    class clsNamedListCollection : System.Collections.Generic.List<clsNamedList>
    {
        /// <summary>
        /// Add an NamedList instance to the set. If an instance with the same name already exists, that instance is returned.
        /// Otherwise, the passed instance is added and returned.
        /// </summary>
        /// <param name="nlNew">The NamedList instance to be added.</param>
        /// <returns>Returns the instance actually in the array. If the name in <c>nlNew</c> was not found, nlNew is returned.</returns>
        public clsNamedList AddOrSet(clsNamedList nlNew)
        {
            // The match ignores case, so "Doors" and "DOORS" resolve to the same list and nlNew is
            // dropped.
            clsNamedList nl = Find(nlNew.Name);

            if (nl == null)
            {
                Add(nlNew);
                nl = nlNew;
            }

            return (nl);
        }
        /// <summary>
        /// Find the list which has the matching name. Matching is done on the name, ignoring case.
        /// </summary>
        /// <param name="strName">Name of the object we are searching for.</param>
        /// <returns>Returns the list instance which matches the supplied name (ignoring case)
        /// or null if no match is found.. </returns>
        public clsNamedList Find(string strName)
        {
            clsNamedList nlFound = null;

            // The loop does not stop at the first hit, so if duplicates exist the last matching
            // list is returned.
            foreach (clsNamedList l in this)
            {
                if (l.Name.Equals(strName, StringComparison.OrdinalIgnoreCase))
                {
                    nlFound = l;
                }
            }

            return (nlFound);
        }

    }
}
