using System;
using System.Data;
using System.IO;
using System.Xml;
using TelbeTra.Base;

namespace TelbeTra.Base
{
    /// <summary>
    /// Grab detailed information from DataSets and DataRows
    /// </summary>
    public class XML
    {
        DataSet dsXML;
        string strFileName;
        XmlDataDocument xmlDocument;

        public string XMLFileName
        {
            get { return this.strFileName; }
        }

        public XML(string strFileName)
        {
            string strXML = File.ReadAllText(strFileName);
            dsXML = new DataSet();

            this.strFileName = strFileName;

            StringReader reader = new StringReader(strXML);

            dsXML.ReadXml(reader);
        }

        public XML(string strFileName, Stream xmlSchemaStream)
        {
            this.strFileName = strFileName;

            xmlDocument = new XmlDataDocument();
            xmlDocument.PreserveWhitespace = true;
            dsXML = xmlDocument.DataSet;

            dsXML.ReadXmlSchema(xmlSchemaStream);

            //now set this back the PreserveWhiteSpace property AFTER
            //the call to ReadXMLSchema, cause that internally sets the
            //PreserveWhiteSpace property to false.
            xmlDocument.PreserveWhitespace = true;

            xmlDocument.Load(strFileName);

            //now set this back the PreserveWhiteSpace property AFTER
            //the call to ReadXML, cause that internally sets the
            //PreserveWhiteSpace property to false.
            xmlDocument.PreserveWhitespace = true;

        }

        public void AddDataRow(string strTableName, string strParentTableName,
            Fields fields, int intParentRowID)
        {
            //get table, create new row
            DataTable dTable = this.dsXML.Tables[strTableName];
            DataRow dRow = dTable.NewRow();

            //store data in row
            foreach (string strFieldName in fields.FieldNames)
            {
                dRow[strFieldName] = fields[strFieldName];
            }

            //set relationship
            if (strParentTableName != "")
                dRow.SetParentRow(
                    this.dsXML.Tables[strParentTableName].Rows[intParentRowID]);

            //add
            dTable.Rows.Add(dRow);
        }

        public void AddDataRow(string strTableName, string strParentTableName, Fields fields)
        {
            AddDataRow(strTableName, strParentTableName, fields, 0);
        }

        public void AddDataRow(string strTableName)
        {
            AddDataRow(strTableName, "", new Fields(), 0);
        }



        //retrieve a data row
        public Fields RetrieveDataRow(string strTableName, int intRow)
        {
            Fields fields = new Fields();

            foreach (DataColumn dColumn in dsXML.Tables[strTableName].Columns)
            {
                fields.Add(dColumn.Caption,
                    RetrieveValue(strTableName, dColumn.Caption, intRow));
            }

            return fields;
        }

