using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 19: the older components, ProgressController, ProgressController_Old and PlatformController_Old1.
public class OlderComponentsTests
{
	static readonly Color Blue = new Color(0f, 0f, 1f, 1f);

	public OlderComponentsTests()
	{
		// xUnit builds a new instance for each test, so every test gets its own folder and a reset
		// engine.
		Fresh.Folder("older");
		StandIn.Reset();
	}

	static T Ui<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

	static ProgressController Progress()
	{
		var pc = new GameObject("progress", typeof(Button)).AddComponent<ProgressController>();
		Scene.Set(pc, "progSectorImage", Ui<Image>("sector"));
		Scene.Set(pc, "backgroundImage", Ui<Image>("background"));
		Scene.Set(pc, "levelText", Ui<Text>("level"));
		Scene.Set(pc, "newBestText", Ui<Text>("newBest"));
		Scene.Set(pc, "levelPopAnim", Ui<Animation>("pop"));
		return pc;
	}

	static ProgressController_Old OldProgress()
	{
		var pc = new GameObject("progressOld").AddComponent<ProgressController_Old>();
		var circles = new[] { Ui<Image>("left"), Ui<Image>("right") };
		foreach (var c in circles) c.gameObject.AddComponent<Animation>();
		Scene.Set(pc, "leftRightImages", circles);
		Scene.Set(pc, "leftRightTexts", new[] { Ui<Text>("leftText"), Ui<Text>("rightText") });
		Scene.Set(pc, "sliderFillImage", Ui<Image>("fill"));
		Scene.Set(pc, "slider", new GameObject("slider").AddComponent<Slider>());
		// With maxValue 20, a progress of 0.49 (9.8) shows as 9 and a progress of 0.5 as 10.
		Scene.Get<Slider>(pc, "slider").maxValue = 20;
		Scene.Set(pc, "progressParts", new[] { new GameObject("bar"), new GameObject("knob") });
		Scene.Set(pc, "sliderBackgroundImage", Ui<Image>("barBackground"));
		return pc;
	}

