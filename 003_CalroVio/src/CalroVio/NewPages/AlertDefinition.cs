/*
 * Holds two optional message lists and two optional button labels for an alert.
 */
using System.Collections.Generic;

namespace CalroVio.NewPages;

internal class AlertDefinition
{
    public IReadOnlyList<string>? Messages1;
    public IReadOnlyList<string>? Messages2;
    public string? Button1;
    public string? Button2;
}
