/*
 * Shows itself on start and quits the application on any key press or on the exit button.
 */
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

    public override void OnExitButton() {
        Application.Quit();
    }
}
