using System;

namespace Utils
{
    public static class AssertUtils
    {
        /// <summary>
        /// Set by the activity on the UI thread; thread-static, so it reads false everywhere else.
        /// </summary>
        [ThreadStatic]
        public static bool IsMainThread;
    }
}
