/*
 * Checks BabelFishTranslationService: which language pairs it accepts, and a real translation over
 * HTTP through the proxy that Desktop.Init sets.
 */
using Xunit;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.Translation;

namespace TextToVoicePlugin.Tests
{
	public class TranslationTests
	{
		public TranslationTests()
		{
			Desktop.Init();
		}

		[Fact]
		public void OnlyListedPairsInTheirDirectionCanBeTranslated()
		{
			BabelFishTranslationService service = new BabelFishTranslationService();
			Assert.True(service.CanTranslate(new TranslationMode("en", "pt")));
			// Full language names are accepted as well as codes.
			Assert.True(service.CanTranslate(new TranslationMode("english", "french")));
			// Pairs are directional: en to pt is accepted, but pt to en is not.
			Assert.False(service.CanTranslate(new TranslationMode("pt", "en")));
			Assert.False(service.CanTranslate(new TranslationMode("fr", "de")));
		}

		[Fact]
		public void EnglishToSpanishComesBackTranslatedAndDecoded()
		{
			string spanish = new BabelFishTranslationService().Translate(new TranslationMode("en", "es"), "The house is big & old.");
			// The server HTML-encodes its reply, so a plain & here shows that the service decodes
			// it.
			Assert.Equal("La casa es grande & viejo.", spanish);
		}
	}
}
