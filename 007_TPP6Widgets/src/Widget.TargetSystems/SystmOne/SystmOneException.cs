/*
 * Exception type SendRequest throws in place of any underlying request failure.
 */
using System;

namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public class SystmOneException : Exception
    {
        public SystmOneException(string message) : base(message)
        {
        }
    }
}
