/*
 * Wraps System.Xml documents, nodes and attributes with typed conversions and central error
 * reporting. RecodeXmlDoc loads a file from disk or an embedded resource through a validating
 * reader that uses a schema read from an embedded resource, and later validates again before
 * saving; messages go into separate load and save logs. RecodeXmlNode caches every attribute of an
 * XmlNode as a RecodeXmlAtt keyed by name, and each cached attribute keeps its parent node so
 * value changes can be written back to the DOM. Every reported problem passes through
 * RecodeXmlError.SendXmlError, which forwards it to one static delegate when one is set.
 */
using System;
using System.Collections;
using System.Xml;
using Ellemex.Recode.Utilities;
using System.IO;
using System.Collections.ObjectModel;
using System.Xml.Schema;
using System.Linq;
using System.Globalization;

namespace Ellemex.Recode.RecodeXml
{
    /// <summary>
    /// Holds an attribute value as a string and converts it implicitly to and from string, int,
    /// long, bool and double. When it was built with a name and parent node, it also writes value
    /// changes back to that node.
    /// </summary>
    public class RecodeXmlAtt
    {
        string _xmlAttributeValue;

        public string XmlAttVal
        {
            get { return _xmlAttributeValue; }
            set
            {
                // The cached value always changes, but the DOM only changes when a parent node is
                // set and it already has an attribute of this name; otherwise the write stays
                // local.
                _xmlAttributeValue = value;
                if (_xmlParentNode != null)
                {
                    XmlAttribute xmlAttribute = _xmlParentNode.Attributes[_xmlAttributeName];
                    if (xmlAttribute != null)
                    {
                        xmlAttribute.Value = value;
                    }
                }
            }
        }

        string _xmlAttributeName;

        XmlNode _xmlParentNode;

        public XmlNode ParentNode
        {
            get { return _xmlParentNode; }
            set { _xmlParentNode = value; }
        }

        RecodeXmlAtt() { }

        public RecodeXmlAtt(string xmlAttributeValue)
        {
            _xmlAttributeValue = xmlAttributeValue;
        }

        public RecodeXmlAtt(string xmlAttributeValue, string xmlAttributeName, XmlNode xmlParentNode)
        {
            _xmlAttributeValue = xmlAttributeValue;
            _xmlAttributeName = xmlAttributeName;
            _xmlParentNode = xmlParentNode;
        }

        public string ToStr()
        {
            return _xmlAttributeValue;
        }

        public static implicit operator string(RecodeXmlAtt rxaVar)
        {
            // A null attribute is reported as XML_NULL_NODE and becomes an empty string rather
            // than throwing.
            if (rxaVar == null)
            {
                RecodeXmlError.SendXmlError(null, XMLERRCODE.XML_NULL_NODE, "Xml null node", string.Empty);
                return string.Empty;
            }
            return rxaVar.XmlAttVal;
        }

        public string Name
        {
            get { return _xmlAttributeName; }
        }

        public string Value
        {
            get { return _xmlAttributeValue; }
        }

        /// <summary>
        /// The result has no name or parent, so assigning its XmlAttVal never reaches a DOM node.
        /// </summary>
        public static implicit operator RecodeXmlAtt(string strVal)
        {
            return new RecodeXmlAtt(strVal);
        }

        public static implicit operator RecodeXmlAtt(XmlAttribute xmlAtt)
        {
            if (xmlAtt == null)
            {
                return null;
            }
            // Only the value is copied. The name and owner node are dropped, so the result is
            // detached from the XmlAttribute it came from.
            return new RecodeXmlAtt(xmlAtt.Value);
        }

        public static implicit operator int(RecodeXmlAtt rxaVar)
        {
            // Null reports XML_NULL_NODE and yields -1. Text that cannot be parsed is reported by
            // ToInt and yields 0, and the success flag is discarded.
            if (rxaVar == null)
            {
                RecodeXmlError.SendXmlError(null, XMLERRCODE.XML_NULL_NODE, "Xml null node", "");
                return -1;
            }
            bool bOK = false;
            return rxaVar.ToInt(ref bOK);
        }

        public static implicit operator long(RecodeXmlAtt rxaVar)
        {
            // Null gives -1 after reporting. Parsing is delegated to Utils.ToLong, and its success
            // flag is ignored here.
            if (rxaVar == null)
            {
                RecodeXmlError.SendXmlError(null, XMLERRCODE.XML_NULL_NODE, "Xml null node", "");
                return -1;
            }
            bool bOK = false;
            return Utils.ToLong(rxaVar.XmlAttVal, ref bOK);
        }

