/*
 * Processes an HttpListenerRequest into a string; each processor exposes a Key.
 */
using System.Net;

namespace Assets.Scripts.Developer.RequestProcessors
{
    public interface RequestProcessor
    {
        string Key { get; }

        string Process(HttpListenerRequest request);
    }
}
