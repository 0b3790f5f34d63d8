/*
 * Two item types for game selection: Red and Blue.
 */
namespace DaldeZo.VelsaTec.UI
{
	public enum GameSelectItemTypeEnum
	{
		Red,
		Blue,
	}
}