        public static implicit operator RecodeXmlAtt(int nVal)
        {
            // Stored as text, so 42 becomes "42" and reads back through ToInt.
            return new RecodeXmlAtt(Convert.ToString(nVal));
        }

        public static implicit operator bool(RecodeXmlAtt rxaVar)
        {
            if (rxaVar == null)
            {
                RecodeXmlError.SendXmlError(null, XMLERRCODE.XML_NULL_NODE, "Xml null node", "");
                return false;
            }
            bool bOK = false;
            // Any integer other than 0 is true, so "1" and "5" read as true. Text that is not a
            // number parses to 0 and reads as false.
            return rxaVar.ToInt(ref bOK) != 0;
        }

        public static implicit operator RecodeXmlAtt(bool bVal)
        {
            // Writes "1" or "0", which the bool conversion above reads back to the same value.
            return new RecodeXmlAtt(bVal ? "1" : "0");
        }

        public static implicit operator double(RecodeXmlAtt rxaVar)
        {
            if (rxaVar == null)
            {
                RecodeXmlError.SendXmlError(null, XMLERRCODE.XML_NULL_NODE, "Xml null node", "");
                return -1;
            }
            bool bOK = false;
            return Utils.ToDouble(rxaVar.XmlAttVal, ref bOK);
        }

        public static implicit operator RecodeXmlAtt(double dblVal)
        {
            // The "R" round-trip format with the invariant culture keeps full precision and always
            // uses a dot as the decimal separator, so 0.1 is stored as "0.1" on every machine
            // locale.
            return new RecodeXmlAtt(dblVal.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets bOK to true only when Convert.ToInt32 succeeds. For example, "42" gives 42 and
        /// true; "abc" reports XML_FORMAT_EXCEPTION and gives 0 and false; "3000000000" reports
        /// XML_OVERFLOW_EXCEPTION and gives 0 and false. A null string converts to 0 without an
        /// exception.
        /// </summary>
        public int ToInt(ref bool bOK)
        {
            bOK = false;
            int nVal = 0;
            try
            {
                nVal = Convert.ToInt32(_xmlAttributeValue);
                bOK = true;
            }
            catch (OverflowException e)
            {
                RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_OVERFLOW_EXCEPTION, e.Message, "");
            }
            catch (FormatException e)
            {
                RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_FORMAT_EXCEPTION, e.Message, "");
            }

            return nVal;
        }
    }
    /// <summary>
    /// Records one load or save attempt: messages go into separate error and warning lists, and the
    /// public flags record which kinds of failure happened. ClearLogs empties the lists but does
    /// not reset the flags, so flags set by earlier attempts on the same object remain true.
    /// </summary>
    public class XMLERROR
    {
        public bool PARSEERROR;
        public bool PARSEWARNING;
        public bool XMLSCHEMAEXCEPTION;
        public bool ARGUMENTNULLEXCEPTION;
        public bool OTHER;
        public bool XMLSCHEMAVALIDATION;
        public bool XMLEXCEPTION;

        ObservableCollection<string> _allErrors = new ObservableCollection<string>();
        /// <summary>
        /// Every added error is also reported through SendXmlError with code XML_ERROR_WHILE_SAVE,
        /// whichever log it is added to.
        /// </summary>
        public void AddError(string msg)
        {
            _allErrors.Add(msg);
            RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_ERROR_WHILE_SAVE, msg, "");
        }
        

        ObservableCollection<string> _allWarnings = new ObservableCollection<string>();
        /// <summary>
        /// Warnings are only stored and are not sent through SendXmlError.
        /// </summary>
        public void AddWarning(string msg)
        {
            _allWarnings.Add(msg);
        }
        

        public void ClearLogs()
        {
            _allErrors.Clear();
            _allWarnings.Clear();
        }

