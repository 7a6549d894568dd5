/*
 * Describes a scripted steering pattern as a list of actions, where each action turns by an angle
 * over a set time and then waits. totalTime lazily sums all turning and waiting times.
 * GetNextInput finds the action active at pathTime and rotates the input about Y by that action's
 * turn rate times deltaTime; during a wait, or once the path is over, it returns the input
 * unchanged.
 */
using System;
using UnityEngine;

[Serializable]
public class InputPath
{
    public string tag;
    public float chooseOdds = 1.0f;
    public PathAction[] fullPath = new PathAction[0];
    [NonSerialized]
    public float tTime = -1.0f;
    public float totalTime
    {
        get
        {
            // -1 marks the total as not yet computed. The sum is cached once and does not change
            // if fullPath is edited later.
            if (tTime == -1)
            {
                tTime = 0;
                for (int c = 0; c < fullPath.Length; c++)
                {
                    tTime += fullPath[c].rotationTime + fullPath[c].waitTime;
                }
            }
            return tTime;
        }
    }
    [Serializable]
    public class PathAction
    {
        public float rotationAngle;
        public float rotationTime;
        public float waitTime;
    }

    public Vector3 GetNextInput(Vector3 currentInput, float pathTime, float deltaTime)
    {
        float TimeTotal = 0.0f;
        for (int c = 0; c < fullPath.Length; c++)
        {
            TimeTotal += fullPath[c].rotationTime;
            // Example: an action turning 90 degrees over 2 seconds, called with a deltaTime of
            // 0.1, rotates the input by 4.5 degrees.
            if (TimeTotal >= pathTime) return Quaternion.AngleAxis(deltaTime * fullPath[c].rotationAngle / fullPath[c].rotationTime, Vector3.up) * currentInput;

            TimeTotal += fullPath[c].waitTime;
            if (TimeTotal >= pathTime) return currentInput;

        }
        return currentInput;
    }
}
