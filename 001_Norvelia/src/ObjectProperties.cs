/*
 * Unity component attaching integer, GUID and string identifiers plus loosely typed data and keyed
 * custom values to a GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectProperties : MonoBehaviour
{
    public int Id;
    public System.Guid Guid;   // Global ID
    public string Sid;
    public System.Object Data; // Various data
    public Dictionary<string, float> CustomValues;
    public Dictionary<string, string> CustomStrings;
    public Dictionary<string, System.Object> CustomData;
};
