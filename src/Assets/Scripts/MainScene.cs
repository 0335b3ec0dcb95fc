using UnityEngine;

public class MainScene : MonoBehaviour
{
    
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The VFX manager is only advanced while this scene's Update runs.
        Singleton<VFXManager>.Instance.Update(Time.deltaTime);
    }
    void OnDestroy()
    {
        // Saves when the scene object is destroyed.
        Singleton<GameManager>.Instance.SaveData();
    }
}
