/*
 * A pending panel load that can run a callback once the panel is ready.
 */
using System;

public interface IPanelFuture
{
	bool IsLoaded { get; }

	void Then(Action<UIPanel> onReady);
}
