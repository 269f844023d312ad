/*
 * Records the outcome of using an item: whether the item was consumed, plus an optional message.
 */
namespace Thecablepost.assets.common;

public record struct ItemUseResult
{
    public bool Consumed { get; init; }
    public string? Message { get; init; }

    public static ItemUseResult Success()
    {
        return new ItemUseResult()
        {
            Consumed = true,
            Message = null
        };
    }

    /// <summary>
    /// A failed use is never marked consumed, and its message stays null when none is passed.
    /// </summary>
    public static ItemUseResult Fail(string? message = null)
    {
        return new ItemUseResult()
        {
            Consumed = false,
            Message = message
        };
    }
}
