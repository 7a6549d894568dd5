/*
 * Sets the attached UI Text's font size to suit the current localization language, using a
 * serialized list of per-language sizes. Awake subscribes to the language-loaded event and applies
 * the current language at once; OnDestroy unsubscribes so the event keeps no handler for a
 * destroyed component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Norvelia.Core.Shared.Models.Client;

[RequireComponent(typeof(Text))]
public class LocalizedFont : MonoBehaviour
{
    [System.Serializable]
    public class FontSizeOverride
    {
        [SerializeField] private Languages _language;
        [SerializeField] private int _size;
        public Languages Language { get { return _language; } set { _language = value; } }
        public int Size { get { return _size; } set { _size = value; } }
    }

    [SerializeField] public List<FontSizeOverride> SizeOverrides;

    private Text _cachedText;
    public Text text
    {
        get { if (_cachedText == null) { _cachedText = GetComponent<Text>(); } return _cachedText; }
    }

    #region U - Unity ····························································································
    private void Reset()
    {
        // Seeds the list with one Default entry holding the Text's current size, so the size stays
        // as it is until other languages are added.
        SizeOverrides = new List<FontSizeOverride>() { new FontSizeOverride() { Language = Languages.Default, Size = text.fontSize } };
    }

    private void Awake()
    {
        Norvelia.Localization.OnLanguageLoaded += Localization_OnLanguageLoaded;
        Localization_OnLanguageLoaded();
    }
    private void OnDestroy()
    {
        Norvelia.Localization.OnLanguageLoaded -= Localization_OnLanguageLoaded;
    }
    #endregion ---------------------------------------------------------------------

    #region E - Event Handlers ··································································
    private void Localization_OnLanguageLoaded()
    {
        UpdateFont(Norvelia.Localization.CurrentLanguage);
    }
    #endregion ---------------------------------------------------------------------

    #region M - Methods ··········································································
    /// <summary>
    /// Walks the list in order: a Default entry sets a fallback size, and an entry for the
    /// requested language sets its size and ends the walk, so a Default listed after it does not
    /// override it. Example: with Default 14 and one language at 12, that language gets 12 and any
    /// other gets 14; with neither entry the size is unchanged.
    /// </summary>
    public void UpdateFont(Languages language)
    {
        foreach (FontSizeOverride found in SizeOverrides)
        {
            if (found.Language == Languages.Default)
            {
                text.fontSize = found.Size;
            }
            if (found.Language == language)
            {
                text.fontSize = found.Size;
                break;
            }
        }
    }
    #endregion ---------------------------------------------------------------------
}
