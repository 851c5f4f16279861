/*
 * Adds StartupActionSequence steps that open a UI panel and advance only after the panel exits. A
 * step calls the opener; a null future moves on at once, otherwise a one-shot OnExited handler
 * calls next.
 */
using System;

public static class StartupActionSequence_PanelExtensions
{
	public delegate IPanelFuture PanelOpener();

	public static void AddPanel(this StartupActionSequence sequence, Type panelType)
	{
		sequence.AddPanel(() =>
		{
			return UIMgr.Instance.GotoPanel(panelType);
		});
	}

	public static void AddPanel(this StartupActionSequence sequence, PanelOpener opener)
	{
		sequence.Add((next) =>
		{
			IPanelFuture future = opener();
			if (future != null)
			{
				future.Then((panel) =>
				{
					HandlePanel(panel, next);
				});
			}
			else
			{
				next();
			}
		});
	}

	static void HandlePanel(UIPanel panel, Action next)
	{
		Action onPanelExited = null;
		// The handler unsubscribes itself before calling next, so later exits of the same panel do
		// not advance the sequence again.
		onPanelExited = () =>
		{
			panel.OnExited -= onPanelExited;
			next();
		};

		panel.OnExited += onPanelExited;
	}
}
