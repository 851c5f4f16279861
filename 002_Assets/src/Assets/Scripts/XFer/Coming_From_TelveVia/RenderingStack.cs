/*
 * Tracks which view is visible as a stack of modes. Push hides the current top and shows the new
 * mode. Pop hides the top and shows the one below it. Hide and Show toggle the world renderer or
 * the sector map panel and its camera, and Show also points RaycastClickable at the visible view's
 * camera. Reset returns to World without calling Hide or Show.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

using TelveVia;

public static class RenderingStack
{
    public enum Mode
    {
        World,
        Map,
        Whatever,
    }

    #region Public Instance Methods

    /// <summary>
    /// new Mode[1] seeds the stack with one default value, World, so Peek has something to return
    /// from the start.
    /// </summary>
    static Stack<Mode> _stack = new Stack<RenderingStack.Mode>(new Mode[1]);

    public static void Push(Mode mode)
    {
        // Only a repeat of the current top is rejected. A mode that already sits deeper in the
        // stack can be pushed again.
        if (mode == _stack.Peek())
        {
            Debug.LogWarningFormat("RenderingStack: pushing {0} when already at {0}", mode);   
            return;
        }

        Hide(_stack.Peek());
        _stack.Push(mode);
        Show(mode);
    }

    public static void Pop(Mode modeToPop)
    {
        // The caller must name the mode it expects on top, so a mismatched Pop changes nothing.
        if (modeToPop != _stack.Peek())
        {
            Debug.LogErrorFormat("RenderingStack: trying to pop {0} when at {1}", modeToPop, _stack.Peek());
            return;
        }

        // The bottom entry is never removed, which keeps Peek valid.
        if (_stack.Count == 1)
        {
            Debug.LogError("RenderingStack: cannot pop last mode");
            return;
        }

        Hide(_stack.Pop());
        Show(_stack.Peek());
    }

    public static void Reset()
    {
        // Hide and Show are not called here, so current rendering and camera states stay as they
        // are.
        _stack.Clear();
        _stack.Push(Mode.World);
    }

    #endregion
    
    #region Private Instance Methods

    static void Hide(Mode mode)
    {
        switch (mode)
        {
            case Mode.World:
                    if (SpaceWorld.exists)
                    {
                        SpaceWorld.instance.rendering = false;
                    }
                    break;
            
            case Mode.Map:
                    if (SectorMapPanel.instance != null)
                    {
                        SectorMapPanel.instance.ToggleChildren(false);
                        SectorMapPanel.instance.cam.enabled = false;
                    }
                    break;
            
            case Mode.Whatever:
            {
                // nothing special here now
            }
                break;
        }
    }

    static void Show(Mode mode)
    {
        switch (mode)
        {
            case Mode.World:
            {
                if (SpaceWorld.exists)
                {
                    SpaceWorld.instance.rendering = true;
                }
                if (SpaceCamera.exists)
                {
                    // Clicks are raycast from whichever view's camera is showing.
                    RaycastClickable.raycastCamera = SpaceCamera.instance.cam;
                }
            }
                break;
            
            case Mode.Map:
            {
                if (SectorMapPanel.instance != null)
                {
                    // The map camera is enabled and set as the raycast camera before the panel's
                    // children are turned on.
                    SectorMapPanel.instance.cam.enabled = true;
                    RaycastClickable.raycastCamera = SectorMapPanel.instance.cam;
                    SectorMapPanel.instance.ToggleChildren(true);
                }   
            }
                break;
            
            case Mode.Whatever:
                break;
        }
    }
    
    #endregion
    
}