        /// <summary>
        /// Errors and warnings are counted together, and callers treat any count above zero as a
        /// failure, so one warning is enough to fail a load or save.
        /// </summary>
        public int GetErrorWarningCount()
        {
            return _allErrors.Count + _allWarnings.Count;
        }
    }

    /// <summary>
    /// Keeps load and save logs apart, so clearing one at the start of an operation leaves the
    /// other intact.
    /// </summary>
    public class XMLERRORS
    {
        public XMLERROR XmlLoadError = new XMLERROR();
        public XMLERROR XmlSaveError = new XMLERROR();
    }
    /// <summary>
    /// Codes carried by RecodeXmlErrorArgs so a handler can tell failures apart.
    /// </summary>
    public enum XMLERRCODE
    {
        XML_NULL_NODE,
        XML_FILE_SYNTAX_ERROR,
        XML_FILE_MISSING,
        XML_INIT_ERROR,
        XML_NODE_INIT_ERROR,
        XML_TYPE_CONV_ERROR,
        XML_OVERFLOW_EXCEPTION,
        XML_FORMAT_EXCEPTION,
        XML_NULL_POINTER,
        XML_ACCESS_DENIDE,
        XML_ERROR_WHILE_SAVE,
        XML_ERROR_WHILE_LOAD,
    }

    /// <summary>
    /// Attribute names used in the job and profile XML.
    /// </summary>
    public static class XmlAttributeName
    {
        public const string DEVICEGUID = "DeviceGUID";
        public const string BASEPROFILEGUID = "BaseProfileGUID";
        public const string START = "Start";
        public const string END = "End";
        public const string GUID = "GUID";
        public const string PARENTGUID = "ParentGUID";
        public const string ID = "ID";
        public const string QUALITY = "Quality";
        public const string ENABLED = "Enabled";
        public const string NAME = "Name";
        public const string VENDOR = "Vendor";
        public const string PROFILENAME = "ProfileName";
        public const string ALLOWEDIDS = "AllowedIDs";
        public const string ATTRIBUTENAME = "AttributeName";	
    }

    /// <summary>
    /// DBVALIDATION_NAME names the schema resource, and RESOURCEFILEPARENT_NAME names the file that
    /// both it and embedded XML documents are looked up in through Utils.GetEmbededResPath.
    /// </summary>
    public class XMLRESOURCENAMES
    {
        public const string DBVALIDATION_NAME = "DbValidator.xsd";
        public const string RESOURCEFILEPARENT_NAME = "JobManager.dll";
    }

    /// <summary>
    /// Element names used in the job and profile XML.
    /// </summary>
    public static class XmlElementName
    {
        public const string  PROFILE_DEVICE = "Profile_Device";
        public const string  PROFILE_DEVICES = "Profile_Devices";
        public const string  RECODEJOBROOT = "RecodeJob";
        public const string  BASEPROFILE = "BaseProfile";
        public const string  DEVICE = "Device";
        public const string  JOB = "Job";
        public const string  JOBMANAGER = "JobManager";
        public const string  TRIM = "Trim";
        public const string  BASEPROFILES = "BaseProfiles";
        public const string  DEVICES = "Devices";
        public const string  DVDMEDIASOURCEITEMS = "DvdMediaSourceItems";
        public const string  DVDMEDIASOURCEITEM = "DvdMediaSourceItem";
        public const string  PREFERENCES = "Preferences";
        public const string  PROFILELIMITATIONS = "ProfileLimitations";
        public const string  PROFILELIMITATION = "ProfileLimitation";
        public const string  DEPENDENCIES = "Dependencies";
        public const string  SUPPORTEDMEDIATYPES = "SupportedMediaTypes";
        public const string  SUPPORTEDMEDIATYPE = "SupportedMediaType";
        public const string  SUPPORTEDOPTIONS = "SupportedOptions";
        public const string  SUPPORTEDOPTION = "SupportedOption";
    }

    /// <summary>
    /// Attribute names for preference values.
    /// </summary>
    public static class XmlPreferenceAttName
    {
        public const string AspectRatioID = "AspectRatio";
        public const string DeinterlaceID = "Deinterlacing";
        public const string ContainerID = "ContainerFormat";
        public const string EncodingMethodID = "EncodingMethod";
        public const string FrameRate = "FrameRate";
        public const string AudioBitRate = "AudioBitRate";
        public const string AudioBitRateModeID = "BitrateMode";
        public const string VideoFormatID = "VideoFormat";
        public const string AudioFormatID = "AudioFormat";
        public const string ResolutionID = "Resolution";
        public const string AudioSamplingRate = "AudioSamplingRate";
        public const string ResizingMethodID = "ResizingMethod";
        public const string OutputMode = "RippingMode";
        public const string OutputSplitSize = "OutputSplitSize";
        public const string OutputFitToTargetSize = "OutputFitToTargetSize";
        public const string AudioChannelID = "AudioChannel";
    }

    public static class XmlOtherConsts
    {
        public const string DBVALIDATOR_TAG = "[DBVALIDATOR_PATH]";
        public const char COMMA_SEPARATED = ';';
        public const string VALUES = "Values";
        public const string VALUE = "Value";
    }
}
namespace Ellemex.Recode.RecodeXml
{
    /// <summary>
    /// An XmlDocument that knows where it was loaded from and records load and save problems in
    /// XmlErrors. The bool constructor chooses between reading an embedded resource and reading a
    /// disk file. The string constructor leaves embedded mode off, so files are read from disk.
    /// </summary>
    public class RecodeXmlDoc : XmlDocument
    {
        private string _strFullXmlFileName;

