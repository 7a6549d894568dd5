/*
 * Drives the Initializer's on-screen menu the way a person would: GUI.Click presses buttons,
 * GUI.Type fills numbered fields, and GUI.LastScreen is read back to see what was drawn. Each test
 * waits for the menu's first button before it starts.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The SDK demo screen, pressed and typed into as a person would.
/// </summary>
public class InitializerTests : ServerTest
{
    /// <summary>
    /// Unlike Click, this needs an exact match of both the kind and the text.
    /// </summary>
    private static bool Shows(string kind, string text)
    {
        return GUI.LastScreen.Any(d => d.Kind == kind && d.Text == text);
    }

    private static void Click(string button, string waitFor)
    {
        Assert.True(GUI.Click(button), "no button " + button);
        // Waiting for text that contains waitFor lets a check match part of a longer status line.
        Assert.True(Frames.RunUntil(() => GUI.LastScreen.Any(d => d.Text.Contains(waitFor))), "never showed " + waitFor);
    }

    [Fact]
    public void DeviceAccountIsCreatedEditedSavedAndReloaded()
    {
        new GameObject("Initializer").AddComponent<Initializer>();
        Assert.True(Frames.RunUntil(() => Shows("button", "Device - Create")));

        Click("Device - Create", "Login Success!");
        Assert.True(Frames.RunUntil(() => Shows("field", "New Name")));
        Assert.True(Shows("label", "MaxLevel: 50"));

        GUI.Type(1, "Ada");
        GUI.Type(2, "");
        Frames.Step();
        Assert.True(Shows("button", "Logout"));
        Click("Save Account", "Account Save [Success]\nOnAccountLoaded");
        // The new name is typed but not saved, so the reload must bring back the saved name Ada in
        // the field.
        GUI.Type(1, "not saved");
        Frames.Step();
        Click("Reload Account", "Name [Ada]");
        Assert.True(Shows("field", "Ada"));
    }

    [Fact]
    public void LoginButtonsNeedTheirOwnFields()
    {
        new GameObject("Initializer").AddComponent<Initializer>();
        Assert.True(Frames.RunUntil(() => Shows("button", "Device - Create")));
        // With its fields empty, Email - Create is drawn as a box rather than a button, so the
        // click finds nothing to press.
        Assert.False(GUI.Click("Email - Create"));
        Assert.True(Shows("box", "Email - Login"));

        // Filling field 3 turns Custom - Create into a button, while Email - Create stays a box.
        GUI.Type(3, "custom-player");
        Frames.Step();
        Assert.True(Shows("button", "Custom - Create"));
        Assert.True(Shows("box", "Email - Create"));
        Click("Custom - Create", "Login Success!");
    }

    [Fact]
    public void ASecondStartLogsInWithTheStoredLogin()
    {
        var first = new GameObject("Initializer").AddComponent<Initializer>();
        Assert.True(Frames.RunUntil(() => Shows("button", "Facebook - Create")));
        Click("Facebook - Create", "Login Info successfully stored!");
        // The manager is shut down and the first Initializer destroyed, so the second Initializer
        // starts on its own. It must then show the Facebook binding from the login stored by the
        // first.
        Norvelia.Manager.Shutdown();
        Object.DestroyImmediate(first.gameObject);

        new GameObject("Initializer").AddComponent<Initializer>();
        Assert.True(Frames.RunUntil(() => Shows("label", "Bindings [1]: Facebook,")));
    }
}
