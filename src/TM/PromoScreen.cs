using Engine.Utils;
using TouchScript.Clusters;
using TouchScript.Clusters.Matchers;
using UnityEngine;

public class PromoScreen : TMBaseMenu
{
    public override void OnStart() {
        base.OnStart();

        Show();
    }

    protected void Update() {
        if (Input.anyKeyDown) {
            Application.Quit();
        }
    }
}
