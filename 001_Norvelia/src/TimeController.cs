/*
 * Holds global time-scale factors and derives chained scales from them: Player multiplies its own
 * factor by Game, Camera multiplies Game by its factor, and AI builds on Camera, so camera scaling
 * also changes AI speed. Example: Game 0.5, Camera 2, AI 1 gives AI 1. The Time properties apply
 * these to Time.deltaTime.
 */
using UnityEngine;

public static class TimeController
{
    public static float Game_TimeScale = 1;
    public static float AI_TimeScale = 1;
    public static float Player_TimeScale = 1;
    public static float Camera_Timescale = 1;

    public static float Game => Game_TimeScale;
    public static float Player => Player_TimeScale * Game_TimeScale;
    public static float Camera => Game * Camera_Timescale;
    public static float AI => Camera * AI_TimeScale;


    public static float GameTime => Game * Time.deltaTime;
    public static float PlayerTime => Player * Time.deltaTime;
    public static float CameraTime => Camera * Time.deltaTime;
    public static float AITime => AI * Time.deltaTime;

    public static float DeltaTime(float Scale) {
        return Time.deltaTime * Scale;
    }

    public static float FixedDeltaTime(float Scale) {
        return Time.fixedDeltaTime * Scale;
    }
}