        /// <summary>
        /// This method will find the requested data row, and return a Fields object filled
        /// with the data from the table row.
        /// </summary>
        /// <param name="strTableName">Name of the table with the targeted data row</param>
        /// <param name="strKeyColumnName">The name of the key column the search is targeting</param>
        /// <param name="objKeyValue">the key value sought</param>
        /// <returns>the Fields object containing the requested data row</returns>
        public Fields RetrieveDataRow(string strTableName, string strKeyColumnName, object objKeyValue)
        {
            Fields fields = new Fields();

            DataTable dtRequested = dsXML.Tables[strTableName];
            if (dtRequested != null)
            {
                foreach (DataRow dRow in dtRequested.Rows)
                {
                    if (dRow[strKeyColumnName].ToString() == objKeyValue.ToString())//found the row
                    {
                        foreach (DataColumn col in dtRequested.Columns)//let's fill the Fields object with the row data
                        {
                            fields.Add(col.Caption, dRow[col].ToString());
                        }

                        break;//we've found what we're looking for.
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Set the desired row with the desired fields.
        /// </summary>
        /// <param name="strTableName">table name to updade</param>
        /// <param name="strKeyColumnName">key column to determine which record</param>
        /// <param name="objKeyValue">key value to determine which record</param>
        /// <param name="fieldsNewData">Fields object with desired fields</param>
        public void SetDataRow(string strTableName, string strKeyColumnName,
            string objKeyValue, Fields fieldsNewData)
        {
            DataTable dtRequested = dsXML.Tables[strTableName];

            foreach (DataRow dRow in dtRequested.Rows)
            {
                if (dRow[strKeyColumnName].ToString() == objKeyValue.ToString())//found the row
                {
                    foreach (string strField in fieldsNewData.FieldNames)
                        dRow[strField] = fieldsNewData[strField];

                    break;//we're done now
                }
            }
        }

        public void DeleteDataRow(string strTableName, string strKeyColumnName, string strKeyValue)
        {
            DataTable dtRequested = dsXML.Tables[strTableName];
            if (dtRequested != null)
            {
                foreach (DataRow dRow in dtRequested.Rows)
                {
                    if (dRow[strKeyColumnName].ToString() == strKeyValue)//found the row
                    {
                        this.DeleteDataRow(dRow);

                        break;//we're done now
                    }
                }
            }
        }

        private void DeleteDataRow(DataRow drXML)
        {
            drXML.Table.Rows.Remove(drXML);
        }

        public bool RecordExists(string strTableName, string strKeyColumnName, string strKeyValue)
        {
            try
            {
                DataTable dtRequested = dsXML.Tables[strTableName];
                foreach (DataRow dRow in dtRequested.Rows)
                {
                    if (dRow[strKeyColumnName].ToString() == strKeyValue)//found the row
                    {
                        return true;
                    }
                }
            }
            catch (Exception)//if the table doesn't exist, return false
            {
                return false;
            }

            return false;
        }

        public DataTable RetrieveDataTable(string strTableName)
        {
            return dsXML.Tables[strTableName];
        }

        //retrieve a value from a cell (value = single cell in row)
        //at location 'fieldname'
        public string RetrieveValue(string strTableName, string strFieldName, int intRow)
        {
            DataTable table = dsXML.Tables[strTableName];
            DataRow row = table.Rows[intRow];

            return row[strFieldName].ToString();
        }

        public string RetrieveValue(string strTableName, string strFieldName)
        {
            return RetrieveValue(strTableName, strFieldName, 0);
        }

        /// <summary>
        /// Set value of the cell in the first row of the given table. If the cell does not exist it is created.
        /// </summary>
        /// <param name="strTableName">table that contains the row that holds the cell to be set (do not use this is you're trying
        /// to store tabular data, use SetValue(string, string, string, int instead)</param>
        /// <param name="strFieldName">Name of the field in the row that holds the value to be set</param>
        /// <param name="strFieldValue">Value that is to be set into the cell</param>
        public void SetValue(string strTableName, string strFieldName, string strFieldValue)
        {
            if (!this.dsXML.Tables[strTableName].Columns.Contains(strFieldName))//see if the column exists, if not add it
                this.dsXML.Tables[strTableName].Columns.Add(strFieldName);

            DataTable table = dsXML.Tables[strTableName];
            DataRow row = table.Rows[0];//only using the first one here, if you want to use more than one use the overload that specifies the row number
            row[strFieldName] = strFieldValue;
        }

        /// <summary>
        /// Set the value of the cell in the specified row to the given value
        /// </summary>
        /// <param name="strTableName">table that contains the row that holds the cell to be set.</param>
        /// <param name="strFieldName">Name of the field in the row that holds the value to be set.</param>
        /// <param name="strFieldValue">Value that is to be set into the cell.</param>
        /// <param name="intRowNumber">Number of the row, starting with zero as the first row, in which the cell that is to be set is located.</param>
        public void SetValue(string strTableName, string strFieldName, string strFieldValue, int intRowNumber)
        {
            DataTable dt = this.dsXML.Tables[strTableName];
            DataRow dr = dt.Rows[intRowNumber];

            dr[strFieldName] = strFieldValue;
        }

        /// <summary>
        /// Get the rowcount for the requested table, return zero if the table doesn't exist in the dataset.
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public int GetRowCount(string strTableName)
        {
            if (this.dsXML.Tables[strTableName] != null)
                return this.dsXML.Tables[strTableName].Rows.Count;
            else
                return 0;
        }

        public bool TableExists(string strTableName)
        {
            return this.dsXML.Tables.Contains(strTableName);
        }

        /// <summary>
        /// This method takes a string param, which is the table name for the table that is to be created,
        /// and an infinite-length param array of all the columns you want to be in the newly created table.
        /// Creates the table in the dataset powering the XML object.
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="columns"></param>
        public void CreateTable(string strTableName, params string[] columns)
        {
            DataTable dt = this.dsXML.Tables.Add(strTableName);
            foreach (string strname in columns)
                dt.Columns.Add(strname);
        }

        public void ClearTable(string strTableName)
        {
            if (this.TableExists(strTableName))
                this.dsXML.Tables[strTableName].Rows.Clear();
        }

        public void Save()
        {
            //first wipe out any changes that would flag a write-back
            this.dsXML.AcceptChanges();

            //if we didn't read the XML file into an XmlDataDocument
            //construct the xml string and eliminate the '<DataSet>' values
            //before writing it back to file
            if (this.xmlDocument == null)
            {
                string strXML = this.dsXML.GetXml();

                if (strXML.IndexOf("<NewDataSet>") == 0)
                    strXML = strXML.TrimStart("<NewDataSet>".ToCharArray()).TrimEnd("</NewDataSet>".ToCharArray()).Trim();

                string strFilename = Path.GetFileName(strFileName);

                string ns = GetNamespaceString(strFilename);

                if (strXML.IndexOf("<?xml version=\"1.0\" encoding=\"utf-8\" ?>") != 0)
                    strXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n" + strXML;

                File.WriteAllText(strFileName, strXML);

                return;
            }

            //if the XML file was read into XmlDataDocument, just save the document
            this.xmlDocument.PreserveWhitespace = true;
            this.xmlDocument.Save(strFileName);//save it back out
        }

        /// <summary>
        /// Get the namespace declaration string for the given XML document that we're building
        /// </summary>
        /// <param name="strFilename">name of the file, without the file extension we're on</param>
        /// <returns>a namespace declaration, if the filename isn't one we know about, it returns an empty string</returns>
        private string GetNamespaceString(string strFilename)
        {
            if (strFilename == Constants.PUBLISH_SETTINGS_FILENAME)
                return " xmlns:" + Constants.PRODUCTNAME.ToLower() + "=\"" + Constants.PUBLISH_NAMESPACE + "\"";
            else if (strFilename == Constants.GLOBAL_SETTINGS_FILENAME)
                return " xmlns:" + Constants.PRODUCTNAME.ToLower() + "=\"" + Constants.GLOBAL_NAMESPACE + "\"";

            return "";
        }
    }
}
