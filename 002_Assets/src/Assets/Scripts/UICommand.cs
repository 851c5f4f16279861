/*
 * A UI step that runs as a coroutine through Execute.
 */
using System.Collections;

public interface UICommand
{
	IEnumerator Execute();
}
