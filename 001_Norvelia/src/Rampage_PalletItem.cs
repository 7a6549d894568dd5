using System;
using UnityEngine;

/// <summary>
/// One colour of a theme's palette; those that use it hear when it changes.
/// </summary>
public class Rampage_PalletItem : ItemCatalog.Item
{
    private Color32 color;
    private event Action changed;

    public Color32 Color
    {
        get { return this.color; }
        set
        {
            this.color = value;
            this.changed?.Invoke();
        }
    }

    public void Sub(Action onChange)
    {
        this.changed += onChange;
    }

    public void UnSub(Action onChange)
    {
        this.changed -= onChange;
    }
}

/// <summary>
/// The palette theme the game draws with.
/// </summary>
public static class ThemeManager
{
    public static string Theme = "Default";
}

/// <summary>
/// A model's colours as an editor keeps them.
/// </summary>
public class ComplexMeshColor
{
    [Serializable]
    public class ColorDict
    {
        [Serializable]
        public class KeyValue
        {
            public Color32 key;
            public string Value;
        }

        public System.Collections.Generic.List<KeyValue> kvList = new System.Collections.Generic.List<KeyValue>();
        public string Theme;
    }
}
