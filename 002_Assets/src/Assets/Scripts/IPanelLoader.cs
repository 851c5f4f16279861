/*
 * Asks whether a panel type can load or is loading, and starts loading it.
 */
using System;

public interface IPanelLoader
{
	bool IsLoading(Type panelType);

	bool CanLoad(Type panelType);

	IPanelFuture LoadPanel(Type panelType);
}
