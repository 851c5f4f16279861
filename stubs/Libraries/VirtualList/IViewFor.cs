// Stand-in for the VirtualList library: a view component that shows one item of type T.
namespace VirtualList
{
	public interface IViewFor<T>
	{
		void Set(T value);
	}
}
