/*
 * Lays the listed transforms out in a horizontal row every frame, in the editor too. Only their
 * local x changes, and inactive ones are skipped so the visible items close the gaps.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TransformLayout:MonoBehaviour {
    public Transform parentObject;
    public float leftBorder;

    public float spacingX;

    public List<Transform> childrenObjects = new List<Transform>();

    public void GetValues() {
        int i = 0;

        for (int j = 0; j < childrenObjects.Count; j++) {
            if (childrenObjects[j].gameObject.activeSelf) {
                i++;

                // i counts active children from 1, so the first active one sits at leftBorder +
                // spacingX. For example, leftBorder 10 and spacingX 50 give 60, 110, 160.
                float positionX = leftBorder + (spacingX * i);
                childrenObjects[j].transform.localPosition = new Vector3(positionX, childrenObjects[j].transform.localPosition.y, childrenObjects[j].transform.localPosition.z);
            }
        }
    }

    //end GetValues()

    void Update() {
        GetValues();
    }
    //end Update()
}
