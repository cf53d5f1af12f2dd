/*
 * Answers price, availability and description queries for books by sending requests through
 * IMisalioApiService and keeping them in memory. Paged requests are kept in lists per ISBN and
 * cart flag, with one entry per level; ValidateAsync grows these lists on demand, and
 * RefreshPricesInternalAsync sends them again when they are stale. Fixed-count requests are kept
 * per ISBN, cart flag and condition and reused for one minute. Their prices are also written to
 * IStorage, so GetPriceSaved can return the last known value.
 */
using Misalio.Core.Interfaces;
using Misalio.Core.Interfaces.Requests;
using Misalio.Core.Models;
using Services;
using Utils;

namespace Misalio.Core.Services;

public class BookInfoService : IBookInfoService
{
    public const double MinPrice = 0.01;

    private readonly IMisalioApiService _misalioApiService;
    private readonly IStorage _storage;
    /// <summary>
    /// Keyed by the full argument tuple of GetPriceAsync1 and built with a two-minute timeout.
    /// </summary>
    private readonly TimeoutCache<(ISBN13, int, ConditionTypes, bool), (double price, int count)> _priceCache = new(TimeSpan.FromMinutes(2));

    public BookInfoService(IMisalioApiService misalioApiService, IStorage storage)
    {
        _misalioApiService = misalioApiService;
        _storage = storage;
    }

    public async Task<(double price, int count)> GetPriceAsync1(ISBN13 isbn, int quantity, ConditionTypes condition, bool firstInCart)
    {
        var request = (isbn, quantity, condition, firstInCart);
        if (_priceCache.TryGetValue(request, out var cached))
        {
            return cached;
        }

        // If this call throws, SetValue is skipped, so only results that arrive are cached.
        var ret = await _misalioApiService.GetPriceAsync(isbn, quantity, condition, firstInCart);
        _priceCache.SetValue(request, ret);
        return ret;
    }

    public void SavePrice(ISBN13 isbn13, double price)
    {
        // Must match the key built in GetPriceSaved, or saved prices will not be found.
        string key = $"price_for_isbn_{isbn13.Value}";
        _storage.SaveDouble(key, price);
    }

    public double GetPriceSaved(ISBN13 isbn)
    {
        string key = $"price_for_isbn_{isbn.Value}";
        // 0 is passed as the fallback for an ISBN with no saved price.
        return _storage.LoadDouble(key, 0);
    }

    readonly Dictionary<string, List<IGetBookInfoRequest2>> _fastRequests = new();
    /// <summary>
    /// Creates and stores an empty list on first use, so callers add to the stored list itself.
    /// </summary>
    private List<IGetBookInfoRequest2> GetReq2(ISBN13 isbn, bool firstInCart, ConditionTypes condition) 
    {
        var key = $"{isbn.Value}-{firstInCart}-{condition}";
        if (!_fastRequests.TryGetValue(key, out var list))
        {
            _fastRequests[key] = list = new();
        }
        return list;
    }

    private void SaveReq2(IGetBookInfoRequest2 req)
    {
        var list = GetReq2(req.ISBN, req.FirstInCart, req.Condition);
        list.Add(req);
    }

    readonly Dictionary<string, List<IGetBookInfoRequest>> _requests = new();
    private List<IGetBookInfoRequest> GetReqList(ISBN13 isbn, bool firstInCart)
    {
        // The key has no condition, because one paged request gives prices for any condition
        // through GetPrice.
        string key = $"{isbn.Value}-{firstInCart}";
        if (!_requests.TryGetValue(key, out var list))
        {
            _requests[key] = list = new List<IGetBookInfoRequest>();
        }
        return list;
    }

    private void SaveReq(IGetBookInfoRequest req)
    {
        // Keyed by the response ISBN, so it reaches the list that LinkReqList registered for that
        // ISBN. Only an existing level is replaced; a refreshed request whose level lies past a
        // list that ValidateAsync has since trimmed is dropped.
        var list = GetReqList(req.ResponseISBN13, req.FirstInCart);
        if (req.Level < list.Count)
        {
            list[req.Level] = req;
        }
    }

