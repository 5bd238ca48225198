/*
 * A serializable Unity behaviour that holds a game name, which defaults to "Game", and has only
 * empty lifecycle hooks.
 */
using System;
using UnityEngine;

[Serializable]
public class MenuCore : MonoBehaviour
{
    public string GameName;

    public MenuCore()
    {
        GameName = "Game";
    }

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void Main()
    {
    }
}
