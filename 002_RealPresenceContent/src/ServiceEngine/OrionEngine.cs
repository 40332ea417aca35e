using System;

namespace RealPresenceContent.ServiceEngine
{
    public interface IOrionEngine
    {
        bool CheckUpgrade(string product, string version, out string response);
    }

    /// <summary>
    /// Hands out the service engines.
    /// </summary>
    public class ServiceEngineFactory
    {
        private static ServiceEngineFactory _factory = new ServiceEngineFactory();

        public static ServiceEngineFactory Instance()
        {
            return _factory;
        }

        public IOrionEngine GetOrionEngine()
        {
            throw new NotImplementedException();
        }
    }
}
