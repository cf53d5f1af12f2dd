/*
 * Describes two kinds of pending book-info request: one paged by level, with a count per level and
 * a next-level flag, and one asking for a fixed count in one condition. Callers create a request,
 * call SendAsync, then WaitAsync before reading the response fields.
 */
using Misalio.Core.Models;
using Misalio.Core.Services;
using Utils;

namespace Misalio.Core.Interfaces.Requests;

public interface IGetBookInfoRequest
{
    DateTime ResponseTime { get; }
    string? ErrorOrNull { get; }
    ISBN13 ISBN { get; }
    /// <summary>
    /// BookInfoService stores each paged request at the list index equal to this value.
    /// </summary>
    int Level { get; }
    bool FirstInCart { get; }
    /// <summary>
    /// Выполнить запрос
    /// </summary>
    Task SendAsync();
    /// <summary>
    /// Дождаться выполнения запроса
    /// </summary>
    Task WaitAsync();
    int MaxCount { get; }
    bool HasNextLevel { get; }
    BookDescription BookDescription { get; }

    // Response ISBN could be different from the request ISBN.
    ISBN13 ResponseISBN13 { get; }

    double GetPrice(ConditionTypes condition, EditionTypes edition);
}

public interface IGetBookInfoRequest2
{
    DateTime ResponseTime { get; }
    string? ErrorOrNull { get; }
    bool IsCompleted { get; }
    ISBN13 ISBN { get; }
    bool FirstInCart { get; }
    ConditionTypes Condition { get; }

    int RequestCount { get; }
    int ResponseCount { get; }

    ISBN13 ResponseISBN13 { get; }
    /// <summary>
    /// Unlike the paged request, the condition is fixed at creation, so only the edition is chosen
    /// here.
    /// </summary>
    double GetPrice(EditionTypes edition);
    Task SendAsync();
    Task WaitAsync();
}
