/*
 * Holds one death banner's resource, tags and text overrides, plus a CanShow check on death data.
 */
using UnityEngine;


public class DeathBannerData
{
    public static string basePath = "UI/Widgets/TallyBanners/DeathBanners/";
    public string resource = string.Empty;
    public string devTag = string.Empty;
    public string title = string.Empty;
    public string overrideLocalizationTag = string.Empty;
    public string fullOverride = string.Empty;

    public delegate bool showDelegate(EasyDictionary deathData);
    /// <summary>
    /// Until another delegate is assigned, CanShow returns false for any input.
    /// </summary>
    public showDelegate CanShow = (dd) => { 
			return false; };
}
