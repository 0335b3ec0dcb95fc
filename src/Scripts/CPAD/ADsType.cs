namespace CPAD
{
    /// <summary>
    /// 广告类型，数值与广告服务器配置中的类型一致
    /// </summary>
    public enum ADsType
    {
        Banner = 1,
    }
}
