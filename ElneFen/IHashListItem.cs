/*
 * Supplies the string key under which HashListGeneric stores and finds an item.
 */
namespace ElneFen
{
	public interface IHashListItem 
	{
		string Key
		{
			get;
		}
	}
}
