using Misalio.Core.Interfaces.Requests;
using Misalio.Core.Models;
using Utils;

namespace Misalio.Core.Services;

public interface IBookInfoService
{
    /// <summary>
    /// Starts the background refresh loop; returns at once.
    /// </summary>
    void Start(CancellationToken token);
    Task RefreshPricesAsync();
    Task<BookDescription> SearchAsync(ISBN13 isbn, bool firstInCart);
    /// <summary>
    /// Result error is non-null on a failed request, with price and count 0.
    /// </summary>
    Task<(double price, int count, string? error)> GetPriceAsync(ISBN13 isbn, int quantity, ConditionTypes condition, EditionTypes edition, bool firstInCart);
    /// <summary>
    /// Вернуть описание книги. Возможно, отсутствует информация о кол-ве и ценах
    /// </summary>
    Task<BookDescription> GetBookDescriptionAsync(ISBN13 isbn, bool firstInCart);
    
    /// <summary>
    /// Splits quantity into per-level amounts; the sum may be below quantity if stock runs out.
    /// </summary>
    Task<IReadOnlyList<int>> SplitByLevelsAsync(ISBN13 isbn, int quantity, bool firstInCart);

    /// <summary>
    /// Получить сохранённую цену без проверки её актуальности
    /// </summary>
    double GetPriceSaved(ISBN13 isbn);

    /// <summary>
    /// Запросит актуальную цену, возможно результат будет взято из кеша (2 минуты)
    /// </summary>
    Task<(double price, int count)> GetPriceAsync1(ISBN13 isbn, int quantity, ConditionTypes condition, bool firstInCart);
}
