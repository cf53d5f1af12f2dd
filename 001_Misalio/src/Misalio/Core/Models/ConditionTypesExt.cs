/*
 * Maps ConditionTypes to display labels and back. TryParse accepts both the enum names and the
 * labels that ToHumanString produces, so a label turns back into the same value.
 */
namespace Misalio.Core.Models;

public static class ConditionTypesExt
{
    public static string ToHumanString(this ConditionTypes self)
    {
        switch (self)
        {
            case ConditionTypes.Acceptable: return "Acceptable";
            case ConditionTypes.Good: return "Very Good";
            case ConditionTypes.New: return "Like New";
            // Any value outside the three listed cases is shown as a dash.
            default: return "-";
        }
    }

    public static bool TryParse(string str, out ConditionTypes condition)
    {
        switch (str)
        {
            case "Acceptable":
                condition = ConditionTypes.Acceptable;
                return true;
            case "Good":
            case "Very Good":
                condition = ConditionTypes.Good;
                return true;
            case "New":
            case "Like New":
                condition = ConditionTypes.New;
                return true;
            // Unknown text returns false but still sets condition to Acceptable, so the result
            // must be checked before the value is used.
            default:
                condition = ConditionTypes.Acceptable;
                return false;
        }
    }
}
