/*
 * Checks the title, story, pause, options and remapping menus. Tests click buttons by name and
 * press keys through Host, then assert on panel visibility, the selected object, texts and
 * bindings. Walk checks a chain of menu moves in one string. Bind returns the live
 * AxisConfiguration from InputManager, so a remap shows up in it as soon as the scan ends. Several
 * tests first run 9 s on the title before clicking, and Pause enters play and opens the pause
 * panel.
 */
using TeamUtility.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class MenuTests : Play
{
    /// <summary>
    /// Uses activeInHierarchy, so a panel under a hidden parent counts as off.
    /// </summary>
    static bool On(string field) => Panel(field).activeInHierarchy;
    static string Prompt => Panel("pressEnterStoryPrompt").GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// The slot name is wrapped into a panel name. For example, Jump gives inputJumpPanel.
    /// </summary>
    static string Label(string slot) => Panel("input" + slot + "Panel").GetComponentInChildren<TextMeshProUGUI>().text;
    static AxisConfiguration Bind(string config, string axis) => InputManager.GetAxisConfiguration(config, axis);
    static Vector3 P => Player.transform.position;
    static void Clicks(string buttons) { foreach (string b in buttons.Split(' ')) Click(b); }
    static void Pause() { StartGame(); Host.Press(KeyCode.Escape); }

    /// <summary>Each step "Button Title Focus": the click leaves the button's panel, shows the title and focuses the button.</summary>
    static void Walk(string steps)
    {
        foreach (string step in steps.Split(','))
        {
            string[] s = step.Split(' ');
            Click(s[0]);
            // Each step has three words: button, expected title and expected focus. For example,
            // 'SoundButton Sound BackFromSoundButton'.
            Assert.Equal((s[1], s[2]), (Text("optionsTitle"), Selected.name));
            Assert.True(Selected.activeInHierarchy);
            // GameObject.Find returns only active objects, so null here means the clicked button's
            // panel has closed.
            Assert.Null(GameObject.Find(s[0]));
        }
    }

    [Fact]
    public void StartTypesStoryThenJumpFadesIntoPlay()
    {
        Host.Run(9);
        // Return starts the story. 8 s in, only a non-empty prefix of storyText is shown, which
        // proves it is typed out over time.
        Host.Press(KeyCode.Return);
        Host.Run(8);
        string story = Text("titleStoryText");
        Assert.True(story.Length > 0 && story.Length < Game.storyText.Length && Game.storyText.StartsWith(story));
        // Six seconds later the text is complete and the prompt asks for Jump, while control is
        // still withheld.
        Host.Run(6);
        Assert.Equal((Game.storyText, "Press Jump to begin"), (Text("titleStoryText"), Prompt));
        Assert.True(Player.disableControl);
        Host.Press(KeyCode.Space);
        Host.Run(1);
        // The exact float compare holds for a finished LeanTween tween. Step passes 1, and L then
        // returns the target value itself.
        Assert.Equal(1f, Field<CanvasGroup>(UI, "fadeMask").alpha);
        Assert.True(UI.mainCanvas.activeSelf && !On("titleCanvas"));
        // After 1.5 s more, control returns and the game music plays. W then moves the player past
        // z 2.
        Host.Run(1.5f);
        Assert.False(Player.disableControl);
        Assert.Equal("GameMusic", SoundManager.CurrentMusic.name);
        Hold(0.5f, KeyCode.W);
        Assert.True(P.z > 2);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void QuitButtonQuits()
    {
        int quits = 0;
        System.Action q = () => quits++;
        // The handler is removed before the assert, so it doesn't fire in later tests.
        Application.quitting += q;
        Host.Run(9);
        Click("TitleQuitButton");
        Application.quitting -= q;
        Assert.Equal(1, quits);
    }

    [Fact]
    public void PauseFreezesPlayerAndRaceTime()
    {
        StartGame();
        // Forcing raceStarted on means the race time would advance unless the pause stops it.
        Game.raceStarted = true;
        // W stays held through the pause. No change while paused, and more than 5 units of z after
        // resuming, show the input is ignored and then obeyed again.
        Host.Hold(KeyCode.W);
        Host.Press(KeyCode.Escape);
        float t = Game.raceTime;
        Vector3 p = P;
        Host.Run(1);
        Assert.True(On("pausePanel"));
        Assert.Equal("ResumeButton", Selected.name);
        Assert.False(Player.enabled);
        // Race time and position must be exactly unchanged after a paused second.
        Assert.Equal((t, p), (Game.raceTime, P));
        Click("ResumeButton");
        Host.Run(1);
        Host.Release(KeyCode.W);
        Assert.False(On("pausePanel"));
        Assert.True(Game.raceTime > t + 1 && P.z > p.z + 5);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OptionsPanelsFromTitleAndPause()
    {
        Host.Run(9);
        Walk("TitleOptionsButton Options CloseOptionsButton,SoundButton Sound BackFromSoundButton,BackFromSoundButton Options SoundButton,"
            + "GraphicsButton Graphics BackFromGraphicsButton,BackFromGraphicsButton Options GraphicsButton,"
            + "MapKeySubButton Input BackFromMapKeyButton,KeyboardMapButton Keyboard BackFromKeyboardButton,"
            + "BackFromKeyboardButton Input KeyboardMapButton,GamepadMapButton Gamepad BackFromGamepadButton,"
            + "BackFromGamepadButton Input GamepadMapButton,BackFromMapKeyButton Options MapKeySubButton,CloseOptionsButton Options TitleOptionsButton");
        // From the title: start, wait out the story, press Jump to play, then press Escape for the
        // pause menu's Options.
        Click("TitleStartButton");
        Host.Run(14);
        Host.Press(KeyCode.Space);
        Host.Run(2.5f);
        Host.Press(KeyCode.Escape);
        Walk("OptionsButton Options CloseOptionsButton,CloseOptionsButton Options OptionsButton");
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void GraphicsApplyAndRevert()
    {
        Host.Run(9);
        // The scrollbar step and the toggle only change pending choices. The screen stays 1920
        // wide and windowed until Apply.
        Clicks("TitleOptionsButton GraphicsButton FullscreenToggle ResolutionScrollbar");
        Host.Press(KeyCode.RightArrow);
        Assert.Equal((1920, false), (Screen.width, Screen.fullScreen));
        Click("ApplyGraphicsButton");
        // Apply gives 1600x900 fullscreen and returns focus to GraphicsButton.
        Assert.Equal((1600, 900, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal("GraphicsButton", Selected.name);
        // Edits abandoned with Back are reverted on the controls to the applied state: the toggle
        // on and the scrollbar at 0.5.
        Clicks("GraphicsButton FullscreenToggle");
        UI.resolutionScrollbar.value = 1;
        Click("BackFromGraphicsButton");
        Assert.Equal((true, 0.5f), (UI.fullscreenToggle.isOn, UI.resolutionScrollbar.value));
        // Applying again without changes keeps 1600 wide and fullscreen.
        Clicks("GraphicsButton ApplyGraphicsButton");
        Assert.Equal((1600, true), (Screen.width, Screen.fullScreen));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RemapKeysAndPadBindings()
    {
        Pause();
        // A map button starts a key scan. The label shows '. . .' and the prompt panel stays up
        // until a key is taken.
        Clicks("OptionsButton MapKeySubButton KeyboardMapButton MapJumpButton");
        Assert.Equal(". . .", Label("Jump"));
        Assert.True(On("mapKeyPromptPanel"));
        Host.Press(KeyCode.J);
        Assert.Equal("J", Label("Jump"));
        Assert.False(On("mapKeyPromptPanel"));
        Click("MapGlideButton");
        // Escape ends the Glide scan without changing its binding. Backspace then clears Attack to
        // an empty label and KeyCode.None.
        Host.Press(KeyCode.Escape);
        Assert.Equal(("LeftShift", KeyCode.LeftShift), (Label("Glide"), Bind("Keyboard", "Glide").positive));
        Click("MapAttackButton");
        Host.Press(KeyCode.Backspace);
        Assert.Equal(("", KeyCode.None), (Label("Attack"), Bind("Keyboard", "Attack").positive));
        Clicks("BackFromKeyboardButton GamepadMapButton MapJumpPadButton");
        // JoystickButton3 is at or above JoystickButton0, so Find classes it as a JoystickButton
        // rather than a Key.
        Host.Press(KeyCode.JoystickButton3);
        Click("MapXGamepadButton");
        // Axis 2 is held at 0.8 for one Step, so Find's loop over axes 0 to 9 reports it (0.8 ≥
        // 0.5). It is then recentred, so later frames read 0.
        Host.SetJoystickAxis(2, 0.8f);
        Host.Step();
        Host.SetJoystickAxis(2, 0);
        Assert.Equal(("JoystickButton3", "3rd"), (Label("JumpPad"), Label("XGamepad")));
        Assert.Equal(KeyCode.JoystickButton3, Bind("Gamepad", "Jump").positive);
        Assert.Equal((InputType.AnalogAxis, 2), (Bind("Gamepad", "Horizontal").type, Bind("Gamepad", "Horizontal").axis));
        Clicks("BackFromGamepadButton BackFromMapKeyButton CloseOptionsButton ResumeButton");
        // Back in play, Space no longer jumps (y stays under 1.1) but J does. InputManager reads
        // from its current configuration, which starts as Keyboard.
        Host.Press(KeyCode.Space);
        Host.Run(0.3f);
        Assert.True(P.y < 1.1f);
        Host.Press(KeyCode.J);
        Host.Run(0.3f);
        Assert.True(P.y > 1.5f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HudFollowsHitAndCounters()
    {
        StartGame();
        // Walking into the hazard drops the bar to 2 of 3 at once. The counter text still shows 3
        // and catches up within 0.8 s.
        Hold(1.5f, KeyCode.D);
        EnergyBar bar = Field<EnergyBar>(UI, "healthBar");
        Assert.Equal((2, 3), (bar.valueCurrent, bar.valueMax));
        Assert.Equal("3", Text("healthCounter"));
        Host.Run(0.8f);
        Assert.Equal("2", Text("healthCounter"));
        // The counters are set directly, then the crystal animation refreshes them, so after 0.1 s
        // they read 7, 2 and 1.
        Game.currentCoins = 7;
        Game.platinumCoins = 2;
        Game.IncrementCrystal();
        UI.AnimateCrystalCounter();
        Host.Run(0.1f);
        Assert.Equal(("7", "2", "1"), (Text("coinsCounter"), Text("platinumCoinsCounter"), Text("crystalsCounter")));
        // The crystal jingle is the last sound played, and the music is lowered to 0.3 meanwhile.
        Assert.Equal(("CrystalJingle", 0.3f), (SoundManager.LastSFX.name, SoundManager.GetVolumeMusic()));
        Game.PlayJingle(Game.failedJingle); // overlaps the crystal jingle
        // The collected letters appear in turn: the first is on at once, the ninth only after
        // another second.
        GameObject[] letters = Field<GameObject[]>(UI, "collectedTextLetters");
        Assert.True(letters[0].activeSelf && !letters[8].activeSelf);
        Host.Run(1);
        Assert.True(letters[8].activeSelf);
        // With the jingles overlapping, the music is still at 0.3 a second later. Three seconds
        // in, it is back at 1 and every letter is hidden.
        Assert.Equal(0.3f, SoundManager.GetVolumeMusic());
        Host.Run(2);
        Assert.Equal(1f, SoundManager.GetVolumeMusic());
        Assert.DoesNotContain(letters, l => l.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DialogTypesShowsChoicesAndHides()
    {
        StartGame();
        UI.ShowDialogWindow();
        // At 0.05 s per character, the 11-character message shows a prefix of 1 to 10 characters
        // after 0.3 s.
        UI.UpdateDialogMessage("Hello there", 0.05f);
        Host.Run(0.3f);
        string part = Text("dialogText");
        Assert.True(On("dialogPanel") && part.Length is > 0 and < 11 && "Hello there".StartsWith(part));
        Assert.False(UI.finishedTypingDialog);
        // The full-message call completes the text and sets finishedTypingDialog.
        UI.ShowFullDialogMessage("Hello there");
        Host.Run(1);
        Assert.Equal("Hello there", Text("dialogText"));
        Assert.True(UI.finishedTypingDialog);
        UI.ShowDialogChoices("Yes", "No");
        Host.Run(0.4f);
        GameObject yes = Panel("dialogYes"), no = Panel("dialogNo");
        Assert.Equal(("Yes", "No"), (yes.GetComponentInChildren<TextMeshProUGUI>().text, no.GetComponentInChildren<TextMeshProUGUI>().text));
        // Within 0.4 s the choice buttons are active and have grown to full scale.
        Assert.True(yes.activeInHierarchy && yes.transform.localScale == Vector3.one);
        // Hiding keeps the text while the window closes, so it is still there at 0.3 s. Once the
        // panel is gone at 0.6 s the text is cleared.
        UI.HideDialogWindow();
        Host.Run(0.3f);
        Assert.Equal("Hello there", Text("dialogText"));
        Host.Run(0.3f);
        Assert.False(On("dialogPanel"));
        Assert.Equal("", Text("dialogText"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MenuLabelsHighlightSelected()
    {
        Host.Run(9);
        Click("TitleOptionsButton");
        Animator label = GameObject.Find("GraphicsLabel").GetComponent<Animator>();
        Clicks("GraphicsButton ResolutionScrollbar");
        Animator res = GameObject.Find("ResolutionLabel").GetComponent<Animator>();
        // A label's Selected flag follows focus: it is set while its control is focused and
        // cleared when focus moves on.
        Assert.True(res.GetBool("Selected"));
        Click("FullscreenToggle");
        Assert.False(res.GetBool("Selected"));
        Click("BackFromGraphicsButton");
        Assert.True(label.GetBool("Selected"));
        Click("SoundButton");
        Assert.False(label.GetBool("Selected"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void GameCompleteTypesEndingThenJumpRestarts()
    {
        StartGame();
        // Keeping the first GameManager tells a restart, which makes a new instance, apart from
        // the same game continuing.
        GameManager first = Game;
        first.currentCoins = 5;
        first.CallGameComplete();
        // 7.5 s after completion the HUD is hidden and the ending text is shown, with no prompt
        // yet.
        Host.Run(7.5f);
        Assert.False(UI.mainCanvas.activeSelf);
        Assert.Equal(first.gameCompleteText, Text("titleStoryText"));
        Assert.False(On("pressEnterStoryPrompt"));
        Host.Press(KeyCode.Space);
        Host.Run(10);
        Assert.Equal("Press Jump to restart", Prompt);
        // The manager stays the same until Jump. One step later a new one exists with coins at 0
        // and the title music playing.
        Assert.Same(first, Game);
        Host.Press(KeyCode.Space);
        Host.Step();
        Assert.NotSame(first, Game);
        Assert.Equal(0, Game.currentCoins);
        Assert.Equal("TitleMusic", SoundManager.CurrentMusic.name);
        Host.Run(9);
        Assert.Equal("TitleStartButton", Selected.name);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PauseOnlyInPlayAndNotUnderOptions()
    {
        // Escape on the title does not pause, so the player stays enabled.
        Host.Press(KeyCode.Escape);
        Assert.True(Player.enabled);
        Pause();
        Click("OptionsButton");
        // Escape with Options open from pause is ignored: Options stays up and play stays paused.
        Host.Press(KeyCode.Escape);
        Assert.True(On("optionsPanel"));
        Assert.False(Player.enabled);
        Click("CloseOptionsButton");
        // After Options closes, Escape resumes play.
        Host.Press(KeyCode.Escape);
        Assert.False(On("pausePanel"));
        Assert.True(Player.enabled);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MenuIgnoresClicksDuringTransition()
    {
        Host.Run(9);
        // A click one frame after opening Options is dropped during the transition. 0.2 s later
        // the same click works.
        Host.Click("TitleOptionsButton");
        Host.Step();
        Host.Click("SoundButton");
        Host.Step();
        Assert.Equal("Options", Text("optionsTitle"));
        Host.Run(0.2f);
        Click("SoundButton");
        Assert.Equal("Sound", Text("optionsTitle"));
    }

    [Fact]
    public void StoryPassesOnce()
    {
        Host.Run(9);
        Host.Press(KeyCode.Return);
        Host.Run(14);
        // Two Space presses 0.2 s apart must still let play begin normally. 2.5 s later the camera
        // trails more than 5 units behind the player.
        Host.Press(KeyCode.Space);
        Host.Run(0.2f);
        Host.Press(KeyCode.Space);
        Host.Run(2.5f);
        Assert.True(Camera.main.transform.position.z < P.z - 5);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RemapRejectsKeysAndTimesOut()
    {
        Host.Run(9);
        Clicks("TitleOptionsButton MapKeySubButton KeyboardMapButton MapJumpButton");
        // LeftWindows and JoystickButton0 are both refused by a keyboard scan, which keeps running
        // with the prompt shown.
        Host.Press(KeyCode.LeftWindows);
        Host.Press(KeyCode.JoystickButton0);
        Assert.True(InputManager.IsScanning);
        Assert.Equal(". . .", Label("Jump"));
        // K is accepted. After a further click on MapJumpButton, no scan is running and Jump is
        // bound to K.
        Host.Press(KeyCode.K);
        Click("MapJumpButton");
        Assert.False(InputManager.IsScanning);
        Assert.Equal(("K", KeyCode.K), (Label("Jump"), Bind("Keyboard", "Jump").positive));
        Click("MapGlideButton");
        // With no input, the Glide scan is still prompting at 4.7 s. By 4.9 s it has ended and the
        // label reverts to LeftShift. Update ends a scan once scanTime reaches the timeout.
        Host.Run(4.7f);
        Assert.Equal(". . .", Label("Glide"));
        Host.Run(0.2f);
        Assert.Equal("LeftShift", Label("Glide"));
        Assert.False(On("mapKeyPromptPanel"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ConvertFloatToTimeCountsWholeMinutes()
    {
        // Minutes are not wrapped into hours. 75.25 gives 1 minute, 15 seconds and 250
        // milliseconds, while 3725 gives 62 minutes and 5 seconds.
        Assert.Equal("01:15:250", Game.ConvertFloatToTime(75.25f));
        Assert.Equal("62:05:000", Game.ConvertFloatToTime(3725f));
    }
}
