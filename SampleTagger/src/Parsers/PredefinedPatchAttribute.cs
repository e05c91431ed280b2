/*
 * Names of predefined patch tags, numbered from zero in the order listed.
 */
namespace SampleTagger.Parsers
{
	public enum PredefinedPatchAttribute : int
	{
		NB_CHANNELS,
		SAMPLERATE,
		TEMPO,
		ORIGINAL_TEMPO,
		
		TIME_SIGNATURE, // 4/4
		
		BITDEPTH,
		
		BARS,
		BEATS,
		
		VENDOR,
		
		FILE_LENGTH,
		FILE_CREATION_DATE,
	}
}
