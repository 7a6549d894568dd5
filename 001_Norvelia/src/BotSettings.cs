using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How bots behave: their personalities, the input paths they share and the names they take.
/// Loaded from Resources/Settings/Bots.
/// </summary>
public class BotSettings : ScriptableObject
{
    public List<BotPersonality> personalities = new List<BotPersonality>();
    public List<InputPath> communalInputPaths = new List<InputPath>();
    public List<string> names = new List<string>();
}
