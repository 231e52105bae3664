using System;
using System.IO;
using NUnit.Framework;

namespace LorlaVex.MiroRix.FixedNonVolatile.DataModel.Tests
{
    [TestFixture]
    public class FixedNonVolatileLayoutTests
    {
        private string path;

        [SetUp]
        public void SetUp()
        {
            // GetRandomFileName only builds a name. No file exists until Save or WriteAllText
            // creates one, and File.Delete in TearDown does not throw when the file is absent.
            path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        [TearDown]
        public void TearDown()
        {
            File.Delete(path);
        }

        [Test]
        public void a_saved_layout_loads_back_with_its_data_stores()
        {
            var layout = new FixedNonVolatileLayout();
            layout.DataStores.Add(new FixedNonVolatileDataStore { Name = "Odometer", Datatype = DataType.uint32, Init = true });
            layout.DataStores.Add(new FixedNonVolatileDataStore { Name = "Trim", Datatype = DataType.single, Dimensions = new uint[] { 4, 8 } });

            layout.Save(path);
            FixedNonVolatileLayout loaded = FixedNonVolatileLayout.Load(path);

            // Checks the raw file as well as the round trip: the type is written by its enum name
            // and the two dimensions as one space-separated text.
            Assert.That(File.ReadAllText(path), Does.Contain("<Datatype>single</Datatype>").And.Contain("<Dimensions>4 8</Dimensions>"));
            Assert.That(loaded.DataStores.Count, Is.EqualTo(2));
            Assert.That(loaded.DataStores[0].Name, Is.EqualTo("Odometer"));
            Assert.That(loaded.DataStores[0].Datatype, Is.EqualTo(DataType.uint32));
            Assert.That(loaded.DataStores[0].Init, Is.True);
            // A store saved without Dimensions loads back as 1x1.
            Assert.That(loaded.DataStores[0].FormattedDimensions, Is.EqualTo("1x1"));
            Assert.That(loaded.DataStores[1].Datatype, Is.EqualTo(DataType.single));
            Assert.That(loaded.DataStores[1].Dimensions, Is.EqualTo(new uint[] { 4, 8 }));
        }

        [TestCase("[4x8]", "4x8")]
        [TestCase("3 2 1", "1x1")]
        [TestCase("", "1x1")]
        public void dimensions_text_sets_the_size_only_when_it_holds_two_numbers(string text, string expected)
        {
            // Text with two numbers parses even inside brackets. Three numbers or an empty string
            // leave the size at its default of 1x1.
            var store = new FixedNonVolatileDataStore { SerializedDimensions = text };

            Assert.That(store.FormattedDimensions, Is.EqualTo(expected));
        }

        [Test]
        public void a_layout_with_a_dtd_is_refused()
        {
            // The internal entity declaration alone must make Load throw, even though the root
            // element is an empty layout.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><!DOCTYPE FixedNonVolatileLayout [<!ENTITY x \"y\">]><FixedNonVolatileLayout/>");

            Assert.That(() => FixedNonVolatileLayout.Load(path), Throws.Exception);
        }
    }
}
