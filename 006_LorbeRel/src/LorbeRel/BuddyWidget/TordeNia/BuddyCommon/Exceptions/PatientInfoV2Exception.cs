/*
 * An exception type that only passes its error message to the base.
 */
using System;

namespace TordeNia.Widget.BuddyCommon.Exceptions
{
    public class PatientInfoV2Exception : Exception
    {
        public PatientInfoV2Exception(string errorMessage) : base(errorMessage)
        { }

    }
}
