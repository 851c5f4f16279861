// Stand-in for the VirtualList library: a list of one item per row.
namespace VirtualList
{
	public class VirtualVerticalList : AbstractVirtualList
	{
		protected override int Columns()
		{
			return 1;
		}
	}
}
