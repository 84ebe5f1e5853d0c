/*
 * Exercises UI components by stepping the Host through frames: text localization, the Dim overlay,
 * the fading panel and its scene load, a button that repeats while held, and the prefab and scene
 * singletons. Each test begins with Game.Init, and time only passes through Host.RunFrame,
 * RunSeconds and RunUntil, so the assertions read state between those calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
	[Fact]
	public void LocalTextLocalizesItsLabelOrItsKey()
	{
		Game.Init();
		Localization.SetLocalizations(new[] { new Dictionary<string, object>() { { "key", "확인" }, { "en", "OK" } } });
		// The label's own text matches the entry's key column, so LocalText replaces it with the
		// English value.
		var label = Host.Build("Label", null, new[] { typeof(Text), typeof(LocalText) }, g => g.GetComponent<Text>().text = "확인");
		Assert.Equal("OK", label.GetComponent<Text>().text);
		// A key with no entry is shown as it stands.
		var keyed = Host.Build("Keyed", null, new[] { typeof(Text), typeof(LocalText) }, g => g.GetComponent<LocalText>().key = "없는 키");
		Assert.Equal("없는 키", keyed.GetComponent<Text>().text);
	}

	[Fact]
	public void DimSitsJustBehindItsTargetRunsItsActionAndHides()
	{
		Game.Init();
		var root = Host.Build("Root", null, new[] { typeof(Text) });
		Host.Build("First", root.transform, new[] { typeof(Text) });
		var target = Host.Build("Target", root.transform, new[] { typeof(Text) });
		bool touched = false;
		Dim dim = Dim.Show(target.transform, () => touched = true);
		// The dim goes in as a sibling just before its target, moving the target from index 1 to
		// 2.
		Assert.Equal(dim.transform, root.transform.GetChild(1));
		Assert.Equal(target.transform, root.transform.GetChild(2));
		dim.TouchedDimButton();
		Assert.True(touched);
		dim.Hide();
		Host.RunFrame();
		// After Hide and one frame the destroyed dim compares equal to null and only two children
		// remain.
		Assert.True(dim == null);
		Assert.Equal(2, root.transform.childCount);
	}

	[Fact]
	public void FadePanelFadesInAndOutAndLoadsTheScene()
	{
		Game.Init();
		SceneManager.LoadScene("Blank");
		var panel = Host.Build("FadeInOutPanel", null, new[] { typeof(Image), typeof(FadeInOutPanel) }).GetComponent<FadeInOutPanel>();
		var image = panel.GetComponent<Image>();
		bool faded = false;
		panel.FadeIn(() => faded = true);
		Host.RunSeconds(0.6f);
		Assert.True(faded);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Equal(0f, image.canvasRenderer.GetAlpha());
		SceneManager.Register("Faded", () => { });
		panel.FadeOut("Faded");
		Host.RunSeconds(0.6f);
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal(1f, image.canvasRenderer.GetAlpha());
		// Right after the fade-out the old scene is still active, and the load comes later, within
		// RunUntil's limit of 2.
		Assert.Equal("Blank", SceneManager.activeSceneName);
		Assert.True(Host.RunUntil(() => SceneManager.activeSceneName == "Faded", 2));

		panel = Host.Build("FadeInOutPanel", null, new[] { typeof(Image), typeof(FadeInOutPanel) }).GetComponent<FadeInOutPanel>();
		panel.FadeIn(() => { });
		Host.RunSeconds(0.2f);
		// Fading out 0.2 seconds into an unfinished fade-in still ends in the scene load.
		panel.FadeOut("Blank");
		Assert.True(Host.RunUntil(() => SceneManager.activeSceneName == "Blank", 2));
	}

	[Fact]
	public void PressedButtonRepeatsClicksFasterWhileHeldAndStopsOnRelease()
	{
		Game.Init();
		var holder = Host.Build("Held", null, new[] { typeof(PressedButton) });
		var pressed = holder.GetComponent<PressedButton>();
		int clicks = 0;
		pressed.button.onClick.AddListener(() => clicks++);
		pressed.OnDownButton();
		for (int i = 0; i < 7; i++) Host.RunFrame();
		// One click after seven held frames, and a second after six more.
		Assert.Equal(1, clicks);
		for (int i = 0; i < 6; i++) Host.RunFrame();
		Assert.Equal(2, clicks);
		// A touch that ends for one frame acts as the release, and clearing the touches afterwards
		// lets thirty more frames pass with no click.
		Input.touches = new[] { new Touch() { phase = TouchPhase.Ended } };
		Host.RunFrame();
		Input.touches = new Touch[0];
		for (int i = 0; i < 30; i++) Host.RunFrame();
		Assert.Equal(2, clicks);
	}

	[Fact]
	public void PrefabSingletonMakesItsPrefabOnceAndSceneSingletonFindsInactiveObjects()
	{
		Game.Init();
		LoadingPanel panel = PrefabSingleton<LoadingPanel>.Instance;
		Assert.Same(panel, PrefabSingleton<LoadingPanel>.Instance);
		while (panel.gameObject.activeSelf) panel.EndProcess();
		panel.StartProcess();
		panel.StartProcess();
		panel.EndProcess();
		Assert.True(panel.gameObject.activeSelf);
		panel.EndProcess();
		// Two starts need two ends to hide the panel. The third end finds nothing open and does
		// not leave a debt, since one later start shows the panel again.
		panel.EndProcess();
		Assert.False(panel.gameObject.activeSelf);
		panel.StartProcess();
		Assert.True(panel.gameObject.activeSelf);
		panel.EndProcess();

		var hidden = Host.Build("Hidden", null, new[] { typeof(Found) });
		hidden.SetActive(false);
		// The scene singleton finds the component even on a deactivated object.
		Assert.Same(hidden.GetComponent<Found>(), SceneSingleton<Found>.Instance);
	}

	public class Found : SceneSingleton<Found> { }
}
