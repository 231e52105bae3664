using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using NUnit.Framework;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Sid.Tests
{
    [TestFixture]
    public class SidDocumentTests
    {
        private static string SamplePath(string name)
        {
            return Path.Combine(TestContext.CurrentContext.TestDirectory, name);
        }

        /// <summary>
        /// A SID from the given root children, parsed from memory.
        /// </summary>
        private static SidDocument Sid(string body, string schema = "Sid22.xsd")
        {
            // A null schema leaves out the schema location altogether. Specification and
            // Identifier are always Test and T1.
            string xml = "<?xml version=\"1.0\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" "
                + (schema == null ? string.Empty : "xsi:noNamespaceSchemaLocation=\"" + schema + "\" ")
                + "Specification=\"Test\" Identifier=\"T1\">" + body + "</ServiceInterfaceDefinition>";
            return new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        private static ParameterDescriptor Parameter(SidDocument sid, string name)
        {
            // A missing name yields null instead of throwing, and the tests use that to check that
            // an item was dropped.
            return (ParameterDescriptor)sid.ParameterDescriptors[new ParameterName(name)];
        }

        private static void AssertSample(SidDocument sid)
        {
            Assert.AreEqual("Pump controller", sid.Specification);
            Assert.AreEqual("PUMP-CTRL/1.0", sid.Identifier.ToString());
            Assert.AreEqual(14, sid.ParameterDescriptors.Count);
            Assert.AreEqual(3, sid.ArrayDescriptors.Count);
            Assert.AreEqual(1, sid.LookupTableDescriptors.Count);
            Assert.AreEqual(1, sid.ConstantDescriptors.Count);
            Assert.AreEqual(1, sid.StructureParameterDescriptors.Count);
            Assert.AreEqual(8, sid.FunctionDescriptors.Count);
            Assert.AreEqual(1, sid.GroupDescriptors.Count);
            Assert.AreEqual(1, sid.EventStatusDescriptors.Count);
            Assert.AreEqual(1, sid.LogicManagerDescriptors.Count);
            // The names are sorted so the assertion does not depend on the collection's order.
            Assert.AreEqual(new[] { "Flash", "Reboot" }, sid.CommandSecurityLevelDescriptors.Select(c => c.Name).OrderBy(n => n).ToArray());
            Assert.AreEqual(NonVolatileProtocolType.NonVolatileGroup, sid.NonVolatileProtocol);
            Assert.AreEqual("StoreAll", sid.NonVolatileGroupSaveFunction.Name.EscapedName);
            Assert.IsTrue(sid.SupportsServlinkSecurity && sid.SupportsXcpSecurity);
            Assert.AreEqual(64, sid.XcpApplicationProtocolConfiguration.MaxDto);

            // The lookup that 022 makes: an array's XCP address and byte size.
            var applicationId = (ParameterDescriptor)sid.ArrayDescriptors[new ParameterName("ApplicationId")];
            Assert.AreEqual(536871936u, applicationId.CommunicationProperties.XcpAddress);
            Assert.AreEqual(16, applicationId.DataTypeDescriptor.ByteCount);
        }

        [Test]
        public void PlainSidIsReadWithEveryKind()
        {
            using (var sid = new SidDocument(SamplePath("sample.sid")))
            {
                AssertSample(sid);
            }
        }

        [Test]
        public void CompressedSidIsRead()
        {
            // The try/finally removes the temporary file even when an assertion fails.
            string compressed = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sid");
            try
            {
                using (var file = File.Create(compressed))
                {
                    // The container SidXmlCompressor writes: the GZipXmlSid header, then gzip.
                    new FormattedStream(file, FormattedStream.FormatTypes.GZipXmlSid, 1);
                    // leaveOpen lets disposing the gzip stream write its trailer without closing
                    // the file before the outer using does.
                    using (var gzip = new GZipStream(file, CompressionMode.Compress, true))
                    {
                        byte[] xml = File.ReadAllBytes(SamplePath("sample.sid"));
                        gzip.Write(xml, 0, xml.Length);
                    }
                }

                using (var sid = new SidDocument(compressed))
                {
                    AssertSample(sid);
                }
            }
            finally
            {
                File.Delete(compressed);
            }
        }

        private class RecordingCallback : ISidDifferencesCallback
        {
            public readonly List<string> Events = new List<string>();

            public void ParameterRemoved(IParameterDescriptor referenceParameterDescriptor)
            {
                Events.Add("removed " + referenceParameterDescriptor.Name);
            }

            public void ParameterAdded(IParameterDescriptor otherParameterDescriptor)
            {
                Events.Add("added " + otherParameterDescriptor.Name);
            }

            public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences)
            {
                Events.Add("changed " + referenceParameterDescriptor.Name + ": " + string.Join(",", differences));
            }
        }

        [Test]
        public void CompareReportsAddedRemovedAndChangedParameters()
        {
            var callback = new RecordingCallback();
            using (var sid = new SidDocument(SamplePath("sample.sid")))
            using (var other = new SidDocument(SamplePath("sample_v2.sid")))
            {
                sid.Compare(other, callback);
            }

            // AreEquivalent ignores the order in which Compare raises the callbacks.
            CollectionAssert.AreEquivalent(new[]
            {
                "removed Timeout", "added TorqueLimit", "changed OperatingMode: InitialValue",
                "changed Speed: Range", "changed Gain: DataType",
            }, callback.Events);
        }

        [Test]
        public void ParameterMovedToAnotherKindIsADataTypeChange()
        {
            var callback = new RecordingCallback();
            // A DataItem that turns from a scalar into an array keeps its name. It is reported as
            // a DataType change, not as a removal plus an addition.
            using (var sid = Sid("<DataItem Name=\"A\" Handle=\"1\"><Integer Size=\"8\"/></DataItem>"))
            using (var other = Sid("<DataItem Name=\"A\" Handle=\"1\"><Array Length=\"2\"><Integer Size=\"8\"/></Array></DataItem>"))
            {
                sid.Compare(other, callback);
            }

            Assert.AreEqual(new[] { "changed A: DataType" }, callback.Events.ToArray());
        }

        [TestCase(null, "Unsupported schema version.")]
        [TestCase("Sid1.xsd", "Unsupported schema version(Sid1.xsd).")]
        [TestCase("Schema22.xsd", "Unsupported schema version(Schema22.xsd).")]
        public void FileWithoutSupportedSchemaIsRefused(string schema, string message)
        {
            // The outer message is always the generic one; the schema detail is found only in the
            // inner exception.
            var e = Assert.Throws<FormatException>(() => { var unused = Sid(string.Empty, schema).Specification; });
            Assert.AreEqual("Invalid SID format.", e.Message);
            StringAssert.EndsWith(message, e.InnerException.Message);
        }

        [Test]
        public void DataTypesGiveTheirSizes()
        {
            // An 8-bit unsigned is 1 byte and a 32-bit is 4. Words is 3 × 16 bits = 6 bytes, and
            // it keeps its two initial values as written. Text has no room, so it is made
            // read-only even though ReadWrite is asked for. Odd, BadText, NoType and NoHandle are
            // all dropped.
            var sid = Sid(
                "<DataItem Name=\"U8\" Handle=\"1\"><Integer Size=\"8\" IsSigned=\"false\"/></DataItem>"
                + "<DataItem Name=\"S32\" Handle=\"2\"><Integer Size=\"32\"/></DataItem>"
                + "<DataItem Name=\"Odd\" Handle=\"3\"><Integer Size=\"12\"/></DataItem>"
                + "<DataItem Name=\"Text\" Handle=\"4\" Access=\"ReadWrite\"><String MaximumSize=\"0\" Encoding=\"UTF-16\"/></DataItem>"
                + "<DataItem Name=\"BadText\" Handle=\"5\"><String MaximumSize=\"8\" Encoding=\"EBCDIC\"/></DataItem>"
                + "<DataItem Name=\"Words\" Handle=\"6\"><Array Length=\"3\"><Integer Size=\"16\"/></Array><InitialValue>1 -2</InitialValue></DataItem>"
                + "<DataItem Name=\"NoType\" Handle=\"7\"><Float/></DataItem>"
                + "<DataItem Name=\"NoHandle\"><Integer Size=\"8\"/></DataItem>");

            Assert.AreEqual(1, Parameter(sid, "U8").DataTypeDescriptor.ByteCount);
            Assert.AreEqual(4, Parameter(sid, "S32").DataTypeDescriptor.ByteCount);
            Assert.AreEqual(AccessType.ReadOnly, Parameter(sid, "Text").Access, "a string with no room is read-only");
            var words = (ParameterDescriptor)sid.ArrayDescriptors[new ParameterName("Words")];
            Assert.AreEqual(6, words.DataTypeDescriptor.ByteCount);
            Assert.AreEqual("1 -2", words.InitialValue.AsString());
            CollectionAssert.AreEquivalent(new[] { "U8", "S32", "Text" },
                sid.ParameterDescriptors.Keys.Cast<ParameterName>().Select(n => n.EscapedName).ToArray(),
                "unsupported sizes, encodings and types, and items without a handle, are left out");
        }

        [Test]
        public void InitialValuesAndRangesFollowTheType()
        {
            // Minimum has no Inclusive attribute and is treated as inclusive. For 8-bit unsigned,
            // TooBig's 256 and Negative's -1 lose only their initial value, while the item stays.
            // BadLimit's 128 is above the signed 8-bit top of 127, so the whole item goes, as does
            // a limit that refers to another parameter. Bits is split into one item per bit: 5 is
            // binary 101, so B0 and B2 are both True.
            var sid = Sid(
                "<DataItem Name=\"Fits\" Handle=\"1\"><Integer Size=\"8\" IsSigned=\"false\"/><InitialValue>255</InitialValue>"
                + "<Minimum>10</Minimum><Maximum Inclusive=\"false\"><Constant>200</Constant></Maximum></DataItem>"
                + "<DataItem Name=\"TooBig\" Handle=\"2\"><Integer Size=\"8\" IsSigned=\"false\"/><InitialValue>256</InitialValue></DataItem>"
                + "<DataItem Name=\"Negative\" Handle=\"3\"><Integer Size=\"8\" IsSigned=\"false\"/><InitialValue>-1</InitialValue></DataItem>"
                + "<DataItem Name=\"BadLimit\" Handle=\"4\"><Integer Size=\"8\"/><Maximum>128</Maximum></DataItem>"
                + "<DataItem Name=\"ParameterLimit\" Handle=\"5\"><Integer Size=\"8\"/><Maximum Inclusive=\"true\"><ParameterValue Ref=\"Fits\"/></Maximum></DataItem>"
                + "<DataItem Name=\"Bits\" Handle=\"6\" Access=\"ReadWrite\"><BitVector Size=\"8\"><Bit Name=\"B0\" Position=\"0\"/><Bit Name=\"B2\" Position=\"2\"/></BitVector><InitialValue>5</InitialValue></DataItem>");

            var fits = Parameter(sid, "Fits");
            Assert.AreEqual("255", fits.InitialValue.AsString());
            Assert.AreEqual("10", fits.Minimum.ConstantValue.AsString());
            Assert.IsTrue(fits.Minimum.Inclusive);
            Assert.AreEqual("200", fits.Maximum.ConstantValue.AsString());
            Assert.IsFalse(fits.Maximum.Inclusive);
            Assert.IsNull(Parameter(sid, "TooBig").InitialValue);
            Assert.IsNull(Parameter(sid, "Negative").InitialValue);
            Assert.IsNull(Parameter(sid, "BadLimit"), "a limit outside the type drops the item");
            Assert.IsNull(Parameter(sid, "ParameterLimit"));
            Assert.AreEqual("True", Parameter(sid, "Bits-B0").InitialValue.AsString());
            Assert.AreEqual("True", Parameter(sid, "Bits-B2").InitialValue.AsString());
            Assert.AreEqual(AccessType.ReadWrite, Parameter(sid, "Bits-B2").Access);
        }

        [Test]
        public void EnumeratedValuesAreNamedAndLimitedToTheEnumeration()
        {
            // Inside a namespace an enumeration is named by its qualified name, Pump.Mode.
            // ByNumber's 3 is shown as Run, and its limits come from the lowest and highest
            // values, 0 and 3. NotAnItem's 1 matches no value, so it loses only its initial value.
            // An unknown enumeration drops the item. Jog names its active value Run and stores it
            // as 3.
            var sid = Sid(
                "<Enumeration Name=\"Mode\"><Item Name=\"Off\" Value=\"0\"/><Item Name=\"Run\" Value=\"3\"/></Enumeration>"
                + "<Namespace Name=\"Pump\"><Enumeration Name=\"Mode\"><Item Name=\"Idle\" Value=\"5\"/></Enumeration>"
                + "<DataItem Name=\"Mode\" Handle=\"1\"><EnumeratedInteger Size=\"8\" Enumeration=\"Pump.Mode\"/><InitialValue>5</InitialValue></DataItem></Namespace>"
                + "<DataItem Name=\"ByNumber\" Handle=\"2\"><EnumeratedInteger Size=\"8\" Enumeration=\"Mode\"/><InitialValue>3</InitialValue></DataItem>"
                + "<DataItem Name=\"NotAnItem\" Handle=\"3\"><EnumeratedInteger Size=\"8\" Enumeration=\"Mode\"/><InitialValue>1</InitialValue></DataItem>"
                + "<DataItem Name=\"Unknown\" Handle=\"4\"><EnumeratedInteger Size=\"8\" Enumeration=\"Colour\"/></DataItem>"
                + "<MomentaryFunction Name=\"Jog\" ActiveValue=\"Run\" InactiveValue=\"Off\"><InvokeDataItem Name=\"J\" Handle=\"5\"><EnumeratedInteger Size=\"8\" Enumeration=\"Mode\"/></InvokeDataItem></MomentaryFunction>");

            Assert.AreEqual("Idle", Parameter(sid, "Pump.Mode").InitialValue.AsString());
            var byNumber = Parameter(sid, "ByNumber");
            Assert.AreEqual("Run", byNumber.InitialValue.AsString());
            Assert.AreEqual("0", byNumber.Minimum.ConstantValue.AsString());
            Assert.AreEqual("3", byNumber.Maximum.ConstantValue.AsString());
            Assert.IsNull(Parameter(sid, "NotAnItem").InitialValue);
            Assert.IsNull(Parameter(sid, "Unknown"));
            var jog = (MomentaryFunctionDescriptor)sid.FunctionDescriptors[new ParameterName("Jog")];
            Assert.AreEqual("3", jog.ActiveValue.AsString());
        }

        [Test]
        public void SecurityLevelsAreRead()
        {
            // Level "high" is not a number and ends the list, so the valid Late after it is lost
            // too. Servlink security alone does not make SupportsXcpSecurity true.
            var sid = Sid(
                "<DataItem Name=\"A\" Handle=\"1\"><Integer Size=\"8\"/><Security ReadLevel=\"1\" WriteLevel=\"3\"/></DataItem>"
                + "<CommandSecurityLevels><Command Name=\"Flash\" Level=\"3\"/><Command Name=\"BadLevel\" Level=\"high\"/><Command Name=\"Late\" Level=\"1\"/></CommandSecurityLevels>"
                + "<SecurityProtocol-ServlinkDA AccessCodeHandle=\"200\"><Level Name=\"Service\" Number=\"1\"/></SecurityProtocol-ServlinkDA>");

            Assert.AreEqual(1, Parameter(sid, "A").ReadSecurityLevel);
            Assert.AreEqual(3, Parameter(sid, "A").WriteSecurityLevel);
            Assert.AreEqual(SecurityDescriptor.AuthenticationTypes.DataAccess, sid.SecurityDescriptor.ServlinkAuthenticationType);
            Assert.AreEqual(200u, sid.SecurityDescriptor.ServlinkDASecurityDescriptor.AccessCodeHandle);
            Assert.AreEqual("Service", sid.SecurityDescriptor.ServlinkDASecurityDescriptor.SecurityLevels.Single().Name);
            Assert.AreEqual(new[] { "Flash" }, sid.CommandSecurityLevelDescriptors.Select(c => c.Name).ToArray(),
                "the list stops at the malformed level");
            Assert.IsFalse(sid.SupportsXcpSecurity);
        }

        [Test]
        public void CommandLevelsAreReadWithoutASecurityElement()
        {
            // Command levels are read even when no security protocol element is present.
            var sid = Sid("<CommandSecurityLevels><Command Name=\"Flash\" Level=\"3\"/></CommandSecurityLevels>");
            Assert.AreEqual(new[] { "Flash" }, sid.CommandSecurityLevelDescriptors.Select(c => c.Name).ToArray());
        }

        [Test]
        public void PasswordSecurityNeedsLevels()
        {
            // Construction succeeds, and the error appears only when SecurityDescriptor is read.
            var sid = Sid("<SecurityProtocols><Authentication><Password/></Authentication></SecurityProtocols>");
            Assert.Throws<FormatException>(() => { var unused = sid.SecurityDescriptor; });
        }

        [Test]
        public void XcpAddressComesFromTheAddressAttributeOrTheCommunicationProperties()
        {
            // The Address attribute gives the XCP address and Handle gives the handle. An XCP
            // element in CommunicationProperties wins over the attribute, which is why Both gets
            // 12288 and not 1. With a handle alone, the XCP address is null.
            var sid = Sid(
                "<DataItem Name=\"Attr\" Handle=\"1\" Address=\"4096\"><Integer Size=\"8\"/></DataItem>"
                + "<DataItem Name=\"Element\"><Integer Size=\"8\"/><CommunicationProperties><Servlink Handle=\"2\"/><XCP Address=\"8192\"/></CommunicationProperties></DataItem>"
                + "<DataItem Name=\"Both\" Address=\"1\"><Integer Size=\"8\"/><CommunicationProperties><XCP Address=\"12288\"/></CommunicationProperties></DataItem>"
                + "<DataItem Name=\"HandleOnly\" Handle=\"4\"><Integer Size=\"8\"/></DataItem>");

            Assert.AreEqual(4096u, Parameter(sid, "Attr").CommunicationProperties.XcpAddress);
            Assert.AreEqual(1u, Parameter(sid, "Attr").CommunicationProperties.Handle);
            Assert.AreEqual(8192u, Parameter(sid, "Element").CommunicationProperties.XcpAddress);
            Assert.AreEqual(2u, Parameter(sid, "Element").CommunicationProperties.Handle);
            Assert.AreEqual(12288u, Parameter(sid, "Both").CommunicationProperties.XcpAddress);
            Assert.IsNull(Parameter(sid, "HandleOnly").CommunicationProperties.XcpAddress);
        }

        [Test]
        public void NonVolatileProtocolNeedsItsFunctions()
        {
            // A NonVolatileGroup without its functions is refused, and so is an unknown type. When
            // a LegacyFunction3 is present, the protocol becomes LegacyNonVolatileGroup3 despite
            // the declared type.
            Assert.Throws<FormatException>(() => { var unused = Sid("<NonVolatileProtocol Type=\"NonVolatileGroup\"/>").ParameterDescriptors; });
            Assert.Throws<FormatException>(() => { var unused = Sid("<NonVolatileProtocol Type=\"Unknown\"/>").ParameterDescriptors; });

            var legacy = Sid("<NonVolatileProtocol Type=\"NonVolatileGroup\"/><LegacyFunction3 Name=\"SaveValues\">"
                + "<InvokeDataItem Name=\"S\" Handle=\"9\"><Integer Size=\"8\"/></InvokeDataItem></LegacyFunction3>");
            Assert.AreEqual(NonVolatileProtocolType.LegacyNonVolatileGroup3, legacy.NonVolatileProtocol);
        }

        [Test]
        public void ItemsWithMissingDependenciesAreRemoved()
        {
            // Derived depends on the missing input, so it is removed. Curve names an undefined
            // NumberInputParamRef and NoArray an undefined output, so both tables are removed.
            var sid = Sid(
                "<DataItem Name=\"Derived\" Handle=\"1\"><Integer Size=\"8\"/><Expression Formula=\"Missing * 2\"><Input Ref=\"Missing\"/></Expression></DataItem>"
                + "<DataItem Name=\"X\" Handle=\"2\"><Array Length=\"2\"><Integer Size=\"8\"/></Array></DataItem>"
                + "<LookupTable Name=\"Curve\" NumberInputParamRef=\"Points\"><Input Ref=\"X\"/><Output Ref=\"X\"/></LookupTable>"
                + "<LookupTable Name=\"NoArray\"><Input Ref=\"X\"/><Output Ref=\"Y\"/></LookupTable>");

            Assert.AreEqual(0, sid.ParameterDescriptors.Count);
            Assert.AreEqual(0, sid.LookupTableDescriptors.Count);
        }

        [Test]
        public void NamespacesPrefixNames()
        {
            // Namespaces prefix names with '.', and a '.' inside a name is doubled: Max.Speed
            // becomes Motor.Max..Speed. Nested namespaces add one prefix each.
            var sid = Sid("<Namespace Name=\"Motor\"><DataItem Name=\"Max.Speed\" Handle=\"1\"><Integer Size=\"8\"/></DataItem>"
                + "<Namespace Name=\"Drive\"><Constant Name=\"Poles\"><Integer Size=\"8\"/><Value>4</Value></Constant></Namespace></Namespace>"
                + "<DataItem Name=\"Top\" Handle=\"2\"><Integer Size=\"8\"/></DataItem>");

            Assert.IsNotNull(Parameter(sid, "Motor.Max..Speed"));
            Assert.IsNotNull(Parameter(sid, "Top"));
            Assert.AreEqual("4", ((ConstantDescriptor)sid.ConstantDescriptors[new ParameterName("Motor.Drive.Poles")]).Value.AsString());
        }

        [Test]
        public void IdentifiersDifferingOnlyInCaseAreOneKey()
        {
            // Equality and hashing of ApplicationIdentifier ignore case, so both spellings find
            // the same entry.
            var ids = new HashSet<ApplicationIdentifier> { new ApplicationIdentifier("Pump-Ctrl/1.0", ".sid") };
            Assert.IsTrue(ids.Contains(new ApplicationIdentifier("PUMP-CTRL/1.0", ".sid")));
        }

        [Test]
        public void TimerOfASizeWithoutDefaultsChecksItsRange()
        {
            // With no limits the timer is unconstrained, and a single given limit is enough to
            // make it constrained.
            var timer = new TimerDescriptor(12, 1f);
            Assert.IsFalse(timer.IsRangeConstrained(null, null));
            Assert.IsTrue(timer.IsRangeConstrained(new RangeLimitDescriptor(true, new TextValue("0")), null));
        }

        [Test]
        public void RawWgTimeFractionIsMilliseconds()
        {
            // The raw text and the created value must compare equal, so the second field is read
            // as milliseconds both times.
            var wgTime = new WgTimeDescriptor(WgTimeDescriptor.WgTimeType.TimeSpan);
            Assert.AreEqual(0, wgTime.Compare(new TextValue("5 500"), wgTime.CreateValue("5 500")));
        }

        [Test]
        public void WgTimeSpanIsFormattedFromTheBaseTime()
        {
            var wgTime = new WgTimeDescriptor(WgTimeDescriptor.WgTimeType.TimeSpan);
            // 90000 seconds is one day and one hour (86400 + 3600) past the base time.
            Assert.AreEqual("1970-01-02 01:00:00",
                wgTime.Format(wgTime.CreateValue("90000 0"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        [Test]
        public void TextValueConverterConvertsToEveryTypeItOffers()
        {
            var value = new TextValue("7");
            var converter = TypeDescriptor.GetConverter(value);
            // Only types the converter claims to support are tried. A type it declines is skipped
            // instead of failing the test.
            foreach (var type in new[] { typeof(string), typeof(TextValue) })
            {
                if (converter.CanConvertTo(type))
                {
                    Assert.DoesNotThrow(() => converter.ConvertTo(value, type), type.Name);
                }
            }
        }

        [Test]
        public void UnreadableStreamIsAFormatError()
        {
            // A stream that cannot be read must surface as FormatException, the same error as a
            // malformed document.
            var closed = new MemoryStream();
            closed.Close();
            Assert.Throws<FormatException>(() => new SidDocument(closed));
        }

        [Test]
        public void StringSizeCountsThePreamble()
        {
            // 20 bytes of UTF-16 allow 8 characters, not the 10 that 20 / 2 would suggest, because
            // the preamble takes part of the room.
            var text = new StringDescriptor(Encoding.Unicode, 20);
            Assert.AreEqual("Enter up to 8 characters.", text.WriteConstraintAsString());
            Assert.IsTrue(text.IsValid("12345678"));
            Assert.IsFalse(text.IsValid("123456789"));
        }
    }
}
