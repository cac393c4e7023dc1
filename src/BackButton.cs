using UnityEngine;
using System.Collections.Generic;
using AMAnalytics;

/// <summary>
/// The back key runs the newest action only; each pop-up pushes one when it opens and pops it
/// with RemoveLastAction when it closes.
/// </summary>
public class BackButton : MonoBehaviour
{
    private static Stack<EmptyEventHandler> actions = new Stack<EmptyEventHandler>();

    public static void AddAction(EmptyEventHandler action)
    {
        actions.Push(action);
    }

    public static void RemoveLastAction()
    {
        if (actions.Count > 0)
            actions.Pop();
    }

    // Unity reports the back key as Escape.
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && actions.Count > 0)
            actions.Peek()();
    }
}
