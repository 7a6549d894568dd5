/*
 * Serializable sign-in record: credentials or token, plus the method number.
 */
using UnityEngine;

[System.Serializable]
public class LoginInfo
{
    public string Email;
    public string Password;
    public string Token;
    public int Method;
}
