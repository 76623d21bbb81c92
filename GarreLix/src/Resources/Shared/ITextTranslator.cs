/*
 * Declares a translator that checks culture pairs, returns a handler per translation service,
 * lists its options, and translates by culture names or by an integer pair index.
 */
using GarreLix.Code.Globalization;
namespace GarreLix.Resources.Shared
{
	public interface ITextTranslator
	{
		bool CanHandle(string SrcCulture, string DestCulture, out int index);
		ITextTranslator GetHandler(TranslationServices type);
		TranslatorInfo[] GetOptions();
		string Translate(string Source, string From, string To);
		string Translate(string Source, int iLangPair);

	}
}
