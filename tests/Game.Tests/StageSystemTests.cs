/*
 * Exercises the stage tree. The bootstrap gathers every stage under its root, initializes each one
 * (retrying an Init that fails on later frames) and enters the root. Named and by-children
 * containers then switch which child is active. CountingStage counts its Init, Enter and Leave
 * calls and can be set to fail Init a given number of times. Other tests check that a second
 * gather keeps the first parent and that repeated Init, Enter and Leave calls run the hook once.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>A stage that counts its calls; its Init fails the first FailuresBeforeInit times.</summary>
public class CountingStage : AbstractStage
{
	public int InitCalls, Enters, Leaves;
	public int FailuresBeforeInit;

	protected override bool OnInit()
	{
		++InitCalls;
		// Init fails while InitCalls is at most FailuresBeforeInit; with 2, the first two calls
		// fail and the third succeeds.
		return InitCalls > FailuresBeforeInit;
	}

	protected override void OnEnterStage() { ++Enters; }
	protected override void OnLeaveStage() { ++Leaves; }
}

public class StageSystemTests : EngineTest
{
	[Fact]
	public void BootStrapInitializesTheTreeEntersTheRootAndSwitchesChildren()
	{
		// root: ConcurentStages [ Named {"A": a, "B": byChildren{ c }} ]
		ConcurentStages root = Scene.Make<ConcurentStages>("Root");
		NamedSubStageStage named = Scene.Make<NamedSubStageStage>("Named");
		CountingStage a = Scene.Make<CountingStage>("A");
		// Init is made to fail twice, so the boot must retry it. After two frames a has been
		// called three times, while c, which never fails, is called once.
		a.FailuresBeforeInit = 2;
		SubStageStageByChildren byChildren = Scene.Make<SubStageStageByChildren>("B");
		CountingStage c = Scene.Make<CountingStage>("C", byChildren.transform);
		Scene.Set(root, "_concurrentStages", new[] { named });
		Scene.NamedStages(named, "A", a, "B", byChildren);
		StageBootStrap boot = Scene.Make<StageBootStrap>("Boot");
		Scene.Set(boot, "_rootStage", root);
		// Objects are activated only after all references are wired, so the bootstrap sees the
		// complete tree.
		foreach(Component part in new Component[] { root, named, a, byChildren, c, boot })
			part.gameObject.SetActive(true);

		Frames(2);

		Assert.True(root.StageIsActive && named.StageIsActive && a.StageIsActive);
		Assert.True(root.Initialized && named.Initialized && byChildren.Initialized && c.Initialized);
		Assert.Equal(3, a.InitCalls);
		Assert.Equal(1, c.InitCalls);
		Assert.Same(named, a.ParentStage);
		Assert.Same(byChildren, c.ParentStage);

		// Switching to B leaves a exactly once and enters byChildren, which enters its child c.
		named.GoToStage("B");

		Assert.Equal(1, a.Leaves);
		Assert.False(a.StageIsActive);
		Assert.True(byChildren.StageIsActive);
		Assert.True(c.StageIsActive);
		Assert.Same(byChildren, named.CurrentStage);
	}

	[Fact]
	public void SecondGatherKeepsTheFirstParentAndEnterLeaveAreRefusedTwice()
	{
		CountingStage stage = Scene.Make<CountingStage>("S");
		CountingStage first = Scene.Make<CountingStage>("P1");
		CountingStage second = Scene.Make<CountingStage>("P2");
		List<AbstractStage> gathered = new List<AbstractStage>();

		// The second gather under another parent must neither add the stage again nor change its
		// parent.
		stage.GatherInitializationList(first, ref gathered);
		stage.GatherInitializationList(second, ref gathered);

		Assert.Single(gathered);
		Assert.Same(first, stage.ParentStage);

		Assert.True(stage.Init());
		// A repeated Init returns true without calling OnInit again.
		Assert.True(stage.Init());
		Assert.Equal(1, stage.InitCalls);

		stage.EnterStage();
		stage.EnterStage();
		Assert.Equal(1, stage.Enters);
		stage.LeaveStage();
		stage.LeaveStage();
		Assert.Equal(1, stage.Leaves);
	}

	[Fact]
	public void NamedSubStageRefusesUnknownNamesAndSwitchesOnlyWhileActive()
	{
		NamedSubStageStage named = Scene.Make<NamedSubStageStage>("Named");
		CountingStage a = Scene.Make<CountingStage>("A");
		CountingStage b = Scene.Make<CountingStage>("B");
		Scene.NamedStages(named, "A", a, "B", b);
		List<AbstractStage> gathered = new List<AbstractStage>();
		named.GatherInitializationList(null, ref gathered);

		// named has not been entered yet, so the switch is ignored and b is never entered.
		named.GoToStage("B");
		Assert.Equal(0, b.Enters);

		named.SetFirstStage("B");
		named.EnterStage();
		Assert.True(b.StageIsActive);
		Assert.False(a.StageIsActive);

		// An unknown name is refused and B stays active.
		named.GoToStage("Nowhere");
		Assert.True(b.StageIsActive);
	}

	[Fact]
	public void ChildrenStageSkipsADuplicateNameAndStillReachesTheNextChild()
	{
		SubStageStageByChildren byChildren = Scene.Make<SubStageStageByChildren>("ByChildren");
		CountingStage first = Scene.Make<CountingStage>("A", byChildren.transform);
		// The second child also named "A" is skipped, and the later child "B" can still be reached
		// by name.
		CountingStage duplicate = Scene.Make<CountingStage>("A", byChildren.transform);
		CountingStage last = Scene.Make<CountingStage>("B", byChildren.transform);
		foreach(Component part in new Component[] { byChildren, first, duplicate, last })
			part.gameObject.SetActive(true);
		List<AbstractStage> gathered = new List<AbstractStage>();
		byChildren.GatherInitializationList(null, ref gathered);
		byChildren.EnterStage();

		byChildren.GoToStage("B");

		Assert.True(last.StageIsActive);
		Assert.False(first.StageIsActive);
	}
}
