/*
 * Checks two XMLUtility helpers on small parsed elements. AddSerializedState leaves one copy of a
 * state, however deep the older copies sat, and GetIntFromXML falls back to a default and stores
 * it.
 */
using System.Linq;
using System.Xml.Linq;
using Echoes.GameManagement;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>The profile XML rules that saves and checkpoints rest on.</summary>
	public class SaveXmlTests
	{
		[Fact]
		public void SerializedStateReplacesEveryOlderCopyAtAnyDepth()
		{
			XElement profile = XElement.Parse("<Profile><Checkpoint><Combat>old</Combat></Checkpoint><Combat>older</Combat></Profile>");
			XMLUtility.AddSerializedState(new XElement("Combat", "new"), profile);
			Assert.Equal(new[] { "new" }, profile.Descendants("Combat").Select(e => e.Value));
			// Element looks only at direct children, so the new Combat sits on the profile itself
			// and not under Checkpoint.
			Assert.Same(profile, profile.Element("Combat").Parent);
		}

		[Fact]
		public void IntReaderWritesTheDefaultForMissingAndUnparsableValues()
		{
			XElement settings = XElement.Parse("<Settings><Volume>loud</Volume></Settings>");
			Assert.Equal(7, XMLUtility.GetIntFromXML(settings, "Volume", 7));
			Assert.Equal(3, XMLUtility.GetIntFromXML(settings, "Difficulty", 3));
			// "loud" fails to parse, so its text becomes the default 7, and the absent Difficulty
			// is created holding 3.
			Assert.Equal("7", settings.Element("Volume").Value);
			Assert.Equal("3", settings.Element("Difficulty").Value);
		}
	}
}
