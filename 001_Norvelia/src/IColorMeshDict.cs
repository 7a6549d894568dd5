/*
 * Maps a Color32 to another color and to a name, under a theme string.
 */
using UnityEngine;

public interface IColorMeshDict
{
    string Theme { get; }
    Color32 GetColor(Color32 c);
    string GetColorName(Color32 c);
}
