/*
 * Tests the job XML layer. RecodeXmlDoc loads, edits and saves job files checked against a schema,
 * and RecodeXmlNode and RecodeXmlAtt handle conversions. XmlDoc is namespace-aware, and the
 * XElement extension getters fall back to defaults. Each instance routes the static
 * XmlParserErrorFunction into its own list, so a test can assert which error codes were raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Ellemex.Recode.RecodeXml;
using Ellemex.Recode.Utilities;
using Xunit;

namespace JobManager.Tests
{
    public class XmlLibTests : IDisposable
    {
        readonly string _dir = TestFiles.NewFolder();
        /// <summary>
        /// Error codes are kept in the order the handler reported them, and tests compare the full
        /// sequence.
        /// </summary>
        readonly List<XMLERRCODE> _errors = new List<XMLERRCODE>();

        public XmlLibTests()
        {
            // The handler is static, so Dispose must reset it, or later tests would write into
            // this instance's list.
            RecodeXmlError.XmlParserErrorFunction = (sender, e) => _errors.Add(e.ErrorCode);
        }

        public void Dispose()
        {
            RecodeXmlError.XmlParserErrorFunction = null;
        }

        [Fact]
        public void JobFile_LoadsEditsSavesAndReloads()
        {
            string path = TestFiles.Write(_dir, "Jobs.xml", "<JobManager><Job Name=\"first\" Quality=\"3\">text<Trim Start=\"1\" /></Job></JobManager>");
            // With false, LoadXmlDocument takes a file path; the embedded-resource test passes
            // true with a resource name.
            RecodeXmlDoc doc = new RecodeXmlDoc(false);
            Assert.True(doc.LoadXmlDocument(path));

            // Indexing RootNode by element name gives the first Job child, which RecodeXmlNode
            // wraps.
            RecodeXmlNode job = new RecodeXmlNode(doc.RootNode["Job"]);
            Assert.Equal("first", (string)job[XmlAttributeName.NAME]);
            Assert.Equal(3, (int)job[XmlAttributeName.QUALITY]);
            job[XmlAttributeName.NAME] = "second";
            job[XmlAttributeName.ENABLED] = true;
            // Setting through the wrapper changes the underlying element, which is what SaveToXml
            // writes.
            Assert.Equal("second", doc.RootNode["Job"].Attributes["Name"].Value);
            Assert.True(doc.SaveToXml());

            RecodeXmlDoc reloaded = new RecodeXmlDoc(false);
            Assert.True(reloaded.LoadXmlDocument(path));
            RecodeXmlNode saved = new RecodeXmlNode(reloaded.RootNode["Job"]);
            Assert.Equal("second", (string)saved[XmlAttributeName.NAME]);
            // ENABLED set from true must read back as true after the reload;
            // Att_IntAndBoolReportBadText shows true is stored as 1.
            Assert.True(saved[XmlAttributeName.ENABLED]);
            Assert.Empty(_errors);
        }

        [Fact]
        public void Node_UpdateAttributesTakesAnotherNodesAttributes()
        {
            RecodeXmlDoc doc = new RecodeXmlDoc(false);
            Assert.True(doc.LoadXmlDocument(TestFiles.Write(_dir, "Jobs.xml", "<JobManager><Job Name=\"first\" /><Job Name=\"second\" Quality=\"4\" /></JobManager>")));
            RecodeXmlNode job = new RecodeXmlNode(doc.RootNode["Job"]);
            // UpdateAttributes copies from LastChild, the second Job, so Name is replaced and
            // Quality 4 is added.
            Assert.True(job.UpdateAttributes(doc.RootNode.LastChild));
            Assert.Equal("second", (string)job[XmlAttributeName.NAME]);
            Assert.Equal(4, (int)job[XmlAttributeName.QUALITY]);
        }

        [Fact]
        public void Save_KeepsTheFileWhenTheDocumentFailsTheSchema()
        {
            string path = TestFiles.Write(_dir, "Jobs.xml", "<JobManager />");
            RecodeXmlDoc doc = new RecodeXmlDoc(false);
            Assert.True(doc.LoadXmlDocument(path));
            // Swapping the root for an undeclared element makes the document fail the schema on
            // save.
            doc.ReplaceChild(doc.CreateElement("Unknown"), doc.DocumentElement);

            Assert.False(doc.SaveToXml());
            Assert.True(doc.XmlErrors.XmlSaveError.PARSEERROR);
            // A failed save leaves the file's old contents in place.
            Assert.Equal("<JobManager />", File.ReadAllText(path));
        }

        [Fact]
        public void Load_FailsOnUndeclaredMalformedOrMissingFiles()
        {
            // An undeclared root fails with PARSEERROR and reports XML_ERROR_WHILE_LOAD. Malformed
            // text sets XMLEXCEPTION, and a missing file sets OTHER.
            RecodeXmlDoc undeclared = new RecodeXmlDoc(false);
            Assert.False(undeclared.LoadXmlDocument(TestFiles.Write(_dir, "a.xml", "<Unknown />")));
            Assert.True(undeclared.XmlErrors.XmlLoadError.PARSEERROR);
            Assert.Contains(XMLERRCODE.XML_ERROR_WHILE_LOAD, _errors);

            RecodeXmlDoc malformed = new RecodeXmlDoc(false);
            Assert.False(malformed.LoadXmlDocument(TestFiles.Write(_dir, "b.xml", "<JobManager>")));
            Assert.True(malformed.XmlErrors.XmlLoadError.XMLEXCEPTION);

            RecodeXmlDoc missing = new RecodeXmlDoc(false);
            Assert.False(missing.LoadXmlDocument(Path.Combine(_dir, "none.xml")));
            Assert.True(missing.XmlErrors.XmlLoadError.OTHER);
        }

        [Fact]
        public void EmbeddedResource_LoadsByNameAndIsNotSaved()
        {
            RecodeXmlDoc doc = new RecodeXmlDoc(true);
            // With true, the argument names an embedded resource whose root is a schema element,
            // and SaveToXml refuses to write it.
            doc.LoadXmlDocument(XMLRESOURCENAMES.DBVALIDATION_NAME);
            Assert.Equal("schema", doc.RootNode.LocalName);
            Assert.False(doc.SaveToXml());
        }

        [Fact]
        public void Att_LongAndDoubleUseTheInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as the decimal separator, so these checks show the conversions
            // ignore the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                RecodeXmlAtt tenth = 0.1;
                Assert.Equal("0.1", tenth.Value);
                Assert.Equal(0.1, (double)tenth);
                // "0,1x" does not parse in the invariant culture and gives 0.0.
                Assert.Equal(0.0, (double)new RecodeXmlAtt("0,1x"));
                Assert.Equal(5000000000L, (long)new RecodeXmlAtt("5000000000"));
                Assert.Equal(0L, (long)new RecodeXmlAtt("five"));
                // A null attribute converts to -1 as a long and raises XML_NULL_NODE. That is the
                // only error expected, so failed double and long parses report nothing.
                Assert.Equal(-1L, (long)(RecodeXmlAtt)null);
                Assert.Equal(new[] { XMLERRCODE.XML_NULL_NODE }, _errors.ToArray());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Att_IntAndBoolReportBadText()
        {
            Assert.Equal(0, (int)new RecodeXmlAtt("abc"));
            // 3000000000 exceeds int.MaxValue 2147483647, so it gives 0 and
            // XML_OVERFLOW_EXCEPTION, after the format error from abc.
            Assert.Equal(0, (int)new RecodeXmlAtt("3000000000"));
            Assert.Equal(new[] { XMLERRCODE.XML_FORMAT_EXCEPTION, XMLERRCODE.XML_OVERFLOW_EXCEPTION }, _errors.ToArray());

            // Any nonzero number is true, including -3, and true is written as 1.
            Assert.True(new RecodeXmlAtt("-3"));
            Assert.False(new RecodeXmlAtt("0"));
            Assert.Equal("1", ((RecodeXmlAtt)true).Value);
        }

        [Fact]
        public void XmlDoc_GetsSetsAndSavesInItsNamespace()
        {
            XmlDoc doc = new XmlDoc(TestFiles.Write(_dir, "settings.xml", "<Settings xmlns=\"urn:s\"><Player><Path>a</Path></Player></Settings>"));
            Assert.True(doc.IsLoaded);
            Assert.Equal("a", doc.GetValue("Player/Path"));
            Assert.Null(doc.GetValue("Player/Missing"));
            // SetValue returns false both when the value is unchanged and when it is empty; only a
            // real change returns true.
            Assert.False(doc.SetValue("Player/Path", "a"));
            Assert.False(doc.SetValue("Player/Path", ""));
            Assert.True(doc.SetValue("Player/Path", "b"));
            // Path is still a single element after the set, so SetValue edits in place.
            Assert.Single(doc.GetElements("Player", "Path"));

            string copy = Path.Combine(_dir, "new", "settings.xml");
            // The target folder does not exist yet, and Save is expected to create it.
            doc.Save(copy);
            Assert.Equal("b", new XmlDoc(copy).GetValue("Player/Path"));
            // A missing file gives IsLoaded false rather than an exception.
            Assert.False(new XmlDoc(Path.Combine(_dir, "none.xml")).IsLoaded);
        }

        [Fact]
        public void XmlExtensions_ReadAttributesOrTheirDefaults()
        {
            XElement e = XElement.Parse("<E i=\"7\" l=\"5000000000\" d=\"0.5\" b=\"true\" v=\"Older\" bad=\"x\" />");
            Assert.Equal(7, e.GetIntAttribute("i"));
            // Each getter returns the given default when the attribute is missing or cannot be
            // parsed.
            Assert.Equal(-1, e.GetIntAttribute("bad", -1));
            Assert.Equal(5000000000L, e.GetLongAttribute("l"));
            Assert.Equal(2L, e.GetLongAttribute("bad", 2));
            Assert.Equal(0.5, e.GetDoubleAttribute("d"));
            Assert.Equal(1.5, e.GetDoubleAttribute("none", 1.5));
            Assert.True(e.GetBoolAttribute("b"));
            Assert.True(e.GetBoolAttribute("bad", true));
            Assert.Equal(Utils.FileVersionComparison.Older, e.GetEnumAttribute("v", Utils.FileVersionComparison.Error));
            Assert.Equal(Utils.FileVersionComparison.Error, e.GetEnumAttribute("bad", Utils.FileVersionComparison.Error));
            Assert.Equal("x", e.GetAttribute("bad"));
            // GetAttribute gives an empty string for a missing attribute, not null.
            Assert.Equal("", e.GetAttribute("none"));

            // With false as the third argument, the attribute is not added.
            e.AddAttribute("n", 1, false);
            Assert.Null(e.Attribute("n"));
        }
    }
}
