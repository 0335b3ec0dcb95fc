/*
 * Keeps shared game state; only guideStep is persisted, through PlayerPrefs, with -1 when no value
 * was saved.
 */
using UnityEngine;

public class GameManager : Singleton<GameManager>
{
    public string[] arrAnswer = new string[4];//押题
    public int guideStep = -1;//引导

	public int theme = 1;

    public void InitData()
    {
        guideStep = PlayerPrefs.GetInt("guideStep", -1);
    }

    public void SaveData()
    {
        PlayerPrefs.SetInt("guideStep", guideStep);
        PlayerPrefs.Save();
    }

    public void ClearData()
    {

    }
}
