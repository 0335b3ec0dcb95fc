namespace UI
{
    /// <summary>
    /// 界面所属组，UIManager为每组建一个根节点，画布层级按 1000 x 组 排序
    /// </summary>
    public enum SceneGroup
    {
        FIRST,
        MAIN,
        POP,
        FLOAT,
    }
}
