using System;

namespace InternalLibrary
{
    /// <summary>
    /// Best-effort calls: what fails is passed over.
    /// </summary>
    public static class OnError
    {
        public static void ResumeNext(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
            }
        }
    }
}
