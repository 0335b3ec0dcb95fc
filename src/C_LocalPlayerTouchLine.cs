/// <summary>
/// A command whose Execute override does nothing, so running it has no effect.
/// </summary>
public class C_LocalPlayerTouchLine : BaseCmd
{
    public override void Execute(float delta)
    {
    }
}
