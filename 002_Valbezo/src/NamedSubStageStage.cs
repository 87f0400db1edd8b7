/*
 * Runs one of several named child stages at a time. OnGatherInitializationList builds a map from
 * each name to its list index and adds the auto-init children to the shared initialization list.
 * Entering starts the child at _firstStageIndex, and GoToStage swaps the running child by name.
 * The parent raises its really-entered or really-left event when the child entered first, or the
 * child being left on exit, raises its own.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class NamedSubStageStage : SubStageInterface
{
    // fields
    [Serializable]
    private class NamedStage
    {
        [SerializeField]
        private AbstractStage _stage;
        [SerializeField]
        private string _name = "stageName";
        [SerializeField]
        private bool _autoInit = true;

        public string Name
        {
            get { return _name; }
        }

        public AbstractStage Stage
        {
            get { return _stage; }
        }

        public bool ShouldAutoInit
        {
            get { return _autoInit; }
        }
    }
    [SerializeField]
    private List<NamedStage> _subStages = new List<NamedStage>();

    protected override void OnGatherInitializationList(ref List<AbstractStage> gatheredStageToInit)
    {
        for (int i = 0; i < _subStages.Count; ++i)
        {
            NamedStage namedStage = _subStages[i];
            // The first entry with a given name wins. For the names [menu, shop, menu], the map
            // becomes {menu: 0, shop: 1}, and the third entry is neither mapped nor initialized.
            if (_subStagesByName.ContainsKey(namedStage.Name))
            {
                ValbezoDebug.LogError("[NamedSubStageStage] There is already a stage named " + namedStage.Name);
                continue;
            }
            // The duplicate check runs first, so a null stage with a repeated name is reported as
            // a duplicate.
            if (namedStage.Stage == null)
            {
                ValbezoDebug.LogError("[NamedSubStageStage] Stage named " + namedStage.Name + " is null.");
                continue;
            }

            if (namedStage.ShouldAutoInit == true)
            {
                // Init the sub stages
                namedStage.Stage.GatherInitializationList(this, ref gatheredStageToInit);
            }
            else
            {
                Debug.Log("[NamedSubStageStage]  Stage named " + namedStage.Name + " is not initialized automatically with its parent. Make sure to init it manually before trying to switch.");
            }

            // Stages with auto-init off are still mapped, so GoToStage can reach them even though
            // nothing here initializes them.
            _subStagesByName.Add(namedStage.Name, i);
        }
    }


    protected override void OnEnterStage()
    {
        _currentStage = _subStages[_firstStageIndex].Stage;
        // The handler is subscribed before EnterStage, so a really-enter raised during that call
        // is still caught. It unsubscribes itself, so it fires once per entry.
        _currentStage.onReallyEnterStageEvent += OnReallyEnterSubStage;
        _currentStage.EnterStage();
    }


    protected override void OnLeaveStage()
    {
        _currentStage.onReallyLeaveStageEvent += OnReallyLeaveSubStage;
        _currentStage.LeaveStage();
        // The leave handler gets the child as its sender, so it can unsubscribe even though this
        // reference is already cleared.
        _currentStage = null;
    }


    void OnReallyEnterSubStage(AbstractStage sender)
    {
        RaiseReallyEnterEvent();
        sender.onReallyEnterStageEvent -= OnReallyEnterSubStage;
    }

    void OnReallyLeaveSubStage(AbstractStage sender)
    {
        RaiseReallyLeaveEvent();
        sender.onReallyLeaveStageEvent -= OnReallyLeaveSubStage;
    }


    protected override void OnEndEnterStage()
    {
    }

    protected override void OnEndLeaveStage()
    {
    }


    public override void GoToStage(string name)
    {
        if (!StageIsActive)
        {
            ValbezoDebug.LogError("[NamedSubStageStage] Stage is not actif yet! " + base.name);
            return;
        }
        if (!_subStagesByName.ContainsKey(name))
        {
            ValbezoDebug.LogError("[NamedSubStageStage] There is no sub-stage named " + name);
            return;
        }

        // Switches made here do not subscribe to the children's events, so the parent raises no
        // really-enter or really-leave event for them. Naming the current child leaves it and
        // enters it again.
        _currentStage.LeaveStage();
        _currentStage = _subStages[_subStagesByName[name]].Stage;
        _currentStage.EnterStage();
    }

    /// <summary>
    /// Works only after the map has been built, and takes effect at the next OnEnterStage.
    /// </summary>
    public override void SetFirstStage(string name)
    {
        if (_subStagesByName.ContainsKey(name))
        {
            _firstStageIndex = _subStagesByName[name];
        }
        else
        {
            ValbezoDebug.LogError("[NamedSubStageStage] There is no sub-stage named " + name);
        }
    }
    public override bool ContainsName(string name)
    {
        return _subStagesByName.ContainsKey(name);
    }
}
