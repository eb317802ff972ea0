/*
 * Stores an object of type T under a string key and loads it back, either awaited or
 * synchronously.
 */
using System.Threading.Tasks;

namespace Talneto.ControlX.UIClient.Utils;

public interface IRuntimeStorageProvider<T>
{
    Task SaveObject(T obj, string key);

    Task<T> LoadObjectAsync(string key);

    T LoadObject(string key);
}
