using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Jobs 1, 2, 20-25: boot and menu, first launch, characters & hats, settings, language, replays, social, pause.
public class MenuTests : GameTest
{
	const string Menu = "shownIntro=1\ndoneTutorial=1\n";
	const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

	// A fresh app start: the statics a new process would have.
	public MenuTests()
	{
		// GameTest's start folder is read lazily (first in Dispose, inside a test's folder): take it now.
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GameTest).TypeHandle);
		CharacterSelection.charID = 0;
		UIManager.state = 0;
		UIManager.initialTimeScale = 1f;
		typeof(CharacterSelection).GetField("initialized", Hidden).SetValue(null, false);
		typeof(GameManager).GetField("initializedAudio", Hidden).SetValue(null, false);
		typeof(Logger).GetField("path", Hidden).SetValue(null, null);
		((IDictionary)typeof(CharacterSelection).GetField("charHats", Hidden).GetValue(null)).Clear();
		((IList)typeof(CharacterSelection).GetField("charUnlocks", Hidden).GetValue(null)).Clear();
		((IList)typeof(CharacterSelection).GetField("hatUnlocks", Hidden).GetValue(null)).Clear();
	}

	void BootWith(string prefs) { Boot(d => File.WriteAllText(Path.Combine(d, "playerprefs.txt"), prefs)); }
	static UIManager UI => UIManager.main;
	static CharacterSelection Select => UI.charSelectUI.GetComponent<CharacterSelection>();
	static string Text(string path) { return Host.FindPath(path).GetComponent<Text>().text; }
	static void Press(string path) { Assert.True(Host.Press(path), path); }

	void OpenCharSelect() { Press("Canvas/StartUI/CharSelectButton"); Host.Wait(1f); }
	void TapAndSettle(float x) { Host.Tap(x, 640f); Host.Wait(1f); }

	[Fact]
	public void Boot_LoadsMenuWithStoredCandyBestAndCharacter()
	{
		BootWith("shownIntro=1\nnumCoins=42\nhighScore=120\nunlockedChars=1\nselectedChar=Cactus\nhatID=1\nplayerGender=1\n");
		Assert.DoesNotContain(Engine.RootObjects, g => g.name == "LoadingScreen" || g.name == "LoaderCamera");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal("42", Text("Canvas/Candy"));
		Assert.Equal("120<size=24>m</size>", Text("Canvas/StartUI/BestPanel/Best"));
		Assert.NotNull(Host.FindPath("Canvas/StartUI/CharSelectButton"));
		Assert.Equal(1, CharacterSelection.charID);
		Assert.Equal(1, CharacterSelection.Hat);
		Assert.Equal(CharacterSelection.Gender.Female, CharacterSelection.playerGender);
		Assert.True(UnityEngine.Advertisements.Advertisement.isInitialized);
		Assert.True(Social.localUser.authenticated);
		Assert.Equal(1, UI.enviroNode.childCount);
	}

	[Fact]
	public void FirstLaunch_GenderSelectPlaysIntroThenTapStartsTutorial()
	{
		Boot();
		Assert.Null(Host.FindPath("Canvas/StartUI"));
		Assert.Null(Host.FindPath("Canvas/Candy"));
		Press("Canvas/GenderSelectScreen/FemaleButton");
		Assert.Equal(1, PlayerPrefs.GetInt("shownIntro"));
		Assert.Equal(1, PlayerPrefs.GetInt("playerGender"));
		Assert.Equal(CharacterSelection.Gender.Female, CharacterSelection.playerGender);
		Host.Frame();
		Assert.Equal("Intro_WorldsLongest_Jill", typeof(Animator).GetField("current", Hidden).GetValue(UI.introRoot.GetComponent<Animator>()));
		Host.Wait(7f);
		Assert.Null(Host.FindPath("Canvas/GenderSelectScreen"));
		Assert.NotNull(Host.FindPath("IntroRoot/IntroTapUI"));
		Host.Tap(360f, 640f);
		Host.Wait(0.3f);
		Assert.True(UI.gameRoot.GetComponent<Tutorial>().enabled);
		Assert.True(UI.gameUI.activeSelf);
		Assert.NotNull(Player.mainPlayer);
	}

	[Theory]
	[InlineData(0, "", CharacterSelection.Gender.Male, 0)]
	[InlineData(2, "Cactus", CharacterSelection.Gender.Male, 1)]
	public void FirstLaunch_OtherChoicesSaveTheirCharacter(int button, string saved, CharacterSelection.Gender gender, int charID)
	{
		Boot();
		Press("Canvas/GenderSelectScreen/" + new[] { "MaleButton", "FemaleButton", "CactusButton" }[button]);
		Assert.Equal(saved, PlayerPrefs.GetString("selectedChar"));
		Assert.Equal(gender, CharacterSelection.playerGender);
		Assert.Equal(charID, CharacterSelection.charID);
	}

	[Fact]
	public void CharSelect_LockedCharacterIsGreyedPricedAndBoughtOnlyByDelivery()
	{
		BootWith(Menu);
		OpenCharSelect();
		TapAndSettle(700f);
		Assert.Equal("Ninja", Text("Canvas/CharSelectUI/CharName"));
		Assert.Null(Host.FindPath("Canvas/CharSelectUI/DoneButton"));
		Assert.Equal("USD $0.99", Text("Canvas/CharSelectUI/Price/Text"));
		var ninja = Select.focusedObjectNode.GetChild(0);
		Assert.Equal("Custom/Greyscale", ninja.GetComponentInChildren<SkinnedMeshRenderer>().material.shader.name);
		Press("Canvas/CharSelectUI/Price");
		Assert.Equal("ninja", UnityPurchasing.purchaseAttempts.Last());
		Assert.True(CharacterSelection.CharIsLocked(2));
		Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.DeliverPurchaseForTest("ninja"));
		Assert.False(CharacterSelection.CharIsLocked(2));
		Assert.Equal(1, PlayerPrefs.GetInt("character_Ninja"));
		Assert.Equal("Custom/WrapLambert", ninja.GetComponentInChildren<SkinnedMeshRenderer>().material.shader.name);
		Press("Canvas/CharSelectUI/DoneButton");
		Assert.Equal("Ninja", PlayerPrefs.GetString("selectedChar"));
		Host.Wait(1.5f);
		Assert.Null(Host.FindPath("Canvas/CharSelectUI"));
	}

	[Fact]
	public void CharSelect_TapsMoveBySlotsAndCentreTapChoosesOnlyUnlocked()
	{
		BootWith(Menu);
		OpenCharSelect();
		Host.Tap(700f, 200f);
		Host.Wait(1f);
		Assert.Equal("Jack", Text("Canvas/CharSelectUI/CharName"));
		TapAndSettle(540f);
		Assert.Equal("Cactus", Text("Canvas/CharSelectUI/CharName"));
		TapAndSettle(700f);
		Assert.Equal("Ninja", Text("Canvas/CharSelectUI/CharName"));
		TapAndSettle(360f);
		Assert.NotNull(Host.FindPath("Canvas/CharSelectUI"));
		Assert.Equal("", PlayerPrefs.GetString("selectedChar"));
		TapAndSettle(180f);
		Assert.Equal("Cactus", Text("Canvas/CharSelectUI/CharName"));
		TapAndSettle(360f);
		Assert.Equal("Cactus", PlayerPrefs.GetString("selectedChar"));
		Assert.Equal(1, CharacterSelection.charID);
	}

	[Fact]
	public void CharSelect_GenderAndHatAreKeptOnDoneAndRestoredOnBack()
	{
		BootWith(Menu + "playerGender=1\n");
		OpenCharSelect();
		Press("Canvas/CharSelectUI/FemaleToggle");
		Assert.Equal(CharacterSelection.Gender.Male, CharacterSelection.playerGender);
		Host.Key(KeyCode.Escape);
		Assert.Equal(CharacterSelection.Gender.Female, CharacterSelection.playerGender);
		Assert.Equal(1, PlayerPrefs.GetInt("playerGender"));
		Host.Wait(1.5f);

		OpenCharSelect();
		Press("Canvas/CharSelectUI/HatButton");
		TapAndSettle(540f);
		TapAndSettle(540f);
		Assert.Null(Host.FindPath("Canvas/CharSelectUI/DoneButton"));
		Select.UnlockSelectedCharacter();
		Assert.Equal("hat2", UnityPurchasing.purchaseAttempts.Last());
		Assert.True(CharacterSelection.HatIsLocked(2));
		UnityPurchasing.DeliverPurchaseForTest("hat2");
		Assert.False(CharacterSelection.HatIsLocked(2));
		Assert.Equal(1, PlayerPrefs.GetInt("hat2"));
		Host.Wait(0.5f);
		Press("Canvas/CharSelectUI/DoneButton");
		Assert.Equal(2, PlayerPrefs.GetInt("hatID"));
		Assert.Equal(1, PlayerPrefs.GetInt("playerGender"));
	}

	[Fact]
	public void Settings_TogglesApplyAndSaveAndBackCloses()
	{
		BootWith(Menu + "SettingMusicMuted=1\n");
		Notifications.QuestNotification();
		Press("Canvas/StartUI/SettingsButton");
		var mixer = GameManager.main.mainAudioMixer;
		Assert.True(Host.FindPath("Canvas/SettingsUI/MusicToggle").GetComponent<Toggle>().isOn);
		Assert.True(mixer.GetFloat("Music", out float music) && music == -80f);
		Assert.Equal("Logged In", Text("Canvas/SettingsUI/SocialLoginText"));
		Press("Canvas/SettingsUI/SoundToggle");
		Assert.True(mixer.GetFloat("Master", out float master) && master == -80f);
		Press("Canvas/SettingsUI/MusicToggle");
		Assert.True(mixer.GetFloat("Music", out music) && music == 0f);
		Press("Canvas/SettingsUI/NotificationsToggle");
		Assert.False(Notifications.enabled);
		Assert.Empty(Assets.SimpleAndroidNotifications.NotificationManager.scheduled);
		Assert.Equal(new[] { 1, 0, 1 }, new[] { "SettingSoundMuted", "SettingMusicMuted", "SettingNotificationsDisabled" }.Select(k => PlayerPrefs.GetInt(k)));
		Press("Canvas/SettingsUI/ReportBugButton");
		Assert.Equal("mailto:support@studio.example?subject=Bug%20Report%20-%20Bounce%20House%200.9.8&body=", Application.openedURLs.Last());
		Host.Key(KeyCode.Escape);
		Assert.Null(Host.FindPath("Canvas/SettingsUI"));
		Press("Canvas/StartUI/SettingsButton");
		Press("Canvas/SettingsUI/NotificationsToggle");
		Assert.True(Notifications.enabled);
	}

	[Fact]
	public void Settings_SlowMoAppliesOnTheNextRunAndResetClearsPrefs()
	{
		BootWith(Menu);
		Press("Canvas/StartUI/SettingsButton");
		Press("Canvas/SettingsUI/SlowMoToggle");
		Assert.Equal(1, PlayerPrefs.GetInt("slowMoMode"));
		Press("Canvas/SettingsUI/ResetButton");
		Assert.Equal(0, PlayerPrefs.GetInt("slowMoMode"));
		Press("Canvas/SettingsUI/SlowMoToggle");
		Press("Canvas/SettingsUI/SlowMoToggle");
		Press("Canvas/SettingsUI/BackButton");
		Press("Canvas/StartUI/PlayButton");
		Assert.Equal(0.25f, UIManager.initialTimeScale);
		Assert.Equal(0.25f, Time.timeScale);
	}

	[Fact]
	public void Language_ButtonsListTheTableAndChangeTheLanguage()
	{
		BootWith(Menu);
		Press("Canvas/StartUI/SettingsButton");
		Press("Canvas/SettingsUI/LanguageButton");
		var buttons = Host.FindPath("Canvas/LanguageUI/Languages").GetComponentsInChildren<LanguageButton>();
		Assert.Equal(LocalizationManager.GetAllLanguages(), buttons.Select(b => b.GetComponentInChildren<Text>().text));
		buttons[1].GetComponent<Button>().onClick.Invoke();
		Assert.Equal("Spanish", LocalizationManager.CurrentLanguage);
		Assert.Null(Host.FindPath("Canvas/LanguageUI"));
		Assert.Equal("Jugar", Text("Canvas/StartUI/PlayButton/Text"));
		Assert.Equal("¡Hola, Player!", Text("Canvas/StartUI/Welcome"));
		Assert.Equal("Ajustes", Text("Canvas/SettingsUI/Title"));
		Assert.Equal("es", System.Globalization.CultureInfo.CurrentCulture.Name);

		Press("Canvas/SettingsUI/LanguageButton");
		var dropdown = Host.FindPath("Canvas/LanguageUI/LanguageDropdown").GetComponent<Dropdown>();
		Assert.Equal("Spanish", dropdown.captionText.text);
		dropdown.value = 3;
		Assert.Equal("Spielen", Text("Canvas/StartUI/PlayButton/Text"));
		Assert.Equal("Einstellungen", Host.FindPath("Canvas/LanguageUI/MenuDropdown").GetComponent<Dropdown>().options[1].text);
		Assert.Equal("Spielen", ScriptLocalization.Get("Play"));
		Press("Canvas/LanguageUI/EnglishButton");
		Assert.Equal("Play", Text("Canvas/StartUI/PlayButton/Text"));
	}

	[Fact]
	public void Language_UnknownNamesAreIgnoredAndParametersFilled()
	{
		BootWith(Menu);
		LocalizationManager.CurrentLanguage = "English";
		Press("Canvas/StartUI/SettingsButton");
		Press("Canvas/SettingsUI/LanguageButton");
		var button = Host.FindPath("Canvas/LanguageUI/Languages").GetComponentInChildren<LanguageButton>();
		button.GetComponentInChildren<Text>().text = "Klingon";
		button.ChangeLanguage();
		Assert.Equal("English", LocalizationManager.CurrentLanguage);
		Assert.Null(Host.FindPath("Canvas/LanguageUI"));
		var set = new GameObject("Set").AddComponent<SetLanguage>();
		set._Language = "Klingon";
		set.ApplyLanguage();
		Assert.Equal("English", LocalizationManager.CurrentLanguage);
		LocalizationManager.CurrentLanguage = "French";

		var welcome = Host.FindPath("Canvas/StartUI/Welcome");
		welcome.GetComponent<LocalizationParamsManager>().SetParameterValue("PLAYER", "Ann");
		Assert.Equal("Bonjour, Ann !", welcome.GetComponent<Text>().text);
		Assert.Equal("Bonjour, {[PLAYER]} !", (string)(LocalizedString)"Welcome");
		Assert.Null(ScriptLocalization.Get("NoSuchTerm"));
		LocalizationManager.CurrentLanguage = "English";
	}

	[Fact]
	public void Replays_RecordPauseThumbnailPlayAndShare()
	{
		BootWith(Menu);
		Press("Canvas/StartUI/PlayButton");
		Assert.True(Everyplay.IsRecording());
		Press("Canvas/GameUI/PauseButton");
		Assert.True(Everyplay.IsPaused());
		Press("Canvas/PauseMenu/ResumeButton");
		Assert.True(Everyplay.IsRecording());
		UIManager.GameOver("Test");
		Host.Wait(0.2f);
		var thumb = UI.replayThumbnail;
		Assert.NotNull(Host.FindPath("Canvas/GameOverUI/ReplayPanel"));
		Assert.Same(UI.GetComponent<EveryplayThumbnailManager>().thumbnailTexture, thumb.texture);
		Assert.Equal(new Vector2(100f / 0.5625f, 100f), ((RectTransform)thumb.transform).sizeDelta);
		int shared = Everyplay.sharingModalShownCount, played = Everyplay.playLastRecordingCount;
		Press("Canvas/GameOverUI/ReplayPanel/Thumbnail");
		Assert.Equal(shared + 1, Everyplay.sharingModalShownCount);
		Assert.True(UI.gameOverStats.clickedThumbnail);
		Assert.False(Everyplay.IsRecording() || Everyplay.IsPaused());
		Assert.Equal("Jack", Everyplay.metadata["character"]);
		Assert.Equal(UIManager.lastScore, Everyplay.metadata["score"]);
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
		Assert.True(Social.localUser.authenticated);
		Assert.Equal(new[] { "leaderboard:" + SocialManager.leaderboard_distance, "achievements" }, shown.Skip(before));
	}

	[Fact]
	public void Pause_StopsTimeShowsMenuAndTogglesBackToRunning()
	{
		BootWith(Menu);
		Press("Canvas/StartUI/PlayButton");
		Host.Wait(0.5f);
		var sounds = GameManager.main.audioSource.played;
		Press("Canvas/GameUI/PauseButton");
		Assert.Equal(0f, Time.timeScale);
		Assert.NotNull(Host.FindPath("Canvas/PauseMenu"));
		Assert.Equal("uiPause", sounds.Last().clip.name);
		float x = Player.mainPlayer.transform.position.x;
		Host.Wait(0.5f);
		Assert.Equal(x, Player.mainPlayer.transform.position.x);
		UI.Pause();
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(Host.FindPath("Canvas/PauseMenu"));
		Assert.True(UI.pauseButton.isOn);
		Assert.Equal("uiResume", sounds.Last().clip.name);
		Press("Canvas/GameUI/PauseButton");
		Press("Canvas/PauseMenu/ResumeButton");
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Everyplay.IsRecording());
	}
}
