/*
 * Plays particle systems by index and pauses them while the achievement or trophy menu is open.
 * StartEmitting marks this instance as the only one currently emitting among all instances in the
 * scene. When a menu opens, StopEmitting() stops and clears particle 0 if it was fired; when the
 * menu closes, StartEmitting() restarts particle 0 only on the marked instance. Particles added
 * through EmitParticle are also stepped every frame by real elapsed time.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimParticleEvent : MonoBehaviour
{
    public ParticleSystem[] particles;
    public bool isFired;
    public bool currentlyEmmiting;
    public bool isScaled = true;
    private List<int> indexes;
    private double lastTime = 0;

    private void Start()
    {
        indexes = new List<int>();

        AchievementMenu.OnAchievementMenuOn += StopEmitting;
        AchievementMenu.OnAchievementMenuOff += StartEmitting;

        TrophyMenu.OnTrophyMenuOn += StopEmitting;
        TrophyMenu.OnTrophyMenuOff += StartEmitting;
    }

    private void OnDestroy()
    {
        AchievementMenu.OnAchievementMenuOn -= StopEmitting;
        AchievementMenu.OnAchievementMenuOff -= StartEmitting;

        TrophyMenu.OnTrophyMenuOn -= StopEmitting;
        TrophyMenu.OnTrophyMenuOff -= StartEmitting;
    }

    private void EmitParticle(int index)
    {
        indexes.Add(index);
        particles[index].Play();
    }

    private void ResetParticle(int index)
    {
        indexes.Remove(index);
        particles[index].Stop();
        particles[index].Clear();
    }

    void Update()
    {
        if (!isScaled) return;
        // Real time is used instead of Time.deltaTime, so the manual step ignores Time.timeScale.
        var dt = Time.realtimeSinceStartup - (float) lastTime;

        foreach (int indexe in indexes)
        {
            // Each listed system is advanced by dt with its children and without restarting.
            particles[indexe].Simulate(dt, true, false);
        }

        lastTime = Time.realtimeSinceStartup;
    }

    public void StartEmitting(int index)
    {
        try
        {
            foreach (AnimParticleEvent anotherParticle in FindObjectsOfType<AnimParticleEvent>())
            {
                anotherParticle.currentlyEmmiting = false;
            }

            currentlyEmmiting = true;
            isFired = true;
            particles[index].Play();
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
        }
    }

    public void StopEmitting(int index)
    {
        try
        {
            // currentlyEmmiting is left set, so the menu-closed handler can restart this same
            // instance.
            isFired = false;
            particles[index].Stop();
            particles[index].Clear();
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
        }
    }

    public void StartEmitting()
    {
        if (currentlyEmmiting)
            StartEmitting(0);
    }

    public void StopEmitting()
    {
        if (isFired)
            StopEmitting(0);
    }
}
