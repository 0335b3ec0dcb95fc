/// <summary>
/// Base for commands queued in CmdManager; Execute does nothing unless a subclass overrides it.
/// </summary>
public abstract class BaseCmd
{
    public virtual void Execute(float delta)
    {
    }
}
