/*
 * Routes key releases to registered callbacks. Temporary handlers sit on a stack per key, and only
 * the top one runs on release, so the newest registration shadows older ones. Persistent handlers
 * sit in a list, and all of them run. On scene changes, null entries are pushed as markers so one
 * scene's handlers can later be stripped back to the previous scene's. Tick polls Input.GetKeyUp,
 * which is true only in the frame of release, so Tick has to run every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InputHandler
{
    private readonly Dictionary<KeyCode, Stack<Action>> Handled = new Dictionary<KeyCode, Stack<Action>>();
    private readonly Dictionary<KeyCode, List<Action>> PersistantHandled = new Dictionary<KeyCode, List<Action>>();

    private InputHandler()
    {
        SceneManager.sceneLoaded += OnLoadNewScene;
        SceneManager.sceneUnloaded += OnUnloadScene;
    }

    /// <summary>
    /// With ClearIfNull false, null is searched for as a marker. Each key loses its topmost marker
    /// and everything registered above it. Keys without a marker keep their stack, and keys left
    /// empty are removed.
    /// </summary>
    private void OnUnloadScene(Scene arg0)
    {
        foreach (KeyValuePair<KeyCode, Stack<Action>> keyValuePair in Handled.ToArray())
        {
            UnregisterTemporaryEvent(keyValuePair.Key, null, false);
        }
    }

    private void OnLoadNewScene(Scene arg0, LoadSceneMode arg1)
    {
        // A Single-mode load discards all temporary handlers, while an additive load keeps them.
        if(arg1 == LoadSceneMode.Single)
            foreach (KeyValuePair<KeyCode, Stack<Action>> keyValuePair in Handled.ToArray())
            {
                UnregisterTemporaryEvent(keyValuePair.Key, null, true);
            }
        
        // Pushes a null marker onto each remaining key, and a null on top also blocks older
        // handlers in Tick. The loop only pushes onto stacks that already exist, so the dictionary
        // itself is not changed while it is enumerated.
        foreach (KeyValuePair<KeyCode, Stack<Action>> keyValuePair in Handled)
        {
            RegisterTemporaryEvent(keyValuePair.Key, null);
        }
    }

    public void RegisterEvent(KeyCode keyCode, Action action, bool persistant = false)
    {
        if (persistant)
            RegisterPersistantEvent(keyCode, action);
        else
            RegisterTemporaryEvent(keyCode, action);
    }

    private void RegisterPersistantEvent(KeyCode keyCode, Action action)
    {
        List<Action> actions;
        if (!PersistantHandled.TryGetValue(keyCode, out actions))
        {
            actions = new List<Action>();
            PersistantHandled.Add(keyCode, actions);
        }
        actions.Add(action);
    }

    private void RegisterTemporaryEvent(KeyCode keyCode, Action action)
    {
        Stack<Action> actions;
        if (!Handled.TryGetValue(keyCode, out actions))
        {
            actions = new Stack<Action>();
            Handled.Add(keyCode, actions);
        }
        actions.Push(action);
    }

    public void UnregisterEvent(KeyCode keyCode, Action action, bool persistant, bool ClearIfNull = true)
    {
        if (persistant)
            UnregisterPersistantEvent(keyCode, action, ClearIfNull);
        else
            UnregisterTemporaryEvent(keyCode, action, ClearIfNull);
    }

    public void UnregisterPersistantEvent(KeyCode keyCode, Action action, bool ClearIfNull)
    {
        if (!PersistantHandled.ContainsKey(keyCode)) return;

        if (action == null && ClearIfNull)
        {
            PersistantHandled.Remove(keyCode);
            return;
        }
        
        // List.Remove drops the first matching entry. A persistent key stays in the dictionary
        // even when its list is emptied.
        if (!PersistantHandled[keyCode].Remove(action) && action != null) 
            Debug.LogError("Try to delete action from Input Module without adding it first");
    }

    public void UnregisterTemporaryEvent(KeyCode keyCode, Action action, bool ClearIfNull)
    {
        if (!Handled.ContainsKey(keyCode)) return;

        if (action == null && ClearIfNull)
        {
            Handled.Remove(keyCode);
            return;
        }

        // Entries are popped into a buffer until the action is met. When it is found, the action
        // and every entry above it leave the stack. Only when nothing matches is the buffer pushed
        // back, in its original order. Passing null finds the topmost marker.
        Stack<Action> buffer = new Stack<Action>();
        var stack = Handled[keyCode];
        bool found = false;

        while (stack.Count > 0)
        { 
            buffer.Push(stack.Pop());

            if (buffer.Peek() == action)
            {
                buffer.Pop();
                found = true;
                break;
            }
        }
        
        if (!found && action != null)
            Debug.LogError("Try to delete action from Input Module without adding it first");

        if(!found)
            while (buffer.Count > 0)
            {
                stack.Push(buffer.Pop());
            }

        if (stack.Count == 0)
            Handled.Remove(keyCode);
    }

    public void Tick()
    {
        //Temporary
        foreach (var KVPair in Handled.ToArray())
        {
            if (Input.GetKeyUp(KVPair.Key) && KVPair.Value.Count > 0)
            {
                var value = KVPair.Value.Peek();
                if (value != null) value();
            }
        }

        //Persitant
        foreach (var KVPair in PersistantHandled.ToArray())
        {
            if (Input.GetKeyUp(KVPair.Key))
            {
                // The list is copied first so a callback can register or unregister handlers while
                // it runs.
                foreach (var value in KVPair.Value.ToArray())
                {
                    value();
                }
            }
        }
    }

    /// <summary>
    /// Created when the class is first used, which is also when the scene hooks are attached.
    /// </summary>
    public static InputHandler Instance = new InputHandler();
}
