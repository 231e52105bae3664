using System.IO;
using System.Text.RegularExpressions;
using DeveloperTools.Tests;
using NUnit.Framework;
using Saxon.Api;

namespace MotoCoderSaxon.Tests
{
    [TestFixture]
    public class MotoCoderSaxonTest
    {
        private string work;

        [SetUp]
        public void SetUp()
        {
            // Each test gets a folder of its own, which TearDown deletes recursively, so written
            // files never leak between tests.
            work = ProgramRunner.NewFolder();
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(work, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(work, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Test]
        public void TheProgramStopsAtTheLicenceCheck()
        {
            Write("in.xml", "<a/>");
            Write("s.xsl", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'/>");
            // A switch as the last word of the command line reaches the check too.
            ProgramResult result = ProgramRunner.Run(ProgramRunner.Exe("MotoCoderSaxon.exe"), "in.xml s.xsl n=1 -t", work);
            Assert.That(result.ExitCode, Is.EqualTo(1));
            Assert.That(result.Error, Does.StartWith("ERROR: License for MiroRix not found."));
            Assert.That(result.Output, Is.Empty);
        }

        /// <summary>
        /// The timeout turns a parse that never returns into a failure instead of a hung run.
        /// </summary>
        [Test, Timeout(20000)]
        public void ADoubleDashSwitchEndsTheParseAndTheNextSwitchStillWorks()
        {
            string output = null;
            CommandLineParser parser = new CommandLineParser("tool.exe a.xml --x -o out.xml");
            parser.AddSwitch("o", delegate(string commandSwitch, string value) { output = value; }, true);
            parser.Parse();
            Assert.That(output, Is.EqualTo("out.xml"));
            // Unrecognized words keep command-line order. The first word, the program name, is
            // never listed, and "-o" after "--x" is still matched.
            Assert.That(parser.UnrecognizedSwitches, Is.EqualTo(new[] { "a.xml", "--x" }));
        }

        [Test]
        public void ASwitchMatchedWithoutCaseGetsItsParameter()
        {
            string output = null;
            CommandLineParser parser = new CommandLineParser("tool.exe -O out.xml a.xml b.xsl");
            // The flag is set before Parse, so "-O" matches the switch added as "o". The true
            // argument makes it take the next word, so "out.xml" is not reported as unrecognized.
            parser.CaseInsensitive = true;
            parser.AddSwitch("o", delegate(string commandSwitch, string value) { output = value; }, true);
            parser.Parse();
            Assert.That(output, Is.EqualTo("out.xml"));
            Assert.That(parser.UnrecognizedSwitches, Is.EqualTo(new[] { "a.xml", "b.xsl" }));
        }

        [Test]
        public void NestedTransformReadsParametersModeAndBothIncludePlaceholders()
        {
            Directory.CreateDirectory(Path.Combine(work, "family"));
            Write("family/family.xsl",
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:template name='family'><Family/></xsl:template></xsl:stylesheet>");
            Write("inner.xsl",
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'" +
                " xmlns:ext='clitype:MotoCoderSaxon.TransformExtension?asm=MotoCoderSaxon' exclude-result-prefixes='ext'>" +
                "<xsl:template match='Item' mode='inner'><Inner mode='{ext:get_mode()}'><xsl:value-of select='.'/></Inner></xsl:template>" +
                "</xsl:stylesheet>");
            // get_mode gives "build" in the initial template, "#default" for the plain
            // apply-templates, and "inner" inside the nested transform. The expected string checks
            // all three.
            string outer = Write("outer.xsl",
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'" +
                " xmlns:ext='clitype:MotoCoderSaxon.TransformExtension?asm=MotoCoderSaxon' exclude-result-prefixes='ext'>" +
                "<xsl:include href='[[motocoder_dir]]/motocoder-common.xsl'/>" +
                "<xsl:include href='[[module_family_dir]]/family.xsl'/>" +
                "<xsl:param name='parameters'/>" +
                "<xsl:template match='/' mode='build'>" +
                "<Result module='{$parameters/@Module}' mode='{ext:get_mode()}'>" +
                "<xsl:call-template name='common'/><xsl:call-template name='family'/>" +
                "<xsl:apply-templates select='Parameters/Item'/>" +
                "<xsl:copy-of select=\"ext:transform('" + Path.Combine(work, "inner.xsl") + "', 'inner', Parameters/Item)\"/>" +
                "</Result></xsl:template>" +
                "<xsl:template match='Item'><Item mode='{ext:get_mode()}'/></xsl:template>" +
                "</xsl:stylesheet>");
            // The expected module="ECM" shows that $parameters is bound to this Parameters element
            // and not to the document node.
            string data = string.Format("<Parameters Module='ECM' ModuleFamilyDirectory='{0}'><Item>7</Item></Parameters>",
                Path.Combine(work, "family"));
            XdmNode document = new Processor().NewDocumentBuilder().Build(new System.Xml.XmlTextReader(new StringReader(data)));

            XdmNode result = TransformExtension.transform(outer, "build", document);

            // Whitespace between tags is dropped so that the serializer's indentation cannot break
            // the comparison.
            Assert.That(Regex.Replace(result.ToString(), @">\s+<", "><"), Is.EqualTo(
                "<Result module=\"ECM\" mode=\"build\"><Common /><Family /><Item mode=\"#default\" /><Inner mode=\"inner\">7</Inner></Result>"));
        }
    }
}
