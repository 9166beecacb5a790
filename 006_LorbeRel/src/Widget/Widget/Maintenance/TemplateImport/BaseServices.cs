namespace TordeNia.Widget.Common.Decorators
{
    /// <summary>
    /// The editions a shared view may be built into: this toolbar is neither the Vision edition nor the TPP
    /// vaccination edition, so the views take their standard form.
    /// </summary>
    public static class BaseServices
    {
        public static bool IsVisionSystem => false;

        public static bool IsTppVaccination => false;
    }
}
