using UnityEngine;
using System.Collections.Generic;

//Keeps a list of menu scenes, which require unloading
//when current one exits, so when going back to current
//scene they are gone already
public class MenuSceneLinker : MonoBehaviour
{
    public List<BaseMenu> menus = new List<BaseMenu>();
}
