/*
 * Manages clients by integer ID: it lists or drops them, sends bytes to all, all but one, or one,
 * and raises IDBytes with an ID.
 */
namespace IXMETRA.IO
{

public delegate void OnIDBytes(int ident, Bytes bytes);

public interface IBytesServer
{
    int    [] Clients    { get; }

    event   System.EventHandler ClientsChanged;

    void   SendBytesToAll              (Bytes bytes);
    void   SendBytesToAllExcept        (int clientID,    Bytes bytes);
    void   SendBytesToClient           (int clientID,    Bytes bytes);

    event OnIDBytes IDBytes;
    
    void   DropClient                  (int clientID);
}

}
