/*
 * Wraps a group icon with the common facade members only.
 */
using org.symefen.lumos.XNAViews.StageView;

namespace Lumos.GUI.Windows.LiveView
{
	public class GroupIconFacade : IconFacade
	{
		public GroupIconFacade(AbstractIconBase icon) : base(icon)
		{
		}
	}
}
