using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using NUnit.Framework;

namespace MotoCoderQuery.Tests
{
    /// <summary>
    /// The licensing client here always refuses, so no module passes MotoCoderEnvironment's licence
    /// filter. The first test runs the queries as a caller does; the others begin behind the check:
    /// they load and expand a descriptor with the library's own IncludeXML expansion and put it in
    /// the library's descriptor cache, where the queries find it.
    /// </summary>
    [TestFixture]
    public class MotoCoderQueryTests
    {
        /// <summary>
        /// A fresh folder named with a GUID per test, so descriptor files never collide between
        /// tests or runs.
        /// </summary>
        private string root;

        /// <summary>
        /// The IncludeXML sits after the PWM group, so included roots follow PWM in document order.
        /// [[motocoder_dir]] is later replaced by the root folder.
        /// </summary>
        private const string Descriptor =
            "<Module>" +
            "<ModuleFamliy>ECM-5554</ModuleFamliy>" +
            "<CPU><Family>MPC5554</Family><NativeSizes><Char>1</Char><Int>4</Int></NativeSizes></CPU>" +
            "<Build><Toolchain><Vendor>GNU</Vendor><Product>gcc</Product><Version>4.9</Version><ArchiveExtension>.a</ArchiveExtension></Toolchain></Build>" +
            "<OS><AllowedModules><Module><HwMaj name='ECM' value='1'/><HwMin name='Rev' value='2'/></Module></AllowedModules></OS>" +
            "<IO><Group><Root><Behavior>PWM</Behavior><ModuleResource>H1+</ModuleResource><ModuleResource>H1-</ModuleResource>" +
            "<Option Name='Freq' Default='100'><Option Name='Pol'/></Option></Root></Group>" +
            "<IncludeXML href='Shared/IO.xml'/></IO>" +
            "<Target><Headers>[[motocoder_dir]]Include/ECM</Headers></Target>" +
            "</Module>";

        [SetUp]
        public void SetUp()
        {
            root = Path.Combine(Path.GetTempPath(), "mcq-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Modules", "Shared"));
            // The file name is the module name used by the first test.
            Write("Modules/ECM-5554-112-0902-xP.xml", Descriptor);
            Write("Modules/Shared/IO.xml",
                "<IO><Group><Root><Behavior>DIN</Behavior><ModuleResource>DG1</ModuleResource></Root></Group>" +
                "<IncludeXML href='Shared/More.xml' xpath='/More/Root[@keep]'/></IO>");
            Write("Modules/Shared/More.xml",
                "<More><Root keep='1'><Behavior>AIN</Behavior><ModuleResource>AN1</ModuleResource></Root><Root><Behavior>Dropped</Behavior></Root></More>");
            // Includes and [[motocoder_dir]] are resolved against this folder, so it must be set
            // before any descriptor is expanded.
            new MCEnvironment().MOTOCODER_DIR = root;
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(root, true);
        }

        private void Write(string relative, string text)
        {
            File.WriteAllText(Path.Combine(root, relative), text);
        }

