using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using GooglePlayGames;
using Xunit;

// Jobs 7, 10, 11, 13: danger blocks, hazard AIs, balloons and props, deflation by leaks. The hazards
// are the scene's prefabs (MainScene.hazardPrefabs), put into a run as the course would hold them.
public class HazardTests : GameTest
{
	Player p;

	void Run()
	{
		Boot(d => File.WriteAllText(Path.Combine(d, "playerprefs.txt"), "shownIntro=1\ndoneTutorial=1\n"));
		Host.Press("Canvas/StartUI/PlayButton");
		Host.Wait(0.5f);
		p = Player.mainPlayer;
	}

	static GameObject Spawn(string name, Vector3 pos)
	{
		return (GameObject)UnityEngine.Object.Instantiate(MainScene.hazardPrefabs[name], pos, Quaternion.identity);
	}

	static void WaitUntil(Func<bool> done, float max = 10f)
	{
		for (float t = 0f; !done() && t < max; t += Host.FrameTime) Host.Frame();
		Assert.True(done());
	}

	[Fact]
	public void DangerBlockDeflectsThePlayerAndKnocksItsNeighboursOff()
	{
		Run();
		var seg = Spawn("DangerSegment", p.transform.position + new Vector3(0.5f, 0f, 0f));
		var neighbour = seg.transform.Find("Block2");
		float x = neighbour.position.x;
		Host.Wait(0.05f);
		Assert.True(p.spinning);
		Assert.True(p.velocity.x > 0f && p.velocity.y > 0f);
		Host.Wait(0.5f);
		Assert.False(p.dead || UIManager.isGameOver);
		Assert.True(neighbour.position.x > x + 3f);
		Assert.NotNull(neighbour.GetComponent<CastleMaterial>());

		var fire = seg.transform.Find("Fire");
		Assert.Equal(0.6f, fire.position.y, 3);
		Host.Wait(5f);
		Assert.False(fire.GetComponentInChildren<ParticleSystem>().emission.enabled);
		Host.Wait(1f);
		Assert.True(fire == null);
	}

	[Fact]
	public void BlocksPast80mMayBeExplosiveShowCloseCallsAndKill()
	{
		Run();
		float start = UIManager.main.referenceDistance + 80f;
		var at80 = Spawn("DangerSegment", new Vector3(start, 0f, 20f));
		var far = Spawn("DangerSegment", new Vector3(start + 2600f, 0f, 20f));
		Host.Wait(0.05f);
		Assert.DoesNotContain(at80.GetComponentsInChildren<DangerObject>(), d => d.explosive);
		Assert.Null(far.transform.Find("Piece"));
		var exp = far.transform.Find("ExplosiveBlock(Clone)").GetComponent<DangerObject>();
		Assert.True(exp.explosive);

		far.transform.position = p.transform.position + new Vector3(1.3f, 0.8f, 0f);
		Host.Frame();
		Assert.True(UIManager.main.closeCallUI.gameObject.activeSelf);
		Assert.False(p.dead);

		far.transform.position = p.transform.position + new Vector3(0f, 0.8f, 0f);
		Host.Frame();
		Assert.True(p.dead && UIManager.isGameOver);
		Assert.False(UIManager.main.closeCallUI.gameObject.activeSelf);
		var rb = p.GetComponent<Rigidbody>();
		Assert.False(rb.isKinematic);
		Assert.Equal(180f, rb.velocity.magnitude, 1);
		Assert.Equal("DangerSegment(Clone).ExplosiveBlock(Clone)", Analytics.recordedEvents.Last(e => e.customEventName == "GameOver").eventData["deathObject"]);
	}
}
