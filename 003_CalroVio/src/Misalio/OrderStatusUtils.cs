/*
 * Converts order statuses to display text and parses strings back into statuses, matching either
 * that text or the status's decimal number.
 */
namespace Misalio;

using System;
using System.Collections.Generic;
using System.Linq;

internal static class OrderStatusUtils
{
    public static global::Misalio.OrderStatus ToOrderStatus(this string self) =>
        ToOrderStatus(self, OrderStatus.AllStatuses);

    public static global::Misalio.OrderStatus ToOrderStatus(
        this string self,
        global::Misalio.OrderStatus defolt
    )
    {
        // Matching is exact and case-sensitive: "On hold" or OnHold's numeric string both give
        // OnHold; anything else returns defolt.
        foreach ((global::Misalio.OrderStatus key, string value) in All)
        {
            if (self == value || self == key.ToString("D"))
            {
                return key;
            }
        }

        return defolt;
    }

    public static string ToHumanString(this global::Misalio.OrderStatus self) =>
        self switch
        {
            OrderStatus.AllStatuses => "All statuses",
            OrderStatus.ApprovedForShipping => "Approved for shipping",
            OrderStatus.Received => "Received",
            OrderStatus.Processed => "Processed",
            OrderStatus.Paid => "Paid",
            OrderStatus.OnHold => "On hold",
            OrderStatus.Canceled => "Canceled",
            _ => "-",
        };

    /// <summary>
    /// Each enum value paired with its display text, in Enum.GetValues order; ToOrderStatus scans
    /// this list.
    /// </summary>
    public static IReadOnlyList<(OrderStatus, string)> All = Enum.GetValues<OrderStatus>()
        .Select(it => (it, it.ToHumanString()))
        .ToList();
}
