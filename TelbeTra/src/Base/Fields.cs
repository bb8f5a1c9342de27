/*
 * The named values of one row of a settings file table (see XML): field names in the order they
 * were added, each with its value as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TelbeTra.Base
{
    public class Fields
    {
        private List<string> lstFieldNames = new List<string>();
        private Dictionary<string, string> dicValues = new Dictionary<string, string>();

        public Fields()
        {
        }

        /// <summary>Adds a field with no value yet.</summary>
        public void Add(string strFieldName)
        {
            Add(strFieldName, null);
        }

        /// <summary>Adds a field, or replaces its value when it is already there.</summary>
        public void Add(string strFieldName, object objValue)
        {
            if (!dicValues.ContainsKey(strFieldName))
            {
                lstFieldNames.Add(strFieldName);
            }
            dicValues[strFieldName] = objValue == null ? null : objValue.ToString();
        }

        /// <summary>The value of a field; a field that was not added reads as null.</summary>
        public string this[string strFieldName]
        {
            get
            {
                string strValue;
                return dicValues.TryGetValue(strFieldName, out strValue) ? strValue : null;
            }
            set { Add(strFieldName, value); }
        }

        public IEnumerable<string> FieldNames
        {
            get { return lstFieldNames; }
        }

        public Hashtable getHashTable()
        {
            Hashtable htFields = new Hashtable();
            foreach (string strFieldName in lstFieldNames)
            {
                htFields[strFieldName] = dicValues[strFieldName];
            }
            return htFields;
        }
    }
}
