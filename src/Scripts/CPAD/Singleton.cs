using System;
using UnityEngine;

public abstract class Singleton<T> where T : Singleton<T>, new()
{
    private static T _instance;
    protected Singleton()
    {
    }
    public static T Instance
    {
        get
        {
            if (Singleton<T>._instance == null)
            {
                Singleton<T>._instance = Activator.CreateInstance<T>();
            }
            return Singleton<T>._instance;
        }
    }
}