        public XMLERRORS XmlErrors
        {
            get { return _allXmlErrors; }
            set { _allXmlErrors = value; }
        }

        public XmlNode RootNode
        {
            get
            {
                return this.DocumentElement;
            }
        }
        
        private XMLERRORS _allXmlErrors = new XMLERRORS();
        
        private string _schema;
        private bool _embededResource;

        public RecodeXmlDoc(bool embededResource)
        {
            _embededResource = embededResource;
        }

        public RecodeXmlDoc(string schema)
        {
            _schema = schema;
        }

        /// <summary>
        /// return true if success, else return false.         
        /// </summary>
        public bool LoadXmlDocument(string xmlFileInfo)
        {
            _allXmlErrors.XmlLoadError.ClearLogs();
            // The name is kept so SaveToXml can write back to the same path. In embedded mode it
            // is a resource name, and saving is refused.
            _strFullXmlFileName = xmlFileInfo;
            XmlReader reader = null;
            Stream resourceStream = null;
            Stream schemaResourceStream = null;
            XmlSchema xs = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // The schema comes from an embedded resource. If it is missing, or cannot be read
                // or compiled, xs stays null and loading continues without adding that schema.
                schemaResourceStream = Utils.GetEmbededResPath(XMLRESOURCENAMES.DBVALIDATION_NAME, XMLRESOURCENAMES.RESOURCEFILEPARENT_NAME);
                if (schemaResourceStream != null)
                {
                    try
                    {
                        // Problems reported while reading or compiling the schema go to the load
                        // log through the same handler as document validation.
                        xs = XmlSchema.Read(schemaResourceStream, new ValidationEventHandler(LoadXmlValidationEventHandler));
                        xs.Compile(new ValidationEventHandler(LoadXmlValidationEventHandler), null);
                    }
                    catch (Exception)
                    {
                        xs = null;
                    }
                }
                
                try
                {
                    if (xs != null)
                    {
                        settings.Schemas.Add(xs);
                    }
                }
                catch (XmlSchemaException e)
                {
                    _allXmlErrors.XmlLoadError.AddError(e.Message);
                    _allXmlErrors.XmlLoadError.XMLSCHEMAEXCEPTION = true;
                }
                catch (ArgumentNullException e)
                {
                    _allXmlErrors.XmlLoadError.AddError(e.Message);
                    _allXmlErrors.XmlLoadError.ARGUMENTNULLEXCEPTION = true;
                }
                catch (Exception e)
                {
                    _allXmlErrors.XmlLoadError.AddError(e.Message);
                    _allXmlErrors.XmlLoadError.OTHER = true;
                }

                
                // The handler records warnings as well as errors, and ReportValidationWarnings
                // makes the reader raise warnings, so a warning alone makes the load return false.
                settings.ValidationEventHandler += new ValidationEventHandler(LoadXmlValidationEventHandler);
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                settings.ValidationType = ValidationType.Schema;
                if (_embededResource)
                {
                    // In embedded mode xmlFileInfo is a resource name looked up in
                    // RESOURCEFILEPARENT_NAME, not a path on disk.
                    resourceStream = Utils.GetEmbededResPath(xmlFileInfo, XMLRESOURCENAMES.RESOURCEFILEPARENT_NAME);
                    reader = XmlReader.Create(resourceStream, settings);
                }
                else
                {
                    // A missing file becomes FileNotFoundException, which the general catch below
                    // records as an error with the OTHER flag.
                    if (!File.Exists(xmlFileInfo))
                    {
                        throw new FileNotFoundException();
                    }
                    reader = XmlReader.Create(xmlFileInfo, settings);
                }
                // Validation events fire while the reader is consumed here, so the error count is
                // only meaningful after Load returns.
                this.Load(reader);
                reader.Close();
                // If anything was logged, a general XML_ERROR_WHILE_LOAD notice is sent. The
                // streams are closed here because this path returns before the shared cleanup
                // below.
                if (_allXmlErrors.XmlLoadError.GetErrorWarningCount() > 0)
                {
                    RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_ERROR_WHILE_LOAD, "Error in loading XML file", "");
                    if (resourceStream != null)
                    {
                        resourceStream.Close();
                    }
                    if (schemaResourceStream != null)
                    {
                        schemaResourceStream.Close();
                    }
                    return false;
                }
            }
            catch (XmlException e)
            {
                // XmlException covers malformed XML, and XmlSchemaValidationException covers
                // validation failures thrown instead of reported through the handler. Each is
                // logged with its own flag, and execution falls through to cleanup.
                _allXmlErrors.XmlLoadError.AddError(e.Message);
                _allXmlErrors.XmlLoadError.XMLEXCEPTION = true;
            }
            catch (XmlSchemaValidationException e)
            {
                _allXmlErrors.XmlLoadError.AddError(e.Message);
                _allXmlErrors.XmlLoadError.XMLSCHEMAVALIDATION = true;
            }
            catch (Exception e)
            {
                _allXmlErrors.XmlLoadError.AddError(e.Message);
                _allXmlErrors.XmlLoadError.OTHER = true;
            }
            // Cleanup shared by the success path and every catch. The reader may already have been
            // closed above.
            if (reader != null)
            {
                reader.Close();
            }
            if (resourceStream != null)
            {
                resourceStream.Close();
            }

