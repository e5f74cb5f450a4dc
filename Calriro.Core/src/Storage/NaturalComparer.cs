/*
 * Strings are split into runs of ASCII digits and non-digits and compared run by run, so "file2"
 * sorts before "file10". Compare walks both strings together, passes digit runs to CompareNumber
 * and text runs to a culture-aware, case-insensitive compare. All callers share one Instance.
 */
namespace Calriro.Core.Storage;

using System;
using System.Collections.Generic;

// NaturalComparer sorts strings so numeric runs compare by value.
public sealed class NaturalComparer : IComparer<string>
{
    /// <summary>
    /// The constructor is private, so Instance is the only object.
    /// </summary>
    private NaturalComparer()
    {
    }

    public int Compare(string? x, string? y)
    {
        // Null sorts before any string, and two nulls are equal by the reference check.
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (x is null)
        {
            return -1;
        }

        if (y is null)
        {
            return 1;
        }

        var xi = 0;
        var yi = 0;
        while (xi < x.Length && yi < y.Length)
        {
            var xDigit = char.IsAsciiDigit(x[xi]);
            // When one side is at a digit and the other is not, the run walk stops and the
            // remaining tails decide the order.
            if (xDigit != char.IsAsciiDigit(y[yi]))
            {
                break;
            }

            if (xDigit)
            {
                var xEnd = xi;
                while (xEnd < x.Length && char.IsAsciiDigit(x[xEnd]))
                {
                    xEnd++;
                }

                var yEnd = yi;
                while (yEnd < y.Length && char.IsAsciiDigit(y[yEnd]))
                {
                    yEnd++;
                }

                var numberCompare = CompareNumber(x.AsSpan(xi, xEnd - xi), y.AsSpan(yi, yEnd - yi));
                if (numberCompare != 0)
                {
                    return numberCompare;
                }

                xi = xEnd;
                yi = yEnd;
            }
            else
            {
                var xEnd = xi;
                while (xEnd < x.Length && !char.IsAsciiDigit(x[xEnd]))
                {
                    xEnd++;
                }

                var yEnd = yi;
                while (yEnd < y.Length && !char.IsAsciiDigit(y[yEnd]))
                {
                    yEnd++;
                }

                var textCompare = string.Compare(
                    x[xi..xEnd],
                    y[yi..yEnd],
                    StringComparison.CurrentCultureIgnoreCase);
                if (textCompare != 0)
                {
                    return textCompare;
                }

                xi = xEnd;
                yi = yEnd;
            }
        }

        // The ordinal fallback keeps strings that differ only in case or in leading zeros, such as
        // "a007" and "a7", from comparing equal.
        var tail = string.Compare(
            x[xi..],
            y[yi..],
            StringComparison.CurrentCultureIgnoreCase);
        return tail != 0
            ? tail
            : string.CompareOrdinal(x, y);
    }

    private static int CompareNumber(ReadOnlySpan<char> x, ReadOnlySpan<char> y)
    {
        // Digits are never parsed, so runs of any length cannot overflow. After leading zeros are
        // trimmed, the longer run is larger, and runs of equal length compare character by
        // character; for example, 2 against 10 returns 1 minus 2.
        x = x.TrimStart('0');
        y = y.TrimStart('0');
        return x.Length == y.Length
            ? x.SequenceCompareTo(y)
            : x.Length - y.Length;
    }

    public static readonly NaturalComparer Instance = new();
}
