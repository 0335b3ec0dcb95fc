using UnityEngine;
using System.Collections.Generic;

public class ResManager : Singleton<ResManager>
{
    private Dictionary<string, Sprite> dictSpCache = new Dictionary<string, Sprite>();

    public Sprite GetSprite(string path)
    {
        if (dictSpCache.ContainsKey(path))
        {
            return dictSpCache[path];
        }
        // Misses are cached too. A path that fails to load stores null and returns null from then
        // on, with no retry.
        var obj = Resources.Load(path, typeof(Sprite)) as Sprite;
        dictSpCache.Add(path, obj);
        return obj;
    }
}