            if (schemaResourceStream != null)
            {
                schemaResourceStream.Close();
            }

            // True only when neither errors nor warnings were logged during this call.
            return _allXmlErrors.XmlLoadError.GetErrorWarningCount() == 0;
        }

        /// <summary>
        /// returns true if success, else false        
        /// </summary>
        public bool SaveToXml(bool bLastTry=false)
        {
            // Only the save log is cleared, so results of the last load stay readable.
            _allXmlErrors.XmlSaveError.ClearLogs();
            if (_embededResource)
            {
                RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_ERROR_WHILE_SAVE, "Can not save embedded resource", "");
                return false;
            }
            string directoryName;
            try
            {
                // If no file was ever loaded, the stored name is null. In that case
                // GetDirectoryName returns null and CreateDirectory throws, which is logged and
                // makes this return false.
                directoryName = Path.GetDirectoryName(_strFullXmlFileName);
                if (!Directory.Exists(directoryName))
                {
                    try
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    catch(Exception e)
                    {
                        _allXmlErrors.XmlSaveError.AddError(e.Message);
                        return false;
                    }
                }

                // The whole document is validated before writing, and the handler records errors
                // and warnings in the save log. Any entry prevents Save, so a document that fails
                // validation is never written.
                Validate(new ValidationEventHandler(SaveXmlValidationEventHandler));
                if (_allXmlErrors.XmlSaveError.GetErrorWarningCount() > 0)
                {
                    RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_ERROR_WHILE_SAVE, "Error in saving XML file", "");
                    return false;
                }
                Save(_strFullXmlFileName);
            }
            catch (XmlException e)
            {
                // XmlException from validation or saving is reported with code XML_NULL_POINTER.
                RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_NULL_POINTER, e.Message, "");
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                // Access denied gets one retry: the file's attributes are reset to Normal, which
                // clears flags such as read-only, and the save runs again with bLastTry set. A
                // second denial is reported as XML_ACCESS_DENIDE, so the recursion stops after one
                // retry.
                if (!bLastTry)
                {
                    if (File.Exists(_strFullXmlFileName))
                    {
                        FileInfo fi = new FileInfo(_strFullXmlFileName);
                        fi.Attributes = FileAttributes.Normal;
                    }
                    return SaveToXml(true);
                }
                else
                {
                    RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_ACCESS_DENIDE, e.Message, "");
                    return false;
                }
            }
            return _allXmlErrors.XmlSaveError.GetErrorWarningCount() == 0;
        }
        /// <summary>
        /// Sorts validation events raised during SaveToXml into the save log by severity.
        /// </summary>
        private void SaveXmlValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    _allXmlErrors.XmlSaveError.AddError(e.Message);
                    _allXmlErrors.XmlSaveError.PARSEERROR = true;
                    break;
                case XmlSeverityType.Warning:
                    _allXmlErrors.XmlSaveError.AddWarning(e.Message);
                    _allXmlErrors.XmlSaveError.PARSEWARNING = true;
                    break;
            }
        }
        /// <summary>
        /// Sorts schema and document validation events raised during LoadXmlDocument into the load
        /// log by severity.
        /// </summary>
        private void LoadXmlValidationEventHandler(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Warning)
            {
                _allXmlErrors.XmlLoadError.AddWarning(args.Message);
                _allXmlErrors.XmlLoadError.PARSEWARNING = true;
            }
            else if(args.Severity == XmlSeverityType.Error)
            {
                _allXmlErrors.XmlLoadError.AddError(args.Message);
                _allXmlErrors.XmlLoadError.PARSEERROR = true;
            }
        }
    }
}
namespace Ellemex.Recode.RecodeXml
{
    /// <summary>
    /// Signature of the single global error hook stored in RecodeXmlError.
    /// </summary>
    public delegate void XMLPaserErrorDelegate(object objSender, RecodeXmlErrorArgs rxeErrorArg);

