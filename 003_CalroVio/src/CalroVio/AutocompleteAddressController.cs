/*
 * Turns typed address text into up to six structured address suggestions, and looks up a single
 * ZIP code for a fully entered address. Subscribe sends each input to the Misalio autocomplete
 * call and resolves each suggestion through GetAddressInfoAsync. GetAddressInfoAsync parses the
 * comma-separated description and gets the ZIP from GetZipCodeAsync. FindZipByFullAsync reuses the
 * same autocomplete and parsing path. Two per-instance dictionaries cache parsed addresses and ZIP
 * codes across all these calls.
 */
namespace CalroVio;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Misalio;
using Services;
using Utils;

/// <summary>
/// State and Country are not stored; each read looks them up from StateCode and CountryCode.
/// </summary>
internal class AutocompleteAddressInfo
{
    public required string Street { get; init; }
    public required string City { get; init; }

    public string State => StateCodes.GetName(CountryCode, StateCode);

    public required string StateCode { get; init; }
    public required string CountryCode { get; init; }
    public string Country => CountryCodes.GetNameOrNull(CountryCode);
    public required string Zip { get; init; }

    internal string ToDisplayString()
    {
        return $"{Street}, {City}, {StateCode}, {Country}";
    }
}

internal class AutocompleteAddressController
{
    private static readonly Logger Log = CalroVioLoggerBuilder.Get();

    /// <summary>
    /// Parsed suggestions keyed by raw description and country code; only entries with a non-empty
    /// state code are stored here.
    /// </summary>
    private readonly Dictionary<(string description, string country), AutocompleteAddressInfo> _descriptionToAddressInfo = new();
    /// <summary>
    /// ZIP codes by place id; only successful lookups are stored, so a failed lookup is retried on
    /// the next call.
    /// </summary>
    private readonly Dictionary<string, string> _placeIdToZipCode = new();

    public IDisposable Subscribe(Session session, IObservable<(string input, string country)> inputObs, Action<IReadOnlyList<AutocompleteAddressInfo>> onNext) =>
        Observable
            .Create<IReadOnlyList<AutocompleteAddressInfo>>(obs =>
            {
                // Shared by all inputs of this one subscription. The handler is async, so requests
                // for successive inputs can overlap.
                string lastInput = null;
                return inputObs
                    .Subscribe(
                        async it =>
                        {
                            var (input, country) = it;
                            lastInput = input;
                            // Null input or input under three characters clears the list at once
                            // without a server call.
                            if (input == null || input.Length < 3)
                            {
                                obs.OnNext(Array.Empty<AutocompleteAddressInfo>());
                                return;
                            }

                            var countryCode = CountryCodes.GetCodeOrUSA(country);
                            try
                            {
                                var payloads = await MisalioApi.GetAddressAutocompleteAsync(session, input, countryCode);
                                var items = new List<AutocompleteAddressInfo>();

                                // Suggestions are resolved one after another, and each may make
                                // its own ZIP request.
                                foreach (var payload in payloads.Take(6))
                                {
                                    items.Add(await GetAddressInfoAsync(session, payload, countryCode));
                                }

                                // Drops a stale response. For example, if "12 Ma" was typed after
                                // "12 M", a late "12 M" response no longer matches lastInput and
                                // is not emitted.
                                if (lastInput == input)
                                {
                                    obs.OnNext(items);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error(e);
                            }
                        });
            })
            .Subscribe(onNext);

    /// <summary>
    /// A description already parsed for the same country is returned from the cache without a new
    /// request.
    /// </summary>
    internal async Task<AutocompleteAddressInfo> GetAddressInfoAsync(Session session, AddressAutocompleteResponse.Payload address, string countryCode)
    {
        if (_descriptionToAddressInfo.TryGetValue((address.description, countryCode), out var addressInfo))
        {
            return addressInfo;
        }

        // A description with fewer than two parts has no city.
        var parts = address.description.Split(',', StringSplitOptions.TrimEntries);
        string state = null;
        // Picks the state by the number of parts. With four parts, as in "12 Main St, Springfield,
        // IL, USA", it is the third ("IL"); with five it is the fourth. Any other count leaves
        // state null. Street and City always come from the first two parts.
        switch (parts.Length)
        {
            case 4:
                state = parts[2];
                break;
            case 5:
                state = parts[3];
                break;
            default:
                Console.WriteLine("parts.Length ... else");
                break;
        }

        var zip = await GetZipCodeAsync(session, address.place_id);
        addressInfo = new AutocompleteAddressInfo
        {
            Street = parts[0],
            City = parts.Length > 1 ? parts[1] : "",
            StateCode = StateCodes.GetCode(countryCode, state),
            CountryCode = countryCode,
            Zip = zip
        };

        // An entry without a state code is returned but not cached, so the next call parses it and
        // asks for its ZIP again.
        if (addressInfo.StateCode.IsEmpty())
        {
            Console.WriteLine("State is empty");
            return addressInfo;
        }

        _descriptionToAddressInfo[(address.description, countryCode)] = addressInfo;
        return addressInfo;
    }

    /// <summary>
    /// Returns an empty string for a missing place id. If the request throws, the error is logged
    /// and null is returned, because zipCode still holds the default from the failed TryGetValue.
    /// </summary>
    private async Task<string> GetZipCodeAsync(Session session, string placeId)
    {
        if (string.IsNullOrEmpty(placeId))
        {
            return string.Empty;
        }

        if (_placeIdToZipCode.TryGetValue(placeId, out var zipCode))
        {
            return zipCode;
        }

        try
        {
            zipCode = await MisalioApi.GetZipCodeAsync(session, placeId);
            _placeIdToZipCode[placeId] = zipCode;
        }
        catch (Exception e)
        {
            Log.Error(e);
        }

        return zipCode;
    }

    /// <summary>
    /// Returns a ZIP only when the match is unambiguous. Apartment, street and city must be
    /// non-empty and the state must resolve to a code. Then exactly one of the first six
    /// suggestions for "apartment street city" must match that state code and the city (ignoring
    /// case) and carry a non-empty ZIP. No match, several matches or any exception give null.
    /// </summary>
    internal async Task<string> FindZipByFullAsync(
        Session session,
        string country,
        string apartment,
        string street,
        string city,
        string state)
    {
        try
        {
            if (string.IsNullOrEmpty(apartment))
            {
                return null;
            }

            if (string.IsNullOrEmpty(city))
            {
                return null;
            }

            if (string.IsNullOrEmpty(street))
            {
                return null;
            }


            var countryCode = CountryCodes.GetCodeOrUSA(country);
            var stateCode = StateCodes.GetCode(country, state);
            if (stateCode == null)
            {
                return null;
            }

            var name = $"{apartment} {street} {city}";
            var payloads = await MisalioApi.GetAddressAutocompleteAsync(session, name, countryCode);
            var items = new List<AutocompleteAddressInfo>();
            foreach (var payload in payloads.Take(6))
            {
                if (payload.state == stateCode && string.Compare(payload.city, city, true) == 0)
                {
                    var addressInfo = await GetAddressInfoAsync(session, payload, countryCode);
                    if (!string.IsNullOrEmpty(addressInfo.Zip))
                    {
                        items.Add(addressInfo);
                    }
                }
            }


            if (items.Count == 1)
            {
                return items[0].Zip;
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
        }

        return null;
    }
}
