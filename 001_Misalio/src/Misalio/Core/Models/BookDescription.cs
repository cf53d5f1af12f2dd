namespace Misalio.Core.Models
{
    public enum EditionTypes
    {
        /// <summary>
        /// Explicit zero makes UsEdition the default for an unset field.
        /// </summary>
        UsEdition          = 0,
        InternationalEdition,
        InstructorEdition,
    }

    public enum ConditionTypes
    {
        /// <summary>
        /// Acceptable is zero, so it is the default for an unset condition.
        /// </summary>
        Acceptable = 0,
        Good,
    }
}
