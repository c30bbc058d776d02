/*
 * Change callbacks that name what changed, either by integer index or by a key of any type.
 */
namespace Lorlerix.API
{
    public delegate void IndexedDataUpdateHandler(int index);
    public delegate void KeyedDataUpdateHandler<KeyType>(KeyType key);

}
