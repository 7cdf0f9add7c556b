/*
 * Reads and edits a flat XML list of name/value pairs, where each attribute element under an
 * attributes element carries a name and a value attribute. The constructor loads the file and
 * positions a navigator on the first matching element. The Get_ methods then move that shared
 * navigator between sibling nodes and copy the current name and value into fields read through
 * Field_Name and Field_Value. Update_Attribute works apart from the navigator: it finds a record
 * by name in the loaded document and saves the whole document back to the same file.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Security;
using System.Security.Permissions;
using System.IO;

namespace Callaro.Attributes
{       
	public class Attributes
	{
        /// <summary>
        /// Counts moves from the first record; Get_First_Record sets it to 0, and each successful
        /// next or previous move raises or lowers it by one.
        /// </summary>
        private int mnCurrent_Row;
        private XmlDocument m_XmlDoc;
        private XPathNavigator m_XPathNav;
        /// <summary>
        /// The navigation methods move the navigator returned by Current, so they step through
        /// sibling nodes rather than advancing the iterator itself.
        /// </summary>
        private XPathNodeIterator m_xpi;

        private string msFile = "";
        private string msError_Msg = "";
        private string msXPath = "";

        private string msField_Value = "";
        private string msField_Name = "";

        /// <summary>
        /// A missing file does not throw: Error_Message is set and the document fields stay null,
        /// so later calls hit an exception, catch it and return false.
        /// </summary>
        public Attributes(string sFile)
        {
            msFile = sFile;
            Open_File();
        }

        private bool Open_File()
        {
            msError_Msg = "";

            // A missing file is reported only through Error_Message, while load or parse errors
            // below are rethrown to the caller.
            if (!File.Exists(msFile))
            {
                msError_Msg = "Unable locate Information file: " + msFile;
                return false;
            }

            try
            {
                FileIOPermission fp = new FileIOPermission(FileIOPermissionAccess.Write, msFile);
                fp.AddPathList(FileIOPermissionAccess.Write, msFile);

                m_XmlDoc = new XmlDocument();
                m_XmlDoc.Load(msFile);
                m_XPathNav = m_XmlDoc.CreateNavigator();

                msXPath = Build_Record_XPath();

                m_xpi = m_XPathNav.Select(msXPath);
                // Makes Current usable; with no match Get_First_Record sees Count 0 and returns
                // false before touching Current.
                m_xpi.MoveNext();

                Get_First_Record();

                return true;
            }
            catch(Exception e)
            {
                msError_Msg = e.Message;
                throw e;
            }
        }

        private string Build_Record_XPath()
        {
            return "//" + Constants_Attributes.TABLE + "/" + Constants_Attributes.RECORD;
        }

        private string Build_Parent_XPath()
        {
            return "//" + Constants_Attributes.TABLE;
        }

        private string Build_Specified_Record_XPath(string sValue)
        {
            return Build_Record_XPath() + " [@" + Constants_Attributes.NAME + " = " + XPath_Literal(sValue) + "]";
        }

        /// <summary>
        /// Builds an XPath string literal for any input, with null treated as empty. Input without
        /// single quotes is wrapped in them, and input without double quotes is wrapped in those.
        /// Otherwise the text is split on single quotes, e.g. a'b"c becomes concat('a', "'",
        /// 'b"c').
        /// </summary>
        private static string XPath_Literal(string sValue)
        {
            if (sValue == null)
                sValue = "";

            if (!sValue.Contains("'"))
                return "'" + sValue + "'";

            if (!sValue.Contains("\""))
                return "\"" + sValue + "\"";

            return "concat('" + sValue.Replace("'", "', \"'\", '") + "')";
        }

        private bool Populate_Properties()
        {
            msError_Msg = "";

            try
            {
                // GetAttribute gives an empty string for an absent attribute, so a record lacking
                // name or value yields blanks, not an error.
                msField_Name = m_xpi.Current.GetAttribute(Constants_Attributes.NAME, "");
                msField_Value = m_xpi.Current.GetAttribute(Constants_Attributes.VALUE, "");

                return true;
            }
            catch (Exception e)
            {
                msError_Msg = e.Message;
                return false;
            }
        }

        private void Set_Properties_Blank()
        {
            msField_Name = "";
            msField_Value = "";
        }

        public string Error_Message
        {
            get { return msError_Msg; }
        }

        public string Field_Value
        {
            get { return msField_Value; }
        }

        public string Field_Name
        {
            get { return msField_Name; }
        }

        /// <summary>
        /// Returns false when no record has this name, when the match has no value attribute, or
        /// when saving fails. Error_Message is not cleared first, so on success it keeps any
        /// earlier text.
        /// </summary>
        public bool Update_Attribute(string AttributeName, string Value)
        {
            string sXPath = this.Build_Specified_Record_XPath(AttributeName);

            try
            {
                XmlNode xNode = this.m_XmlDoc.SelectSingleNode(sXPath);

                if (xNode == null)
                    return false;

                xNode.Attributes[Constants_Attributes.VALUE].Value = Value;
                this.m_XmlDoc.Save(this.msFile);

                xNode = null;

                return true;
            }
            catch(Exception e)
            {
                msError_Msg = e.Message;
                return false;
            }
        }

        public bool Get_First_Record()
        {
            msError_Msg = "";

            try
            {
                if (m_xpi.Count == 0)
                    return false;

                // MoveToFirst goes to the first sibling of the current node, returning to the list
                // start wherever the navigator was.
                if (!m_xpi.Current.MoveToFirst())
                    return false;

                mnCurrent_Row = 0;

                return this.Populate_Properties();
            }
            catch (Exception e)
            {
                this.msError_Msg = e.Message;
                return false;
            }
        }

        public bool Get_Next_Record()
        {
            msError_Msg = "";

            try
            {
                if (m_xpi.Count == 0)
                    return false;

                // At the last sibling this returns false and leaves the position and fields
                // unchanged.
                if (!m_xpi.Current.MoveToNext())
                    return false;

                mnCurrent_Row++;

                return this.Populate_Properties();
            }
            catch (Exception e)
            {
                this.msError_Msg = e.Message;
                return false;
            }
        }

        public bool Get_Previous_Record()
        {
            msError_Msg = "";

            try
            {
                if (m_xpi.Count == 0)
                    return false;

                if (!m_xpi.Current.MoveToPrevious())
                    return false;

                mnCurrent_Row--;

                return this.Populate_Properties();
            }
            catch (Exception e)
            {
                this.msError_Msg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// On a match, later next and previous calls continue from it. On failure the fields are
        /// blanked and the navigator rests on the last sibling, so Get_Next_Record then returns
        /// false.
        /// </summary>
        public bool Get_Specified_Row(string sGroup_Value)
        {
            msError_Msg = "";

            try
            {
                m_xpi.Current.MoveToFirst();

                do
                {
                    if (sGroup_Value == m_xpi.Current.GetAttribute(Constants_Attributes.NAME, ""))
                        return Populate_Properties();
                } while (m_xpi.Current.MoveToNext());

                Set_Properties_Blank();

                return false;
            }
            catch (Exception e)
            {
                Set_Properties_Blank();
                msError_Msg = e.Message;
                return false;
            }
        }
	}	
    /// <summary>
    /// Names the record paths are built from; the file is expected as an attributes element holding
    /// attribute elements with name and value attributes.
    /// </summary>
    public class Constants_Attributes
    {
        public Constants_Attributes() { }

        public const string ROOT = "home";
        public const string TABLE = "attributes";
        public const string RECORD = "attribute";

        public const string VALUE = "value";
        public const string NAME = "name";
    }
}