        private static XmlDocument Expand(XmlDocument document)
        {
            // Invoke writes by-ref arguments back into this array, and the method may replace the
            // document, so the result is read from args[0].
            object[] args = new object[] { document };
            try
            {
                typeof(MotoCoderEnvironment).GetMethod("ExpandIncludeXML", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwrapped so callers and Assert.Throws see the method's own exception type.
                throw ex.InnerException;
            }
            return (XmlDocument)args[0];
        }

        /// <summary>Loads and expands a descriptor and caches it under the name, as ModuleDescriptor does after its check.</summary>
        private XmlDocument LoadBehindCheck(string name, string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(root, "Modules", file + ".xml"));
            document = Expand(document);
            // The cache is static and outlives a single test, so each test caches under its own
            // name, distinct from the file name the licence check would look up.
            var cache = (Dictionary<string, XmlDocument>)typeof(MotoCoderEnvironment)
                .GetField("cachedModules", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            cache[name] = document;
            return document;
        }

        [Test]
        public void EveryQueryAnswersEmptyWhenTheLicenceRefuses()
        {
            const string module = "ECM-5554-112-0902-xP";
            // With the licence refused, no module is listed and every query below returns empty.
            Assert.That(MotoCoderEnvironment.Modules, Is.Empty);
            Assert.That(new ModuleQuery().Run(), Is.Empty);
            Assert.That(new ModuleFamilyQuery().Run(), Is.Empty);
            // Without a module, the toolchain query answers "{}" rather than an empty string.
            Assert.That(new ToolchainQuery().Run(), Is.EqualTo("{}"));
            Assert.That(new ToolchainQuery { Module = module }.Run(), Is.Empty);
            Assert.That(new AllowedModulesQuery { Module = module }.Run(), Is.Empty);
            Assert.That(new NativeSizesQuery { Module = module }.Run(), Is.Empty);
            Assert.That(new ResourceQuery { Module = module }.Run(), Is.Empty);
            Assert.That(new BehaviorQuery { Module = module }.Run(), Is.Empty);
            Assert.That(new OptionsQuery { Module = module, Behavior = "PWM", Resource = "{'H1+','H1-'}" }.Run(), Is.Empty);
            Assert.That(new TextNodeQuery { Module = module, XPath = "Target/Headers" }.Run(), Is.Empty);
        }

        [Test]
        public void IncludeXmlExpandsNestedIncludesWithTheDefaultAndTheGivenXPath()
        {
            XmlDocument document = LoadBehindCheck("Expand-A", "ECM-5554-112-0902-xP");
            // Expansion removes every IncludeXML, including the one that arrived through IO.xml.
            Assert.That(document.SelectNodes("//IncludeXML").Count, Is.EqualTo(0));
            XmlNodeList behaviors = document.SelectNodes("Module/IO//Root/Behavior");
            // PWM from the descriptor, DIN from IO.xml and AIN from More.xml, in that order. The
            // Dropped root is filtered out by the xpath.
            Assert.That(behaviors.Count, Is.EqualTo(3));
            Assert.That(behaviors[1].InnerText, Is.EqualTo("DIN"));
            Assert.That(behaviors[2].InnerText, Is.EqualTo("AIN"));
        }

        [Test]
        public void IncludeXmlFailsOnAMissingFileAndMarksABadXPath()
        {
            XmlDocument missing = new XmlDocument();
            missing.LoadXml("<Module><IncludeXML href='Shared/None.xml'/></Module>");
            // A missing include file throws instead of being skipped.
            Assert.Throws<FileNotFoundException>(() => Expand(missing));

            XmlDocument badXPath = new XmlDocument();
            badXPath.LoadXml("<Module><IncludeXML href='Shared/More.xml' xpath='/More['/></Module>");
            Expand(badXPath);
            // A malformed xpath does not throw. The element is kept and marked with a
            // MotoCoderQueryIgnore attribute.
            Assert.That(badXPath.SelectSingleNode("Module/IncludeXML/@MotoCoderQueryIgnore"), Is.Not.Null);
        }

        [Test]
        public void QueriesSelectAndFormatTheDescriptor()
        {
            const string module = "Seeded-Module";
            LoadBehindCheck(module, "ECM-5554-112-0902-xP");

            // A root with several resources becomes a nested set; one with a single resource stays
            // a plain item.
            Assert.That(new ResourceQuery { Module = module }.Run(), Is.EqualTo("{{'H1+','H1-'},'DG1','AN1'}"));
            Assert.That(new ResourceQuery { Module = module, Behavior = "DIN" }.Run(), Is.EqualTo("{'DG1'}"));
            // Resource sets match regardless of order, but only in full: {'H1+'} alone matches no
            // root.
            Assert.That(new BehaviorQuery { Module = module, Resource = "{'H1-','H1+'}" }.Run(), Is.EqualTo("{'PWM'}"));
            Assert.That(new BehaviorQuery { Module = module, Resource = "{'H1+'}" }.Run(), Is.Empty);
            Assert.That(new BehaviorQuery { Module = module }.Run(), Is.EqualTo("{'PWM','DIN','AIN'}"));
            Assert.That(new OptionsQuery { Module = module, Behavior = "PWM", Resource = "{'H1+','H1-'}" }.Run(),
                Is.EqualTo("{ struct('Name', {'Freq'}, 'Default', {'100'}, 'Option', {{ struct('Name', {'Pol'}) }}) }"));
            Assert.That(new ModuleFamilyQuery { Module = module }.Run(), Is.EqualTo("{'ECM-5554'}"));
            Assert.That(new ToolchainQuery { Module = module }.Run(),
                Is.EqualTo("{struct('Vendor', {'GNU'},'Product', {'gcc'},'Version', {'4.9'},'ArchiveExtension', {'.a'})}"));
            Assert.That(new AllowedModulesQuery { Module = module }.Run(),
                Is.EqualTo("{struct('MajorName', {'ECM'},'MajorValue', {'1'},'MinorName', {'Rev'},'MinorValue', {'2'})}"));
            Assert.That(new NativeSizesQuery { Module = module }.Run(),
                Is.EqualTo("{struct('Char', {'1'},'Short', {''},'Int', {'4'},'Long', {''},'LongLong', {''},'NativeInt', {''},'NativePtrSizedInt', {''},'Pointer', {''},'SizeT', {''})}"));
            Assert.That(new TextNodeQuery { Module = module, XPath = "Target/Headers" }.Run(),
                Is.EqualTo("{'" + Path.Combine(root, "Include", "ECM") + "'}"));
            Assert.That(new TextNodeQuery { Module = module, XPath = "Target/None" }.Run(), Is.Empty);
        }

        [Test]
        public void ModuleFamilyFallsBackToTheCpuFamily()
        {
            // Without a module family element, the CPU family is returned.
            Write("Modules/NoFamily.xml", "<Module><CPU><Family>S12X</Family></CPU></Module>");
            LoadBehindCheck("Seeded-NoFamily", "NoFamily");
            Assert.That(new ModuleFamilyQuery { Module = "Seeded-NoFamily" }.Run(), Is.EqualTo("{'S12X'}"));
        }

        [Test]
        public void AllowedModulesKeepsAModuleWithoutHwMin()
        {
            Write("Modules/NoMinor.xml", "<Module><OS><AllowedModules><Module><HwMaj name='ECM' value='1'/></Module></AllowedModules></OS></Module>");
            LoadBehindCheck("Seeded-NoMinor", "NoMinor");
            Assert.That(new AllowedModulesQuery { Module = "Seeded-NoMinor" }.Run(),
                Is.EqualTo("{struct('MajorName', {'ECM'},'MajorValue', {'1'},'MinorName', {''},'MinorValue', {''})}"));
        }

        [Test]
        public void MiroRixExprRoundTripsVectors()
        {
            List<string> items = new List<string> { "a", "b c", "d" };
            Assert.That(MiroRixExpr.Expr2Str(items, false), Is.EqualTo("{'a','b c','d'}"));
            Assert.That(MiroRixExpr.Str2Expr(MiroRixExpr.Expr2Str(items, false)), Is.EqualTo(items));
            // With true, items that contain spaces are split into a nested set.
            Assert.That(MiroRixExpr.Expr2Str(items, true), Is.EqualTo("{'a',{'b','c'},'d'}"));
            // Semicolons also separate items, and whitespace around the braces and items is
            // dropped.
            Assert.That(MiroRixExpr.Str2Expr(" { 'one val' ; 'two' } "), Is.EqualTo(new[] { "one val", "two" }));
            // Text without braces is one item.
            Assert.That(MiroRixExpr.Str2Expr("plain"), Is.EqualTo(new[] { "plain" }));
            // An empty list gives an empty string, not "{}".
            Assert.That(MiroRixExpr.Expr2Str(new List<string>(), false), Is.Empty);
            Assert.That(MiroRixExpr.Struct2Str(new Toolchain { Vendor = "GNU" }),
                Is.EqualTo("struct('Vendor', 'GNU','Product', '','Version', '','ArchiveExtension', '')"));
        }
    }
}