    /// <summary>
    /// Also registers the list under the ISBN the response reported, so a book answered under a
    /// different ISBN shares one list of levels.
    /// </summary>
    private void LinkReqList(ISBN13 isbn13, bool firstInCart, List<IGetBookInfoRequest> list)
    {
        if (!_requests.TryGetValue(isbn13.Value, out var find) || find != list)
        {
            _requests[$"{isbn13.Value}-{firstInCart}"] = list;
        }
    }

    /// <summary>
    /// async void: the caller cannot await it, so the loop's failure is logged and never reaches
    /// the caller.
    /// </summary>
    public async void Start(CancellationToken token)
    {
        // The same collection is reused on every pass; RefreshPricesInternalAsync clears it at the
        // end.
        var newRequests = new List<IGetBookInfoRequest>();
        try
        {
            while (!token.IsCancellationRequested)
            {
                // Every ten seconds, requests older than five minutes are sent again; cancelling
                // the token makes Task.Delay throw TaskCanceledException, which ends the loop
                // quietly.
                await Task.Delay(10000, token);
                await RefreshPricesInternalAsync(newRequests, DateTime.Now.AddMinutes(-5));
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception e)
        {
            MisalioCoreLoggerBuilder.Shared.Error(e);
        }
    }

    public async Task RefreshPricesAsync()
    {
        // The manual refresh treats anything older than one minute as stale, a stricter threshold
        // than the background loop.
        await RefreshPricesInternalAsync(new List<IGetBookInfoRequest>(), DateTime.Now.AddMinutes(-1));
    }

    private async Task RefreshPricesInternalAsync(ICollection<IGetBookInfoRequest> newRequests, DateTime expire)
    {
        // Copies the values first, because other calls can add keys while this method awaits.
        // Distinct removes lists that LinkReqList stored under two keys, so each list is refreshed
        // once.
        var lists = _requests.Values.ToList().Distinct().ToList();
        for (int n = 0; n < lists.Count; n++)
        {
            var list = lists[n];
            for (int level = 0; level < list.Count; level++)
            {
                var req = list[level];
                await req.WaitAsync();
                if (req.ResponseTime < expire)
                {
                    var newReq = _misalioApiService.CreateGetBookInfo(req.ResponseISBN13, level, req.FirstInCart);
                    // Not awaited, so all stale requests run at once; WhenAll below waits for them
                    // before any replaces its old entry.
                    newReq.SendAsync();
                    newRequests.Add(newReq);
                }
            }
        }

        if (newRequests.Count == 0)
        {
            return;
        }

        await Task.WhenAll(newRequests.Select(it => it.WaitAsync()));
        foreach (var it in newRequests)
        {
            SaveReq(it);
        }
        newRequests.Clear();
    }

    /// <summary>
    /// Walks the levels, adding each level's MaxCount until quantity is covered. For example, with
    /// quantity 5, level 0 with MaxCount 3 and a next level, and level 1 with MaxCount 4, the count
    /// reaches 7 and the walk stops with two entries. Missing levels are created, sent and
    /// appended.
    /// </summary>
    private async Task<IReadOnlyList<IGetBookInfoRequest>> ValidateAsync(ISBN13 isbn, int quantity, bool firstInCart)
    {
        IGetBookInfoRequest req;
        var list = GetReqList(isbn, firstInCart);
        int level = 0;
        int count = 0;
        while (count < quantity)
        {
            if (level < list.Count)
            {
                req = list[level];
            }
            else
            {
                req = _misalioApiService.CreateGetBookInfo(isbn, level, firstInCart);
                list.Add(req);
                {
                    await req.SendAsync();
                }
                LinkReqList(req.BookDescription.ISBN13, firstInCart, list);
            }

            await req.WaitAsync();
            if (req.MaxCount < 1)
            {
                // Level 0 stays even when empty, so GetBookDescriptionAsync can still read
                // reqs[0].
                if (level > 0)
                {
                    list.RemoveRange(level, list.Count - level); // remove next reqs
                }
                break;
            }

            count += req.MaxCount;
            if (!req.HasNextLevel)
            {
                if (level > 0 && level + 1 < list.Count)
                {
                    list.RemoveRange(level + 1, list.Count - level - 1); // remove next next reqs
                }
                break;
            }
            level++;
        }
        return list;
    }

    private static void FixISBN(ref string isbn)
    {
        isbn = isbn.ToUpperInvariant();
    }

    /// <summary>
    /// On error, returns zeros and the message and saves nothing; otherwise saves the price under
    /// the response ISBN.
    /// </summary>
    private (double price, int count, string? error) PrerarePriceResult(IGetBookInfoRequest2 req, EditionTypes edition)
    {
        if (req.ErrorOrNull != null)
        {
            Console.WriteLine("req.ErrorOrNull:" + req.ErrorOrNull);
            return (0, 0, req.ErrorOrNull);
        }

        var price = req.GetPrice(edition);
        SavePrice(req.ResponseISBN13, price);
        return (price, req.ResponseCount, null);
    }

    public async Task<(double price, int count, string? error)> GetPriceAsync(ISBN13 isbn, int count, ConditionTypes condition, EditionTypes edition, bool firstInCart)
    {
        var list = GetReq2(isbn, firstInCart, condition);
        var expire = DateTime.Now.AddMinutes(-1);
        // Drops requests older than one minute, so only recent answers are reused.
        list.RemoveAll(it => it.ResponseTime < expire);
        // A request that asked for the same count is reused and awaited, even if it is still
        // pending.
        var req = list.FirstOrDefault(it => it.RequestCount == count);
        if (req != null)
        {
            await req.WaitAsync();
            return PrerarePriceResult(req, edition);
        }
        await Task.WhenAll(list.Select(it => it.WaitAsync()));
        // Otherwise a finished request whose response count matches is reused; for example, one
        // that asked for 10 but got 5 answers a call for 5.
        req = list.FirstOrDefault(it => it.ResponseCount == count);
        if (req != null)
        {
            return PrerarePriceResult(req, edition);
        }

        req = _misalioApiService.CreateGetBookInfo2(isbn, firstInCart, count, condition);
        // Stored before sending, so a concurrent call for the same count finds it and waits on it.
        SaveReq2(req);
        await req.SendAsync();
        return PrerarePriceResult(req, edition);
    }
    
    /// <summary>
    /// Splits quantity over the levels by each level's MaxCount; for example, quantity 5 and counts
    /// [3, 4] give [3, 2]. If the levels run out first, the parts sum to less than quantity.
    /// </summary>
    public async Task<IReadOnlyList<int>> SplitByLevelsAsync(ISBN13 isbn, int quantity, bool firstInCart)
    {
        var reqs = await ValidateAsync(isbn, quantity, firstInCart);

        var ret = new List<int>();
        var count = quantity;
        for (int n = 0; count > 0; n++)
        {
            if (n >= reqs.Count)
            {
                break;
            }
            var req = reqs[n];
            ret.Add(Math.Min(count, req.MaxCount));
            count -= req.MaxCount;
        }
        return ret;
    }

    public async Task<BookDescription> SearchAsync(ISBN13 isbn, bool firstInCart)
    {
        // Not cached or stored; every call sends a new search.
        var req = _misalioApiService.CreateSearch(isbn, firstInCart);
        await req.SendAsync();
        return req.BookDescription;
    }

    public async Task<BookDescription> GetBookDescriptionAsync(ISBN13 isbn, bool firstInCart)
    {
        // Quantity 1 makes sure at least level 0 has been fetched, so reqs[0] exists.
        var reqs = await ValidateAsync(isbn, 1, firstInCart);
        return reqs[0].BookDescription;
    }
}
