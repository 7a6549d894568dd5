using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands the animation events of its object to the functions registered under their names: an
/// animation's event calls Trigger with the name as its string parameter.
/// </summary>
public class AnimationEventListener : MonoBehaviour
{
    private readonly Dictionary<string, Action<AnimationEvent>> functions = new Dictionary<string, Action<AnimationEvent>>();

    public void RegisterFunction(string name, Action<AnimationEvent> function)
    {
        this.functions[name] = function;
    }

    public void Trigger(AnimationEvent animationEvent)
    {
        if (this.functions.TryGetValue(animationEvent.stringParameter ?? "", out var function))
        {
            function(animationEvent);
        }
    }
}

/// <summary>
/// Marks a part of a character model that bursts apart when the character is destroyed.
/// </summary>
public class Exploder : MonoBehaviour
{
}

/// <summary>
/// Marks the box on a character model where the character can be hurt.
/// </summary>
public class PlayerHurtBox : MonoBehaviour
{
}
