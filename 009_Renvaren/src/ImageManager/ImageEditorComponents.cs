/*
 * Enums naming image manager kinds, numbered from zero.
 */
namespace Renvaren.ImageManager
{
	public enum ImageManagerType
	{
		ResX,
		Embedded,
		Content
	}

	internal enum ImageManagerMappingType
	{
		Default,
		Content
	}
}
