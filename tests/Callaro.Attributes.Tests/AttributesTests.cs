/*
 * Checks Attributes against small XML files written on the fly, each wrapped by Write_File in a
 * home/attributes element. xUnit builds a new class instance for every test, so each test gets its
 * own random temp folder, and Dispose deletes that folder. The tests cover opening on the first
 * record, stepping and stopping at both ends, lookup by name, updates written to disk, and
 * failures from unknown names, missing values, missing files, malformed XML and empty record
 * lists.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace Callaro.Attributes.Tests
{
    public class AttributesTests : IDisposable
    {
        /// <summary>
        /// The name holds both an apostrophe and a double quote; in the file it is written with
        /// &amp;quot; entities, so lookup and update must match the decoded text.
        /// </summary>
        private const string QUOTED_NAME = "Owner's \"nick\"";

        private readonly string msFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public AttributesTests()
        {
            Directory.CreateDirectory(msFolder);
        }

        public void Dispose()
        {
            // The recursive delete also removes every file the test wrote.
            Directory.Delete(msFolder, true);
        }

        private string Write_File(string sRecords)
        {
            string sFile = Path.Combine(msFolder, Path.GetRandomFileName() + ".xml");
            File.WriteAllText(sFile, "<home><attributes>" + sRecords + "</attributes></home>");
            return sFile;
        }

        private string Write_Three_Records()
        {
            return Write_File("<attribute name=\"a\" value=\"1\"/><attribute name=\"b\" value=\"2\"/>"
                + "<attribute name=\"Owner's &quot;nick&quot;\" value=\"3\"/>");
        }

        [Fact]
        public void Open_Sits_On_First_Record()
        {
            Attributes oAttributes = new Attributes(Write_Three_Records());

            Assert.Equal("", oAttributes.Error_Message);
            Assert.Equal("a", oAttributes.Field_Name);
            Assert.Equal("1", oAttributes.Field_Value);
        }

        [Fact]
        public void Steps_Through_Records_And_Stops_At_Either_End()
        {
            Attributes oAttributes = new Attributes(Write_Three_Records());

            // Stepping back from the first record fails and leaves the fields on "a".
            Assert.False(oAttributes.Get_Previous_Record());
            Assert.Equal("a", oAttributes.Field_Name);
            Assert.True(oAttributes.Get_Next_Record());
            Assert.Equal("2", oAttributes.Field_Value);
            Assert.True(oAttributes.Get_Next_Record());
            Assert.Equal("3", oAttributes.Field_Value);
            // Stepping past the last record fails but keeps the fields on the last record.
            Assert.False(oAttributes.Get_Next_Record());
            Assert.Equal("3", oAttributes.Field_Value);
            Assert.True(oAttributes.Get_Previous_Record());
            Assert.Equal("b", oAttributes.Field_Name);
            Assert.True(oAttributes.Get_First_Record());
            Assert.Equal("a", oAttributes.Field_Name);
        }

        [Fact]
        public void Finds_A_Record_By_Name_Or_Blanks_The_Fields()
        {
            Attributes oAttributes = new Attributes(Write_Three_Records());

            Assert.True(oAttributes.Get_Specified_Row("b"));
            Assert.Equal("2", oAttributes.Field_Value);
            // Lookup is case-sensitive: "B" does not match "b", and a failed lookup blanks both
            // fields.
            Assert.False(oAttributes.Get_Specified_Row("B"));
            Assert.Equal("", oAttributes.Field_Name);
            Assert.Equal("", oAttributes.Field_Value);
        }

        [Fact]
        public void Update_Saves_The_Value_Into_The_File()
        {
            string sFile = Write_Three_Records();
            // Each update uses its own fresh instance, and a third instance reads the file, so the
            // tests pass only if Update_Attribute saves to disk.
            Assert.True(new Attributes(sFile).Update_Attribute("b", "new"));
            Assert.True(new Attributes(sFile).Update_Attribute(QUOTED_NAME, "quoted"));

            Attributes oAttributes = new Attributes(sFile);
            Assert.True(oAttributes.Get_Specified_Row("b"));
            Assert.Equal("new", oAttributes.Field_Value);
            Assert.True(oAttributes.Get_Specified_Row(QUOTED_NAME));
            Assert.Equal("quoted", oAttributes.Field_Value);
            // The record that was not updated must keep its old value.
            Assert.True(oAttributes.Get_Specified_Row("a"));
            Assert.Equal("1", oAttributes.Field_Value);
        }

        [Fact]
        public void Update_Fails_For_Unknown_Name_Or_Missing_Value_And_Leaves_The_File()
        {
            // This record has no value attribute, so Field_Value reads as "" and an update of "a"
            // fails just like one of the unknown "x".
            string sFile = Write_File("<attribute name=\"a\"/>");
            string sBefore = File.ReadAllText(sFile);
            Attributes oAttributes = new Attributes(sFile);

            Assert.Equal("", oAttributes.Field_Value);
            Assert.False(oAttributes.Update_Attribute("x", "new"));
            Assert.False(oAttributes.Update_Attribute("a", "new"));
            // The file text must be unchanged after both failed updates.
            Assert.Equal(sBefore, File.ReadAllText(sFile));
        }

        [Fact]
        public void Missing_File_Is_Reported_And_Every_Call_Fails()
        {
            string sFile = Path.Combine(msFolder, "missing.xml");
            Attributes oAttributes = new Attributes(sFile);

            // A missing file does not throw; the constructor reports it through Error_Message with
            // this exact text.
            Assert.Equal("Unable locate Information file: " + sFile, oAttributes.Error_Message);
            Assert.False(oAttributes.Get_First_Record());
            Assert.NotEqual("", oAttributes.Error_Message);
            Assert.False(oAttributes.Get_Next_Record());
            Assert.False(oAttributes.Get_Previous_Record());
            Assert.False(oAttributes.Get_Specified_Row("a"));
            Assert.False(oAttributes.Update_Attribute("a", "new"));
        }

        [Fact]
        public void Malformed_File_Throws()
        {
            string sFile = Path.Combine(msFolder, "bad.xml");
            File.WriteAllText(sFile, "<home><attributes>");

            // Malformed XML, unlike a missing file, escapes the constructor as an XmlException.
            Assert.Throws<XmlException>(() => new Attributes(sFile));
        }

        [Fact]
        public void File_With_No_Records_Has_None_To_Read_Or_Find()
        {
            // An empty attributes element opens without error but has no record to read or find.
            Attributes oAttributes = new Attributes(Write_File(""));

            Assert.False(oAttributes.Get_First_Record());
            Assert.False(oAttributes.Get_Specified_Row("a"));
        }
    }
}
