/*
 * Shows the "menus" ad banner after the base stage entry and hides it after the base stage exit.
 */
using Valbezo;
using UnityEngine;

internal class OceanRunMenuConcurentStages : ConcurentStages
{
    protected override void OnEnterStage()
    {
        base.OnEnterStage();
        Ads.Instance.ShowBanner("menus");
    }

    protected override void OnLeaveStage()
    {
        base.OnLeaveStage();
        Ads.Instance.HideBanner();
    }
}
