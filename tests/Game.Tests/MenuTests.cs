/*
 * Drives the booted game through its menus and checks both what each screen shows and what it
 * saves: the first-launch gender choice and intro, the character and hat carousel with in-app
 * purchase delivery, settings toggles and reset, language switching, the replay thumbnail and
 * sharing, the social buttons and pausing a run. Every test begins with a boot. Most write a
 * player-prefs file into the data directory first, so the menu opens as for a returning player,
 * while a bare Boot() gives the first-launch path. Helpers resolve UI objects by scene path under
 * the Canvas. Results are read back from the scene, from PlayerPrefs and from static fields, so
 * each action is checked as both applied and persisted.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Boot and menu, first launch, characters & hats, settings, language, replays, social, pause.
public class MenuTests : GameTest
{
	/// <summary>
	/// Menu is the prefs text of a player who has seen the intro and done the tutorial; CS and SS
	/// are path prefixes for the character-select and settings screens.
	/// </summary>
	const string Menu = "shownIntro=1\ndoneTutorial=1\n", CS = "Canvas/CharSelectUI/", SS = "Canvas/SettingsUI/";
	const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;


	/// <summary>
	/// The Boot callback receives the data directory, and the prefs text is written there as
	/// playerprefs.txt.
	/// </summary>
	void BootWith(string prefs) { Boot(d => File.WriteAllText(Path.Combine(d, "playerprefs.txt"), prefs)); }
	static UIManager UI => UIManager.main;
	static CharacterSelection Select => UI.charSelectUI.GetComponent<CharacterSelection>();
	/// <summary>
	/// A path that resolves to no object makes GetComponent throw on null, so the test fails with
	/// an exception rather than an assertion message.
	/// </summary>
	static string Text(string path) { return Host.FindPath(path).GetComponent<Text>().text; }
	/// <summary>
	/// Host.Press reports whether the press landed, and the path is passed as the failure message.
	/// </summary>
	static void Press(string path) { Assert.True(Host.Press(path), path); }

	void OpenCharSelect() { Press("Canvas/StartUI/CharSelectButton"); Host.Wait(1f); }
	/// <summary>
	/// Taps at height 640 across the carousel; x = 360 is the centre tap that chooses, and larger x
	/// picks slots to the right.
	/// </summary>
	void TapAndSettle(float x) { Host.Tap(x, 640f); Host.Wait(1f); }

	[Fact]
	public void Boot_LoadsMenuWithStoredCandyBestAndCharacter()
	{
		BootWith("shownIntro=1\nnumCoins=42\nhighScore=120\nunlockedChars=1\nselectedChar=Cactus\nhatID=1\nplayerGender=1\n");
		// Neither loader object may survive once the boot has finished.
		Assert.DoesNotContain(Engine.RootObjects, g => g.name == "LoadingScreen" || g.name == "LoaderCamera");
		Assert.Equal("42", Text("Canvas/Candy"));
		Assert.Equal("120<size=24>m</size>", Text("Canvas/StartUI/BestPanel/Best"));
		Assert.NotNull(Host.FindPath("Canvas/StartUI/CharSelectButton"));
		Assert.Equal((1, 1, CharacterSelection.Gender.Female), (CharacterSelection.charID, CharacterSelection.Hat, CharacterSelection.playerGender));
		// Ads and the social login are both expected to be up by the end of the boot, with no
		// button pressed.
		Assert.True(UnityEngine.Advertisements.Advertisement.isInitialized && Social.localUser.authenticated);
		Assert.Equal(1, UI.enviroNode.childCount);
	}

	[Fact]
	public void FirstLaunch_GenderSelectPlaysIntroThenTapStartsTutorial()
	{
		// With no prefs file this is a first launch, so the menu pieces checked below must not
		// exist yet.
		Boot();
		Assert.Null(Host.FindPath("Canvas/StartUI"));
		Assert.Null(Host.FindPath("Canvas/Candy"));
		Assert.Null(Host.FindPath("Canvas/Advert"));
		Assert.False(UI.highScoreMainMenu.transform.parent.gameObject.activeSelf);
		Press("Canvas/GenderSelectScreen/FemaleButton");
		// Choosing the female button stores both flags at once, so the intro is never shown again
		// on a later boot.
		Assert.Equal((1, 1), (PlayerPrefs.GetInt("shownIntro"), PlayerPrefs.GetInt("playerGender")));
		Assert.Equal(CharacterSelection.Gender.Female, CharacterSelection.playerGender);
		Host.Frame();
		// Reading the Animator's private "current" field shows which intro clip started, and this
		// one follows the gender just chosen.
		Assert.Equal("Intro_WorldsLongest_Jill", typeof(Animator).GetField("current", Hidden).GetValue(UI.introRoot.GetComponent<Animator>()));
		// Seven seconds lets the intro run far enough for the gender screen to go and the tap
		// prompt to appear.
		Host.Wait(7f);
		Assert.Null(Host.FindPath("Canvas/GenderSelectScreen"));
		Assert.NotNull(Host.FindPath("IntroRoot/IntroTapUI"));
		// A tap at the screen centre starts the tutorial run (Tutorial enabled, game UI on, a main
		// player spawned).
		Host.Tap(360f, 640f);
		Host.Wait(0.3f);
		Assert.True(UI.gameRoot.GetComponent<Tutorial>().enabled && UI.gameUI.activeSelf && Player.mainPlayer != null);
	}

	[Fact]
	public void FirstLaunch_CactusChoiceSavesTheCharacterNotTheGender()
	{
		Boot();
		Press("Canvas/GenderSelectScreen/CactusButton");
		// The cactus button stores a character name and id 1, yet the gender stays at its Male
		// default.
		Assert.Equal(("Cactus", 1, CharacterSelection.Gender.Male), (PlayerPrefs.GetString("selectedChar"), CharacterSelection.charID, CharacterSelection.playerGender));
	}

	[Fact]
	public void CharSelect_LockedCharacterIsGreyedPricedAndBoughtOnlyByDelivery()
	{
		BootWith(Menu);
		OpenCharSelect();
		// From the starting character a tap at x = 700 brings Ninja (character id 2) to the
		// centre.
		TapAndSettle(700f);
		Assert.Equal("Ninja", Text(CS + "CharName"));
		Assert.Null(Host.FindPath(CS + "DoneButton"));
		// A locked character shows its price and no Done button.
		Assert.Equal("USD $0.99", Text(CS + "Price/Text"));
		var ninja = Select.focusedObjectNode.GetComponentInChildren<SkinnedMeshRenderer>();
		// The locked model is drawn with the greyscale shader until it is bought.
		Assert.Equal("Custom/Greyscale", ninja.material.shader.name);
		Press(CS + "Price");
		// The press only starts a purchase for the product id "ninja"; the character stays locked
		// until the store delivers it.
		Assert.Equal("ninja", UnityPurchasing.purchaseAttempts.Last());
		Assert.True(CharacterSelection.CharIsLocked(2));
		// Delivery returns Complete, unlocks id 2, stores character_Ninja=1 and swaps the
		// greyscale shader for the normal one on the same material.
		Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.DeliverPurchaseForTest("ninja"));
		Assert.False(CharacterSelection.CharIsLocked(2));
		Assert.Equal((1, "Custom/WrapLambert"), (PlayerPrefs.GetInt("character_Ninja"), ninja.material.shader.name));
		Press(CS + "DoneButton");
		Assert.Equal("Ninja", PlayerPrefs.GetString("selectedChar"));
		// 1.5 seconds covers the closing of the screen after Done.
		Host.Wait(1.5f);
		Assert.Null(Host.FindPath("Canvas/CharSelectUI"));
	}

	[Fact]
	public void CharSelect_TapsMoveBySlotsAndCentreTapChoosesOnlyUnlocked()
	{
		BootWith(Menu);
		OpenCharSelect();
		// A tap this low on the screen moves nothing: the centre still shows Jack.
		Host.Tap(700f, 200f);
		Host.Wait(1f);
		Assert.Equal("Jack", Text(CS + "CharName"));
		TapAndSettle(540f);
		Assert.Equal("Cactus", Text(CS + "CharName"));
		TapAndSettle(700f);
		Assert.Equal("Ninja", Text(CS + "CharName"));
		// A centre tap on the locked Ninja neither closes the screen nor saves a choice.
		TapAndSettle(360f);
		Assert.NotNull(Host.FindPath("Canvas/CharSelectUI"));
		Assert.Equal("", PlayerPrefs.GetString("selectedChar"));
		// A rightward drag scrolls the carousel back to Jack.
		Host.Swipe(200f, 640f, 500f, 640f);
		Host.Wait(2f);
		Assert.Equal("Jack", Text(CS + "CharName"));
		TapAndSettle(540f);
		Assert.Equal("Cactus", Text(CS + "CharName"));
		// A centre tap on the unlocked Cactus saves it and sets charID 1, just as the Done button
		// does.
		TapAndSettle(360f);
		Assert.Equal(("Cactus", 1), (PlayerPrefs.GetString("selectedChar"), CharacterSelection.charID));
	}

	[Fact]
	public void CharSelect_GenderAndHatAreKeptOnDoneAndRestoredOnBack()
	{
		BootWith(Menu + "playerGender=1\n");
		OpenCharSelect();
		// The stored gender is Female, so the press turns the toggle off and the live gender
		// becomes Male.
		Press(CS + "FemaleToggle");
		Assert.Equal(CharacterSelection.Gender.Male, CharacterSelection.playerGender);
		// Escape backs out and restores the gender in effect before the screen opened; the saved
		// pref was never changed.
		Host.Key(KeyCode.Escape);
		Assert.Equal((CharacterSelection.Gender.Female, 1), (CharacterSelection.playerGender, PlayerPrefs.GetInt("playerGender")));
		Host.Wait(1.5f);

		OpenCharSelect();
		Press(CS + "HatButton");
		TapAndSettle(540f);
		// The hat button switches the carousel to hats, and two one-slot taps at x = 540 reach hat
		// 2, which is locked.
		TapAndSettle(540f);
		Assert.Null(Host.FindPath(CS + "DoneButton"));
		Assert.Equal("USD $0.99", Text(CS + "Price/Text"));
		Press(CS + "Price");
		Assert.Equal("hat2", UnityPurchasing.purchaseAttempts.Last());
		Assert.True(CharacterSelection.HatIsLocked(2));
		// Hats follow the character flow: product id "hat2", then a pref named after the product
		// marks it owned.
		UnityPurchasing.DeliverPurchaseForTest("hat2");
		Assert.False(CharacterSelection.HatIsLocked(2));
		Assert.Equal(1, PlayerPrefs.GetInt("hat2"));
		Host.Wait(0.5f);
		Press(CS + "DoneButton");
		// Done saves the new hat, and the gender pref keeps its boot value of 1.
		Assert.Equal((2, 1), (PlayerPrefs.GetInt("hatID"), PlayerPrefs.GetInt("playerGender")));
	}

	[Fact]
	public void Settings_TogglesApplyAndSaveAndBackCloses()
	{
		// SettingMusicMuted=1 should leave the Music group at -80 right after boot.
		BootWith(Menu + "SettingMusicMuted=1\n");
		// A scheduled quest notification gives the notifications toggle something to cancel.
		Notifications.QuestNotification();
		Press("Canvas/StartUI/SettingsButton");
		var mixer = GameManager.main.mainAudioMixer;
		Assert.True(mixer.GetFloat("Music", out float music) && music == -80f);
		Assert.Equal("Logged In", Text(SS + "SocialLoginText"));
		Press(SS + "SoundToggle");
		// The first press mutes sound and the second unmutes music.
		Press(SS + "MusicToggle");
		// Music comes back at config.txt's level (the shipped -4).
		Assert.True(mixer.GetFloat("Master", out float master) && master == -80f && mixer.GetFloat("Music", out music) && music == -4f);
		Press(SS + "NotificationsToggle");
		Assert.False(Notifications.enabled);
		Assert.Empty(Assets.SimpleAndroidNotifications.NotificationManager.scheduled);
		// Each toggle is saved as an int pref: sound muted 1, music muted 0, notifications
		// disabled 1.
		Assert.Equal(new[] { 1, 0, 1 }, new[] { "SettingSoundMuted", "SettingMusicMuted", "SettingNotificationsDisabled" }.Select(k => PlayerPrefs.GetInt(k)));
		Press(SS + "ReportBugButton");
		// The bug report button opens a mail link whose subject starts with "Bug Report".
		Assert.StartsWith("mailto:support@studio.example?subject=Bug%20Report", Application.openedURLs.Last());
		Host.Key(KeyCode.Escape);
		Assert.Null(Host.FindPath("Canvas/SettingsUI"));
	}

	[Fact]
	public void Settings_SlowMoAppliesOnTheNextRunAndResetClearsPrefs()
	{
		BootWith(Menu);
		Press("Canvas/StartUI/SettingsButton");
		Press(SS + "SlowMoToggle");
		Assert.Equal(1, PlayerPrefs.GetInt("slowMoMode"));
		// Reset clears the slow-motion pref back to 0.
		Press(SS + "ResetButton");
		Assert.Equal(0, PlayerPrefs.GetInt("slowMoMode"));
		Press(SS + "SlowMoToggle");
		// Two presses after the reset leave slow motion on, which the run started below shows.
		Press(SS + "SlowMoToggle");
		Press(SS + "BackButton");
		Press("Canvas/StartUI/PlayButton");
		// The pref is read when a run starts, giving both the initial and the current time scale
		// 0.25.
		Assert.Equal((0.25f, 0.25f), (UIManager.initialTimeScale, Time.timeScale));
	}

	[Fact]
	public void Language_ButtonsListTheTableAndChangeTheLanguage()
	{
		BootWith(Menu);
		Press("Canvas/StartUI/SettingsButton");
		Press(SS + "LanguageButton");
		var buttons = Host.FindPath("Canvas/LanguageUI/Languages").GetComponentsInChildren<LanguageButton>();
		// One button per language in the localization table, in the same order.
		Assert.Equal(LocalizationManager.GetAllLanguages(), buttons.Select(b => b.GetComponentInChildren<Text>().text));
		// Button 1 is Spanish (see the dropdown caption below); choosing a language closes the
		// screen.
		buttons[1].GetComponent<Button>().onClick.Invoke();
		Assert.Null(Host.FindPath("Canvas/LanguageUI"));
		Assert.Equal(("Jugar", "¡Hola, Player!", "Ajustes"), (Text("Canvas/StartUI/PlayButton/Text"), Text("Canvas/StartUI/Welcome"), Text(SS + "Title")));
		// The .NET current culture follows the chosen language as well.
		Assert.Equal("es", System.Globalization.CultureInfo.CurrentCulture.Name);

		Press(SS + "LanguageButton");
		var dropdown = Host.FindPath("Canvas/LanguageUI/LanguageDropdown").GetComponent<Dropdown>();
		Assert.Equal("Spanish", dropdown.captionText.text);
		// Setting the dropdown value changes the language at once, with no confirm press.
		dropdown.value = 3;
		Assert.Equal("Spielen", Text("Canvas/StartUI/PlayButton/Text"));
		Assert.Equal("Einstellungen", Host.FindPath("Canvas/LanguageUI/MenuDropdown").GetComponent<Dropdown>().options[1].text);
		Press("Canvas/LanguageUI/EnglishButton");
		Assert.Equal("Play", Text("Canvas/StartUI/PlayButton/Text"));
	}

	[Fact]
	public void Language_UnknownNamesAreIgnoredAndParametersFilled()
	{
		BootWith(Menu);
		// A known starting language, so an ignored change can be told apart below.
		LocalizationManager.CurrentLanguage = "English";
		Press("Canvas/StartUI/SettingsButton");
		Press(SS + "LanguageButton");
		var button = Host.FindPath("Canvas/LanguageUI/Languages").GetComponentInChildren<LanguageButton>();
		button.GetComponentInChildren<Text>().text = "Klingon";
		// An unknown language name still closes the screen but leaves the current language as it
		// was.
		button.ChangeLanguage();
		Assert.Null(Host.FindPath("Canvas/LanguageUI"));
		var set = new GameObject("Set").AddComponent<SetLanguage>();
		set._Language = "Klingon";
		// SetLanguage ignores the unknown name too, as the check on the next line shows.
		set.ApplyLanguage();
		Assert.Equal("English", LocalizationManager.CurrentLanguage);
		LocalizationManager.CurrentLanguage = "French";

		var welcome = Host.FindPath("Canvas/StartUI/Welcome");
		// The PLAYER parameter fills its slot in the localized welcome text.
		welcome.GetComponent<LocalizationParamsManager>().SetParameterValue("PLAYER", "Ann");
		Assert.Equal("Bonjour, Ann !", welcome.GetComponent<Text>().text);
		// An unknown term gives null, not the key or an empty string.
		Assert.Null(ScriptLocalization.Get("NoSuchTerm"));
		Assert.Equal("Jouer", ScriptLocalization.Get("Play"));
		// CurrentLanguage is static, so it is set back to English for later tests in the same
		// process.
		LocalizationManager.CurrentLanguage = "English";
	}

	[Fact]
	public void Replays_RecordPauseThumbnailPlayAndShare()
	{
		BootWith(Menu);
		Press("Canvas/StartUI/PlayButton");
		Assert.True(Everyplay.IsRecording());
		// With continue disallowed, GameOver goes straight to the game-over screen and its replay
		// panel.
		UI.allowContinue = false;
		UIManager.GameOver("Test");
		Host.Wait(0.2f);
		var thumb = UI.replayThumbnail;
		Assert.NotNull(Host.FindPath("Canvas/GameOverUI/ReplayPanel"));
		Assert.Same(UI.GetComponent<EveryplayThumbnailManager>().thumbnailTexture, thumb.texture);
		// The thumbnail keeps height 100 and takes width 100 / 0.5625 ≈ 177.8.
		Assert.Equal(new Vector2(100f / 0.5625f, 100f), ((RectTransform)thumb.transform).sizeDelta); // 200x100 to the screen's 0.5625
		// Counters are captured first so the checks below look only at the change.
		int shared = Everyplay.sharingModalShownCount, played = Everyplay.playLastRecordingCount;
		Press("Canvas/GameOverUI/ReplayPanel/Thumbnail");
		// Clicking the thumbnail opens the sharing modal once, stops the recording and marks the
		// click in the game-over stats.
		Assert.True(Everyplay.sharingModalShownCount == shared + 1 && UI.gameOverStats.clickedThumbnail && !Everyplay.IsRecording());
		// The score is boxed to object so the tuple compares with the metadata's stored value.
		Assert.Equal(("Jack", (object)UIManager.lastScore), (Everyplay.metadata["character"], Everyplay.metadata["score"]));
		Press("Canvas/GameOverUI/ReplayPanel/PlayReplayButton");
		Assert.Equal(played + 1, Everyplay.playLastRecordingCount);
	}

	[Fact]
	public void Social_LoginLeaderboardAndAchievementsAreShown()
	{
		BootWith(Menu);
		var shown = GooglePlayGames.PlayGamesPlatform.Instance.shownUIs;
		int before = shown.Count;
		Press("Canvas/StartUI/GoogleLoginButton");
		Press("Canvas/StartUI/LeaderboardButton");
		Press("Canvas/StartUI/AchievementsButton");
		// Only entries added after boot count: the login press adds nothing, while the two buttons
		// add the distance leaderboard and then the achievements view.
		Assert.Equal(new[] { "leaderboard:" + SocialManager.leaderboard_distance, "achievements" }, shown.Skip(before));
	}

	[Fact]
	public void Pause_StopsTimeShowsMenuAndTogglesBackToRunning()
	{
		BootWith(Menu);
		Press("Canvas/StartUI/PlayButton");
		Host.Wait(0.5f);
		// The same list is read again below, so later sounds show up as its last entries.
		var sounds = GameManager.main.audioSource.played;
		Press("Canvas/GameUI/PauseButton");
		Assert.Equal(0f, Time.timeScale);
		Assert.NotNull(Host.FindPath("Canvas/PauseMenu"));
		Assert.Equal("uiPause", sounds.Last().clip.name);
		Assert.True(Everyplay.IsPaused());
		float x = Player.mainPlayer.transform.position.x;
		Host.Wait(0.5f);
		// While paused the player does not move at all over half a second.
		Assert.Equal(x, Player.mainPlayer.transform.position.x);
		// Calling Pause a second time toggles back: normal speed, the resume sound, the menu gone,
		// the toggle on and recording running again.
		UI.Pause();
		Assert.Equal((1f, "uiResume"), (Time.timeScale, sounds.Last().clip.name));
		Assert.True(Host.FindPath("Canvas/PauseMenu") == null && UI.pauseButton.isOn && Everyplay.IsRecording());
		Press("Canvas/GameUI/PauseButton");
		// The Resume button gives the same return to running.
		Press("Canvas/PauseMenu/ResumeButton");
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Everyplay.IsRecording());
	}
}
