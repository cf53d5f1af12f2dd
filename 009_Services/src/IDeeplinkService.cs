using System;
using System.Collections.Generic;

namespace Services
{
    public interface IDeeplinkService
    {
        /// <summary>
        /// Every link the app was opened with, oldest first; links are only ever appended.
        /// </summary>
        IReadOnlyCollection<DeeplinkItem> Links { get; }

        event Action Changed;
    }
}