    public class RecodeXmlErrorArgs : EventArgs
    {
        public XMLERRCODE ErrorCode
        {
            get;
            set;
        }

        public string XmlFileName 
        {
            get;
            set;
        }

        public string ErrorDescription
        {
            get;
            set;
        }

        /// <summary>
        /// CreateArg does not set this field; the sender reaches a handler as the delegate's first
        /// argument instead.
        /// </summary>
        public object ObjSender;

        public static RecodeXmlErrorArgs CreateArg(
            XMLERRCODE reErrorCode,
            string strErrorDescription,
            string strXmlFileName)
        {
            RecodeXmlErrorArgs rxeArg = new RecodeXmlErrorArgs();

            rxeArg.ErrorCode = reErrorCode;
            rxeArg.ErrorDescription = strErrorDescription;
            rxeArg.XmlFileName = strXmlFileName;
            return rxeArg;
        }
    }

    public static class RecodeXmlError
    {
        /// <summary>
        /// One process-wide handler. While it is null, every reported error is dropped without
        /// notice.
        /// </summary>
        public static XMLPaserErrorDelegate XmlParserErrorFunction = null;

        public static void SendXmlError(
            object objSender,
            XMLERRCODE eesErrorCode,
            string strMsg,
            string strFullXmlFileName)
        {
            // The handler is copied to a local first, so if another thread sets it to null after
            // the check, the call still uses the non-null copy.
            var parsFunc = XmlParserErrorFunction;
            if (null != parsFunc)
            {
                parsFunc(objSender, RecodeXmlErrorArgs.CreateArg(eesErrorCode, strMsg, strFullXmlFileName));
            }
        }
    }
}
namespace Ellemex.Recode.RecodeXml
{
    /// <summary>
    /// A view of one XmlNode with its attributes cached in a Hashtable. The cache is filled once at
    /// construction and kept in step only by writes made through this class.
    /// </summary>
    public class RecodeXmlNode
    {
        /// <summary>
        /// False when the constructor received null; in that case the node is null and the
        /// attribute cache is empty.
        /// </summary>
        public bool IsInitOk
        {
           
            get;
            private set;
        }
        private XmlNode _xnInterNode;	
        /// <summary>
        /// Keys are attribute names and values are RecodeXmlAtt objects, or null when null was
        /// assigned through the indexer.
        /// </summary>
        private Hashtable _allAttributes = new Hashtable();

        public RecodeXmlNode(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                return;
            }
            _xnInterNode = xmlNode;
            IsInitOk = InitFromXmlNode(_xnInterNode);
        }
        
        private RecodeXmlNode()
        {
        }

        public XmlNode GetNode()
        {
            return _xnInterNode;
        }

