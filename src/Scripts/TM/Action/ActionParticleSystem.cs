/*
 * Does all its work in Init, choosing by whether the id contains "play".
 */
using UnityEngine;

public class ActionParticleSystem : Action
{
    public override void Init(ActionData aData)
    {
        base.Init(aData);

        if (aData.id.ToLower().Contains("play")) // PLAY PARTICLE EFFECT
        {
            // The new particles are named after aData.text so that a later stop action can find
            // them.
            GameObject particles = Instantiate(Resources.Load("Prefabs/Particles/" + aData.item)as GameObject, 
                GameObject.Find(aData.target).transform.position, 
                Quaternion.identity);
            particles.name = aData.text;
            particles.GetComponent<ParticleSystem>().Play();
        }
        else //STOP PARTICLE EFFECT
        {
            // Stopping destroys the object named by aData.text and does nothing if it is not
            // found.
            var gObj = GameObject.Find(aData.text);
            if (gObj)
            {
                Destroy(gObj);
            }
        }
    }
}
