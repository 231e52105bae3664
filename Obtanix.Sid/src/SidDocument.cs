/*
 * Reads a SID XML document from a file path or stream, decompressing it when the stream is
 * recognised as gzip, and exposes the descriptor tables parsed from it. Parsing is lazy and runs
 * in two stages. Attribute properties trigger ParseSidAttributes, which reads the declaration and
 * the whole root element into memory, checks the schema version and then closes the reader. Most
 * descriptor properties trigger ParseDescriptors, which sends each child of the stored root
 * element to a matching parser, then settles the non-volatile protocol and prunes parameters and
 * lookup tables whose dependencies fail. Compare reports removed, added and changed parameters
 * between two documents through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Sid
{
    /// <summary>
    ///     Represents a SID Document.
    /// </summary>
    public class SidDocument : ISidDocument, IDisposable
    {
        /// <summary>
        /// Name of the function that ValidateNonVolatileProtocol requires whenever the save
        /// function is a plain FunctionDescriptor; NonVolatileGroupPrepareFunction also looks it
        /// up.
        /// </summary>
        public const string NonVolatilePrepareProtocolFunctionName = "PrepareValues";
        /// <summary>
        /// The whole schema attribute must match, case-sensitively: "Sid12.xsd" yields ver 12,
        /// while "sid12.xsd" or "Sid12.xsd.old" do not match at all.
        /// </summary>
        private const string SidSchemaPattern = @"^Sid(?<ver>\d+)\.xsd$";

        /// <summary>
        /// IsSupportedSchema checks the parsed version against this list: "Sid12.xsd" passes, but
        /// "Sid1.xsd" is rejected because 1 is not listed, even though its number parses.
        /// </summary>
        public static readonly int[] SupportedSidVersions = new[]
        {
            2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22,
        };

        /// <summary>
        /// The descriptor tables are null until ParseContent first runs. ParseContent creates them
        /// afresh on each attempt and passes them to the element parsers, which add entries to
        /// them. Compare and the function lookups index them by ParameterName.
        /// </summary>
        private Hashtable _lookupTableDescriptors;
        private Hashtable _arrayDescriptors;
        private Hashtable _parameterDescriptors;
        private Hashtable _constantDescriptors;
        private Hashtable _enumerationDescriptors;

        // a dictionary with key=structure typename, value=StructureDescriptor
        private Dictionary<string, StructureDescriptor> _structureDescriptors;
        /// <summary>
        /// Structure items keyed by name, filled from StructureItem elements. Settings and
        /// CanCreateAllSettingsFromDefaultValues filter them by IsSetting, and Compare looks them
        /// up with ContainsKey.
        /// </summary>
        private Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors;
        /// <summary>
        /// Group table. SupportsGroups is true only when it holds at least one entry, and that in
        /// turn forces EnforceStrictSettingsConversion to true.
        /// </summary>
        private Hashtable _groupDescriptors;
        private Hashtable _functionDescriptors;
        /// <summary>
        /// Like the Hashtables above, these three are recreated on each parse, here as
        /// HybridDictionary, and are indexed by name in Compare.
        /// </summary>
        private IDictionary _eventStatusDescriptors;
        private IDictionary _bitVectorEventDescriptors;
        private IDictionary _logicMgrDescriptors;

        /// <summary>
        /// Command elements under Commands add to this list, and a CommandSecurityLevels element
        /// replaces it outright. The current list is also handed to SecurityDescriptor when a
        /// security element is parsed, so the order of elements in the document decides what each
        /// consumer sees.
        /// </summary>
        private List<CommandSecurityLevelDescriptor> _commandSecurityLevelDescriptors =
            new List<CommandSecurityLevelDescriptor>();

        /// <summary>
        /// Assigned only after the schema check passes, so it stays null after any failed attribute
        /// parse.
        /// </summary>
        private SidAttributesDescriptor _sidAttributes;
        private SecurityDescriptor _securityDescriptor;
        /// <summary>
        /// Written first by ParseSaveValues or ParseNonVolatileProtocol, whichever element comes
        /// later in the document, then settled by ValidateNonVolatileProtocol at the end of
        /// ParseContent.
        /// </summary>
        private NonVolatileProtocolType _nonVolatileProtocol = NonVolatileProtocolType.None;
        private bool _enforceStrictSettingsConversion;
        private bool _allowPartialSettingsCreation; // indicates if partial Settings creation is allowed
        /// <summary>
        /// Set together with _postSettingsLoadFunction from SettingsPolicies. ParseSettingsPolicies
        /// refuses a document that gives only one of the pair.
        /// </summary>
        private FunctionDescriptor _preSettingsLoadFunction;
        private FunctionDescriptor _postSettingsLoadFunction;
        /// <summary>
        /// Defaults to true; only an AllowGroupCombinations attribute on SettingsPolicies changes
        /// it.
        /// </summary>
        private bool _allowSettingsGroupCombinations = true;
        /// <summary>
        /// The root element, read whole into memory by ParseSidAttributes. ParseContent walks its
        /// children after the reader has already been closed.
        /// </summary>
        private XmlNode _serviceIntDefNode;
        /// <summary>
        /// ParseSidAttributes closes this reader in its finally block after one read, whether or
        /// not the read succeeded.
        /// </summary>
        private XmlTextReader _xmlReader;
        /// <summary>
        /// Set only after ParseContent completes, so ParseDescriptors does its work at most once on
        /// success.
        /// </summary>
        private bool _contentHasBeenParsed;
        /// <summary>
        /// Stays empty for the stream constructor. The path constructor sets the file's folder,
        /// which is passed on to SecurityDescriptor.
        /// </summary>
        private string _sidDirectory = string.Empty;

        /// <summary>
        /// Created up front so that CommunicationProperties parsing and SecurityDescriptor work on
        /// the same instance, whichever element appears first.
        /// </summary>
        private XcpApplicationProtocolConfiguration _xcpApplicationProtocolConfiguration =
            new XcpApplicationProtocolConfiguration();

        /// <summary>
        ///     constructor
        /// </summary>
        /// <param name="inStream">specifies the stream of the xml sid file to parse</param>
        public SidDocument(Stream inStream)
        {
            InitializeXMLReader(inStream);
        }

        /// <summary>
        /// Opens the file read-only. If stream setup fails, the file stream is closed before the
        /// exception is rethrown; on success the stream stays open for the reader.
        /// </summary>
        public SidDocument(string sidFilePath)
        {
            _sidDirectory = Path.GetDirectoryName(sidFilePath);
            Stream sidStream = null;
            try
            {
                sidStream = new FileStream(sidFilePath, FileMode.Open, FileAccess.Read);
                InitializeXMLReader(sidStream);
            }
            catch (Exception e)
            {
                if (sidStream != null)
                {
                    sidStream.Close();
                }

                throw e;
            }
        }

        /// <summary>
        /// Closes the reader; once the attributes have been parsed it has already been closed by
        /// ParseSidAttributes.
        /// </summary>
        public void Dispose()
        {
            _xmlReader.Close();
        }

        /// <summary>
        /// Any failure while building the reader is traced and rethrown as FormatException with the
        /// original as inner exception, including a NotSupportedException from rewinding a
        /// non-seekable stream in GetSidStream.
        /// </summary>
        private void InitializeXMLReader(Stream inStream)
        {
            try
            {
                Stream sidStream = GetSidStream(inStream);

                _xmlReader = new XmlTextReader(sidStream);

                // Don't include whitespace since this will just slow down the
                // processing
                _xmlReader.WhitespaceHandling = WhitespaceHandling.None;

                // Never resolve external entities
                _xmlReader.XmlResolver = null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error initializing SID document. " + e.Message);
                throw new FormatException("Invalid SID format.", e);
            }
        }

        /// <summary>
        /// The format is detected by FormattedStream over the caller's stream. For gzip content the
        /// decompressing stream over that wrapper is returned. For anything else the caller's
        /// stream is rewound, so an uncompressed input must be seekable.
        /// </summary>
        private Stream GetSidStream(Stream inStream)
        {
            GZipStream sidGzipStream = null;
            FormattedStream sidFormattedStream = null;
            try
            {
                sidFormattedStream = new FormattedStream(inStream);
                sidGzipStream = new GZipStream(sidFormattedStream, CompressionMode.Decompress);

                // If the sid version cannot be read then the Sid file is not compressed. Return the
                // original stream                
                // Any format type other than GZipXmlSid is treated as an uncompressed file and the
                // caller's stream is rewound and returned as is.
                if (sidFormattedStream.FormatType == FormattedStream.FormatTypes.GZipXmlSid)
                {
                    return sidGzipStream;
                }

                /////////////////////////////////////////////////////////////////////
                // File is not compressed  
                // Return original stream
                inStream.Position = 0;
                return inStream;
            }
            catch (Exception e)
            {
                if (sidGzipStream != null)
                {
                    sidGzipStream.Close();
                }

                if (sidFormattedStream != null)
                {
                    sidFormattedStream.Close();
                }

                throw e;
            }
        }

        /// <summary>
        /// Every public attribute property goes through this getter, so the first access of any of
        /// them reads the root element and closes the reader.
        /// </summary>
        private SidAttributesDescriptor SidAttributes
        {
            get
            {
                if (_sidAttributes == null)
                {
                    ParseSidAttributes();
                }

                return _sidAttributes;
            }
        }

        public string Specification
        {
            get { return SidAttributes.Specification; }
        }

        public ApplicationIdentifier Identifier
        {
            get { return SidAttributes.Identifier; }
        }

        public uint? IdentifierAddress
        {
            get { return SidAttributes.IdentifierAddress; }
        }

        public string SidSchema
        {
            get { return SidAttributes.Schema; }
        }

        public string ApplicationDescription
        {
            // Falls back to the identifier's text when the document gives no description.
            get { return SidAttributes.ApplicationDescription ?? SidAttributes.Identifier.ToString(); }
        }

        public int HandleSize
        {
            get { return SidAttributes.HandleSize; }
        }

        public bool IsMostSignificantByteFirst
        {
            get { return SidAttributes.IsMostSignificantByteFirst; }
        }

        public bool StrictSpecificationCompatibility
        {
            get { return SidAttributes.StrictSpecificationCompatibility; }
        }

        /// <summary>
        /// Defaults to "SaveValues"; ParseSaveValues replaces it with the Ref of each
        /// FunctionReference under a Commands/SaveValues element, so the last one wins.
        /// </summary>
        public string NonVolatileSaveProtocolFunctionName { get; private set; } = "SaveValues";

        /// <summary>
        /// The getter parses first, but the setter does not. A value set before the first read can
        /// be overwritten when ParseDescriptors runs and ValidateNonVolatileProtocol settles the
        /// protocol.
        /// </summary>
        public NonVolatileProtocolType NonVolatileProtocol
        {
            get
            {
                ParseDescriptors();
                return _nonVolatileProtocol;
            }
            set { _nonVolatileProtocol = value; }
        }

        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration
        {
            get
            {
                ParseDescriptors();
                return _xcpApplicationProtocolConfiguration;
            }
        }

        public bool AllowSettingsGroupCombinations
        {
            get
            {
                ParseDescriptors();
                return _allowSettingsGroupCombinations;
            }
        }

        public bool AllowPartialSettingsCreation
        {
            get
            {
                ParseDescriptors();
                return _allowPartialSettingsCreation;
            }
        }

        /// <summary>
        /// A document with any group is always strict. For example, StrictConversion="false"
        /// together with one Group element still yields true.
        /// </summary>
        public bool EnforceStrictSettingsConversion
        {
            get
            {
                ParseDescriptors();
                return (_enforceStrictSettingsConversion || SupportsGroups);
            }
        }

        /// <summary>
        /// Unlike most properties, this getter and PostSettingsLoadFunction do not call
        /// ParseDescriptors, so they return null until another member has triggered parsing.
        /// </summary>
        public FunctionDescriptor PreSettingsLoadFunction
        {
            get { return _preSettingsLoadFunction; }
        }

        public FunctionDescriptor PostSettingsLoadFunction
        {
            get { return _postSettingsLoadFunction; }
        }

        /// <summary>
        /// True when partial creation is allowed or when every setting can be built from defaults;
        /// each of these calls triggers parsing.
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues
        {
            get
            {
                ParseDescriptors();
                return (AllowPartialSettingsCreation || CanCreateAllSettingsFromDefaultValues);
            }
        }

        /// <summary>
        /// A setting table with no entries counts as satisfied because All returns true on an empty
        /// sequence, so a document with no settings passes. Logic managers are checked without an
        /// IsSetting filter, and derived plain parameters are excluded.
        /// </summary>
        private bool CanCreateAllSettingsFromDefaultValues
        {
            get
            {
                return
                    ParameterDescriptors.Values.Cast<ParameterDescriptor>()
                        .Where(paramDesc => paramDesc.IsSetting && !paramDesc.IsDerived)
                        .All(paramDesc => paramDesc.AllowSettingsCreationFromDefaultValues) &&
                    ArrayDescriptors.Values.Cast<ParameterDescriptor>()
                        .Where(arrayDesc => arrayDesc.IsSetting)
                        .All(arrayDesc => arrayDesc.AllowSettingsCreationFromDefaultValues) &&
                    LookupTableDescriptors.Values.Cast<LookupTableDescriptor>()
                        .Where(arrayDesc => arrayDesc.IsSetting)
                        .All(lookupTableDesc => lookupTableDesc.AllowSettingsCreationFromDefaultValues) &&
                    LogicManagerDescriptors.Values.Cast<LogicManagerDescriptor>()
                        .All(logicMgrDesc => logicMgrDesc.AllowSettingsCreationFromDefaultValues) &&
                    StructureParameterDescriptors.Values.Cast<StructureParameterDescriptor>()
                        .Where(structureDesc => structureDesc.IsSetting)
                        .All(structureDesc => structureDesc.AllowSettingsCreationFromDefaultValues);
            }
        }

        public IDictionary LookupTableDescriptors
        {
            get
            {
                ParseDescriptors();
                return _lookupTableDescriptors;
            }
        }

        public IDictionary ArrayDescriptors
        {
            get
            {
                ParseDescriptors();
                return _arrayDescriptors;
            }
        }

        public IDictionary ParameterDescriptors
        {
            get
            {
                ParseDescriptors();
                return _parameterDescriptors;
            }
        }

        public IDictionary ConstantDescriptors
        {
            get
            {
                ParseDescriptors();
                return _constantDescriptors;
            }
        }

        /// <summary>
        /// Gathers the descriptors with IsSetting from the structure item, parameter, array and
        /// lookup table tables, plus every logic manager without filtering. Union drops duplicates
        /// by the descriptors' own equality. The chain is deferred, but each table property runs as
        /// it is built, so parsing happens on access.
        /// </summary>
        public IEnumerable<IParameterDescriptor> Settings
        {
            get
            {
                return StructureParameterDescriptors.Values.Cast<StructureParameterDescriptor>()
                .Where(strucDesc => strucDesc.IsSetting)
                .Cast<IParameterDescriptor>()
                .Union(ParameterDescriptors.Values.Cast<ParameterDescriptor>()
                        .Where(paramDesc => paramDesc.IsSetting)
                        .Cast<IParameterDescriptor>())
                .Union(ArrayDescriptors.Values.Cast<ParameterDescriptor>()
                        .Where(arrayDesc => arrayDesc.IsSetting)
                        .Cast<IParameterDescriptor>())
                .Union(LookupTableDescriptors.Values.Cast<LookupTableDescriptor>()
                        .Where(lookupDesc => lookupDesc.IsSetting)
                        .Cast<IParameterDescriptor>())
                .Union(LogicManagerDescriptors.Values.Cast<LogicManagerDescriptor>()
                        .Cast<IParameterDescriptor>());
            }
        }


        /// <summary>
        /// Null when the document has no security element; the last security element parsed
        /// replaces any earlier one.
        /// </summary>
        public SecurityDescriptor SecurityDescriptor
        {
            get
            {
                ParseDescriptors();
                return _securityDescriptor;
            }
        }

        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors
        {
            // Without a security element these are the levels read from the document itself.
            get { return this.SecurityDescriptor == null ? _commandSecurityLevelDescriptors : this.SecurityDescriptor.CommandSecurityLevelDescriptors; }
        }

        public bool SupportsServlinkSecurity
        {
            // Both security flags are false when no security element exists rather than throwing.
            get { return (this.SecurityDescriptor != null && this.SecurityDescriptor.SupportsServlinkSecurity); }
        }

        public bool SupportsXcpSecurity
        {
            get { return (this.SecurityDescriptor != null && this.SecurityDescriptor.SupportsXcpSecurity); }
        }

        public IDictionary GroupDescriptors
        {
            get
            {
                ParseDescriptors();
                return _groupDescriptors;
            }
        }

        public bool SupportsGroups
        {
            get
            {
                ParseDescriptors();
                return (_groupDescriptors != null && _groupDescriptors.Count > 0);
            }
        }

        public IDictionary FunctionDescriptors
        {
            get
            {
                ParseDescriptors();
                return _functionDescriptors;
            }
        }

        public IDictionary EventStatusDescriptors
        {
            get
            {
                ParseDescriptors();
                return _eventStatusDescriptors;
            }
        }

        public IDictionary BitVectorEventDescriptors
        {
            get
            {
                ParseDescriptors();
                return _bitVectorEventDescriptors;
            }
        }

        /// <summary>
        /// The Hashtable indexer gives null for a missing name, so this is null when no function is
        /// registered under the current save name.
        /// </summary>
        public IFunctionDescriptor NonVolatileGroupSaveFunction
        {
            get
            {
                ParseDescriptors();
                return (IFunctionDescriptor) _functionDescriptors[new ParameterName(NonVolatileSaveProtocolFunctionName)];
            }
        }

        public FunctionDescriptor NonVolatileGroupPrepareFunction
        {
            get
            {
                ParseDescriptors();
                return
                    (FunctionDescriptor) _functionDescriptors[new ParameterName(NonVolatilePrepareProtocolFunctionName)];
            }
        }

        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors
        {
            get
            {
                ParseDescriptors();
                return _structureParameterDescriptors;
            }
        }

        /// <summary>
        /// Distinct group ids in first-seen order, parameters before arrays. For example,
        /// parameters with ids 1, 1, 3 and arrays with 3, 2 give [1, 3, 2].
        /// </summary>
        public uint[] NonVolatileGroupIds
        {
            get
            {
                var ids = new List<uint>();

                foreach (ParameterDescriptor parameterDesc in ParameterDescriptors.Values)
                {
                    if (!ids.Contains(parameterDesc.NonVolatileGroupId))
                    {
                        ids.Add(parameterDesc.NonVolatileGroupId);
                    }
                }

                foreach (ParameterDescriptor parameterDesc in ArrayDescriptors.Values)
                {
                    if (!ids.Contains(parameterDesc.NonVolatileGroupId))
                    {
                        ids.Add(parameterDesc.NonVolatileGroupId);
                    }
                }

                return ids.ToArray();
            }
        }

        public IDictionary LogicManagerDescriptors
        {
            get
            {
                ParseDescriptors();
                return _logicMgrDescriptors;
            }
        }

        /// <summary>
        /// Names in this document that the other lacks in every table are reported as removed. The
        /// reverse call reports additions. The difference pass then compares matching names.
        /// </summary>
        public void Compare(SidDocument otherSidDocument, ISidDifferencesCallback differencesCallback)
        {
            GetMissingParameters(otherSidDocument, differencesCallback.ParameterRemoved);
            otherSidDocument.GetMissingParameters(this, differencesCallback.ParameterAdded);
            GetParameterDifferences(otherSidDocument, differencesCallback);
        }

        /// <summary>
        /// Equality and hashing rest only on the SID attributes, and the first call parses
        /// attributes on both documents, which closes their readers.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherSidDocument = obj as SidDocument;
            return (otherSidDocument != null && SidAttributes.Equals(otherSidDocument.SidAttributes));
        }

        public override int GetHashCode()
        {
            return SidAttributes.GetHashCode();
        }

        /// <summary>
        /// Returns false when the pattern fails or the captured digits do not fit an Int32, e.g.
        /// "Sid99999999999.xsd", before the list lookup.
        /// </summary>
        private bool IsSupportedSchema(string schema)
        {
            Match match = Regex.Match(schema, SidSchemaPattern);
            int ver;
            if (!match.Success || !Int32.TryParse(match.Result("${ver}"), out ver))
            {
                return false;
            }

            // the second check is to validate ver number
            return (Array.IndexOf(SupportedSidVersions, ver) >= 0);
        }

        /// <summary>
        ///     Parses the SID to get the SID attributes
        ///     throws Xml Exceptions on errors
        /// </summary>
        private void ParseSidAttributes()
        {
            // Must be the first read of the reader; since the finally block closes the reader, a
            // second call cannot read a new node.
            try
            {
                // must advance the reader to the root node
                var xmlDoc = new XmlDocument();
                // The first node must be the XML declaration; anything else, including a comment
                // before it, is rejected.
                // A reader closed by an earlier failed attempt gives no node, which is refused too.
                XmlNodeType? nodeType = xmlDoc.ReadNode(_xmlReader)?.NodeType;
                if (nodeType != XmlNodeType.XmlDeclaration)
                {
                    throw new XmlException("Missing declaration element in SID file.");
                }

                // move into the sid attributes node
                _serviceIntDefNode = xmlDoc.ReadNode(_xmlReader);

                // Builds the attribute descriptor from the root element. A null schema or one
                // outside SupportedSidVersions rejects the whole document.
                var sidAttributes = new SidAttributesDescriptor(_serviceIntDefNode);

                if ((sidAttributes.Schema == null) || !IsSupportedSchema(sidAttributes.Schema))
                {
                    if (_xmlReader != null)
                    {
                        _xmlReader.Close();
                    }

                    throw new XmlException(String.Format("Invalid SID file. Unsupported schema version({0}).",
                        sidAttributes.Schema));
                }

                // Kept only once the schema is accepted, so a later access is refused again.
                _sidAttributes = sidAttributes;
            }
            catch (XmlException xe)
            {
                HandleException(xe);
            }
            catch (FormatException fe)
            {
                HandleException(fe);
            }
            catch (OverflowException oe)
            {
                HandleException(oe);
            }
            finally
            {
                // The root element has already been copied into _serviceIntDefNode, so closing
                // here does not stop ParseContent from running later.
                _xmlReader.Close();
            }
        }

        ///<summary>
        ///	ParseDescriptors 
        /// 
        /// Parse the rest of the SID
        /// </summary>
        private void ParseDescriptors()
        {
            // the content has already been parsed so return
            if (_contentHasBeenParsed)
            {
                return;
            }

            // Attributes are parsed first when no earlier access has done so, because ParseContent
            // needs both the schema string and the root element.
            try
            {
                if (_sidAttributes == null)
                {
                    ParseSidAttributes();
                }

                ParseContent();

                // The flag is set only after parsing succeeds, so after a failure later calls
                // parse again and fail the same way.
                _contentHasBeenParsed = true;
            }
            catch (XmlException xmlEx)
            {
                // A failure in ParseSidAttributes arrives here already turned into a
                // FormatException and is wrapped a second time.
                HandleException(xmlEx);
            }
            catch (FormatException fe)
            {
                HandleException(fe);
            }
            catch (OverflowException oe)
            {
                HandleException(oe);
            }
        }

        /// <summary>
        /// Traces the message under the "SID Parser" category and always throws, so callers never
        /// continue after it.
        /// </summary>
        private void HandleException(Exception e)
        {
            Trace.WriteLine("Exception thrown while parsing SID file. Exception: " + e.Message, "SID Parser");
            throw new FormatException("Invalid SID format.", e);
        }

        /// <summary>
        ///     Parse the SID file contents
        /// </summary>
        private void ParseContent()
        {
            // initialize the descriptors
            _lookupTableDescriptors = new Hashtable();
            // Fresh tables on each attempt, so a retry after a failure does not mix entries with
            // those of the failed run.
            _arrayDescriptors = new Hashtable();
            _parameterDescriptors = new Hashtable();
            _constantDescriptors = new Hashtable();
            _enumerationDescriptors = new Hashtable();
            _functionDescriptors = new Hashtable();
            _groupDescriptors = new Hashtable();
            _eventStatusDescriptors = new HybridDictionary();
            _bitVectorEventDescriptors = new HybridDictionary();
            _logicMgrDescriptors = new HybridDictionary();
            _structureDescriptors = new Dictionary<string, StructureDescriptor>();
            _structureParameterDescriptors = new Dictionary<ParameterName, StructureParameterDescriptor>();

            // Children are handled strictly in document order. Several elements write shared
            // state, such as the protocol, the command levels and the security descriptor, so a
            // later element can override an earlier one.
            foreach (XmlNode node in _serviceIntDefNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Commands":
                        ParseCommands(node);
                        break;
                    case "Namespace":
                        // Namespaces receive every shared table and an empty Stack, so their
                        // contents land in the same tables as top-level elements.
                        var nsParser = new NamespaceParser(_sidAttributes.Schema,
                            node,
                            _lookupTableDescriptors,
                            _arrayDescriptors,
                            _parameterDescriptors,
                            _constantDescriptors,
                            _enumerationDescriptors,
                            _eventStatusDescriptors,
                            _bitVectorEventDescriptors,
                            _logicMgrDescriptors,
                            _structureDescriptors,
                            _structureParameterDescriptors,
                            new Stack());

                        nsParser.ParseNamespace();
                        break;
                    case "DataItem":
                        var diParser = new DataItemParser
                            (
                            _sidAttributes.Schema,
                            node,
                            _arrayDescriptors,
                            _parameterDescriptors,
                            _enumerationDescriptors
                            );
                        diParser.ParseDataItem();
                        break;
                    case "Constant":
                        ConstantDescriptor.Parse(_sidAttributes.Schema, node, _constantDescriptors, String.Empty);
                        break;
                    case "LookupTable":
                        var lookupTableParser = new LookupTableParser(node, _lookupTableDescriptors,
                            _arrayDescriptors, _parameterDescriptors);
                        lookupTableParser.ParseTable();
                        break;
                    case "NonVolatileProtocol":
                        ParseNonVolatileProtocol(node);
                        break;
                    case "CommunicationProperties":
                        // Only the first child of CommunicationProperties is parsed, into the
                        // shared XCP configuration.
                        _xcpApplicationProtocolConfiguration.ParseCommunicationProperties(node.ChildNodes[0]);
                        break;
                    // All six security element names build a SecurityDescriptor from the current
                    // command level list, and each one replaces the previous descriptor, so the
                    // last security element wins.
                    case "SecurityProtocols":            // Keep so as not to break backward compatibility   
                    case "SecurityProtocol":             // Keep so as not to break backward compatibility   
                    case "SecurityProtocol-ServlinkMsg": // New
                    case "SecurityProtocol-ServlinkDA":  // New
                    case "SecurityProtocol-AccountBased": // New
                    case "SecurityProtocol-Seed-Key":    // New
                                                         // old SID before version 18 store commands in the SecurityProtocols element.
                    _securityDescriptor = new SecurityDescriptor(
                            _sidAttributes.Schema,
                            node,
                            _sidDirectory,
                            _xcpApplicationProtocolConfiguration,
                            _commandSecurityLevelDescriptors);
                        break;
                        
                    // Replaces the whole list, which drops any Command entries collected from an
                    // earlier Commands element.
                    case "CommandSecurityLevels":
                        _commandSecurityLevelDescriptors = CommandSecurityLevelDescriptor.ParseCommandSecurityLevels(node);
                        break;
                    case "SettingsPolicies":
                        ParseSettingsPolicies(node);
                        break;
                    case "Enumeration":
                        EnumerationDescriptor.Parse(node, _enumerationDescriptors, null);
                        break;
                    case "Group":
                        GroupDescriptor.Parse(node, _groupDescriptors);
                        break;
                    case "Function":
                        FunctionDescriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors);
                        break;
                    case "LegacyFunction1":
                        LegacyFunction1Descriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors);
                        break;
                    case "LegacyFunction2":
                        LegacyFunction2Descriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors);
                        break;
                    case "LegacyFunction3":
                        LegacyFunction3Descriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors);
                        break;
                    // Both names fall through to the same parser.
                    case "MomentaryFunction":
                        // BACKWARD COMPATIBILITY:
                        // The element MomentaryBooleanFunction was renamed MomentaryFunction;
                        // both names are still accepted.
                    case "MomentaryBooleanFunction":
                        MomentaryFunctionDescriptor.Parse(_sidAttributes.Schema, node, _functionDescriptors,
                            _enumerationDescriptors);
                        break;
                    case "EventStatus":
                        EventStatusDescriptor.Parse(_sidAttributes.Schema, node, _eventStatusDescriptors,
                            _enumerationDescriptors);
                        break;
                    case "LogicManager":
                        LogicManagerDescriptor.Parse(node, _logicMgrDescriptors, _enumerationDescriptors);
                        break;
                    case "Structure":
                        StructureDescriptor.Parse(node, _sidAttributes.Schema, _structureDescriptors,
                            _enumerationDescriptors, string.Empty);
                        break;
                    case "StructureItem":
                        StructureParameterDescriptor.Parse(node, _structureParameterDescriptors,
                            _structureDescriptors,
                            _parameterDescriptors, string.Empty);
                        break;
                    // Unknown elements are traced and skipped rather than rejected.
                    default:
                        Trace.WriteLine(
                            string.Format("Unsupported element ({0}) found in Service Interface Definition in SID File.",
                                node.Name), "SID Parser");
                        break;
                }
            }

            // Runs after the loop because it needs the complete function table to find the save
            // and prepare functions.
            ValidateNonVolatileProtocol();

            ValidateParameterDependencies();

            // Runs after parameter pruning, so lookup tables are checked only against the
            // parameters that survived it.
            ValidateLookupTableDependencies();
        }

        /// <summary>
        ///     Ensure all ParameterDescriptors with Dependencies actually have a valid dependency and remove any invalid ones.
        /// </summary>
        private void ValidateParameterDependencies()
        {
            // Names are gathered first and removed afterwards, because removing from a Hashtable
            // while enumerating its values would throw InvalidOperationException.
            var invalidParameterNames = new List<ParameterName>();
            foreach (ParameterDescriptor param in _parameterDescriptors.Values)
            {
                if (!param.ValidateDependencies(_parameterDescriptors))
                {
                    invalidParameterNames.Add(param.Name);
                }
            }
            invalidParameterNames.ForEach(invalid => _parameterDescriptors.Remove(invalid));
        }

        /// <summary>
        ///     Ensure all LookupTableDescriptors have valid dependencies (because they don't have their own ParameterOptions, we
        ///     check for NumberInputParamRef that indicate the number of inputs and remove any invalid ones.
        /// </summary>
        private void ValidateLookupTableDependencies()
        {
            // Same collect-then-remove pattern as ValidateParameterDependencies, applied to the
            // lookup table table.
            var invalidParameterNames = new List<ParameterName>();
            foreach (LookupTableDescriptor lookupTable in _lookupTableDescriptors.Values)
            {
                if (!lookupTable.HasValidDependencies(_parameterDescriptors))
                {
                    invalidParameterNames.Add(lookupTable.Name);
                }
            }
            invalidParameterNames.ForEach(invalid => _lookupTableDescriptors.Remove(invalid));
        }

        /// <summary>
        /// XmlConvert.ToBoolean accepts only "true", "false", "1" or "0"; other text throws
        /// FormatException, which ParseDescriptors wraps.
        /// </summary>
        private void ParseSettingsPolicies(XmlNode settingsPoliciesNode)
        {
            foreach (XmlNode attribute in settingsPoliciesNode.Attributes)
            {
                if (attribute.Name.Equals("AllowGroupCombinations"))
                {
                    _allowSettingsGroupCombinations = XmlConvert.ToBoolean(attribute.Value);
                }

                if (attribute.Name.Equals("StrictConversion"))
                {
                    _enforceStrictSettingsConversion = XmlConvert.ToBoolean(attribute.Value);
                }

                if (attribute.Name.Equals("AllowPartial"))
                {
                    _allowPartialSettingsCreation = XmlConvert.ToBoolean(attribute.Value);
                }
            }

            foreach (XmlNode node in settingsPoliciesNode.ChildNodes)
            {
                if (node.Name.Equals("PreLoadFunction"))
                {
                    // Pre- and post-load functions are also registered in the function table. A
                    // name already present makes Hashtable.Add throw ArgumentException.
                    _preSettingsLoadFunction = new FunctionDescriptor(_sidAttributes.Schema, node);
                    _functionDescriptors.Add(_preSettingsLoadFunction.Name, _preSettingsLoadFunction);
                }

                if (node.Name.Equals("PostLoadFunction"))
                {
                    _postSettingsLoadFunction = new FunctionDescriptor(_sidAttributes.Schema, node);
                    _functionDescriptors.Add(_postSettingsLoadFunction.Name, _postSettingsLoadFunction);
                }
            }

            // Exactly one of the pair being present is an error; both present or both absent are
            // accepted.
            if ((_preSettingsLoadFunction != null && _postSettingsLoadFunction == null) ||
                (_postSettingsLoadFunction != null && _preSettingsLoadFunction == null))
            {
                throw new FormatException("Missing Settings Pre-Load or Post-Load function");
            }

            // Strict specification compatibility forces strict conversion even when
            // StrictConversion was set to false.
            if (SidAttributes.StrictSpecificationCompatibility)
            {
                _enforceStrictSettingsConversion = true;
            }
        }

        private void ParseNonVolatileProtocol(XmlNode nonVolatileNode)
        {
            foreach (XmlAttribute attr in nonVolatileNode.Attributes)
            {
                if (attr.Name.Equals("Type"))
                {
                    try
                    {
                        // Enum.Parse throws ArgumentException for an unknown name, which is turned
                        // into a FormatException.
                        _nonVolatileProtocol = (NonVolatileProtocolType) Enum.Parse(
                            typeof (NonVolatileProtocolType),
                            attr.Value
                            );
                        continue;
                    }
                    catch (ArgumentException)
                    {
                        throw new FormatException("Invalid NonVolatileProtocol type");
                    }
                }

                Trace.WriteLine("Missing NonVolatileProtocol element in SID file.", "SID Parser");
            }
        }

        /// <summary>
        /// None and ServlinkSaveValues need no function. Every other value requires the function
        /// named NonVolatileSaveProtocolFunctionName, and its descriptor type decides the final
        /// protocol.
        /// </summary>
        private void ValidateNonVolatileProtocol()
        {
            if (_nonVolatileProtocol == NonVolatileProtocolType.None ||
                _nonVolatileProtocol == NonVolatileProtocolType.ServlinkSaveValues)
            {
                return;
            }

            // if the save protocol is not servlink then nonvolatile function name need not be servlink's "SaveValues"
            object nonVolatileFunction = _functionDescriptors[new ParameterName(NonVolatileSaveProtocolFunctionName)];

            // The reader is closed before throwing, and the FormatException is then wrapped by
            // ParseDescriptors.
            if (nonVolatileFunction == null)
            {
                if (_xmlReader != null)
                {
                    _xmlReader.Close();
                }

                throw new FormatException("Missing SaveValues function in SID file.");
            }

            // A plain FunctionDescriptor save also needs a PrepareValues function and settles on
            // NonVolatileGroup.
            if (nonVolatileFunction is FunctionDescriptor)
            {
                object nvgroupPrepareFunction =
                    _functionDescriptors[new ParameterName(NonVolatilePrepareProtocolFunctionName)];

                if (nonVolatileFunction != null && nvgroupPrepareFunction == null)
                {
                    if (_xmlReader != null)
                    {
                        _xmlReader.Close();
                    }

                    throw new FormatException("Missing Prepare function in SID file.");
                }

                _nonVolatileProtocol = NonVolatileProtocolType.NonVolatileGroup;
            }

            // The type checks run in order, and any later match overwrites the value set by an
            // earlier one.
            if (nonVolatileFunction is LegacyFunction1Descriptor)
            {
                _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup1;
            }

            if (nonVolatileFunction is LegacyFunction2Descriptor)
            {
                _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup2;
            }

            if (nonVolatileFunction is LegacyFunction3Descriptor)
            {
                _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup3;
            }
        }

        /// <summary>
        /// SaveValues and Command children are handled, LockIO is skipped, and any other child name
        /// rejects the document.
        /// </summary>
        private void ParseCommands(XmlNode childNode)
        {
            foreach (XmlNode node in childNode.ChildNodes)
            {
                if (node.Name.Equals("SaveValues"))
                {
                    ParseSaveValues(node);
                }
                else if (!node.Name.Equals("LockIO")) // LockIO is handled in a different location
                {
                    // Appends to the current list; a later CommandSecurityLevels element would
                    // replace it.
                    if (node.Name.Equals("Command")) // This is a CSL node
                    {
                        _commandSecurityLevelDescriptors.Add(new CommandSecurityLevelDescriptor(node));
                    }
                    else
                    {
                        throw new FormatException("Unexpected command specified.");
                    }
                }
            }
        }

        /// <summary>
        /// The protocol is ServlinkSaveValues when SaveValues has no children. Each
        /// FunctionReference switches it to NonVolatileGroup and sets the save function name, and a
        /// Ref-less reference leaves the name empty.
        /// </summary>
        private void ParseSaveValues(XmlNode commandNode)
        {
            _nonVolatileProtocol = NonVolatileProtocolType.ServlinkSaveValues;

            foreach (XmlNode childNode in commandNode.ChildNodes)
            {
                if (!childNode.Name.Equals("FunctionReference"))
                {
                    throw new FormatException(string.Format("Unexpected command reference: {0}", childNode.Name));
                }

                string nvFunctionRef = string.Empty;
                foreach (XmlAttribute attr in childNode.Attributes)
                {
                    if (!attr.Name.Equals("Ref"))
                    {
                        throw new FormatException(string.Format("Unexpected function reference: {0}", attr.Name));
                    }

                    nvFunctionRef = attr.Value;
                }

                // With several references the last one's Ref decides the save function name.
                NonVolatileSaveProtocolFunctionName = nvFunctionRef;
                _nonVolatileProtocol = NonVolatileProtocolType.NonVolatileGroup;
            }
        }

        /// <summary>
        /// A descriptor counts as missing only when its name is absent from all five tables of the
        /// other document. A parameter that became an array, for example, is not reported here; the
        /// difference pass reports it instead.
        /// </summary>
        private void GetMissingParameters(SidDocument otherSidDocument, Action<IParameterDescriptor> missingCallback)
        {
            foreach (ParameterDescriptor param in ParameterDescriptors.Values)
            {
                // The same five-table check repeats for each kind below.
                if (!otherSidDocument.ParameterDescriptors.Contains(param.Name) &&
                    !otherSidDocument.ArrayDescriptors.Contains(param.Name) &&
                    !otherSidDocument.LogicManagerDescriptors.Contains(param.Name) &&
                    !otherSidDocument.StructureParameterDescriptors.ContainsKey(param.Name) &&
                    !otherSidDocument.LookupTableDescriptors.Contains(param.Name))
                {
                    missingCallback(param);
                }
            }

            foreach (ParameterDescriptor array in ArrayDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(array.Name) &&
                    !otherSidDocument.ArrayDescriptors.Contains(array.Name) &&
                    !otherSidDocument.LogicManagerDescriptors.Contains(array.Name) &&
                    !otherSidDocument.StructureParameterDescriptors.ContainsKey(array.Name) &&
                    !otherSidDocument.LookupTableDescriptors.Contains(array.Name))
                {
                    missingCallback(array);
                }
            }

            foreach (LogicManagerDescriptor logicMgr in LogicManagerDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(logicMgr.Name) &&
                    !otherSidDocument.ArrayDescriptors.Contains(logicMgr.Name) &&
                    !otherSidDocument.LogicManagerDescriptors.Contains(logicMgr.Name) &&
                    !otherSidDocument.StructureParameterDescriptors.ContainsKey(logicMgr.Name) &&
                    !otherSidDocument.LookupTableDescriptors.Contains(logicMgr.Name))
                {
                    missingCallback(logicMgr);
                }
            }

            foreach (LookupTableDescriptor lookup in LookupTableDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(lookup.Name) &&
                    !otherSidDocument.ArrayDescriptors.Contains(lookup.Name) &&
                    !otherSidDocument.LogicManagerDescriptors.Contains(lookup.Name) &&
                    !otherSidDocument.StructureParameterDescriptors.ContainsKey(lookup.Name) &&
                    !otherSidDocument.LookupTableDescriptors.Contains(lookup.Name))
                {
                    missingCallback(lookup);
                }
            }

            foreach (StructureParameterDescriptor strDesc in StructureParameterDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(strDesc.Name) &&
                    !otherSidDocument.ArrayDescriptors.Contains(strDesc.Name) &&
                    !otherSidDocument.LogicManagerDescriptors.Contains(strDesc.Name) &&
                    !otherSidDocument.StructureParameterDescriptors.ContainsKey(strDesc.Name) &&
                    !otherSidDocument.LookupTableDescriptors.Contains(strDesc.Name))
                {
                    missingCallback(strDesc);
                }
            }
        }

        /// <summary>
        /// Only this document's descriptors drive the pass, so a kind change is reported once, from
        /// this side.
        /// </summary>
        private void GetParameterDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            GetBasicParameterDifferences(otherSidDocument, sidDifferencesCallback);
            GetArrayDifferences(otherSidDocument, sidDifferencesCallback);
            GetLogicManagerDifferences(otherSidDocument, sidDifferencesCallback);
            GetLookupTableDifferences(otherSidDocument, sidDifferencesCallback);
            GetStructureDifferences(otherSidDocument, sidDifferencesCallback);
        }

        private void GetBasicParameterDifferences(SidDocument otherSidDocument,
            ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (ParameterDescriptor param in ParameterDescriptors.Values)
            {
                // Same-kind matches are compared by the descriptor itself. A name found elsewhere
                // goes to CheckDataTypeChanged, and a name absent everywhere is skipped because
                // GetMissingParameters already reported it.
                if (otherSidDocument.ParameterDescriptors.Contains(param.Name))
                {
                    object otherParam = otherSidDocument.ParameterDescriptors[param.Name];
                    param.Compare(otherParam as ParameterDescriptor, sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(otherSidDocument, param, sidDifferencesCallback);
                }
            }
        }

        private void GetArrayDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (ParameterDescriptor array in ArrayDescriptors.Values)
            {
                if (otherSidDocument.ArrayDescriptors.Contains(array.Name))
                {
                    ParameterDescriptor otherParam = otherSidDocument.ArrayDescriptors[array.Name] as ParameterDescriptor;
                    array.Compare(otherParam, sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(otherSidDocument, array, sidDifferencesCallback);
                }
            }
        }

        private void GetLogicManagerDifferences(SidDocument otherSidDocument,
            ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (LogicManagerDescriptor logicMgr in LogicManagerDescriptors.Values)
            {
                if (otherSidDocument.LogicManagerDescriptors.Contains(logicMgr.Name))
                {
                    var otherParam = otherSidDocument.LogicManagerDescriptors[logicMgr.Name] as LogicManagerDescriptor;
                    logicMgr.Compare(otherParam, sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(otherSidDocument, logicMgr, sidDifferencesCallback);
                }
            }
        }

        private void GetLookupTableDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (LookupTableDescriptor param in LookupTableDescriptors.Values)
            {
                if (otherSidDocument.LookupTableDescriptors.Contains(param.Name))
                {
                    object otherParam = otherSidDocument.LookupTableDescriptors[param.Name];
                    param.Compare(otherParam as LookupTableDescriptor, sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(otherSidDocument, param, sidDifferencesCallback);
                }
            }
        }

        private void GetStructureDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (StructureParameterDescriptor param in StructureParameterDescriptors.Values)
            {
                if (otherSidDocument.StructureParameterDescriptors.ContainsKey(param.Name))
                {
                    object otherParam = otherSidDocument.StructureParameterDescriptors[param.Name];
                    param.Compare(otherParam as StructureParameterDescriptor, sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(otherSidDocument, param, sidDifferencesCallback);
                }
            }
        }

        /// <summary>
        /// Reports a DataType change against the first table, in fixed order, that holds the name.
        /// For example, parameter "X" that is an array in the other document is reported with the
        /// other's array descriptor. Nothing is reported when the name is absent from every table.
        /// </summary>
        private void CheckDataTypeChanged(SidDocument otherSidDocument, IParameterDescriptor descriptor, ISidDifferencesCallback sidDifferencesCallback)
        {
            if (otherSidDocument.ParameterDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor,
                    otherSidDocument.ParameterDescriptors[descriptor.Name] as IParameterDescriptor,
                    new List<ParameterDifferenceType> {ParameterDifferenceType.DataType});
            }
            else if (otherSidDocument.ArrayDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor,
                    otherSidDocument.ArrayDescriptors[descriptor.Name] as IParameterDescriptor,
                    new List<ParameterDifferenceType> {ParameterDifferenceType.DataType});
            }
            else if (otherSidDocument.LogicManagerDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor,
                    otherSidDocument.LogicManagerDescriptors[descriptor.Name] as IParameterDescriptor,
                    new List<ParameterDifferenceType> {ParameterDifferenceType.DataType});
            }
            else if (otherSidDocument.StructureParameterDescriptors.ContainsKey(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor,
                    otherSidDocument.StructureParameterDescriptors[descriptor.Name] as IParameterDescriptor,
                    new List<ParameterDifferenceType> { ParameterDifferenceType.DataType });
            }
            else if (otherSidDocument.LookupTableDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor,
                    otherSidDocument.LookupTableDescriptors[descriptor.Name] as IParameterDescriptor,
                    new List<ParameterDifferenceType> {ParameterDifferenceType.DataType});
            }
        }
    }
}
