/*
 * An actor tied to a telegram device under an integer ident, and a factory that creates actors per
 * ident.
 */
namespace IXMETRA.IO
{

/// <summary>
/// Description of ITelegramActor.
/// </summary>
public interface ITelegramActor
{
    int Ident { get; }
    
    TelegramDevice Device { get; }
    
    void Shutdown();
}

public interface ITelegramActorFactory
{
    ITelegramActor Create(int ident, TelegramDevice device);
    void           ActorRemoved(int ident);
}
}
