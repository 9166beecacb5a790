using System;

namespace TordeNia.DataAccess.NHS
{
    /// <summary>
    /// The NHS conditions search cannot run: its host or key is not configured.
    /// </summary>
    public class NHSConditionsSearchException : Exception
    {
        public NHSConditionsSearchException(string message)
            : base(message)
        {
        }
    }
}