        /// <summary>
        /// Replaces every attribute of the wrapped node with copies of xmlNode's attributes.
        /// ImportNode makes a node from another document usable in this node's owner document.
        /// Cache entries for copied names are replaced with write-through attributes, while names
        /// present before but absent from xmlNode keep their old entries in the cache.
        /// </summary>
        public bool UpdateAttributes(XmlNode xmlNode)
        {
            if (xmlNode == null || _xnInterNode == null)
            {
                return false;
            }
            XmlDocument parent = _xnInterNode.OwnerDocument;
            if (parent == null)
            {
                return false;
            }
            XmlNode xnTempl = parent.ImportNode(xmlNode, false);
            if (xnTempl == null)
            {
                return false;
            }
            //cleaning exisiting attributes
            if (_xnInterNode.Attributes != null)
            {
                // Existing DOM attributes are removed first, so the node ends up with exactly the
                // source's attribute set.
                _xnInterNode.Attributes.RemoveAll();
            }
            //copying attributes of xmlNode:
            for (int i = 0; i < xnTempl.Attributes.Count; i++)
            {
                XmlAttribute xaAtt = xnTempl.Attributes[i];
                if (xaAtt != null)
                {
                    XmlAttribute xaNew = parent.CreateAttribute(xaAtt.Name);
                    xaNew.Value = xaAtt.Value;
                    _xnInterNode.Attributes.Append(xaNew);
                    _allAttributes[xaAtt.Name] = new RecodeXmlAtt(xaNew.Value, xaAtt.Name, _xnInterNode);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads use the cache only, so an attribute added to the DOM by other code returns null
        /// here.
        /// </summary>
        public RecodeXmlAtt this[string strKeyName]
        {
            get
            {             
                if (!_allAttributes.ContainsKey(strKeyName))
                {
                    return null;
                }
                return (RecodeXmlAtt)(_allAttributes[strKeyName]);
            }
            set
            {
                // When a cached attribute exists and value is not null, the cached object is
                // updated in place. It keeps its own name and parent, and takes the new parent
                // only when value has one. Otherwise value itself is stored, which may be null or
                // a bare value with no name or parent.
                RecodeXmlAtt rxaInterAtt = _allAttributes[strKeyName] as RecodeXmlAtt;
                if (rxaInterAtt != null && value != null)
                {
                    rxaInterAtt.XmlAttVal = value.XmlAttVal;
                    if (value.ParentNode != null)
                    {
                        rxaInterAtt.ParentNode = value.ParentNode;
                    }
                }
                else
                {
                    _allAttributes[strKeyName] = value;
                }

                // The DOM write below runs for every assignment, even when the cached object
                // already wrote through.
                if (_xnInterNode == null)
                {
                    RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_NULL_NODE, "Xml null node error.", "");
                    return;
                }

                // A missing DOM attribute is created so that a cached entry always has a matching
                // attribute in the node.
                if (_xnInterNode.Attributes != null && _xnInterNode.Attributes[strKeyName] == null)
                {
                    XmlAttribute xaNew = _xnInterNode.OwnerDocument.CreateAttribute(strKeyName);
                    _xnInterNode.Attributes.Append(xaNew);
                }

                if (_xnInterNode.Attributes[strKeyName].Value != null)
                {
                    // The assigned value converts implicitly to string here. For example,
                    // node["Enabled"] = true stores "1". Assigning null reports XML_NULL_NODE and
                    // writes an empty string.
                    _xnInterNode.Attributes[strKeyName].Value = value;
                    return;
                }
                RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_NULL_NODE, "Attribute null node error.", "");
            }
        }
        /// <summary>
        /// Setting this replaces the whole cache, and nothing checks that it matches the node's
        /// attributes.
        /// </summary>
        public Hashtable AllAttributes
        {
            get { return _allAttributes; }
            set { _allAttributes = value; }
        }

        /// <summary>
        /// Builds one cache entry per DOM attribute, passing the name and node so that later
        /// changes to XmlAttVal are written back. A repeated name would overwrite the earlier
        /// entry.
        /// </summary>
        private bool InitFromXmlNode(XmlNode xnNode)
        {            
            if (xnNode == null)
            {
                RecodeXmlError.SendXmlError(this, XMLERRCODE.XML_NULL_NODE, "Xml null node error.", "");                
                return false;
            }
            _xnInterNode = xnNode;
            
            //parsing attributes:            
            XmlAttributeCollection xaAttCollection = xnNode.Attributes;
            for (int i = 0; i < xaAttCollection.Count; i++)
            {
                XmlAttribute xatAttribute = xaAttCollection[i];
                if (xatAttribute != null)
                {
                    RecodeXmlAtt xmlAtt = new RecodeXmlAtt(xatAttribute.Value, xatAttribute.Name, xnNode);
                    _allAttributes[xatAttribute.Name] = xmlAtt;
                }
            }
            return true;
        }
    }
}
