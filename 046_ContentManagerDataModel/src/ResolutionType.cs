/*
 * Resolution choices: replace, copy or ignore; Replace is zero.
 */
namespace ContentManager.DataModel
{
	public enum ResolutionType
	{
		Replace,
		Copy,
		Ignore,
	}
}