	// Two gray sectors and a red one, each pushed out along its own local x; an untagged child to be ignored.
	static GameObject Platform()
	{
		var go = new GameObject("platform", typeof(PlatformController_Old1));
		string[] tags = { "platform", "red", "platform" };
		for (int i = 0; i < 3; i++)
		{
			var s = new GameObject("sector" + i, typeof(MeshCollider), typeof(Rigidbody), typeof(MeshFilter)) { tag = tags[i] };
			s.GetComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(new Vector3(1f, 0f, 0f), Vector3.one) };
			s.transform.SetParent(go.transform);
			s.transform.localPosition = new Vector3(0f, 0.1f * i, 0f);
			s.transform.localRotation = Quaternion.Euler(0f, 120f * i, 0f);
		}
		new GameObject("decor").transform.SetParent(go.transform);
		return go;
	}

	/// <summary>
	/// Only the first three children; the untagged decor child is fourth.
	/// </summary>
	static GameObject[] Sectors(GameObject platform) { return Enumerable.Range(0, 3).Select(i => platform.transform.GetChild(i).gameObject).ToArray(); }

	[Fact]
	public void Job19_ProgressStepsNewBestOnceAndPlatformExplodesOnce()
	{
		var pc = Progress();
		pc.ToStart(false, 3, Blue);
		pc.SetProgressPerc(0.437f);
		// The fill moves in steps: 0.437 shows as 0.42.
		Assert.Equal(0.42f, Scene.Get<Image>(pc, "progSectorImage").fillAmount, 4);
		pc.ShowNewBest();
		// The second call plays nothing; the animation is played once.
		pc.ShowNewBest();
		Assert.Equal(new[] { "new-best-anim" }, Scene.Get<Animation>(pc, "levelPopAnim").played);

		var old = OldProgress();
		old._Start(5, Blue);
		old.SetProgressPerc(0.49f);
		Assert.Equal(new[] { "5", "6" }, Scene.Get<Text[]>(old, "leftRightTexts").Select(t => t.text));
		Assert.Equal(9f, Scene.Get<Slider>(old, "slider").value);

		var platform = Platform();
		var controller = platform.GetComponent<PlatformController_Old1>();
		var sectors = Sectors(platform);
		var poses = sectors.Select(s => (s.transform.localPosition, s.transform.localRotation)).ToArray();
		controller.Setup(0f, 0f);
		Assert.True(controller.Explode());
		// A platform already exploded gives false and throws nothing again.
		Assert.False(controller.Explode());
		// Each sector gets one force and is taken off the platform.
		Assert.All(sectors, s => Assert.True(s.GetComponent<Rigidbody>().forces.Count == 1 && s.transform.parent == null));
		// 121 frames, just over 2 s at 60 a second; the thrown sectors are hidden by then.
		for (int f = 0; f < 121; f++) StandIn.Frame();
		Assert.All(sectors, s => Assert.False(s.activeSelf));

		// Setup puts every sector back on the platform, shown, kinematic, with its collider and
		// first pose.
		controller.Setup(2f, 90f);
		Assert.Equal(2f, controller.GetY(), 4);
		for (int i = 0; i < 3; i++)
		{
			var s = sectors[i];
			Assert.True(s.activeSelf && s.transform.parent == platform.transform && s.GetComponent<MeshCollider>().enabled && s.GetComponent<Rigidbody>().isKinematic);
			Assert.Equal(poses[i], (s.transform.localPosition, s.transform.localRotation));
		}
		Assert.True(controller.Explode());
	}

	[Fact]
	public void AnimatedToStartEmptiesTheProgressButKeepsTheLevelShown()
	{
		var pc = Progress();
		pc.ToStart(false, 3, Blue);
		pc.SetProgressPerc(0.5f);
		pc.ShowNewBest();
		pc.ToStart(true, 4, Blue);
		// The fill is emptied at once, but the level text keeps 3 rather than taking 4.
		Assert.Equal(0f, Scene.Get<Image>(pc, "progSectorImage").fillAmount);
		Assert.Equal("3", Scene.Get<Text>(pc, "levelText").text);
		pc.ShowNewBest();
		// The reset animation plays between the two new-best ones, and new best can be shown again
		// after it.
		Assert.Equal(new[] { "new-best-anim", "level-reset", "new-best-anim" }, Scene.Get<Animation>(pc, "levelPopAnim").played);

		// The old slider eases down over 0.25 s and ends at exactly 0.
		var old = OldProgress();
		old._Start(5, Blue);
		old.SetProgressPerc(0.5f);
		old.ToStart(true, 6, Blue);
		var slider = Scene.Get<Slider>(old, "slider");
		// 5 frames (1/12 s): the slider is partway down from 10.
		for (int f = 0; f < 5; f++) StandIn.Frame();
		Assert.InRange(slider.value, 0.01f, 9.99f);
		// 20 frames in all, 1/3 s, past the 0.25 s ease.
		for (int f = 0; f < 15; f++) StandIn.Frame();
		Assert.Equal(0f, slider.value);
		Assert.Equal("5", Scene.Get<Text[]>(old, "leftRightTexts")[0].text);
	}

	[Fact]
	public void ExplodeThrowsEverySectorOutwardAndRecycleTakesThemBackWhole()
	{
		var prefab = Platform();
		// Out of the scene roots, so the prefab is only the pool's source.
		StandIn.Roots.Remove(prefab);
		// One instance in the pool.
		prefab.CreatePool(1);
		var platform = prefab.Spawn();
		var controller = platform.GetComponent<PlatformController_Old1>();
		var sectors = Sectors(platform);
		controller.Setup(0f, 0f);
		sectors[1].SetActive(false);
		controller.Explode();
		for (int i = 0; i < 3; i++)
		{
			var body = sectors[i].GetComponent<Rigidbody>();
			// From the pivot toward the mesh's centre; a hidden sector is shown and thrown too.
			Assert.True(Vector3.Distance(Quaternion.Euler(0f, 120f * i, 0f) * new Vector3(10f, 0f, 0f), body.forces[0]) < 1e-3f);
			Assert.True(sectors[i].activeSelf && body.useGravity && !body.isKinematic && !sectors[i].GetComponent<MeshCollider>().enabled);
		}

		controller._Recycle();
		// A second recycle does nothing.
		controller._Recycle();
		Assert.False(platform.activeSelf);
		Assert.All(sectors, s => Assert.True(s.transform.parent == platform.transform && s.GetComponent<Rigidbody>().isKinematic));
		// Recycled once only: the pool hands it out once.
		Assert.NotSame(prefab.Spawn(), prefab.Spawn());
	}
}
