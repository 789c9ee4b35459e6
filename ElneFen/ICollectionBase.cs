/*
 * Minimal contract for a collection that can be counted and emptied.
 */
namespace ElneFen
{
	public interface ICollectionBase
	{
		void Clear();

		int Count{get;}
	}
}
